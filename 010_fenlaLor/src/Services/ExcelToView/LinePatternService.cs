namespace fenlaLor.Services.ExcelToView
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using ClosedXML.Excel;
    using RenbeRia.Utils;

    /// <summary>
    /// Образцы линий для стилей границ ячеек Excel: сплошная линия - без образца, штриховые и точечные - образец
    /// документа с именем стиля (создаётся, если его нет)
    /// </summary>
    public class LinePatternService
    {
        private const string SolidName = "Solid";
        private readonly Document _doc;

        /// <summary>
        /// Initializes a new instance of the <see cref="LinePatternService"/> class.
        /// </summary>
        /// <param name="doc">Документ</param>
        public LinePatternService(Document doc)
        {
            _doc = doc;
        }

        /// <summary>
        /// Id образца линии для стиля границы (InvalidElementId - сплошная)
        /// </summary>
        /// <param name="borderStyle">Стиль границы</param>
        /// <param name="titleName">Имя образца (для имени стиля линий)</param>
        public ElementId GetSuitableType(XLBorderStyleValues borderStyle, out string titleName)
        {
            var segments = GetSegments(borderStyle, out titleName);
            if (segments == null)
                return ElementId.InvalidElementId;

            var patternElement = LinePatternElement.GetLinePatternElementByName(_doc, titleName);
            if (patternElement != null)
                return patternElement.Id;

            var linePattern = new LinePattern(titleName);
            linePattern.SetSegments(segments);
            return LinePatternElement.Create(_doc, linePattern).Id;
        }

        /// <summary>
        /// Сегменты образца (длины в мм) по стилю границы; null - сплошная линия
        /// </summary>
        private static IList<LinePatternSegment> GetSegments(XLBorderStyleValues borderStyle, out string titleName)
        {
            switch (borderStyle)
            {
                case XLBorderStyleValues.Dashed:
                case XLBorderStyleValues.MediumDashed:
                    titleName = "Dash";
                    return Pattern((LinePatternSegmentType.Dash, 3), (LinePatternSegmentType.Space, 1.5));
                case XLBorderStyleValues.Dotted:
                    titleName = "Dot";
                    return Pattern((LinePatternSegmentType.Dot, 0), (LinePatternSegmentType.Space, 1));
                case XLBorderStyleValues.DashDot:
                case XLBorderStyleValues.MediumDashDot:
                case XLBorderStyleValues.SlantDashDot:
                    titleName = "DashDot";
                    return Pattern((LinePatternSegmentType.Dash, 3), (LinePatternSegmentType.Space, 1), (LinePatternSegmentType.Dot, 0), (LinePatternSegmentType.Space, 1));
                case XLBorderStyleValues.DashDotDot:
                case XLBorderStyleValues.MediumDashDotDot:
                    titleName = "DashDotDot";
                    return Pattern(
                        (LinePatternSegmentType.Dash, 3),
                        (LinePatternSegmentType.Space, 1),
                        (LinePatternSegmentType.Dot, 0),
                        (LinePatternSegmentType.Space, 1),
                        (LinePatternSegmentType.Dot, 0),
                        (LinePatternSegmentType.Space, 1));
                default:
                    titleName = SolidName;
                    return null;
            }
        }

        private static IList<LinePatternSegment> Pattern(params (LinePatternSegmentType Type, double LengthMm)[] segments) =>
            segments.Select(s => new LinePatternSegment(s.Type, s.LengthMm.MmToFt())).ToList();
    }
}
