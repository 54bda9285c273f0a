/*
 * Collects stirrup points at one height into a row measured from a wall end point. AddPoint tracks
 * the point nearest that end as the row's reference. IsPointBelongsToRow compares a candidate's
 * height against that reference. GetAllSortedPoints orders the whole row by distance from the end.
 */
namespace jalviTec.Utils.ReinforcementCalculation
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using Models;

    internal class BackgroundReinforcementStirrupPointsRow
    {
        private readonly XYZ _wallEndPoint;
        private bool _sorted;
        private StirrupPoint _firstPoint;
        private readonly List<StirrupPoint> _points;

        public BackgroundReinforcementStirrupPointsRow(XYZ wallEndPoint)
        {
            _wallEndPoint = wallEndPoint;

            _points = new List<StirrupPoint>();
        }

        public void AddPoint(StirrupPoint point)
        {
            if (_firstPoint == null)
            {
                _firstPoint = point;
            }
            else
            {
                // Only a strictly smaller distance replaces the reference, so on a tie the earlier
                // point is kept.
                if (point.Point.DistanceTo(_wallEndPoint) < _firstPoint.Point.DistanceTo(_wallEndPoint))
                    _firstPoint = point;
            }

            _points.Add(point);
        }

        public StirrupPoint GetFirstPoint()
        {
            return _firstPoint;
        }

        /// <summary>
        /// Needs at least one added point, because _firstPoint is dereferenced. The height
        /// difference is rounded to 3 decimals before the comparison: with a tolerance of 0.01, a
        /// difference of 0.0104 rounds to 0.01 and belongs to the row.
        /// </summary>
        public bool IsPointBelongsToRow(StirrupPoint point, double zTolerance)
        {
            if (Math.Round(Math.Abs(point.Point.Z - _firstPoint.Point.Z), 3) <= zTolerance)
                return true;
            return false;
        }

        public List<StirrupPoint> GetAllSortedPoints()
        {
            // Sorting runs only on the first call. The internal list itself is returned, so
            // callers share it with the row.
            if (!_sorted)
            {
                _points.Sort((p1, p2) => p1.Point.DistanceTo(_wallEndPoint).CompareTo(p2.Point.DistanceTo(_wallEndPoint)));
                _sorted = true;
            }

            return _points;
        }

        /// <summary>
        /// Removes one matching entry; the reference point chosen by AddPoint stays as it was.
        /// </summary>
        public void RemovePoint(StirrupPoint point)
        {
            _points.Remove(point);
        }
    }
}
