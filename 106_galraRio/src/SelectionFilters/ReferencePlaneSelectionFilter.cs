/*
 * Admits any reference plane during interactive selection, whatever its orientation, and nothing
 * else.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace galraRio.SelectionFilters
{
    public class ReferencePlaneSelectionFilter : ISelectionFilter
    {
        /// <inheritdoc />
        public bool AllowElement(Element elem)
        {
            if (elem is ReferencePlane)
                return true;

            return false;
        }

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position)
        {
            // Only whole elements pass, never references to their faces or edges.
            return false;
        }
    }
}
