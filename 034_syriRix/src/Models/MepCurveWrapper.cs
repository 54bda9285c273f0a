/*
 * Wraps an MEPCurve, caching its ids and its location curve's endpoints. SetCurve writes a new
 * curve to the element and refreshes those cached endpoints, and StretchToPoint and MatchEndPoint
 * rely on them. The connector queries build fresh ConnectorWrapper snapshots on each call instead
 * of caching them.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;

namespace syriRix.Models
{
    internal class MepCurveWrapper : IMEPElement
    {
        public MepCurveWrapper(MEPCurve mepCurve)
        {
            Element = mepCurve;
            MepCurve = mepCurve;
            Id = mepCurve.Id;
            TypeId = mepCurve.GetTypeId();
            // Null when the curve belongs to no MEP system.
            SystemTypeId = mepCurve.MEPSystem?.GetTypeId();
            LevelId = mepCurve.LevelId;
            // The cast throws if the element's location is not a LocationCurve.
            LocationCurve = ((LocationCurve)mepCurve.Location).Curve;
            StartPoint = LocationCurve.GetEndPoint(0);
            EndPoint = LocationCurve.GetEndPoint(1);
        }

        public Element Element { get; }

        public MEPCurve MepCurve { get; }

        public ElementId Id { get; }

        public ElementId TypeId { get; }

        public ElementId SystemTypeId { get; }

        public ElementId LevelId { get; }

        public Curve LocationCurve { get; private set; }

        public XYZ StartPoint { get; private set; }

        public XYZ EndPoint { get; private set; }

        /// <summary>
        /// Changes to the element's curve must go through this method, or the cached StartPoint and
        /// EndPoint go stale. As with any Revit model edit, it needs an open transaction.
        /// </summary>
        public void SetCurve(Curve curve)
        {
            ((LocationCurve)MepCurve.Location).Curve = curve;
            LocationCurve = curve;
            StartPoint = LocationCurve.GetEndPoint(0);
            EndPoint = LocationCurve.GetEndPoint(1);
        }

        public void StretchToPoint(XYZ point)
        {
            // Only straight curves can be stretched.
            if (!(LocationCurve is Line { } locationLine)) throw new System.ArgumentOutOfRangeException(nameof(LocationCurve), "Location curve of MEOCurve is not a line");
            // The endpoint farther from the point is kept and the nearer one is replaced. For a
            // line from (0,0,0) to (10,0,0), the point (12,0,0) is 12 from the start and 2 from
            // the end, giving (0,0,0) to (12,0,0). The point (-3,0,0) gives (-3,0,0) to (10,0,0).
            SetCurve(locationLine.GetEndPoint(0).DistanceTo(point) > locationLine.GetEndPoint(1).DistanceTo(point)
                ? Line.CreateBound(locationLine.GetEndPoint(0), point)
                : Line.CreateBound(point, locationLine.GetEndPoint(1)));
        }

        /// <summary>
        /// The tolerance of 0.0001 is in Revit internal length units.
        /// </summary>
        public bool MatchEndPoint(XYZ point) => StartPoint.DistanceTo(point) <= 0.0001 || EndPoint.DistanceTo(point) <= 0.0001;

        public IEnumerable<ConnectorWrapper> GetUnusedConnectors()
        {
            // Lazily enumerated, so each enumeration reads the connector manager again and creates
            // new wrappers.
            return MepCurve.ConnectorManager.UnusedConnectors.OfType<Connector>().Select(c => new ConnectorWrapper(c));
        }

        public IEnumerable<ConnectorWrapper> GetUsedConnectors()
        {
            // Only end connectors that are connected and not electrical count as used.
            return MepCurve.ConnectorManager.Connectors.OfType<Connector>()
                .Where(c => c.ConnectorType == ConnectorType.End && c.Domain != Domain.DomainElectrical && c.IsConnected)
                .Select(c => new ConnectorWrapper(c));
        }

        public ConnectorWrapper GetFurtherConnector(XYZ point)
        {
            ConnectorWrapper result = null;
            // NaN marks that no connector has been seen yet. The result is the connector with the
            // largest distance, ties keep the first one, and null is returned when there are no
            // connectors. Connected and unconnected connectors are both considered.
            var distance = double.NaN;
            foreach (var connector in MepCurve.ConnectorManager.Connectors.OfType<Connector>().Select(c => new ConnectorWrapper(c)))
            {
                var d = connector.Origin.DistanceTo(point);
                if (double.IsNaN(distance) || d > distance)
                {
                    result = connector;
                    distance = d;
                }
            }

            return result;
        }
    }
}
