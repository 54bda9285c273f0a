/*
 * Selection filter that accepts only vertical columns, structural or architectural, both for
 * interactive picking and through the shared IFilter check.
 */
namespace lanvaZo.Helpers
{
    using Abstractions;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI.Selection;
    using RenbeRia.Utils;

    public class SelectionColumnFilter : IFilter, ISelectionFilter
    {
        public bool AllowElement(Element elem) => IsAllowableElement(elem);

        /// <summary>
        /// Returning false limits picking to whole elements, rejecting faces, edges and other
        /// sub-element references.
        /// </summary>
        public bool AllowReference(Reference reference, XYZ position) => false;

        public bool IsAllowableElement(Element elem)
        {
            if (elem is not FamilyInstance fi)
                return false;

            if (! (fi.Is(BuiltInCategory.OST_StructuralColumns)
                   || fi.Is(BuiltInCategory.OST_Columns)))
                return false;

            return !fi.IsSlantedColumn;
        }
    }
}
