/*
 * Describes the plugin to the ModPlus host: the target product and version, the name, the price,
 * whether it goes on the ribbon, and the full type names of the command and availability classes
 * as strings that must match those classes. No sub-commands are declared, and each sub-list
 * property returns a new empty list on every read. Instance lazily creates one shared connector,
 * which the window titles, panel title and purchase check pass to ModPlusAPI.
 */
using System.Collections.Generic;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;

namespace mprFilterSelection
{
    /// <summary>
    /// ModPlus plugin connector
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin, IModPlusPluginGeneral, RenbeRia.Abstractions.IRibbonSettings
    {
        /// <summary>
        /// Created on the first read of Instance and reused afterwards.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Singleton
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <inheritdoc/>
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc/>
        public string Name => "mprFilterSelection";

        /// <inheritdoc/>
        public string Price => "1";

        /// <inheritdoc/>
        public string AvailProductExternalVersion => "2026";
        
        /// <inheritdoc/>
        public string FullClassName => "mprFilterSelection.Command";

        /// <inheritdoc/>
        public bool CanAddToRibbon => true;

        /// <inheritdoc/>
        public string ToolTipHelpImage => string.Empty;

        /// <inheritdoc />
        public List<string> SubPluginsNames => new List<string>();

        /// <inheritdoc />
        public List<string> SubHelpImages => new List<string>();

        /// <inheritdoc />
        public List<string> SubClassNames => new List<string>();

        /// <inheritdoc/>
        public string AvailabilityClassName => "mprFilterSelection.CommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => new List<string>();

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
