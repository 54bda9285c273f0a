/*
 * Describes the plugin to ModPlus as a nanoCAD plugin that may get a ribbon button and has no
 * sub-plugins.
 */
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using System.Collections.Generic;

namespace solnoriaSheetNumbers
{
    public class ModPlusConnector : IModPlusPlugin, IModPlusPluginGeneral
    {
        public SupportedProduct SupportedProduct => SupportedProduct.nanoCAD;

        /// <summary>
        /// Matches the command name registered in Function.
        /// </summary>
        public string Name => "solnoriaSheetNumbers";

        public string AvailProductExternalVersion => "26.0";

        public string FullClassName => string.Empty;

        public string Price => "1";

        public bool CanAddToRibbon => true;

        public string ToolTipHelpImage => string.Empty;

        /// <summary>
        /// Each read creates a new empty list, so changes a caller makes are not kept.
        /// </summary>
        public List<string> SubPluginsNames => new List<string>();

        public List<string> SubHelpImages => new List<string>();

        public List<string> SubClassNames => new List<string>();
    }
}
