namespace mprInteriorPlanDimensions.SelectionFilters
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Выбор перекрытий
    /// </summary>
    public class FloorsSelectionFilter : BaseSelectionFilter
    {
        /// <inheritdoc />
        protected override bool IsAllowed(Element element) => element is Floor;
    }
}
