/*
 * Describes the plugin to the ModPlus API. It exposes fixed metadata: the name, AutoCAD as the
 * target product, price, ribbon availability and empty sub-plugin lists. The lazily created
 * instance is what the command passes when it reports its start, reads the localized window title,
 * checks licensing and keys the user-settings store.
 */
namespace mpTableFromEntities
{
    using System.Collections.Generic;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;

    /// <summary>
    /// Adapted interface for ModPlus API
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin, IModPlusPluginGeneral
    {
        /// <summary>
        /// Null until Instance is first read; every later read returns the object created then.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Instance
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <inheritdoc/>
        public SupportedProduct SupportedProduct => SupportedProduct.AutoCAD;

        /// <inheritdoc/>
        public string Name => "mpTableFromEntities";

        /// <inheritdoc/>
        public string AvailProductExternalVersion => "2026";

        /// <inheritdoc/>
        public string FullClassName => string.Empty;

        /// <inheritdoc/>
        public string Price => "1";

        /// <inheritdoc/>
        public bool CanAddToRibbon => true;

        /// <inheritdoc/>
        public string ToolTipHelpImage => string.Empty;

        /// <inheritdoc/>
        public List<string> SubPluginsNames => new List<string>();

        /// <inheritdoc/>
        public List<string> SubHelpImages => new List<string>();

        /// <inheritdoc/>
        public List<string> SubClassNames => new List<string>();
    }
}
