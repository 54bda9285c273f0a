namespace mpTableSort
{
    using System.Collections.Generic;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;

    /// <summary>
    /// The main plugin class that contains general information about the plugin and methods.
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin
    {
        /// <summary>
        /// Created lazily on first access; not guarded by a lock, which relies on AutoCAD calling
        /// plugin code from a single thread.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Instance of this class
        /// </summary>
        /// <remarks>
        /// Экземляр класса, единственный на всё приложение (паттерн Singleton)
        /// </remarks>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <inheritdoc />
        /// <summary>
        /// Supported AutoCAD Products
        /// </summary>
        public SupportedProduct SupportedProduct => SupportedProduct.AutoCAD;

        /// <inheritdoc />
        public string Name => "mpTableSort";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2017";

        /// <inheritdoc />
        public string FullClassName => string.Empty;

        /// <inheritdoc />
        public string Price => "0";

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
