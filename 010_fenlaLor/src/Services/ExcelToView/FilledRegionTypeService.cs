namespace fenlaLor.Services.ExcelToView
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Model.ExcelToView;

    /// <summary>
    /// Типы цветовых областей для заливки ячеек Excel: сплошная заливка цветом фона ячейки, тип с именем по цвету
    /// (создаётся копированием первого типа, если его нет)
    /// </summary>
    public class FilledRegionTypeService
    {
        private readonly Document _doc;
        private readonly Dictionary<string, FilledRegionType> _types;
        private ElementId _solidFillPatternId;

        /// <summary>
        /// Initializes a new instance of the <see cref="FilledRegionTypeService"/> class.
        /// </summary>
        /// <param name="doc">Документ</param>
        public FilledRegionTypeService(Document doc)
        {
            _doc = doc;
            _types = new FilteredElementCollector(doc)
                .OfClass(typeof(FilledRegionType))
                .Cast<FilledRegionType>()
                .GroupBy(t => t.Name)
                .ToDictionary(g => g.Key, g => g.First());
        }

        /// <summary>
        /// Тип цветовой области для заливки ячейки
        /// </summary>
        /// <param name="xCell">Ячейка</param>
        public FilledRegionType GetSuitableType(XCell xCell)
        {
            var color = xCell.Fill.BackgroundColor;
            var name = $"Fill {color.R}-{color.G}-{color.B}";
            if (_types.TryGetValue(name, out var type))
                return type;

            type = (FilledRegionType)_types.Values.First().Duplicate(name);
            type.ForegroundPatternId = GetSolidFillPatternId();
            type.ForegroundPatternColor = new Color(color.R, color.G, color.B);
            _types[name] = type;
            return type;
        }

        private ElementId GetSolidFillPatternId()
        {
            if (_solidFillPatternId != null)
                return _solidFillPatternId;
            _solidFillPatternId = new FilteredElementCollector(_doc)
                                      .OfClass(typeof(FillPatternElement))
                                      .Cast<FillPatternElement>()
                                      .FirstOrDefault(p => p.GetFillPattern().IsSolidFill)?.Id
                                  ?? FillPatternElement.Create(_doc, new FillPattern { Name = "Solid fill" }).Id;
            return _solidFillPatternId;
        }
    }
}
