using System;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI.Enums;
using RenbeRia.Utils;
using syriRix.Models;
using syriRix.Utils;

namespace syriRix.Services
{
    /// <summary>
    /// Connects two straight MEP curves that lie on one axis: curves of one size become one curve, curves of
    /// different sizes are joined by a transition at their nearest ends.
    /// </summary>
    internal class ConnectStraightService : BaseConnectService
    {
        private readonly MepCurveWrapper _first;
        private readonly MepCurveWrapper _second;

        public ConnectStraightService(MEPCurve first, MEPCurve second)
        {
            _first = new MepCurveWrapper(first);
            _second = new MepCurveWrapper(second);
        }

        public override void Connect(Abstractions.ISettings settings)
        {
            var firstLine = (Line)_first.LocationCurve;
            var secondLine = (Line)_second.LocationCurve;

            // Both curves must lie on one axis: parallel, and the second's start on the first's line.
            if (_first.Id == _second.Id
                || !firstLine.Direction.IsParallelTo(secondLine.Direction)
                || firstLine.Direction.CrossProduct(_second.StartPoint - _first.StartPoint).GetLength() > 0.0001)
            {
                ResultService.Add("The elements do not lie on one straight line", $"{_first.Id}, {_second.Id}", ResultItemType.Error);
                return;
            }

            bool sameSize;
            try
            {
                sameSize = Utils.Utils.HasSameSize(_first, _second);
            }
            catch (ArgumentException)
            {
                ResultService.Add("The elements are of different kinds", $"{_first.Id}, {_second.Id}", ResultItemType.Error);
                return;
            }

            // The nearest ends of the two curves face each other and have to be free.
            var secondNearEnd = NearestEnd(_second, _first);
            var firstNearEnd = NearestEnd(_first, _second);
            var firstConnector = _first.GetNearestUnusedConnector(firstNearEnd);
            var secondConnector = _second.GetNearestUnusedConnector(secondNearEnd);
            if (firstConnector == null || !firstConnector.Origin.IsAlmostEqualTo(firstNearEnd)
                || secondConnector == null || !secondConnector.Origin.IsAlmostEqualTo(secondNearEnd))
            {
                ResultService.Add("The facing ends of the elements are already connected", $"{_first.Id}, {_second.Id}", ResultItemType.Error);
                return;
            }

            using (var t = new Transaction(Document, "Connect straight"))
            {
                t.Start();
                if (sameSize)
                {
                    // The first curve takes the place of both: it runs to the far end of the second, which is
                    // deleted, and is joined to what the second was joined to there.
                    var farConnector = _second.GetFurtherConnector(secondNearEnd);
                    var farPoint = farConnector.Origin;
                    var neighbours = _second.GetNearestUsedConnector(farPoint)?.AllRefs.OfType<Connector>()
                        .Where(c => c.Owner.Id != _second.Id && c.ConnectorType == ConnectorType.End)
                        .ToList();
                    Document.Delete(_second.Id);
                    _first.StretchToPoint(farPoint);
                    Document.Regenerate();
                    var connector = _first.GetNearestUnusedConnector(farPoint);
                    neighbours?.ForEach(n => connector.ConnectTo(n));
                }
                else
                {
                    Document.Create.NewTransitionFitting(firstConnector, secondConnector);
                }

                t.Commit();
            }
        }

        private static XYZ NearestEnd(MepCurveWrapper curve, MepCurveWrapper other)
        {
            var ends = new[] { curve.StartPoint, curve.EndPoint };
            return ends.OrderBy(p => Math.Min(p.DistanceTo(other.StartPoint), p.DistanceTo(other.EndPoint))).First();
        }
    }
}
