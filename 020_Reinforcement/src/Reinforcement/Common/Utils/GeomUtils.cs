namespace Reinforcement.Common.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Models;
    using RenbeRia.Utils;

    /// <summary>Расширения для геометрии Revit</summary>
    public static class GeomUtils
    {
        /// <summary>Погрешность</summary>
        public const double Tolerance = 0.01;

        private static readonly Options GetSolidOptions = new Options
        {
            IncludeNonVisibleObjects = false,
            DetailLevel = ViewDetailLevel.Fine
        };

        /// <summary>Проверка принадлежности точки линии</summary>
        /// <param name="line">Линия</param>
        /// <param name="point">Точка</param>
        /// <returns></returns>
        public static bool IsPointBelongs(this Line line, XYZ point) => line.Project(point).Distance <= Tolerance;

        /// <summary>Проверка принадлежности точки линии</summary>
        /// <param name="line">Линия</param>
        /// <param name="point">Точка</param>
        /// <param name="includeEndPoints">True - включить конечные точки линии</param>
        /// <returns></returns>
        public static bool IsPointBelongs(this Line line, XYZ point, bool includeEndPoints)
        {
            XYZ p0 = line.GetEndPoint(0);
            XYZ p1 = line.GetEndPoint(1);
            // End points are tested first so they decide the result before the general distance
            // check; with includeEndPoints false a point within Tolerance of either end is never
            // on the line.
            if (includeEndPoints)
            {
                if (Math.Abs(p0.DistanceTo(point)) < Tolerance)
                    return true;
                if (Math.Abs(p1.DistanceTo(point)) < Tolerance)
                    return true;
            }
            else
            {
                if (Math.Abs(p0.DistanceTo(point)) < Tolerance)
                    return false;
                if (Math.Abs(p1.DistanceTo(point)) < Tolerance)
                    return false;
            }

            // Project clamps to the bound line, so points beyond the ends count only if they are
            // within Tolerance of an end.
            return line.Project(point).Distance <= Tolerance;
        }

        /// <summary>Расположена ли точка внутри многоугольника</summary>
        /// <param name="polygon">Многоугольник</param>
        /// <param name="point">Точка</param>
        /// <returns></returns>
        public static bool IsPointInside(this List<Line> polygon, XYZ point)
        {
            // A ray from the point along the first edge, 100 units long; the point is inside when
            // it crosses the outline an odd number of times, so the polygon must fit within that
            // length.
            var intLine = Line.CreateBound(point, point + (polygon.First().Direction * 100));
            int count = 0;
            foreach (var line in polygon)
            {
                // Если совпадает с отрезком, то она внутри
                if (IsPointBelongs(line, point))
                    return true;

                // Проверка на пересечение с линиями
                // Если ничего не пересекает, то и внутри нет.
                if (GeometryUtils.IsIntersectCurve(line, intLine))
                    count++;
            }

            // Zero crossings mean outside; a ray passing exactly through a vertex can be counted
            // for both adjacent edges.
            return count % 2 != 0;
        }

        /// <summary>Получение центра точек</summary>
        /// <param name="points">Исходные точки</param>
        /// <returns></returns>
        public static XYZ GetCenterPoint(this List<XYZ> points)
        {
            var across = points.Select(p => p.X).ToArray();
            var upDown = points.Select(p => p.Y).ToArray();
            var zLevel = points.Select(p => p.Z).ToArray();
            // Plain mean of coordinates, e.g. points (0,0,0) and (2,4,0) give (1,2,0); an empty
            // list divides by zero and yields NaN coordinates.
            return new XYZ(across.Sum() / across.Length, upDown.Sum() / upDown.Length, zLevel.Sum() / zLevel.Length);
        }

        public static XYZ GetCenterPoint(this CurveLoop curveLoop)
        {
            var points = new List<XYZ>();
            foreach (Curve curve in curveLoop)
            {
                // Tessellated points are denser on arcs, so curved parts pull the centre toward
                // them, and shared end points are counted twice.
                points.AddRange(curve.Tessellate());
            }

            return GetCenterPoint(points);
        }

        public static XYZ GetCenterPoint(this PlanarFace planarFace)
        {
            var points = new List<XYZ>();
            foreach (EdgeArray edgeArray in planarFace.EdgeLoops)
            {
                foreach (Edge edge in edgeArray)
                {
                    var curve = edge.AsCurve();
                    // Each corner is added once per adjacent edge, which is balanced for closed
                    // loops, and all loops, including inner openings, take part.
                    points.Add(curve.GetEndPoint(0));
                    points.Add(curve.GetEndPoint(1));
                }
            }

            return GetCenterPoint(points);
        }

        /// <summary>
        /// Creates a copy of the line with zero Z-coordinate.
        /// </summary>
        /// <param name="lineFrom">The line to create the first line from.</param>
        /// <returns>The new line.</returns>
        public static Line CreateWithZeroZ(this Line lineFrom) => lineFrom.CreateWithZ(0);

        /// <summary>
        /// Creates a copy of the line with the given coordinate Z.
        /// </summary>
        /// <param name="lineFrom">The line to create a copy from.</param>
        /// <param name="z">The coordinate Z.</param>
        /// <returns>The copy of the line with the given coordinate Z.</returns>
        public static Line CreateWithZ(this Line lineFrom, double z)
        {
            if (lineFrom is null) return null;

            // Only the end points are flattened, so the result is always a straight line even for
            // an input that was not.
            var p0 = new XYZ(lineFrom.GetEndPoint(0).X, lineFrom.GetEndPoint(0).Y, z);
            var p1 = new XYZ(lineFrom.GetEndPoint(1).X, lineFrom.GetEndPoint(1).Y, z);
            // Points closer than the minimum line length give whatever TryCreateLine returns
            // instead of a line.
            return GeometryUtils.TryCreateLine(p0, p1);
        }

        public static XYZ GetWithZ(this XYZ point, double z) => new XYZ(point.X, point.Y, z);

        public static double GetMinDistanceBetweenEndPoints(this Line line1, Line line2)
        {
            var p1 = line1.GetEndPoint(0);
            var p2 = line1.GetEndPoint(1);
            var p3 = line2.GetEndPoint(0);
            var p4 = line2.GetEndPoint(1);
            return new[]
            {
                p1.DistanceTo(p3),
                p1.DistanceTo(p4),
                p2.DistanceTo(p3),
                p2.DistanceTo(p4)
            }.Min();
        }

        public static XYZ GetFurthestPoint(this XYZ fromPoint, Line line)
        {
            var p0 = line.GetEndPoint(0);
            var p1 = line.GetEndPoint(1);
            // On equal distances the second end point is returned.
            return fromPoint.DistanceTo(p0) > fromPoint.DistanceTo(p1) ? p0 : p1;
        }

        public static XYZ GetFurthestPoint(this IEnumerable<XYZ> points, XYZ fromPoint)
        {
            XYZ maxPoint = null;
            double distance = double.NaN;
            foreach (var point in points)
            {
                var thisDistance = point.DistanceTo(fromPoint);
                // NaN marks that no point has been seen yet; an empty sequence returns null, and
                // on ties the first point is kept.
                if (double.IsNaN(distance) || thisDistance > distance)
                {
                    maxPoint = point;
                    distance = thisDistance;
                }
            }

            return maxPoint;
        }

        /// <summary>
        /// Добавить точку к коллекции, если такой уже нет с заданной точностью
        /// </summary>
        /// <param name="points">Колекция</param>
        /// <param name="point">Точка для добавления</param>
        /// <param name="tolerance">Точность</param>
        public static void AddIfNotSimilar(this List<XYZ> points, XYZ point, double? tolerance = null)
        {
            if (tolerance == null)
                tolerance = Tolerance;

            // Uses a strict less-than, so a point exactly Tolerance away is still added.
            if (points.Any(xyz => Math.Abs(xyz.DistanceTo(point)) < tolerance))
            {
            }
            else
                points.Add(point);
        }

        /// <summary>
        /// Проверка параллельности линий
        /// </summary>
        /// <param name="element1">Первый элемент</param>
        /// <param name="element2">Второй элемент</param>
        /// <returns></returns>
        public static bool IsParallelTo(this BaseLinearAdvancedElement element1, BaseLinearAdvancedElement element2)
        {
            // The near-zero tolerance makes this a strict parallelism test, unlike the looser
            // Tolerance used elsewhere.
            return GeometryUtils.IsParallelTo(element1.LocationLine, element2.LocationLine, 1e-09);
        }

        /// <summary>
        /// Проверка параллельности линий
        /// </summary>
        /// <param name="element1">Первый элемент</param>
        /// <param name="element2">Второй элемент</param>
        /// <returns></returns>
        public static bool IsParallelTo(this BaseLinearAdvancedElement element1, Element element2)
        {
            // Elements without a straight location curve are never parallel.
            return (element2.Location as LocationCurve)?.Curve is Line line2 &&
                   GeometryUtils.IsParallelTo(element1.LocationLine, line2, 1e-09);
        }

        /// <summary>
        /// Делит кривую на отрезки с заадной длиной
        /// </summary>
        /// <param name="curve">Исходная кривая</param>
        /// <param name="step">Длина отрезков</param>
        public static IEnumerable<XYZ> Divide(this Curve curve, double step)
        {
            // A curve no longer than the step yields just its two end points, so callers always
            // get at least two points.
            if (curve.Length > step)
            {
                double startParameter = curve.GetEndParameter(0);
                double endParameter = curve.GetEndParameter(1);
                // Parameter step equals the span divided by the number of whole steps, e.g. a
                // curve of length 10 with step 3 and parameters 0..10 gives a parameter step of 3.
                double parameterStep = (endParameter - startParameter) / (curve.Length / step);
                double parameterSum = startParameter;
                do
                {
                    yield return curve.Evaluate(parameterSum, false);
                    parameterSum += parameterStep;
                }
                while (parameterSum < endParameter);
                // The loop leaves parameterSum one step past the last emitted point, so the end
                // point is added only when that point is not on it within 0.0001; otherwise it
                // would be emitted twice or lost.
                if (Math.Abs(parameterSum - parameterStep - endParameter) > 0.0001)
                    yield return curve.GetEndPoint(1);
            }
            else
            {
                // if element has smaller length we use start and end point of it
                yield return curve.GetEndPoint(0);
                yield return curve.GetEndPoint(1);
            }
        }

        /// <summary>
        /// Достраивание линии до геометрии
        /// </summary>
        /// <param name="solid">Солид</param>
        /// <param name="line">Линия</param>
        /// <param name="accountForGaps">В слече наличия зазоров во внутреннем солиде, например отверстий. Если True, то рассматривается пересечение с внешним контуром солида.</param>
        public static Line GetInsideLine(this Solid solid, Line line, bool accountForGaps = false)
        {
            // The catch clauses treat Revit's failure to intersect as no result rather than an
            // error.
            SolidCurveIntersection result;
            try
            {
                result = solid.IntersectWithCurve(line, new SolidCurveIntersectionOptions
                {
                    ResultType = SolidCurveIntersectionMode.CurveSegmentsInside
                });
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                // Argument out of range - for ray not intersecting the solid?
                return null;
            }
            catch (Autodesk.Revit.Exceptions.InternalException)
            {
                // Internal error - курв не пересекает солид?
                return null;
            }

            // Null here or no straight segments below means the line does not reach the solid.
            if (result is null)
                return null;

            if (accountForGaps)
            {
                var points = new List<XYZ>();
                for (int i = 0; i < result.SegmentCount; i++)
                {
                    if (result.GetCurveSegment(i) is Line resultLine)
                    {
                        points.Add(resultLine.GetEndPoint(0));
                        points.Add(resultLine.GetEndPoint(1));
                    }
                }

                // With gaps, every inside segment is merged into one line between the two most
                // distant end points, bridging openings inside the solid.
                var furthest = GeometryUtils.GetFurthestPoints(points);
                points = new List<XYZ>(2) { furthest.Item1, furthest.Item2 };
                // Orders the two points by distance from the start of the input line so the result
                // keeps the input's direction.
                points.Sort((p1, p2) => p1.DistanceTo(line.GetEndPoint(0))
                    .CompareTo(p2.DistanceTo(line.GetEndPoint(0))));

                return GeometryUtils.TryCreateLine(points[0], points[1]);
            }
            else
            {
                // Without gaps only the first straight inside segment is returned; later segments
                // are ignored.
                for (int i = 0; i < result.SegmentCount; i++)
                {
                    if (result.GetCurveSegment(i) is Line needInside)
                        return needInside;
                }

                return null;
            }
        }

        /// <summary>Проверка наличия пересечения с линиями</summary>
        /// <param name="curves">Список линий</param>
        /// <param name="curve">Проверяемая линия</param>
        public static bool HasIntersection(this List<Curve> curves, Curve curve)
        {
            foreach (var needCurve in curves)
            {
                if (GeometryUtils.IsIntersectCurve(needCurve, curve))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the solid of the element.
        /// </summary>
        /// <param name="element">The element to get the solid.</param>
        /// <param name="transform">The transformation of the element.</param>
        /// <returns>The solid of the element.</returns>
        /// <exception cref="Exception">Thrown when failed to retrieve the solid from the element.</exception>
        public static Solid GetSolid(this Element element, Transform transform = null)
        {
            // Geometry is read at fine detail without hidden objects; with no transform the
            // identity is used, so coordinates stay in model space.
            foreach (GeometryObject geometryObject in element.get_Geometry(GetSolidOptions).GetTransformed(transform ?? Transform.Identity))
            {
                // Only the first solid with positive volume is returned; empty solids that Revit
                // often emits are skipped.
                if (geometryObject is Solid { Volume: > 0d } solid)
                {
                    return solid;
                }
            }

            // Elements without a solid body throw instead of returning null.
            throw new Exception($"Failed retrieve solid from element {element.Id}");
        }

        public static Line CreateLongerLineFromTwoLines(Line line1, Line line2)
        {
            var p1 = line1.GetEndPoint(0);
            var p2 = line1.GetEndPoint(1);
            var p3 = line2.GetEndPoint(0);
            var p4 = line2.GetEndPoint(1);

            var points = new List<XYZ>(4) { p1, p2, p3, p4 };
            XYZ p = null;
            XYZ q = null;
            // Compares every ordered pair of the four end points and keeps the pair furthest
            // apart, so the result spans both lines whatever their directions; p and q start as
            // the first two candidates so the first comparison has something to beat.
            for (int i = points.Count - 1; i >= 0; i--)
            {
                if (p is null)
                    p = points[i];

                for (int j = 0; j < points.Count; j++)
                {
                    if (i == j)
                        continue;

                    if (q is null)
                    {
                        q = points[j];
                        continue;
                    }

                    if (points[i].DistanceTo(points[j]) > p.DistanceTo(q))
                    {
                        p = points[i];
                        q = points[j];
                    }
                }
            }

            // If all four points coincide, p and q are equal and CreateBound fails on a
            // zero-length line.
            return Line.CreateBound(p, q);
        }

        public static bool IsLieOnAnyPlanarFace(this Curve curve, IEnumerable<PlanarFace> planarFaces)
        {
            var p1 = curve.GetEndPoint(0);
            var p2 = curve.GetEndPoint(1);
            foreach (var planarFace in planarFaces)
            {
                // Both end points must lie within Tolerance of the same face; a null projection,
                // beyond the face bounds, skips that face.
                if (planarFace.Project(p1) is { } projectResult1 &&
                    planarFace.Project(p2) is { } projectResult2 &&
                    projectResult1.Distance <= Tolerance &&
                    projectResult2.Distance <= Tolerance)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Lines match in either direction, so reversed copies count as equal.
        /// </summary>
        public static bool IsEqualTo(this Line line, Line checkedLine)
        {
            if (Math.Abs(line.GetEndPoint(0).DistanceTo(checkedLine.GetEndPoint(0))) < Tolerance
                && Math.Abs(line.GetEndPoint(1).DistanceTo(checkedLine.GetEndPoint(1))) < Tolerance)
                return true;

            if (Math.Abs(line.GetEndPoint(0).DistanceTo(checkedLine.GetEndPoint(1))) < Tolerance
                && Math.Abs(line.GetEndPoint(1).DistanceTo(checkedLine.GetEndPoint(0))) < Tolerance)
                return true;

            return false;
        }

        public static bool HasEqualLine(this List<Line> lines, Line line) => lines.Any(l => l.IsEqualTo(line));
    }
}
