/*
 * Merges two main segments into one straight MEP curve, or stretches a single remaining segment,
 * so its ends land on two recorded far-end points. When both segments exist, the one with more tap
 * connectors is kept, the other is deleted, the kept one is stretched over both far ends, and its
 * free connector near the deleted segment's far end is joined to whatever was attached there.
 * Returns null when neither segment exists or the one to stretch is not straight.
 */
using Autodesk.Revit.DB;
using zenneTec.Models;
using zenneTec.Utils;
using System.Linq;

namespace zenneTec.Services
{
    /// <summary>
    /// Операции объединения и растягивания MEP-линий
    /// </summary>
    public class MepCurveJoinService : BaseService
    {
        /// <summary>
        /// Объединить два участка MEP. Если один из участков не валиден,
        /// второй растягивается до двух дальних точек контекста
        /// </summary>
        public MepCurveWrapper Join(
            MepCurveWrapper first,
            MepCurveWrapper second,
            CurveEndSnapshot firstFarEnd,
            CurveEndSnapshot secondFarEnd)
        {
            if (!first.IsValid && !second.IsValid)
                return null;

            if (!first.IsValid)
                return StretchToBothEnds(second, firstFarEnd, secondFarEnd);

            if (!second.IsValid)
                return StretchToBothEnds(first, firstFarEnd, secondFarEnd);

            // The segment with more Curve-type connectors is kept so fewer taps sit on the deleted
            // one; far ends are swapped with it so each snapshot stays with its segment.
            if (GetTapCount(second) > GetTapCount(first))
            {
                (first, second) = (second, first);
                (firstFarEnd, secondFarEnd) = (secondFarEnd, firstFarEnd);
            }

            // The neighbour at the deleted segment's far end is looked up before that segment is
            // removed.
            var connectorToReplace = secondFarEnd.GetNeighbourConnector(this.Document);
            this.Document.Delete(second.Id);

            var joinedCurve = StretchToBothEnds(first, firstFarEnd, secondFarEnd);
            if (joinedCurve == null)
                return null;

            // The kept curve's unused connector nearest the old far point is joined to that
            // neighbour.
            var connectorToConnect = joinedCurve.GetNearestUnusedConnector(secondFarEnd.Point);
            connectorToConnect.SafeConnect(connectorToReplace);

            return joinedCurve;
        }

        private static int GetTapCount(MepCurveWrapper curve) =>
            curve.MepCurve.ConnectorManager.Connectors
                .OfType<Connector>()
                .Count(c => (c.ConnectorType & ConnectorType.Curve) == ConnectorType.Curve);

        /// <summary>
        /// Растянуть линию так, чтобы одна граничная точка совпала с firstFarEnd, а вторая — с secondFarEnd
        /// </summary>
        private static MepCurveWrapper StretchToBothEnds(
            MepCurveWrapper curve,
            CurveEndSnapshot firstFarEnd,
            CurveEndSnapshot secondFarEnd)
        {
            if (!curve.IsValid || !curve.IsLine)
                return null;

            // Each end goes to the far point it is closer to; with start (0,0,0), A (-2,0,0) and B
            // (5,0,0) the start moves to A and the end to B, and a tie sends the start to the
            // second point.
            var startCloserToFirstFarEnd =
                curve.StartPoint.DistanceTo(firstFarEnd.Point) < curve.StartPoint.DistanceTo(secondFarEnd.Point);

            var farPointForStart = startCloserToFirstFarEnd ? firstFarEnd.Point : secondFarEnd.Point;
            var farPointForEnd = startCloserToFirstFarEnd ? secondFarEnd.Point : firstFarEnd.Point;

            curve.MoveEndTo(curve.StartPoint, farPointForStart);
            // EndPoint is read after the first move, so the second move uses the updated geometry.
            curve.MoveEndTo(curve.EndPoint, farPointForEnd);
            return curve;
        }
    }
}
