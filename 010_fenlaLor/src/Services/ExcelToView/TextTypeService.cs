namespace fenlaLor.Services.ExcelToView
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Model.ExcelToView;

    /// <summary>
    /// Типы текста для ячеек Excel: тип документа с именем по шрифту, высоте и начертанию текста ячейки
    /// (создаётся копированием первого типа текста, если его нет)
    /// </summary>
    public class TextTypeService
    {
        private readonly Document _doc;
        private readonly Dictionary<string, TextNoteType> _types;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextTypeService"/> class.
        /// </summary>
        /// <param name="doc">Документ</param>
        public TextTypeService(Document doc)
        {
            _doc = doc;
            _types = new FilteredElementCollector(doc)
                .OfClass(typeof(TextNoteType))
                .Cast<TextNoteType>()
                .GroupBy(t => t.Name)
                .ToDictionary(g => g.Key, g => g.First());
        }

        /// <summary>
        /// Тип текста для текста ячейки
        /// </summary>
        /// <param name="xCell">Ячейка</param>
        public TextNoteType GetSuitableType(XCell xCell)
        {
            var font = xCell.Text.XFont;
            var height = xCell.Text.GetTextHeightInFeet(out var heightInMm);
            var name = $"{font.Name} {heightInMm.ToString(CultureInfo.InvariantCulture)}" +
                       (font.Bold ? " B" : string.Empty) +
                       (font.Italic ? " I" : string.Empty) +
                       (font.Underline ? " U" : string.Empty) +
                       $" {font.Color.R}-{font.Color.G}-{font.Color.B}";
            if (_types.TryGetValue(name, out var textNoteType))
                return textNoteType;

            textNoteType = (TextNoteType)_types.Values.First().Duplicate(name);
            textNoteType.get_Parameter(BuiltInParameter.TEXT_FONT)?.Set(font.Name);
            textNoteType.get_Parameter(BuiltInParameter.TEXT_SIZE)?.Set(height);
            textNoteType.get_Parameter(BuiltInParameter.TEXT_STYLE_BOLD)?.Set(font.Bold ? 1 : 0);
            textNoteType.get_Parameter(BuiltInParameter.TEXT_STYLE_ITALIC)?.Set(font.Italic ? 1 : 0);
            textNoteType.get_Parameter(BuiltInParameter.TEXT_STYLE_UNDERLINE)?.Set(font.Underline ? 1 : 0);
            textNoteType.get_Parameter(BuiltInParameter.LINE_COLOR)?.Set(font.Color.R + (font.Color.G << 8) + (font.Color.B << 16));

            // прозрачный фон: текст не закрывает заливку и линии ячеек
            textNoteType.get_Parameter(BuiltInParameter.TEXT_BACKGROUND)?.Set(1);
            _types[name] = textNoteType;
            return textNoteType;
        }
    }
}
