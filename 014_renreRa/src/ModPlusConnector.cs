/*
 * Describes the plugin to the ModPlus host: the supported product, the name, the class the ribbon
 * loads for the main command, and the availability class. Each sub-command list holds one entry,
 * which points to FinishingManageCommand. One shared instance is exposed through Instance, and the
 * command passes it to Statistic when it starts.
 */
namespace renreRa
{
    using System.Collections.Generic;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;
    using RenbeRia.Abstractions;

    /// <inheritdoc />
    public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
    {
        /// <summary>
        /// Stays null until Instance is first read. The ??= then creates the object, and every
        /// later read returns that same object.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Singleton
        /// </summary>
        public static ModPlusConnector Instance => _instance ??= new ModPlusConnector();

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc />
        public string Name => "renreRa";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2027";

        /// <inheritdoc />
        public string FullClassName => "renreRa.Command";

        /// <inheritdoc />
        public string Price => "0";

        /// <inheritdoc />
        public bool CanAddToRibbon => true;

        /// <inheritdoc />
        public string ToolTipHelpImage => string.Empty;

        /// <inheritdoc />
        public List<string> SubPluginsNames => new List<string> { "renreRaFinishingManage" };

        /// <inheritdoc />
        public List<string> SubHelpImages => new List<string> { string.Empty };

        /// <inheritdoc />
        public List<string> SubClassNames => new List<string> { "renreRa.FinishingManageCommand" };

        /// <inheritdoc />
        public string AvailabilityClassName => "renreRa.CommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => new List<string> { "renreRa.CommandAvailability" };

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
