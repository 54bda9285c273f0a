using System.Collections.Generic;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;

namespace mpMultiCopy
{
    /// <summary>
    /// ModPlus plugin connector
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin
    {
        private static ModPlusConnector _instance;

        /// <summary>
        /// Returns the instance of the <see cref="ModPlusConnector"/> class
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        ///<inheritdoc/>
        public SupportedProduct SupportedProduct => SupportedProduct.AutoCAD;

        ///<inheritdoc/>
        public string Name => "mpMultiCopy";

        ///<inheritdoc/>
        public string Price => "0";

        ///<inheritdoc/>
        public string AvailProductExternalVersion => "2019";

        ///<inheritdoc/>
        public string FullClassName => string.Empty;

        ///<inheritdoc/>
        public bool CanAddToRibbon => true;

        ///<inheritdoc/>
        public string ToolTipHelpImage => string.Empty;

        ///<inheritdoc/>
        public List<string> SubPluginsNames => new List<string>();

        ///<inheritdoc/>
        public List<string> SubHelpImages => new List<string>();

        ///<inheritdoc/>
        public List<string> SubClassNames => new List<string>();
    }
}
