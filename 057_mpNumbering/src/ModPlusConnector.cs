/*
 * Describes the plugin to the ModPlus host as fixed AutoCAD metadata. Its lazily created single
 * instance is used by Command for start statistics and by SettingsWindow for its localized title.
 * The three sub-plugin lists are new empty lists on every read.
 */
namespace mpNumbering
{
    using System.Collections.Generic;
    using ModPlusAPI;
    using ModPlusAPI.Enums;

    public class ModPlusConnector : ModPlusAPI.Abstractions.IModPlusPlugin
    {
        private static ModPlusConnector _instance;

        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        public SupportedProduct SupportedProduct => SupportedProduct.AutoCAD;

        public string Name => "mpNumbering";

        public string AvailProductExternalVersion => "2021";

        public string FullClassName => string.Empty;

        public string Price => "1";

        public bool CanAddToRibbon => true;

        public string ToolTipHelpImage => string.Empty;

        public List<string> SubPluginsNames => new List<string>();

        public List<string> SubHelpImages => new List<string>();

        public List<string> SubClassNames => new List<string>();
    }
}
