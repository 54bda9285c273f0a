using System.Collections.Generic;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;

namespace mpSlope
{
    /// <inheritdoc />
    /// <summary>
    /// Класс расширения
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin
    {
        private static ModPlusConnector _instance;

        /// <summary>
        /// Lazily created single instance, passed to the statistics call at command start.
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <summary>
        /// Поддерживаемый продукт
        /// </summary>
        public SupportedProduct SupportedProduct => SupportedProduct.AutoCAD;

        /// <summary>
        /// Имя библиотеки расширения
        /// </summary>
        public string Name => "mpSlope";

        /// <summary>
        /// Цена расширения для неактивной лицензии
        /// </summary>
        public string Price => "1";

        /// <summary>
        /// Версия САПР, для которой доступно расширение
        /// </summary>
        public string AvailProductExternalVersion => "2025";

        /// <summary>
        /// Required for tooltip-help
        /// </summary>
        public string FullClassName => string.Empty;

        /// <summary>
        /// Добавление плагина на ленточную панель
        /// </summary>
        public bool CanAddToRibbon => true;

        /// <summary>
        /// Empty strings and empty lists mean this plugin has no tooltip image and no sub-plugins.
        /// </summary>
        public string ToolTipHelpImage => string.Empty;

        #region SubPlugins

        /// <summary>
        /// Здесь указываем имена подключаемых плагинов
        /// </summary>
        public List<string> SubPluginsNames => new List<string>();

        /// <summary>
        /// A new list is returned on every read, so changes made by a caller are not kept.
        /// </summary>
        public List<string> SubHelpImages => new List<string>();

        public List<string> SubClassNames => new List<string>();

        #endregion
    }
}
