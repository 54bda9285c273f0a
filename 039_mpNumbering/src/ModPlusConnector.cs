namespace mpNumbering
{
    using System.Collections.Generic;
    using ModPlusAPI.Enums;

    /// <summary>
    /// Класс для взаимодействия API ModPlus
    /// </summary>
    public class ModPlusConnector : ModPlusAPI.Abstractions.IModPlusPlugin
    {
        /// <summary>
        /// Built lazily on first use of Instance and shared from then on.
        /// </summary>
        private static ModPlusConnector? _instance;

        /// <summary>
        /// Экземпляр класса <see cref="ModPlusConnector"/>
        /// </summary>
        public static ModPlusConnector Instance => _instance ??= new ModPlusConnector();

        /// <inheritdoc/>
        public SupportedProduct SupportedProduct => SupportedProduct.AutoCAD;

        /// <inheritdoc/>
        public string Name => "mpNumbering";

        /// <summary>Выпущенная версия плагина </summary>
        public string AvailProductExternalVersion => "2026";
        
        /// <inheritdoc />
        public string FullClassName => string.Empty;

        /// <inheritdoc />
        public string Price => "1";

        /// <inheritdoc />
        public bool CanAddToRibbon => true;

        /// <inheritdoc />
        public string ToolTipHelpImage => string.Empty;

        /// <inheritdoc/>
        public List<string> SubPluginsNames => new List<string>();

        /// <inheritdoc/>
        public List<string> SubHelpImages => new List<string>();

        /// <inheritdoc/>
        public List<string> SubClassNames => new List<string>();
        
    }
}
