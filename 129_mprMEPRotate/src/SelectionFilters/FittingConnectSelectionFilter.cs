/*
 * Selection filter that admits family instances with at least one End connector in the HVAC,
 * piping, or cable tray and conduit domain. References are never selectable.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI.Selection;
using System.Linq;

namespace mprMEPRotate.SelectionFilters
{
    public class FittingConnectSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
            => elem is FamilyInstance { MEPModel.ConnectorManager: not null } fi
               && fi.MEPModel.ConnectorManager.Connectors.OfType<Connector>().Any(c =>
                   c.Domain is Domain.DomainHvac or Domain.DomainPiping or Domain.DomainCableTrayConduit &&
                   c.ConnectorType == ConnectorType.End);

        public bool AllowReference(Reference reference, XYZ position) 
            => false;
    }
}
