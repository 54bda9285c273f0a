namespace belviRex
{
    using System.Collections.Generic;
    using Formula;
    using Models;

    /// <summary>
    /// Единый класс для хранения состояний
    /// </summary>
    internal static class Interop
    {
        static Interop()
        {
            // Eleven entries in a fixed order, with "Standard" first; the names are resource keys,
            // not colors, so code that stores a position in this list depends on that order.
            ColorizeBackgroundItems = new List<ColorizeBackgroundItem>(11)
            {
                new ColorizeBackgroundItem("Standard"),
                new ColorizeBackgroundItem("LightRedBrush"),
                new ColorizeBackgroundItem("LightGreenBrush"),
                new ColorizeBackgroundItem("LightBlueBrush"),
                new ColorizeBackgroundItem("LightYellowBrush"),
                new ColorizeBackgroundItem("LightOrangeBrush"),
                new ColorizeBackgroundItem("LightPurpleBrush"),
                new ColorizeBackgroundItem("LightBrownBrush"),
                new ColorizeBackgroundItem("LightGrayBrush"),
                new ColorizeBackgroundItem("LightTealBrush"),
                new ColorizeBackgroundItem("LightBurgundyBrush")
            };
        }

        /// <summary>
        /// Текущая конфигурация, открытая в плагине
        /// </summary>
        public static Configuration CurrentConfiguration { get; set; }

        /// <summary>
        /// Общие настройки
        /// </summary>
        public static CommonSettings CommonSettings { get; set; }

        /// <summary>
        /// Полная версия?
        /// </summary>
        public static bool IsFullVersion { get; set; }

        /// <summary>
        /// Карта имен функций для локализации
        /// </summary>
        public static List<FunctionNameMapEntry> FunctionNameMapEntries { get; set; }

        /// <summary>
        /// Список доступных цветов подсветки фона
        /// </summary>
        public static List<ColorizeBackgroundItem> ColorizeBackgroundItems { get; }
    }
}
