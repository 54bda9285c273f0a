/*
 * Decides what can be picked when linking air terminals to ducts: either a duct terminal family
 * instance with exactly one unused connector of a valid shape pointing vertically, or a
 * non-placeholder duct in a mechanical system whose duct type has a valid shape. Match is static,
 * so the same test can be run outside interactive picking. References are never accepted.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI.Selection;
using RenbeRia.Utils;

namespace syriRix.SelectionFilters
{
    internal class DiffuserToDuctConnectSelectionFilter : ISelectionFilter
    {
        /// <inheritdoc />
        public bool AllowElement(Element elem) => Match(elem);

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position) => false;

        public static bool Match(Element element)
        {
            // Elements with no category are refused before either test runs.
            return element.Category != null && (AllowedFamily(element) || AllowedDuct(element));
        }

        private static bool AllowedFamily(Element element)
        {
            return element is FamilyInstance fi
                   && fi.Is(BuiltInCategory.OST_DuctTerminal)
                   && fi.MEPModel != null
                   && !fi.MEPModel.ConnectorManager.UnusedConnectors.IsEmpty
                   && SingleAllowedConnector(fi);
        }

        /// <summary>Разрешен воздуховод в системе воздуховодов с заданной формой сечения
        /// (не являющийся заполнителем)</summary>
        private static bool AllowedDuct(Element element)
        {
            return element is Duct duct
                   && duct.MEPSystem is MechanicalSystem
                   && element.Location is LocationCurve
                   && !duct.IsPlaceholder
                   && duct.DuctType.Shape != ConnectorProfileType.Invalid;
        }

        private static bool SingleAllowedConnector(FamilyInstance familyInstance)
        {
            // Every unused connector is collected, so a terminal with two open connectors fails
            // even if one of them would qualify.
            var connectors = familyInstance.MEPModel.ConnectorManager.UnusedConnectors.OfType<Connector>().ToList();
            // The connector's Z axis must be parallel to the global Z axis.
            return connectors.Count == 1 &&
                   connectors.First() is { Shape: not ConnectorProfileType.Invalid } connector
                   && connector.CoordinateSystem.BasisZ.IsParallelTo(XYZ.BasisZ);
        }
    }
}
