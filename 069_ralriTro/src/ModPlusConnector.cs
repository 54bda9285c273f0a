/*
 * Describes the plugin to the ModPlus host. It targets Revit, names the command and availability
 * classes by full type name, allows a ribbon button and declares no sub-commands or help image.
 * Every list property builds a new empty list on each read, so callers never share one instance.
 */
using System.Collections.Generic;

namespace ralriTro
{
    using RenbeRia.Abstractions;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;

    /// <inheritdoc />
    public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
    {
        /// <summary>
        /// Backs Instance, which creates the connector on first read. MainWindow passes it to
        /// Language.GetPluginLocalName for its title.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Gets the instance of plugin connector
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc />
        public string Name => "ralriTro";

        /// <inheritdoc />
        public string Price => "1";
        
        /// <inheritdoc />
        public string AvailProductExternalVersion => "2024";

        /// <inheritdoc />
        public string FullClassName => "ralriTro.Command";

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
        public string AvailabilityClassName => "ralriTro.CommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => new List<string>();

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
