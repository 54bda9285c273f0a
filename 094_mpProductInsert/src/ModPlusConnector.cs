/*
 * Describes the plugin to the ModPlus host through IModPlusPlugin and IModPlusPluginGeneral: it
 * targets AutoCAD, reports a fixed name, product version and price, and allows a ribbon button. It
 * declares no sub-plugins, and each read of the three list properties builds a new empty list, so
 * anything a caller adds to one is not kept.
 */
namespace mpProductInsert
{
    using System.Collections.Generic;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;

    /// <inheritdoc />
    public class ModPlusConnector : IModPlusPlugin, IModPlusPluginGeneral
    {
        /// <summary>
        /// Backing field for Instance; the object is created on the first read of Instance and the
        /// same one is returned afterwards.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Gets instance of ModPlusConnector
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());
        
        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.AutoCAD;

        /// <inheritdoc />
        public string Name => "mpProductInsert";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2016";

        /// <inheritdoc />
        public string FullClassName => string.Empty;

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
    }
}
