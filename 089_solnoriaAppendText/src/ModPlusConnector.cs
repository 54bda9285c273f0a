/*
 * Describes the plugin to the ModPlus host: it targets nanoCAD, is free, can be added to the
 * ribbon and has no sub-plugins. Instance is created lazily without locking, and its Name keys the
 * stored user settings in MainContext.
 */
using System.Collections.Generic;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;

namespace solnoriaAppendText
{
    public class ModPlusConnector : IModPlusPlugin
    {
        private static ModPlusConnector _instance;

        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        public SupportedProduct SupportedProduct => SupportedProduct.nanoCAD;

        public string Name => "solnoriaAppendText";

        public string AvailProductExternalVersion => "26.0";

        public string FullClassName => string.Empty;

        public string Price => "0";

        public bool CanAddToRibbon => true;

        public string ToolTipHelpImage => string.Empty;

        public List<string> SubPluginsNames => new List<string>();

        public List<string> SubHelpImages => new List<string>();

        public List<string> SubClassNames => new List<string>();
    }
}
