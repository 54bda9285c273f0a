/*
 * Lets the user pick only elements that RouteService.IsRouteElement accepts. A null element is
 * rejected before that call, and every reference is refused.
 */
namespace mprNumbering
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI.Selection;
    using mprNumbering.Services;

    /// <inheritdoc />
    public class RouteStartSelectionFilter : ISelectionFilter
    {
        /// <inheritdoc />
        public bool AllowElement(Element elem)
        {
            return elem is not null && RouteService.IsRouteElement(elem);
        }

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
