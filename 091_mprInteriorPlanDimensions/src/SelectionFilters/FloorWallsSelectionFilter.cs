namespace mprInteriorPlanDimensions.SelectionFilters
{
    using Autodesk.Revit.DB;
    using RenbeRia.Utils;

    /// <summary>
    /// Выбор прямых стен (и их проемов - дверей и окон)
    /// </summary>
    public class FloorWallsSelectionFilter : BaseSelectionFilter
    {
        private readonly bool _allowOpenings;
        private readonly bool _useViewRange;
        private readonly double _cutPlaneHeight;

        /// <summary>
        /// Initializes a new instance of the <see cref="FloorWallsSelectionFilter"/> class.
        /// </summary>
        /// <param name="allowOpenings">Допускать двери и окна</param>
        /// <param name="useViewRange">Только стены, которые пересекает секущая плоскость вида</param>
        /// <param name="cutPlaneHeight">Отметка секущей плоскости вида</param>
        public FloorWallsSelectionFilter(bool allowOpenings, bool useViewRange, double cutPlaneHeight)
        {
            _allowOpenings = allowOpenings;
            _useViewRange = useViewRange;
            _cutPlaneHeight = cutPlaneHeight;
        }

        /// <inheritdoc />
        protected override bool IsAllowed(Element element)
        {
            if (element is Wall wall && wall.Location is LocationCurve { Curve: Line })
            {
                if (!_useViewRange)
                    return true;
                var box = wall.get_BoundingBox(null);
                return box == null || (box.Min.Z <= _cutPlaneHeight && box.Max.Z >= _cutPlaneHeight);
            }

            return _allowOpenings && element is FamilyInstance &&
                   (element.Category.Is(BuiltInCategory.OST_Doors) || element.Category.Is(BuiltInCategory.OST_Windows));
        }
    }
}
