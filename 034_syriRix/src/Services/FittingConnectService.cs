using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI.Enums;
using RenbeRia.Utils;
using syriRix.Models;
using syriRix.Utils;

namespace syriRix.Services
{
    /// <summary>
    /// Connects two MEP elements at their nearest free connectors: two curves meet at the crossing of their
    /// axes with an elbow; a curve runs to the connector of a family instance and is joined to it.
    /// </summary>
    internal class FittingConnectService : BaseConnectService
    {
        private readonly IMEPElement _first;
        private readonly IMEPElement _second;

        public FittingConnectService(Element first, Element second)
        {
            _first = Wrap(first);
            _second = Wrap(second);
        }

        public override void Connect(Abstractions.ISettings settings)
        {
            // The pair of free connectors, one of each element, that lie nearest to each other
            var pair = _first.GetUnusedConnectors()
                .SelectMany(f => _second.GetUnusedConnectors().Select(s => (First: f, Second: s)))
                .OrderBy(p => p.First.DistanceTo(p.Second))
                .FirstOrDefault();
            if (pair.First == null)
            {
                ResultService.Add("The elements have no free connectors", ResultItemType.Error);
                return;
            }

            using (var t = new Transaction(Document, "Fitting connect"))
            {
                t.Start();
                if (_first is MepCurveWrapper firstCurve && _second is MepCurveWrapper secondCurve)
                {
                    var point = GetAxesCrossing((Line)firstCurve.LocationCurve, (Line)secondCurve.LocationCurve);
                    if (point == null)
                    {
                        ResultService.Add("The axes of the elements do not cross", $"{firstCurve.Id}, {secondCurve.Id}", ResultItemType.Error);
                        t.RollBack();
                        return;
                    }

                    firstCurve.StretchToPoint(point);
                    secondCurve.StretchToPoint(point);
                    Document.Regenerate();
                    Document.Create.NewElbowFitting(
                        firstCurve.GetNearestUnusedConnector(point), secondCurve.GetNearestUnusedConnector(point));
                }
                else if (_first is MepCurveWrapper || _second is MepCurveWrapper)
                {
                    // The curve's end moves to the connector of the family instance
                    var (curve, connector) = _first is MepCurveWrapper c
                        ? (c, pair.Second)
                        : ((MepCurveWrapper)_second, pair.First);
                    curve.StretchToPoint(connector.Origin);
                    Document.Regenerate();
                    connector.ConnectTo(curve.GetNearestUnusedConnector(connector.Origin));
                }
                else if (pair.First.DistanceTo(pair.Second) < 0.0001)
                {
                    pair.First.ConnectTo(pair.Second);
                }
                else
                {
                    ResultService.Add("The connectors of the elements do not coincide", ResultItemType.Error);
                }

                t.Commit();
            }
        }

        private static IMEPElement Wrap(Element element) => element is MEPCurve mepCurve
            ? new MepCurveWrapper(mepCurve)
            : new MepFamilyWrapper((FamilyInstance)element);

        /// <summary>
        /// The point where the two axes cross, or null for parallel or skew axes
        /// </summary>
        private static XYZ GetAxesCrossing(Line first, Line second)
        {
            var d1 = first.Direction;
            var d2 = second.Direction;
            var normal = d1.CrossProduct(d2);
            if (normal.GetLength() < 0.0001)
                return null;
            var p1 = first.GetEndPoint(0);
            var p2 = second.GetEndPoint(0);
            if (System.Math.Abs((p2 - p1).DotProduct(normal.Normalize())) > 0.0001)
                return null;
            var s = (p2 - p1).CrossProduct(d2).DotProduct(normal) / normal.DotProduct(normal);
            return p1 + (d1 * s);
        }
    }
}
