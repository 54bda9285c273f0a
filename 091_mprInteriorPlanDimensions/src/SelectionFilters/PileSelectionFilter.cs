namespace mprInteriorPlanDimensions.SelectionFilters
{
    using Autodesk.Revit.DB;
    using RenbeRia.Utils;

    /// <summary>
    /// Выбор свай (экземпляров семейств фундаментов)
    /// </summary>
    public class PileSelectionFilter : BaseSelectionFilter
    {
        /// <inheritdoc />
        protected override bool IsAllowed(Element element) =>
            element is FamilyInstance && element.Category.Is(BuiltInCategory.OST_StructuralFoundation);
    }
}
