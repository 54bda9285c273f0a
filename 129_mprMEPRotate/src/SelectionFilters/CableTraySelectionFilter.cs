/*
 * Selection filter that admits only cable trays and never allows picking references such as faces
 * or edges.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI.Selection;

namespace mprMEPRotate.SelectionFilters
{
    public class CableTraySelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem) 
            => elem is CableTray;

        public bool AllowReference(Reference reference, XYZ position) 
            => false;
    }
}
