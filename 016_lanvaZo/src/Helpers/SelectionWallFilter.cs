/*
 * Accepts only walls whose base-is-curtain parameter reads 1, meaning curtain walls; basic walls
 * and all other elements are rejected.
 */
namespace lanvaZo.Helpers
{
    using Abstractions;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI.Selection;

    public class SelectionWallFilter : IFilter, ISelectionFilter
    {
        public bool AllowElement(Element elem) => IsAllowableElement(elem);

        public bool AllowReference(Reference reference, XYZ position) => false;

        public bool IsAllowableElement(Element elem) =>
            elem is Wall wall && wall.get_Parameter(BuiltInParameter.WALL_BASE_IS_CURTAIN).AsInteger() == 1;
    }
}
