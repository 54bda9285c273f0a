/*
 * Builds a chain of RotatedDimension entities along an ordered list of points. Normally it makes
 * one dimension per pair of neighbours; with grouping it makes one per run of neighbouring
 * segments of equal length, labelled as count x step. Each dimension is rotated to the direction
 * from its first point to its second. Its dimension line is pushed sideways from the segment
 * midpoint by the configured offset, and an optional point picks which side of the segment that
 * line goes to.
 */
using System;
using System.Collections.Generic;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using ObjectId = Teigha.DatabaseServices.ObjectId;

namespace solnoriaDimByLine.Services
{
    using System.Linq;
    
    /// <summary>Построитель сериала размеров</summary>
    public class DimensionBuilder
    {
        private readonly ObjectId _dimStyleId;
        private readonly double _offset;

        /// <summary>Инициализирует новый экземпляр</summary>
        public DimensionBuilder(ObjectId dimStyleId, double offset)
        {
            _dimStyleId = dimStyleId;
            _offset = offset;
        }

        /// <summary>Построение сериала</summary>
        public List<Entity> Build(
            List<Point3d> intersectionPoints,
            bool groupEqual = false,
            Point3d? dimLinePoint = null)
        {
            // Fewer than two points give no segment; returning here also keeps BuildGrouped from
            // reading a second point that a one-point list does not have.
            if (intersectionPoints == null || intersectionPoints.Count < 2)
                return new List<Entity>();

            var rotatedDimensions = groupEqual ? 
                BuildGrouped(intersectionPoints, dimLinePoint) : 
                Build(intersectionPoints, dimLinePoint);

            return rotatedDimensions.Cast<Entity>().ToList();
        }

        /// <summary>Построение сериала размеров</summary>
        /// <remarks>Каждый размер с разделенным заголовком - не нужна группировка</remarks>
        private List<RotatedDimension> Build(List<Point3d> intersectionPoints, Point3d? dimLinePoint)
        {
            var dimList = new List<RotatedDimension>();
            // n points give n - 1 dimensions, each from the previous point to the current one.
            for (int i = 1; i < intersectionPoints.Count; i++)
            {
                dimList.Add(CreateRotatedDimension(intersectionPoints[i - 1], intersectionPoints[i], dimLinePoint: dimLinePoint));
            }

            return dimList;
        }
        
        /// <summary>Построение сериала с группировкой</summary>
        private List<RotatedDimension> BuildGrouped(
            List<Point3d> intersectionPoints,
            Point3d? dimLinePoint)
        { 
            double epsilon = Tolerance.Global.EqualPoint;
            var dimList = new List<RotatedDimension>();
            // PointCount starts at zero and EndPoint at its default. The first loop pass always
            // matches GroupCommonDistance, since that is the length of the same first pair, so the
            // pass sets EndPoint before it is used.
            var currentGroup = new DimensionGroup
            {
                StartPoint = intersectionPoints[0],
                GroupCommonDistance = intersectionPoints[0].DistanceTo(intersectionPoints[1]),
                PointCount = 0
            };

            for (int i = 1; i < intersectionPoints.Count; ++i)
            {
                double distance = intersectionPoints[i - 1].DistanceTo(intersectionPoints[i]);

                // A segment of different length closes the current group. Example with points on X
                // at 0, 1, 2 and 4: the segments 1 and 1 join the group, then segment 2 closes it
                // as one dimension from 0 to 2 labelled 2x1, and a new group from 2 to 4 starts
                // with length 2.
                if (Math.Abs(distance - currentGroup.GroupCommonDistance) > epsilon)
                {
                    // PointCount counts the points of the group but lags by one, because a group's
                    // first point is not counted when the group opens; this increment adds it just
                    // before the dimension is made.
                    currentGroup.PointCount++;
                    dimList.Add(CreateRotatedDimension(currentGroup, dimLinePoint));

                    // The new group starts at the end of the closed one, so the chain stays
                    // continuous.
                    currentGroup.StartPoint = currentGroup.EndPoint;
                    currentGroup.EndPoint = intersectionPoints[i];
                    currentGroup.GroupCommonDistance = distance;
                    currentGroup.PointCount = 1;
                }
                else
                {
                    currentGroup.EndPoint = intersectionPoints[i];
                    currentGroup.PointCount++;
                }
            }

            // The last group is still open when the loop ends, so it is closed here in the same
            // way.
            currentGroup.PointCount++;
            dimList.Add(CreateRotatedDimension(currentGroup, dimLinePoint));
            return dimList;
        }

        private RotatedDimension CreateRotatedDimension(DimensionGroup state, Point3d? dimLinePoint = null)
        {
            // Steps are the segments in the group, and the label divides the whole group length by
            // them using the default number format, e.g. 4 points spread over 3 units give 3x1.
            int steps = state.PointCount - 1;
            string dimText = steps > 1
                ? $"{steps}x{state.StartPoint.DistanceTo(state.EndPoint) / steps}"
                : null;

            return CreateRotatedDimension(state.StartPoint, state.EndPoint, dimText, dimLinePoint);
        }
        
        private RotatedDimension CreateRotatedDimension(
            Point3d start, 
            Point3d end, 
            string dimensionText = null,
            Point3d? dimLinePoint = null)
        {
            var mid = MidPoint(start, end);
            var dimLine = GetDimensionLinePoint(start, end, mid, dimLinePoint);

            var vector = start.GetVectorTo(end);
            // Angle of the segment about Z, measured from the X axis; the dimension and its text
            // both get this value, so both follow the segment.
            double rotation = vector.AngleOnPlane(new Plane(Point3d.Origin, Vector3d.ZAxis));

            var dimension = new RotatedDimension(rotation, start, end, dimLine, string.Empty, _dimStyleId)
            {
                TextRotation = rotation
            };
            
            // Without a label the dimension keeps the empty text it was created with.
            if (!string.IsNullOrEmpty(dimensionText))
                dimension.DimensionText = dimensionText;

            return dimension;
        }

        private Point3d MidPoint(Point3d a, Point3d b) => new Point3d((a.X + b.X) * 0.5, (a.Y + b.Y) * 0.5, (a.Z + b.Z) * 0.5);

        private Point3d GetDimensionLinePoint(
            Point3d start,
            Point3d end,
            Point3d mid,
            Point3d? dimLinePoint)
        {
            // A zero or negative offset puts the dimension line on the segment midpoint and
            // ignores the side point.
            if (_offset <= 0)
                return mid;

            var vector = end - start;
            // Crossing with Z gives the in-plane perpendicular to the right of the direction, e.g.
            // a segment along +X gives -Y.
            var perpendicular = vector.CrossProduct(Vector3d.ZAxis);
            var normal = perpendicular.GetNormal();

            if (dimLinePoint.HasValue)
            {
                var toDimLine = mid.GetVectorTo(dimLinePoint.Value);
                // When the side point lies on the other side of the segment, the normal is turned
                // round so the line goes towards it. Only the side of that point is used, not its
                // distance.
                if (toDimLine.DotProduct(normal) < 0)
                    normal = normal.Negate();
            }

            return mid + normal * _offset;
        }
        
        /// <summary>
        /// Running state of one group of equal segments in BuildGrouped, passed by value to
        /// CreateRotatedDimension.
        /// </summary>
        private struct DimensionGroup
        {
            internal Point3d StartPoint;
            internal Point3d EndPoint;
            internal double GroupCommonDistance;
            internal int PointCount;
        }
    }
}
