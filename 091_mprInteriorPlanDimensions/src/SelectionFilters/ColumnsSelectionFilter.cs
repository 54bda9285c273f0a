namespace mprInteriorPlanDimensions.SelectionFilters
{
    using Autodesk.Revit.DB;
    using RenbeRia.Utils;

    /// <summary>
    /// Выбор колонн (архитектурных и несущих)
    /// </summary>
    public class ColumnsSelectionFilter : BaseSelectionFilter
    {
        /// <inheritdoc />
        protected override bool IsAllowed(Element element) =>
            element is FamilyInstance &&
            (element.Category.Is(BuiltInCategory.OST_Columns) || element.Category.Is(BuiltInCategory.OST_StructuralColumns));
    }
}
