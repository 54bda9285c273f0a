/*
 * Puts an MEP curve back to the state stored in end snapshots, by moving its ends and reconnecting
 * them to their neighbours. It also reapplies the curve's system name. Every method reports
 * success as a bool, and each move is checked again afterwards because moving an end may not land
 * exactly on the target. These methods change the model, so callers must run them inside an open
 * transaction.
 */
using Autodesk.Revit.DB;
using zenneTec.Models;
using zenneTec.Utils;

namespace zenneTec.Services
{
    /// <summary>
    /// Сервис восстановления геометрии и соединений MEP-кривых
    /// </summary>
    public class GeometryRestoreService : BaseService
    {
        /// <summary>
        /// Restores both ends of a curve to the snapshot points
        /// </summary>
        public bool RestoreWholeCurve(MepCurveWrapper curve, CurveEndSnapshot firstEnd, CurveEndSnapshot secondEnd)
        {
            // Only valid straight curves can be restored; anything else fails at once.
            if (!curve.IsValid || !curve.IsLine)
                return false;

            // Pairs the ends by comparing the current start against both snapshot points. For
            // example, with start (0,0,0), first (1,0,0) and second (10,0,0), the start goes to
            // first and the end goes to second. On a tie, the start goes to second.
            var startToFirst = curve.StartPoint.DistanceTo(firstEnd.Point) < curve.StartPoint.DistanceTo(secondEnd.Point);
            var restoredStartPoint = startToFirst ? firstEnd.Point : secondEnd.Point;
            var restoredEndPoint = startToFirst ? secondEnd.Point : firstEnd.Point;

            // Nothing is moved when both ends already match within the point tolerance (1 mm).
            if (curve.StartPoint.IsAlmostEqual(restoredStartPoint) && curve.EndPoint.IsAlmostEqual(restoredEndPoint))
                return true;

            curve.MoveEndTo(curve.StartPoint, restoredStartPoint);
            // `EndPoint` is read after the first move, so the second move starts from the curve's
            // updated geometry.
            curve.MoveEndTo(curve.EndPoint, restoredEndPoint);
            return curve.StartPoint.IsAlmostEqual(restoredStartPoint) && curve.EndPoint.IsAlmostEqual(restoredEndPoint);
        }

        /// <summary>
        /// Возвращает дальний конец кривой в точку из снимка
        /// </summary>
        public bool RestoreFarEnd(MepCurveWrapper curve, CurveEndSnapshot farEnd, XYZ junctionPoint)
        {
            if (!curve.IsValid || !curve.IsLine)
                return false;

            // The far end is the end farther from the junction, so the end at the junction is left
            // where it is.
            var currentFarEnd = curve.GetFarthestEndPoint(junctionPoint);
            if (currentFarEnd.IsAlmostEqual(farEnd.Point))
                return true;

            curve.MoveEndTo(currentFarEnd, farEnd.Point);
            return curve.GetFarthestEndPoint(junctionPoint).IsAlmostEqual(farEnd.Point);
        }

        /// <summary>
        /// Восстанавливает соединение конца кривой с соседом из снимка
        /// </summary>
        public bool RestoreConnection(MepCurveWrapper curve, CurveEndSnapshot snapshot)
        {
            // Returns true because there is nothing to restore, whether the snapshot has no
            // neighbour or the curve is no longer valid.
            if (!snapshot.HasNeighbour || !curve.IsValid)
                return true;

            var neighbourConnector = snapshot.GetNeighbourConnector(Document);
            if (neighbourConnector == null)
                return false;

            // Uses the curve connector nearest the snapshot point, which is the end that was
            // attached before.
            var curveConnector = curve.GetNearestConnector(snapshot.Point);
            if (curveConnector == null)
                return false;

            // An existing link counts as success. Otherwise `SafeConnect` links the connectors
            // only when both are free.
            return curveConnector.IsConnectedTo(neighbourConnector) || curveConnector.SafeConnect(neighbourConnector);
        }

        /// <summary>
        /// Restore MEP system name
        /// </summary>
        public void RestoreSystemName(MepCurveWrapper curve, string systemName)
        {
            // An empty name, an invalid curve, or a missing or read-only parameter leaves the
            // system name as it is.
            if (string.IsNullOrEmpty(systemName) || !curve.IsValid)
                return;
            var parameter = curve.MepCurve.get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM);
            if (parameter == null || parameter.IsReadOnly)
                return;
            // Writes the name only when it differs, so no needless change is made.
            if (parameter.AsString() != systemName)
                parameter.Set(systemName);
        }
    }
}
