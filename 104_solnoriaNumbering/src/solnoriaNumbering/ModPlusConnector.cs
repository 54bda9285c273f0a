/*
 * Describes the plugin to the ModPlus API: its name, the supported nanoCAD product and version,
 * price, and ribbon availability, with empty sub-plugin, help-image and class-name lists. A lazily
 * created shared instance is used by Command for start statistics and by SettingsWindow for its
 * localized title.
 */
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using System.Collections.Generic;

namespace solnoriaNumbering
{
    public class ModPlusConnector : IModPlusPlugin
    {
        private static ModPlusConnector _instance;

        /// <summary>
        /// Created on first access through the null-coalescing assignment and then reused.
        /// </summary>
        public static ModPlusConnector Instance =>
            _instance ?? (_instance = new ModPlusConnector());
 
        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.nanoCAD;

        /// <inheritdoc />
        public string Name => "solnoriaNumbering";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "26.0";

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
