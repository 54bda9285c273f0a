/*
 * Describes the plugin to ModPlus: its name, AutoCAD as the product, ribbon availability and empty
 * sub-plugin lists. The single shared instance is what Command and PluginStarter pass to
 * statistics, licensing and settings.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;

namespace pelteTra
{
    public class ModPlusConnector : IModPlusPlugin
    {
        private static ModPlusConnector _instance;
        /// <summary>
        /// Created lazily on first access and then reused.
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        public SupportedProduct SupportedProduct => SupportedProduct.AutoCAD;
        public string Name => "pelteTra";
        public string AvailProductExternalVersion => "2018";
        public string FullClassName => string.Empty;
        public string Price => "1";
        public bool CanAddToRibbon => true;
        public string ToolTipHelpImage => string.Empty;

        public List<string> SubPluginsNames => new List<string>();
        public List<string> SubHelpImages => new List<string>();
        public List<string> SubClassNames => new List<string>();
    }
}
