/*
 * Builds aligned linear dimensions between consecutive points of a list, optionally merging runs
 * of equal spacing into one dimension with an "Nx" text. Build checks the list and picks the plain
 * or grouped path. Both paths end in CreateRotatedDimension, which takes the rotation from the
 * segment's direction in the XY plane and asks GetDimensionLinePoint where the dimension line
 * goes. The grouped path keeps its running state in the DimensionGroup struct. It emits a
 * dimension whenever the spacing changes and once more after the last point. An optional reference
 * point only chooses on which side of each segment the line is offset.
 */
namespace mpDimByLine.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;

    /// <summary>
    /// Построитель для линейных размеров
    /// </summary>
    public class DimensionBuilder
    {
        private readonly ObjectId _dimStyleId;
        private readonly double _offset;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="DimensionBuilder"/>
        /// </summary>
        /// <param name="dimStyleId">Стиль размера</param>
        /// <param name="offset">Смещение линии размера</param>
        public DimensionBuilder(ObjectId dimStyleId, double offset)
        {
            _dimStyleId = dimStyleId;
            _offset = offset;
        }

        /// <summary>
        /// Построение линейных размеров
        /// </summary>
        /// <param name="intersectionPoints">Точки пересечения</param>
        /// <param name="groupEqual">Группировать одинаковые размеры?</param>
        /// <param name="dimLinePoint">Основная точка для взаимного расположения</param>
        public List<Entity> Build(List<Point3d> intersectionPoints, bool groupEqual = false, Point3d? dimLinePoint = null)
        {
            // Fewer than two points cannot form a segment, so an empty list is returned.
            if (intersectionPoints == null || intersectionPoints.Count < 2)
                return new List<Entity>();

            var dimensions = groupEqual ? BuildGrouped(intersectionPoints, dimLinePoint) : Build(intersectionPoints, dimLinePoint);
            return dimensions.Cast<Entity>().ToList();
        }

        private List<RotatedDimension> Build(List<Point3d> intersectionPoints, Point3d? dimLinePoint)
        {
            var dimensions = new List<RotatedDimension>();

            // One dimension per neighbouring pair. Every dimension gets the same reference point
            // but decides its side on its own.
            for (var i = 1; i < intersectionPoints.Count; i++)
                dimensions.Add(CreateRotatedDimension(
                    intersectionPoints[i - 1],
                    intersectionPoints[i], 
                    dimLinePoint: dimLinePoint));
            
            return dimensions;
        }
        
        private List<RotatedDimension> BuildGrouped(List<Point3d> intersectionPoints, Point3d? dimLinePoint)
        {
            var epsilon = Tolerance.Global.EqualPoint;
            var dimensions = new List<RotatedDimension>();

            // EndPoint starts at its default value and is set on the first iteration, because the
            // first distance equals the seeded common distance. PointCount here counts segments
            // and is raised by one just before each flush, so CreateRotatedDimension can subtract
            // one again.
            var dimensionGroup = new DimensionGroup
            {
                StartPoint = intersectionPoints[0],
                GroupCommonDistance = intersectionPoints[0].DistanceTo(intersectionPoints[1]),
                PointCount = 0
            };

            for (var i = 1; i < intersectionPoints.Count; i++)
            {
                var distance = intersectionPoints[i - 1].DistanceTo(intersectionPoints[i]);
                // A different spacing closes the current group. Example with x = 0, 10, 20, 35:
                // the first two segments join. At the 15 gap, the group 0..20 is flushed as
                // "2x10", and a new group starts at 20 holding the 15 segment.
                if (Math.Abs(distance - dimensionGroup.GroupCommonDistance) > epsilon)
                {
                    dimensionGroup.PointCount++;
                    dimensions.Add(CreateRotatedDimension(dimensionGroup, dimLinePoint));

                    // The new group begins where the old one ended, which is the previous point.
                    dimensionGroup.StartPoint = dimensionGroup.EndPoint;
                    dimensionGroup.EndPoint = intersectionPoints[i];
                    dimensionGroup.GroupCommonDistance = distance;
                    dimensionGroup.PointCount = 1;
                }
                else
                {
                    dimensionGroup.EndPoint = intersectionPoints[i];
                    dimensionGroup.PointCount++;
                }
            }

            // Flushes the last open group. A group of one segment gets no custom text.
            dimensionGroup.PointCount++;
            dimensions.Add(CreateRotatedDimension(dimensionGroup, dimLinePoint));
            
            return dimensions;
        }
        
        private RotatedDimension CreateRotatedDimension(
            DimensionGroup state, 
            Point3d? dimLinePoint = null)
        {
            var instanceCount = state.PointCount - 1;
            // The text divides the group's overall span by its segment count. It uses the default
            // double formatting, so it is not rounded to two decimals as in the arc builder.
            var dimensionText = instanceCount > 1 ? $"{instanceCount}x{state.StartPoint.DistanceTo(state.EndPoint) / instanceCount}" : null;
            return CreateRotatedDimension(state.StartPoint, state.EndPoint, dimensionText, dimLinePoint);
        }

        private RotatedDimension CreateRotatedDimension(
                Point3d start,
                Point3d end,
                string dimensionText = null, 
                Point3d? dimLinePoint = null)
        {
            var mid = MidPoint(start, end);
            var dimLinePt = GetDimensionLinePoint(start, end, mid, dimLinePoint);
            var vec = start.GetVectorTo(end);
            // The angle of the start-to-end vector in the WCS XY plane becomes the rotation. For
            // points in that plane, the dimension therefore measures the full segment length.
            double angle = vec.AngleOnPlane(new Plane(Point3d.Origin, Vector3d.ZAxis));

            // создаём размер без текста
            var dim = new RotatedDimension(
                angle,
                start,
                end,
                dimLinePt,
                string.Empty,
                _dimStyleId);
            
            // Only a non-empty text replaces the measured value.
            if (!string.IsNullOrEmpty(dimensionText))
                dim.DimensionText = dimensionText;

            return dim;
        }

        private Point3d MidPoint(Point3d a, Point3d b) =>
            new Point3d((a.X + b.X) * 0.5, (a.Y + b.Y) * 0.5, (a.Z + b.Z) * 0.5);

        private Point3d GetDimensionLinePoint(Point3d start, Point3d end, Point3d mid, Point3d? dimLinePoint)
        {
            // With a zero or negative offset, the dimension line passes through the segment's
            // midpoint and the reference point is ignored.
            if (_offset <= 0)
                return mid;

            // Crossing the segment with the Z axis turns it 90° clockwise in the XY plane. For a
            // segment along +X, the offset goes toward -Y.
            var offsetDirection = (end - start).CrossProduct(Vector3d.ZAxis);
            var direction = offsetDirection.GetNormal();

            if (dimLinePoint != null)
            {
                // A reference point on the other side of the segment gives a negative dot product
                // and flips the direction. A point exactly on the segment's line keeps the default
                // side.
                var dotProduct = mid.GetVectorTo(dimLinePoint.Value).DotProduct(direction);
                if (dotProduct < 0)
                    direction = direction.Negate();
            }

            return mid + direction * _offset;
        }

        /// <summary>
        /// Mutable running state of the current group of equal segments in BuildGrouped.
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
