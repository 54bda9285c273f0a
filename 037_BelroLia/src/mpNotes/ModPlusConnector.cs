using System.Collections.Generic;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;

namespace mpNotes
{
    /// <summary>Connector of this plugin to the ModPlus libraries</summary>
    public class ModPlusConnector : IModPlusPlugin
    {
        private static ModPlusConnector _instance;

        /// <summary>
        /// Created lazily on first use.
        /// </summary>
        public static ModPlusConnector Instance => _instance ??= new ModPlusConnector();

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.AutoCAD;

        /// <inheritdoc />
        public string Name => "mpNotes";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2026";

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
