/*
 * Selection filter that accepts only elements RouteService treats as route segments, and accepts
 * no references.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using mprNumbering.Services;

namespace mprNumbering
{
    /// <summary>
    /// Фильтр выбора первого отрезка трассы
    /// </summary>
    public class RouteStartSelectionFilter : ISelectionFilter
    {
        /// <inheritdoc />
        public bool AllowElement(Element elem)
        {
            // The null check keeps RouteService from ever receiving a null element.
            return elem != null && RouteService.IsRouteElement(elem);
        }

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position) => false;
    }
}
