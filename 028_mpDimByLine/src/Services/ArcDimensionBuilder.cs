/*
 * Builds AutoCAD arc-length dimensions along one circle through a sequence of points, either one
 * dimension per consecutive pair or merged runs of equal-length arcs. The public Build checks the
 * input and dispatches to the plain or grouped path. Both paths use GetArcDimensionLinePoint to
 * place the dimension arc, and both read angles in the WCS XY plane. Center, radius, style and
 * offset are fixed per instance, so a new builder is needed for another circle. Lengths and
 * midpoints are worked out counterclockwise from one point to the next, so the order of the points
 * decides which part of the circle is dimensioned.
 */
namespace mpDimByLine.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;

    /// <summary>
    /// Построитель для арочных размеров
    /// </summary>
    public class ArcDimensionBuilder
    {
        private Point3d _center;
        /// <summary>
        /// Used both to place the dimension line and to turn angles into lengths. The points' own
        /// distance from the center is never measured.
        /// </summary>
        private readonly double _radius;
        private readonly ObjectId _dimStyleId;
        /// <summary>
        /// Added to the radius, so a negative value pulls the dimension arc inside the circle.
        /// </summary>
        private readonly double _offset;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ArcDimensionBuilder"/>
        /// </summary>
        /// <param name="center">Центр окружности для арочного размера</param>
        /// <param name="radius">Радиус окружности для арочного размера</param>
        /// <param name="dimStyleId">Стиль размера</param>
        /// <param name="offset">Смещение линии размера</param>
        public ArcDimensionBuilder(Point3d center, double radius, ObjectId dimStyleId, double offset)
        {
            _center = center;
            _radius = radius;
            _dimStyleId = dimStyleId;
            _offset = offset;
        }

        /// <summary>
        /// Построение арочных размеров
        /// </summary>
        /// <param name="intersectionPoints">Точки пересечения</param>
        /// <param name="groupEqual">Группировать одинаковые размеры?</param>
        public List<Entity> Build(List<Point3d> intersectionPoints, bool groupEqual)
        {
            // Fewer than two points give no arc, so an empty list is returned rather than null.
            if (intersectionPoints == null || intersectionPoints.Count < 2)
                return new List<Entity>();

            var dimensions = groupEqual ? BuildGrouped(intersectionPoints) : Build(intersectionPoints);
            return dimensions.Cast<Entity>().ToList();
        }

        private List<ArcDimension> Build(List<Point3d> intersectionPoints)
        {
            var dimensions = new List<ArcDimension>();

            // N points yield N-1 dimensions. The empty text lets AutoCAD show the measured length.
            for (int i = 0; i < intersectionPoints.Count - 1; i++)
            {
                dimensions.Add(new ArcDimension(
                    _center,
                    intersectionPoints[i],
                    intersectionPoints[i + 1],
                    GetArcDimensionLinePoint(intersectionPoints[i], intersectionPoints[i + 1]),
                    string.Empty,
                    _dimStyleId));
            }

            return dimensions;
        }

        private List<ArcDimension> BuildGrouped(List<Point3d> intersectionPoints)
        {
            var dimensions = new List<ArcDimension>();
            // A point tolerance reused as a length tolerance, so arcs count as equal only when
            // their lengths differ by at most that small value.
            double epsilon = Tolerance.Global.EqualPoint;
            
            // Находим одинаковые дуги и группируем их
            int i = 0;
            // Greedy run-length grouping: each pass starts a group at i, extends it while the
            // following arcs match the first arc's length, then jumps i to the group's last point.
            // Example: five points spaced 30° apart on radius 10. The first arc is 5.24 and the
            // next three match, so one dimension spans the first to the fifth point with text
            // "4x5.24". i then becomes 4, which ends the loop.
            while (i < intersectionPoints.Count - 1)
            {
                var currentStart = intersectionPoints[i];
                var currentEnd = intersectionPoints[i + 1];
                
                // Вычисляем длину текущей дуги
                double currentLength = GetArcLength(intersectionPoints[i], currentEnd);
                
                // Находим все следующие дуги такой же длины
                int groupSize = 1;
                int j = i + 1;
                
                while (j + 1 < intersectionPoints.Count)
                {
                    var nextStart = intersectionPoints[j + 1];
                    // currentEnd has already moved to the last accepted point, so this measures
                    // the next single arc. Every arc is compared with the group's first length,
                    // not with its neighbour.
                    double nextLength = GetArcLength(currentEnd, nextStart);
                    
                    // Проверяем, что длины совпадают 
                    if (Math.Abs(nextLength - currentLength) <= epsilon)
                    {
                        currentEnd = nextStart;
                        groupSize++;
                        j++;
                    }
                    else
                    {
                        break;
                    }
                }
                
                // Создаем размер для найденной группы
                var dimLinePoint = GetArcDimensionLinePoint(intersectionPoints[i], currentEnd);
                var dimension = new ArcDimension(
                    _center,
                    currentStart,
                    currentEnd,
                    dimLinePoint,
                    string.Empty,
                    _dimStyleId);
                
                // Если группа состоит из нескольких дуг, обновляем текст размера
                if (groupSize > 1)
                {
                    // The text shows the count and the per-arc length with two decimals in the
                    // current culture. A group of one arc keeps the measured value.
                    dimension.DimensionText = $"{groupSize}x{currentLength:F2}";
                }
                
                dimensions.Add(dimension);
                
                // Переходим к следующей группе
                i = j;
            }

            return dimensions;
        }

        /// <summary>
        /// Получает точку для линии размера дуги
        /// </summary>
        private Point3d GetArcDimensionLinePoint(Point3d start, Point3d end)
        {
            // AngleOnPlane works on the projection onto the WCS XY plane, so any Z offset of the
            // points does not affect the angles.
            var plane = new Plane(Point3d.Origin, Vector3d.ZAxis);
            double startAngle = _center.GetVectorTo(start).AngleOnPlane(plane);
            double endAngle = _center.GetVectorTo(end).AngleOnPlane(plane);
            double angleDiff = endAngle - startAngle;
            // A negative difference is wrapped by a full turn so the sweep always runs
            // counterclockwise from start to end. For start 350° and end 10°, the difference
            // becomes 20° and the midpoint falls at 360°, which is 0°.
            if (angleDiff < 0)
                angleDiff += 2 * Math.PI;
            double midAngle = startAngle + angleDiff / 2.0;
            
            double dimRadius = _radius + _offset;
            // The bisector direction is scaled to radius plus offset, putting the dimension arc
            // point outside or inside the circle.
            return _center + new Vector3d(Math.Cos(midAngle), Math.Sin(midAngle), 0) * dimRadius;
        }

        /// <summary>
        /// Вычисляет длину дуги между двумя точками с заданным центром и радиусом
        /// </summary>
        private double GetArcLength(Point3d start, Point3d end)
        {
            var plane = new Plane(Point3d.Origin, Vector3d.ZAxis);
            double startAngle = _center.GetVectorTo(start).AngleOnPlane(plane);
            double endAngle = _center.GetVectorTo(end).AngleOnPlane(plane);
            
            double angleDiff = endAngle - startAngle;
            if (angleDiff < 0)
                angleDiff += 2 * Math.PI;
                
            // Equal points give zero length. Because the sweep is counterclockwise, swapping the
            // two points gives 2πR minus the original length.
            return _radius * angleDiff;
        }
    }
}
