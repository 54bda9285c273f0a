/*
 * Describes the plugin to the ModPlus host: nanoCAD as the target product, the plugin name, a zero
 * price, ribbon support and empty sub-plugin lists.
 */
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using System.Collections.Generic;

namespace solnoriaMultiMirror
{
    public class ModPlusConnector : IModPlusPlugin
    {
        public SupportedProduct SupportedProduct => SupportedProduct.nanoCAD;

        public string Name => "solnoriaMultiMirror";

        public string AvailProductExternalVersion => "26.0";

        /// <summary>
        /// The empty string here and in the other empty lists means there are no extra entries to
        /// register.
        /// </summary>
        public string FullClassName => string.Empty;

        public string Price => "0";

        public bool CanAddToRibbon => true;

        public string ToolTipHelpImage => string.Empty;

        public List<string> SubPluginsNames => new List<string>();

        public List<string> SubHelpImages => new List<string>();

        public List<string> SubClassNames => new List<string>();

    }
}
