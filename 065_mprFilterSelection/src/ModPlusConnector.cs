/*
 * Describes the plugin to the ModPlus host: its name, target product and version, price string,
 * and the full type names of the command and availability classes, which must match the classes in
 * this assembly. No sub-commands are declared, and each sub-command list property returns a new
 * empty list on every read.
 */
using System.Collections.Generic;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using RenbeRia.Abstractions;

namespace mprFilterSelection
{
    /// <inheritdoc />
    public class ModPlusConnector : IModPlusPlugin, IModPlusPluginGeneral, IRibbonSettings
    {
        /// <summary>
        /// Created on the first read of Instance and reused afterwards; PanelRegistration and the
        /// windows pass it to Language and Registration calls.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Singleton
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc />
        public string Name => "mprFilterSelection";

        /// <inheritdoc />
        public string Price => "1";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2022";


        /// <inheritdoc />
        public string FullClassName => "mprFilterSelection.Command";

        /// <inheritdoc />
        public bool CanAddToRibbon => true;

        /// <inheritdoc />
        public string ToolTipHelpImage => string.Empty;

        /// <inheritdoc />
        public List<string> SubPluginsNames => new();

        /// <inheritdoc />
        public List<string> SubHelpImages => new();

        /// <inheritdoc />
        public List<string> SubClassNames => new();

        /// <inheritdoc />
        public string AvailabilityClassName => "mprFilterSelection.CommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => new();

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
