/*
 * Selection filter for MEP curves or family instances that carry connectors; the curve check is
 * delegated to a MepCurveSelectionFilter.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace mprMEPAlign.SelectionFilters
{
    /// <summary>
    /// Allows straight MEP curves and MEP families with connectors (fittings, accessories, equipment).
    /// </summary>
    public class FittingOrMepCurveSelectionFilter : ISelectionFilter
    {
        private readonly MepCurveSelectionFilter _mepCurveSelectionFilter = new MepCurveSelectionFilter();

        public bool AllowElement(Element elem)
        {
            // A family instance with a connector manager is decided here alone: zero connectors
            // rejects it without consulting the curve filter, while instances lacking MEPModel or
            // ConnectorManager fall through to it.
            if (elem is FamilyInstance { MEPModel.ConnectorManager: not null } familyInstance)
                return familyInstance.MEPModel.ConnectorManager.Connectors.Size > 0;
            return _mepCurveSelectionFilter.AllowElement(elem);
        }

        public bool AllowReference(Reference reference, XYZ position) => false;
    }
}
