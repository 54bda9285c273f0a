/*
 * Accepts any MEP curve, or any family instance whose MEP model exposes a connector set, and
 * rejects insulation, lining and all references.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace syriRix.SelectionFilters
{
    /// <summary>Фильтр выбора для соединения фитингом</summary>
    internal class FittingConnectSelectionFilter : ISelectionFilter
    {
        /// <inheritdoc />
        public bool AllowElement(Element elem)
        {
            switch (elem)
            {
                case InsulationLiningBase _:
                    return false;
                case MEPCurve _:
                // If MEPModel or its Connectors is null, the pattern fails and the element falls
                // to default.
                case FamilyInstance { MEPModel.ConnectorManager.Connectors: { } }:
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
