/*
 * Describes the plugin to the ModPlus host as fixed values: product, name, entry command class,
 * availability class, price and ribbon settings, with no sub-commands. FullClassName and
 * AvailabilityClassName name types by string, so they must be updated if Command or
 * CommandAvailability is renamed or moved. Every list property returns a new empty list on each
 * read.
 */
namespace mprCopyElementsToOpenDocuments
{
    using System.Collections.Generic;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;
    using RenbeRia.Abstractions;

    /// <inheritdoc />
    public class ModPlusConnector : IModPlusPlugin, IModPlusPluginGeneral, IRibbonSettings
    {
        /// <summary>
        /// Set on the first read of Instance and returned from then on.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Plugin instance
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc />
        public string Name => "mprCopyElementsToOpenDocuments";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2023";

        /// <inheritdoc />
        public string FullClassName => "mprCopyElementsToOpenDocuments.Command";

        /// <inheritdoc />
        public string Price => "0";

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
        public string AvailabilityClassName => "mprCopyElementsToOpenDocuments.CommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => new List<string>();

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
