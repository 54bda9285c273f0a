/*
 * Picking filter that accepts only model curves and detail curves as whole elements and refuses
 * every reference, so sub-element geometry can never be picked.
 */
namespace mprNumbering
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI.Selection;

    /// <inheritdoc />
    public class CurveSelectionFilter : ISelectionFilter
    {
        /// <inheritdoc />
        public bool AllowElement(Element elem)
        {
            if (elem is ModelCurve || elem is DetailCurve)
                return true;
            return false;
        }

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
