/*
 * Describes the plugin to the ModPlus host: its name, the Revit product it targets, the main
 * command class, a single sub-command with its class, and the availability class used for both.
 * The lazily created Instance is what the commands and windows pass to statistics and localization
 * calls.
 */
namespace dorsaNix
{
    using System.Collections.Generic;
    using RenbeRia.Abstractions;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;

    /// <inheritdoc />
    public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
    {
        /// <summary>
        /// Created on the first access to Instance and reused after that.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Получение экземпляра класса <see cref="ModPlusConnector"/>
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc />
        public string Name => "dorsaNix";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2027";

        /// <inheritdoc />
        public string FullClassName => "dorsaNix.Command";

        /// <inheritdoc />
        public string Price => "1";

        /// <inheritdoc />
        public bool CanAddToRibbon => true;

        /// <inheritdoc />
        public string ToolTipHelpImage => string.Empty;

        /// <inheritdoc />
        public List<string> SubPluginsNames => ["dorsaNixAutoCalculation"];

        /// <inheritdoc />
        public List<string> SubHelpImages => [string.Empty];

        /// <inheritdoc />
        public List<string> SubClassNames => ["dorsaNix.AutoCalculationCommand"];

        /// <inheritdoc />
        public string AvailabilityClassName => "dorsaNix.CommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => ["dorsaNix.CommandAvailability"];

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
