using System.Text.RegularExpressions;
using System.Windows.Media;
using ModPlusAPI.Mvvm;

namespace RenbeRia.Models.Internal
{
    /// <summary>
    /// Цвет вкладки документа (фон и текст) и маски имен документов и видов, к которым он относится
    /// </summary>
    public class ColorRule : ObservableObject
    {
        private Color _color;
        private Color _textColor;

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorRule"/> class.
        /// </summary>
        /// <param name="color">Цвет фона</param>
        /// <param name="textColor">Цвет текста</param>
        public ColorRule(Color color, Color textColor)
        {
            _color = color;
            _textColor = textColor;
        }

        /// <summary>
        /// Цвет фона
        /// </summary>
        public Color Color
        {
            get => _color;
            set
            {
                _color = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Brush));
            }
        }

        /// <summary>
        /// Цвет текста
        /// </summary>
        public Color TextColor
        {
            get => _textColor;
            set
            {
                _textColor = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(TextBrush));
            }
        }

        /// <summary>
        /// Кисть фона
        /// </summary>
        public SolidColorBrush Brush => new SolidColorBrush(Color);

        /// <summary>
        /// Кисть текста
        /// </summary>
        public SolidColorBrush TextBrush => new SolidColorBrush(TextColor);

        /// <summary>
        /// Маска имени документа проекта
        /// </summary>
        public string DocumentNameMask { get; set; } = string.Empty;

        /// <summary>
        /// Маска имени вида проекта
        /// </summary>
        public string ViewNameMask { get; set; } = string.Empty;

        /// <summary>
        /// Маска имени документа семейства
        /// </summary>
        public string FamilyDocumentNameMask { get; set; } = string.Empty;

        /// <summary>
        /// Маска имени вида семейства
        /// </summary>
        public string FamilyViewNameMask { get; set; } = string.Empty;

        /// <summary>
        /// Те же цвета фона и текста
        /// </summary>
        /// <param name="other">Другое правило</param>
        public bool Match(ColorRule other) => other != null && other.Color == Color && other.TextColor == TextColor;

        /// <summary>
        /// Имя подходит под маску: "*" - любые символы, "?" - один символ; маска без них ищется в имени.
        /// Пустая маска не подходит ни к чему
        /// </summary>
        /// <param name="name">Имя</param>
        /// <param name="mask">Маска</param>
        internal static bool IsMatchMask(string name, string mask)
        {
            if (string.IsNullOrEmpty(mask) || string.IsNullOrEmpty(name))
                return false;
            if (mask.IndexOfAny(new[] { '*', '?' }) < 0)
                return name.IndexOf(mask, System.StringComparison.OrdinalIgnoreCase) >= 0;
            var pattern = "^" + Regex.Escape(mask).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(name, pattern, RegexOptions.IgnoreCase);
        }
    }
}
