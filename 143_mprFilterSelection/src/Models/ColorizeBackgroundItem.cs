using System.Windows.Media;

namespace mprFilterSelection.Models
{
    /// <summary>
    /// Работа с объектом фоном для раскраски строки в режиме выбора
    /// </summary>
    public class ColorizeBackgroundItem
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ColorizeBackgroundItem"/>
        /// </summary>
        public ColorizeBackgroundItem(string brushName) 
        {
            BrushName = brushName;
        }

        /// <summary>
        /// Наименование кисти в ресурсах 
        /// </summary>
        public string BrushName { get; }

        /// <summary>
        /// Показываемое в UI название цвета
        /// </summary>
        public string DisplayName => GetDisplayName(BrushName);

        /// <summary>
        /// Кисть
        /// </summary>
        public SolidColorBrush? Background => Interop.GetBrush(BrushName);

        /// <summary>
        /// Получить показываемое в UI название цвета
        /// </summary>
        public static string GetDisplayName(string brushName)
        {
            // Strips the Light and Brush parts of the name; for example, LightRedBrush becomes
            // Red, while Standard is left unchanged.
            return string.IsNullOrEmpty(brushName)
                ? string.Empty
                : brushName.Replace("Light", string.Empty).Replace("Brush", string.Empty);
        }
    }
}
