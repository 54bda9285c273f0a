using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System.Linq;

namespace mprMEPRotate.SelectionFilters
{
    /// <summary>
    /// Allows only elements that can start a chain: something connected to turn with, and a free
    /// end to point.
    /// </summary>
    public class FittingOrMepCurveSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            switch (elem)
            {
                // Only elements that have a connection and a free end
                case FamilyInstance { MEPModel: { ConnectorManager: not null } } fi:
                    return fi.MEPModel.ConnectorManager.Connectors.OfType<Connector>().Count(c => c.IsConnected) != 0 // There must be at least one connected
                           && fi.MEPModel.ConnectorManager.Connectors.OfType<Connector>().Count(c => !c.IsConnected) != 0; // There must be at least one free end

                // A pipe or duct must be connected at exactly one end, so the walk has a single
                // way to go.
                case MEPCurve mepCurve:
                    return mepCurve.ConnectorManager.Connectors.OfType<Connector>().Count(c => c.IsConnected) == 1 // There must be exactly one connected
                           && mepCurve.ConnectorManager.Connectors.OfType<Connector>().Count(c => !c.IsConnected) == 1; // There must be exactly one free end
            }

            return false;
        }

        public bool AllowReference(Reference reference, XYZ position) => false;
    }
}
