/*
 * Selection filter that accepts any MEPCurve element, such as ducts, pipes or trays, and no
 * references.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace mprMEPRotate.SelectionFilters
{
    internal class MepCerveSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem) 
            => elem is MEPCurve;

        public bool AllowReference(Reference reference, XYZ position) 
            => false;
    }
}
