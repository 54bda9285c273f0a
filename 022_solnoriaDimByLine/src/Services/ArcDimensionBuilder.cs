/*
 * Turns an ordered list of points around a common centre into a chain of ArcDimension entities.
 * Normally it makes one dimension per pair of neighbouring points; with grouping it makes one per
 * run of neighbouring spans of equal arc length, labelled as count x length. Centre, radius, style
 * and offset are fixed at construction and shared by every dimension built. Angles are taken about
 * the Z axis on the XY plane, and each span runs counter-clockwise from its first point to its
 * second, so the order of the input points decides which arc each dimension covers.
 */
using System;
using System.Collections.Generic;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Line = Teigha.DatabaseServices.Line;

namespace solnoriaDimByLine.Services
{
    using System.Linq;
    
    /// <summary>Построитель сериала угловых размеров</summary>
    public class ArcDimensionBuilder
    {
        /// <summary>
        /// Centre of the arcs; every angle and the dimension line position are measured from it.
        /// </summary>
        private Point3d _center;
        /// <summary>
        /// Used to turn an angle into an arc length and, together with the offset, as the distance
        /// of the dimension line from the centre.
        /// </summary>
        private readonly double _radius;
        private readonly ObjectId _dimStyleId;
        private readonly double _offset;

        /// <summary>Инициализирует новый экземпляр</summary>
        public ArcDimensionBuilder(
            Point3d center,
            double radius,
            ObjectId dimStyleId,
            double offset)
        {
            _center = center;
            _radius = radius;
            _dimStyleId = dimStyleId;
            _offset = offset;
        }

        /// <summary>Построение</summary>
        public List<Entity> Build(List<Point3d> intersectionPoints, bool groupEqual)
        {
            // Fewer than two points give no span, so an empty list is returned instead of any
            // dimension.
            if (intersectionPoints == null || intersectionPoints.Count < 2)
                return new List<Entity>();

            // The one-argument call resolves to the private overload below, not back to this
            // method.
            var arcDimensions = groupEqual ? BuildGrouped(intersectionPoints) : Build(intersectionPoints);
            return arcDimensions.Cast<Entity>().ToList();
        }

        private List<ArcDimension> Build(List<Point3d> intersectionPoints)
        {
            var dimList = new List<ArcDimension>();
            // Each neighbouring pair gives one dimension, so n points give n - 1 dimensions, all
            // with an empty text argument.
            for (int i = 0; i < intersectionPoints.Count - 1; i++)
            {
                dimList.Add(new ArcDimension(
                    _center,
                    intersectionPoints[i], 
                    intersectionPoints[i + 1],
                    GetArcDimensionLinePoint(intersectionPoints[i], intersectionPoints[i + 1]),
                    string.Empty,
                    _dimStyleId));
            }

            return dimList;
        }
        
        private List<ArcDimension> BuildGrouped(List<Point3d> intersectionPoints)
        {
            var arcDimensions = new List<ArcDimension>();
            // Two arc lengths count as equal when they differ by no more than the global point
            // tolerance.
            double tolerance = Tolerance.Global.EqualPoint;

            int i = 0;
            while (i < intersectionPoints.Count - 1)
            {
                var startPoint = intersectionPoints[i];
                var endPoint = intersectionPoints[i + 1];
                // Arc length of the first span of the run; each later span is compared with this
                // value, not with its neighbour.
                double length = GetArcLength(intersectionPoints[i], endPoint);

                int count = 1;
                int j = i + 1;

                // Extends the run while the next span has the same length. Example with points at
                // 0°, 10°, 20° and 40°: the spans 0-10 and 10-20 match but 20-40 does not. This
                // gives one dimension from 0° to 20° labelled 2x with the 10° length, then one
                // plain dimension from 20° to 40°.
                while (j + 1 < intersectionPoints.Count)
                {
                    var nextPoint = intersectionPoints[j + 1];
                    double nextLength = GetArcLength(endPoint, nextPoint);

                    if (Math.Abs(nextLength - length) <= tolerance)
                    {
                        endPoint = nextPoint;
                        count++;
                        j++;
                    }
                    else
                    {
                        break;
                    }
                }
                
                var dimLinePoint = GetArcDimensionLinePoint(intersectionPoints[i], endPoint);
                var arcDim = new ArcDimension(_center, startPoint, endPoint, dimLinePoint, string.Empty, _dimStyleId);
                
                // A run of one span keeps the empty text; longer runs show the count and the
                // single span length with two decimals.
                if (count > 1)
                    arcDim.DimensionText = $"{count}x{length:F2}";

                arcDimensions.Add(arcDim);
                // The next run starts at the point where this one ended, so neighbouring
                // dimensions share an end point.
                i = j;
            }
            
            return arcDimensions;
        }

        /// <summary>
        /// Places the dimension line at the mean of the two polar angles, at radius plus offset.
        /// The span runs counter-clockwise from start to end, so when the end angle is below the start
        /// angle the mean is turned by half a turn, e.g. 350° and 10° give 0°.
        /// </summary>
        private Point3d GetArcDimensionLinePoint(Point3d start, Point3d end)
        {
            var plane = new Plane(Point3d.Origin, Vector3d.ZAxis);
            double angleStart = _center.GetVectorTo(start).AngleOnPlane(plane);
            double angleEnd = _center.GetVectorTo(end).AngleOnPlane(plane);

            double midAngle = (angleStart + angleEnd) / 2.0;
            if (angleEnd < angleStart)
                midAngle += Math.PI;

            double radiusWithOffset = _radius + _offset;
            return _center + new Vector3d(
                Math.Cos(midAngle),
                Math.Sin(midAngle),
                0) * radiusWithOffset;
        }

        private double GetArcLength(Point3d start, Point3d end)
        {
            var plane = new Plane(Point3d.Origin, Vector3d.ZAxis);
            double startAngle = _center.GetVectorTo(start).AngleOnPlane(plane);
            double endAngle = _center.GetVectorTo(end).AngleOnPlane(plane);

            // An end angle below the start angle means the span crosses the X axis. Adding a full
            // turn keeps the span counter-clockwise, e.g. 350° to 10° gives 20°, not -340°.
            double deltaAngle = endAngle - startAngle;

            if (deltaAngle < 0)
                deltaAngle += 2 * Math.PI;

            // Arc length is radius times the angle in radians, e.g. radius 2 and a quarter turn
            // give π.
            return _radius * deltaAngle;
        }
    }
}
