/*
 * Gives ModPlus the plugin's registration data: its name, target product and version, and price.
 * It also gives the class names of the main command and its availability check, plus one
 * sub-command with its own help image, command class and availability class. The sub-command lists
 * are matched by position, so entry 0 of each list describes the same sub-command. Each list
 * property builds a new list on every read.
 */
using System.Collections.Generic;
using RenbeRia.Abstractions;
using ModPlusAPI.Enums;

namespace fenlaLor
{
    /// <inheritdoc />
    public class ModPlusConnector : IRibbonSettings
    {
        /// <summary>
        /// Stays null until Instance is first read; the ?? then creates the object and keeps it for
        /// all later reads.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Класс для отображения свдений о плагине в главном меню ModPlus,
        /// информации в конфигурационном окне, 
        /// информации на вкладках группы
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc />
        public string Name => "fenlaLor";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2023";

        /// <inheritdoc />
        public string FullClassName => "fenlaLor.Commands.ExcelToViewCommand";

        /// <inheritdoc />
        public string Price => "1";

        /// <inheritdoc />
        public bool CanAddToRibbon => true;

        /// <inheritdoc />
        public string ToolTipHelpImage => string.Empty;

        /// <inheritdoc />
        public List<string> SubPluginsNames => new List<string>
        {
            "mprExcelToSchedule"
        };

        /// <inheritdoc />
        public List<string> SubHelpImages => new List<string>
        {
            string.Empty
        };

        /// <inheritdoc />
        public List<string> SubClassNames => new List<string>
        {
            "fenlaLor.Commands.ExcelToScheduleCommand"
        };

        /// <inheritdoc />
        public string AvailabilityClassName => "fenlaLor.Commands.ExcelToViewCommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => new List<string>
        {
            "fenlaLor.Commands.ExcelToScheduleCommandAvailability"
        };

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
