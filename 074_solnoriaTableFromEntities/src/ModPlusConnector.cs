/*
 * Describes the plugin to the ModPlus host: its name, target product and version, price and ribbon
 * use, plus empty lists of sub-plugins and help images.
 */
using System.Collections.Generic;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;

namespace solnoriaTableFromEntities
{
    public class ModPlusConnector : IModPlusPlugin
    {
        /// <summary>
        /// Created on the first read of Instance and reused after that; the same object is passed
        /// to statistics, localization, licensing and the settings store.
        /// </summary>
        private static ModPlusConnector _instance;

        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        public SupportedProduct SupportedProduct => SupportedProduct.nanoCAD;

        public string Name => "solnoriaTableFromEntities";

        public string AvailProductExternalVersion => "26.0";

        public string FullClassName => string.Empty;

        public string Price => "1";

        public bool CanAddToRibbon => true;

        public string ToolTipHelpImage => string.Empty;

        public List<string> SubPluginsNames => new List<string>();

        public List<string> SubHelpImages => new List<string>();

        public List<string> SubClassNames => new List<string>();
    }
}
