using System.Collections.Generic;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;

namespace mpTotals
{
    /// <summary>
    /// Плагин ModPlus для <see cref="mpTotals"/>
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin
    {
        /// <summary>
        /// Created lazily on first access to Instance; every later call returns the same object.
        /// </summary>
        private static ModPlusConnector _instance;

        /// <summary>
        /// Экземпляр плагина
        /// </summary>
        public static ModPlusConnector Instance => _instance ?? (_instance = new ModPlusConnector());

        /// <summary>
        /// Поддерживаемый продукт
        /// </summary>
        public SupportedProduct SupportedProduct => SupportedProduct.AutoCAD;

        /// <summary>
        /// Системное имя (латиницей)
        /// </summary>
        public string Name => "mpTotals";

        /// <summary>
        /// Версия продукта
        /// </summary>
        public string AvailProductExternalVersion => "2024";

        /// <summary>
        /// Полное имя класса вызываемой команды
        /// </summary>
        public string FullClassName => string.Empty;

        /// <summary>
        /// Цена
        /// </summary>
        public string Price => "1";

        /// <summary>
        /// Можно ли добавить кнопку на панель ModPlus
        /// </summary>
        public bool CanAddToRibbon => true;

        /// <summary>
        /// Изображение для подсказки
        /// </summary>
        public string ToolTipHelpImage => string.Empty;

        /// <summary>
        /// Имена вложенных плагинов
        /// </summary>
        public List<string> SubPluginsNames => new List<string>();

        /// <summary>
        /// Изображения для подсказок вложенных плагинов
        /// </summary>
        public List<string> SubHelpImages => new List<string>();

        /// <summary>
        /// Имена классов вызываемых команд вложенных плагинов
        /// </summary>
        public List<string> SubClassNames => new List<string>();
    }
}
