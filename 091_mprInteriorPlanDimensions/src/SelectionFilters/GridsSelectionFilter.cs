namespace mprInteriorPlanDimensions.SelectionFilters
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Выбор осей
    /// </summary>
    public class GridsSelectionFilter : BaseSelectionFilter
    {
        private readonly bool _allowCurvedGrids;

        /// <summary>
        /// Initializes a new instance of the <see cref="GridsSelectionFilter"/> class.
        /// </summary>
        /// <param name="allowCurvedGrids">Допускать дуговые оси (иначе - только прямые)</param>
        public GridsSelectionFilter(bool allowCurvedGrids)
        {
            _allowCurvedGrids = allowCurvedGrids;
        }

        /// <inheritdoc />
        protected override bool IsAllowed(Element element) =>
            element is Grid grid && (_allowCurvedGrids || grid.Curve is Line);
    }
}
