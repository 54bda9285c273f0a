using Teigha.DatabaseServices;

namespace peldeNia.Models
{
    /// <summary>
    /// TextStyleData
    /// </summary>
    public class TextStyleData
    {
        /// <summary>
        /// Имя текстового стиля
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Имя дополнительного файла шрифта
        /// </summary>
        public string BigFontFileName { get; set; }

        /// <summary>
        /// Имя файла шрифта
        /// </summary>
        public string FileName { get; set; }
        
        /// <summary>
        /// Устанавливается в значение True, если указанное свойство представляет собой шрифт.
        /// </summary>
        public bool IsShapeFile { get; set; }

        /// <summary>
        /// Устанавливается в значение True для вертикального текста
        /// </summary>
        public bool IsVertical { get; set; }

        /// <summary>
        /// 1 бит, равный 1 для прямого текста; 4-й бит равен 1 для текста с обратным порядком/>
        /// </summary>
        public byte FlagBits { get; set; }

        /// <summary>
        /// Значение угла наклона (В радианах)
        /// </summary>
        public double ObliquingAngle { get; set; }

        /// <summary>
        /// Предыдущая высота текста используемого шрифта
        /// </summary>
        public double PriorSize { get; set; }

        /// <summary>
        /// Высота текста для текстового стиля
        /// </summary>
        public double TextSize { get; set; }

        /// <summary>
        /// X-масштаб текста
        /// </summary>
        public double XScale { get; set; }

        /// <summary>
        /// Аннотативность
        /// </summary>
        public AnnotativeStates Annotative { get; set; }

        /// <summary>
        /// HasSaveVersionOverride
        /// </summary>
        public bool HasSaveVersionOverride { get; set; }

        /// <summary>
        /// PaperOrientation
        /// </summary>
        public bool PaperOrientation { get; set; }
        
        /// <summary>
        /// Имя шрифта
        /// </summary>
        public string FontTypeFace { get; set; }

        /// <summary>
        /// Шрифт жирный?
        /// </summary>
        public bool FontBold { get; set; }

        /// <summary>
        /// Шрифт курсив?
        /// </summary>
        public bool FontItalic { get; set; }

        /// <summary>
        /// Character Set Value
        /// </summary>
        public int FontCharacterSet { get; set; }

        /// <summary>
        /// Pitch and Family
        /// </summary>
        public int FontPitchAndFamily { get; set; }
    }
}
