/*
 * Describes this plugin to the ModPlus framework: its name, target CAD product, price and ribbon
 * option, with no sub-plugins. One shared instance is passed to the licensing, settings and title
 * lookups.
 */
using System.Collections.Generic;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;

namespace solnoriaNotes
{
    /// <summary>Connector of this plugin to the ModPlus libraries</summary>
    public class ModPlusConnector : IModPlusPlugin
    {
        private static ModPlusConnector _instance;

        /// <summary>
        /// Created on first access through ??= and reused for every later access.
        /// </summary>
        public static ModPlusConnector Instance => _instance ??= new ModPlusConnector();
        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.nanoCAD;

        /// <inheritdoc />
        public string Name => "solnoriaNotes";
        
        /// <inheritdoc />
        public string AvailProductExternalVersion => "25.0";

        /// <summary>
        /// Left empty; the remaining list properties return a new empty list on each access.
        /// </summary>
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
