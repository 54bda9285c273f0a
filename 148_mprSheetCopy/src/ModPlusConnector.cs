/*
 * Describes the plugin to the ModPlus host: a Revit plugin for product version 2022, whose command
 * class is mprSheetCopy.Command and whose availability class is mprSheetCopy.CommandAvailability,
 * and which can be added to the ribbon. It declares no sub-commands, so every sub-list is empty
 * and BuildOnlySubCommands is false.
 */
namespace mprSheetCopy
{
    using System.Collections.Generic;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Abstractions;
    using RenbeRia.Abstractions;

    /// <summary>
    /// ModPlus
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin, IModPlusPluginGeneral, IRibbonSettings
    {
        /// <summary>
        /// Backing field for the singleton. Instance creates it on first access, and MainWindow
        /// passes that instance to get the localized plugin name.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Экземпляр (одиночка)
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <summary>
        /// Поддерживаемый продукт
        /// </summary>
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc />
        public string Name => "mprSheetCopy";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2022";

        /// <inheritdoc />
        public string FullClassName => "mprSheetCopy.Command";

        /// <inheritdoc />
        public string Price => "1";

        /// <inheritdoc />
        public bool CanAddToRibbon => true;

        /// <inheritdoc />
        public string ToolTipHelpImage => string.Empty;

        /// <inheritdoc />
        public List<string> SubPluginsNames => new List<string>();

        /// <inheritdoc />
        public List<string> SubHelpImages => new List<string>();

        /// <inheritdoc />
        public List<string> SubClassNames => new List<string>();

        /// <inheritdoc />
        public string AvailabilityClassName => "mprSheetCopy.CommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => new List<string>();

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
