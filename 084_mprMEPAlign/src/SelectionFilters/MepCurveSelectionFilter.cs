using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace mprMEPAlign.SelectionFilters
{
    /// <summary>
    /// Allows straight MEP curves (ducts, pipes, cable trays, conduits); references are never allowed.
    /// </summary>
    public class MepCurveSelectionFilter : ISelectionFilter
    {
        /// <summary>
        /// Only curves with at least one free end (a run can be continued from it)
        /// </summary>
        public bool FreeConnectors { get; set; }

        public bool AllowElement(Element elem)
        {
            if (elem is not MEPCurve mepCurve || elem is InsulationLiningBase || elem.Location is not LocationCurve { Curve: Line })
                return false;
            return !FreeConnectors || mepCurve.ConnectorManager.Connectors.OfType<Connector>()
                .Any(c => c.ConnectorType == ConnectorType.End && !c.IsConnected);
        }

        public bool AllowReference(Reference reference, XYZ position) => false;
    }
}
