namespace mpSheetNumbers
{
    using System.Collections.Generic;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;

    /// <summary>
    /// Класс, содержащий информацию о самом плагине
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin
    {
        /// <summary>
        /// Поддерживаемый продукт
        /// </summary>
        public SupportedProduct SupportedProduct => SupportedProduct.AutoCAD;

        /// <summary>
        /// Имя плагина
        /// </summary>
        public string Name => "mpSheetNumbers";

        /// <summary>
        /// Доступная версия продукта
        /// </summary>
        public string AvailProductExternalVersion => "2026";

        /// <summary>
        /// Полное имя класса
        /// </summary>
        public string FullClassName => string.Empty;

        /// <summary>
        /// Цена плагина.
        /// Используется при проверке обновления,
        /// когда цена на новую версию выше чем на текущую, то обновление не загружается
        /// </summary>
        public string Price => "1";

        /// <summary>
        /// Можно ли добавить на ленту
        /// </summary>
        public bool CanAddToRibbon => true;

        /// <summary>
        /// Полный путь к файлу изображения (.png 96х96), который будет показан во всплывающей подсказки
        /// </summary>
        public string ToolTipHelpImage => "mpSheetNumbersToolTip.png";

        /// <summary>
        /// Дополнительные плагины
        /// </summary>
        public List<string> SubPluginsNames => new List<string>();

        /// <summary>
        /// Полный путь к файлу изображений (.png 96х96), который будет показан во
        /// всплывающей подсказки к дополнительному плагину
        /// </summary>
        public List<string> SubHelpImages => new List<string>();

        /// <summary>
        /// Полные имена классов кнопок из разных dll, но создающих одну команду
        /// </summary>
        public List<string> SubClassNames => new List<string>();
    }
}
