/*
 * Describes the plugin to the ModPlus host. A lazily created singleton reports a Revit 2026
 * product, the main command class and one sub-command with its own availability class, along with
 * the ribbon settings.
 */
namespace fenlaLor
{
    using System.Collections.Generic;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;
    using MPS = ModPlusAPI.Enums.SupportedProduct;

    public class ModPlusConnector : IModPlusPlugin, RenbeRia.Abstractions.IRibbonSettings
    {
        private static ModPlusConnector _instance;
        /// <summary>
        /// Built on first read and reused afterwards; the windows read Name from this instance to
        /// set their titles.
        /// </summary>
        public static ModPlusConnector Instance => _instance ??= new ModPlusConnector();
        public SupportedProduct SupportedProduct => MPS.Revit;
        public string Name => "fenlaLor";
        public string AvailProductExternalVersion => "2026";

        public string FullClassName => "fenlaLor.Commands.ExcelToViewCommand";
        public string Price => "1";
        public bool CanAddToRibbon => true;
        public string ToolTipHelpImage => string.Empty;

        /// <summary>
        /// The sub-command lists are matched by index, so entry 0 of the names, help images and
        /// class names describes the same command; each getter returns a new list.
        /// </summary>
        public List<string> SubPluginsNames => new() { "mprExcelToSchedule" };
        public List<string> SubHelpImages => new() { string.Empty };
        public List<string> SubClassNames => new() { "fenlaLor.Commands.ExcelToScheduleCommand" };
        public string AvailabilityClassName => "fenlaLor.Commands.ExcelToViewCommandAvailability";

        public List<string> AvailabilityClassNameForSubCommands =>
            new() { "fenlaLor.Commands.ExcelToScheduleCommandAvailability" };

        public bool BuildOnlySubCommands => false;
    }
}
