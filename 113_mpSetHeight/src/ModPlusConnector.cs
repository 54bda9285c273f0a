/*
 * Describes the plugin to the ModPlus framework: target product, name, product version, price,
 * ribbon availability, and no sub-plugins.
 */
namespace mpSetHeight
{
    using ModPlusAPI.Enums;
    using System.Collections.Generic;
    using ModPlusAPI.Abstractions;

    /// <summary>
    /// Коннектор
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin
    {
        private static ModPlusConnector _instance;
        /// <summary>
        /// Created on first access and reused afterwards. Command passes it to statistics, and
        /// Settings passes it to the user-config utilities.
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        public SupportedProduct SupportedProduct { get; } = SupportedProduct.AutoCAD;
        public string Name { get; } = "mpSetHeight";
        public string AvailProductExternalVersion { get; } = "2019";
        public string FullClassName => string.Empty;
        public string Price { get; } = "0";
        public bool CanAddToRibbon { get; } = true;
        public string ToolTipHelpImage => string.Empty;
        public List<string> SubPluginsNames { get; } = new List<string>();
        public List<string> SubHelpImages { get; } = new List<string>();
        public List<string> SubClassNames { get; } = new List<string>();
    }
}
