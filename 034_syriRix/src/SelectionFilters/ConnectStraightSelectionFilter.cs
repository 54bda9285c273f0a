/*
 * Limits picking to straight MEP curves: insulation and lining are refused, an MEPCurve passes
 * only if its location curve is a Line, and references are never accepted.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace syriRix.SelectionFilters
{
    internal class ConnectStraightSelectionFilter : ISelectionFilter
    {
        /// <inheritdoc />
        public bool AllowElement(Element elem)
        {
            switch (elem)
            {
                case InsulationLiningBase _:
                    return false;
                // Arcs, splines and curves without a LocationCurve fall through to default.
                case MEPCurve _ when elem.Location is LocationCurve { Curve: Line }:
                    return true;
                default:
                    return false;
            }
        }

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
