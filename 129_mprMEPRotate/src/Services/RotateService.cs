using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using ModPlusAPI;
using mprMEPRotate.SelectionFilters;
using RenbeRia.Utils;
using System.Collections.Generic;
using System.Linq;

namespace mprMEPRotate.Services
{
    /// <summary>
    /// Rotates a fitting about the axis of the connection by which it is joined to the network, alone or with the
    /// elements connected to its other ends.
    /// </summary>
    public class RotateService : BaseMepRotateService
    {
        private readonly FamilyInstance _fitting;
        private readonly Connector _axisConnector;

        /// <summary>
        /// The fitting selected before the command, else picked; its first connected end gives the axis.
        /// </summary>
        public RotateService()
        {
            var filter = new FittingConnectSelectionFilter();
            var selected = UiDocument.Selection.GetElementIds().Select(Document.GetElement).ToList();
            _fitting = (FamilyInstance)(selected.Count == 1 && filter.AllowElement(selected[0])
                ? selected[0]
                : Document.GetElement(UiDocument.Selection.PickObject(ObjectType.Element, filter, Language.GetItem("t1"))));

            var ends = _fitting.MEPModel.ConnectorManager.Connectors.OfType<Connector>()
                .Where(c => c.ConnectorType == ConnectorType.End)
                .ToList();
            _axisConnector = ends.FirstOrDefault(c => c.IsConnected) ?? ends.First();
            HaslongitudinalConnection = ends.Any(c => c != _axisConnector && c.IsConnected &&
                                                      c.CoordinateSystem.BasisZ.IsParallelTo(_axisConnector.CoordinateSystem.BasisZ));
        }

        /// <summary>
        /// The fitting is also connected on the far end of the axis (along the axis, as the run of a tee)
        /// </summary>
        public bool HaslongitudinalConnection { get; }

        /// <summary>
        /// Rotate by the angle (degrees) about the axis connection
        /// </summary>
        /// <param name="angle">Angle, degrees</param>
        /// <param name="isClockwise">Clockwise looking along the connector from the network</param>
        /// <param name="isRotateAllConnectedElements">With the elements connected to the other ends</param>
        /// <param name="isRotateConnectedlongitudinalElements">With the elements connected along the axis</param>
        public void RotateElements(double angle, bool isClockwise, bool isRotateAllConnectedElements, bool isRotateConnectedlongitudinalElements)
        {
            var origin = _axisConnector.Origin;
            var axis = Line.CreateBound(origin, origin + _axisConnector.CoordinateSystem.BasisZ);
            var radians = angle.DegreeToRadian() * (isClockwise ? -1 : 1);
            var ids = GetElementsToRotate(isRotateAllConnectedElements, isRotateConnectedlongitudinalElements);

            using (var t = new Transaction(Document, Language.GetItem("tr1")))
            {
                t.Start();
                ElementTransformUtils.RotateElements(Document, ids, axis, radians);
                t.Commit();
            }

            IsActiveAcceptButton = true;
        }

        private List<ElementId> GetElementsToRotate(bool isRotateAllConnectedElements, bool isRotateConnectedlongitudinalElements)
        {
            var ids = new List<ElementId> { _fitting.Id };
            if (!isRotateAllConnectedElements)
                return ids;

            // the network is walked from the other ends of the fitting, never back through the axis connection
            var visited = new HashSet<ElementId>(_axisConnector.AllRefs.OfType<Connector>().Select(c => c.Owner.Id)) { _fitting.Id };
            var axisDirection = _axisConnector.CoordinateSystem.BasisZ;
            var stack = new Stack<Element>();
            foreach (var connector in _fitting.MEPModel.ConnectorManager.Connectors.OfType<Connector>()
                         .Where(c => c != _axisConnector && c.ConnectorType == ConnectorType.End))
            {
                if (!isRotateConnectedlongitudinalElements && connector.CoordinateSystem.BasisZ.IsParallelTo(axisDirection))
                    continue;
                foreach (var next in connector.AllRefs.OfType<Connector>().Where(c => c.ConnectorType != ConnectorType.Reference))
                    stack.Push(next.Owner);
            }

            while (stack.Count > 0)
            {
                var element = stack.Pop();
                if (!visited.Add(element.Id))
                    continue;
                ids.Add(element.Id);
                foreach (var next in GetConnectors(element).SelectMany(c => c.AllRefs.OfType<Connector>())
                             .Where(c => c.ConnectorType != ConnectorType.Reference))
                    stack.Push(next.Owner);
            }

            return ids;
        }

        private static IEnumerable<Connector> GetConnectors(Element element) => element switch
        {
            MEPCurve mepCurve => mepCurve.ConnectorManager.Connectors.OfType<Connector>(),
            FamilyInstance { MEPModel.ConnectorManager: not null } familyInstance =>
                familyInstance.MEPModel.ConnectorManager.Connectors.OfType<Connector>(),
            _ => Enumerable.Empty<Connector>(),
        };
    }
}
