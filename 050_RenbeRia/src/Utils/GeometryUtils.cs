using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Models;

namespace RenbeRia.Utils
{
    /// <summary>
    /// Геометрические утилиты для точек, линий и плоскостей Revit
    /// </summary>
    public static class GeometryUtils
    {
        /// <summary>
        /// Допуск сравнения длин и координат (футы)
        /// </summary>
        public const double Tolerance = 0.0001;

        /// <summary>
        /// Линия между точками или null, если точки слишком близки для линии Revit
        /// </summary>
        public static Line TryCreateLine(this XYZ start, XYZ end)
        {
            if (start == null || end == null || start.DistanceTo(end) <= 1.0 / 16 / 12 * 0.5)
                return null;
            return Line.CreateBound(start, end);
        }

        /// <summary>
        /// Проекция точки на плоскость
        /// </summary>
        public static XYZ ProjectOnto(this Plane plane, XYZ point)
        {
            var distance = plane.Normal.DotProduct(point - plane.Origin);
            return point - distance * plane.Normal;
        }

        /// <summary>
        /// Векторы параллельны (в том числе противоположны)
        /// </summary>
        public static bool IsParallelTo(this XYZ vector, XYZ other) =>
            vector.Normalize().CrossProduct(other.Normalize()).GetLength() < Tolerance;

        /// <summary>
        /// Векторы перпендикулярны
        /// </summary>
        public static bool IsPerpendicularTo(this XYZ vector, XYZ other) =>
            System.Math.Abs(vector.Normalize().DotProduct(other.Normalize())) < Tolerance;

        /// <summary>
        /// Линии параллельны
        /// </summary>
        public static bool IsParallelTo(this Line line, Line other) => line.Direction.IsParallelTo(other.Direction);

        /// <summary>
        /// Векторы параллельны (в том числе противоположны) с заданным допуском
        /// </summary>
        public static bool IsParallelTo(this XYZ vector, XYZ other, double tolerance) =>
            vector.Normalize().CrossProduct(other.Normalize()).GetLength() < tolerance;

        /// <summary>
        /// Середина линии
        /// </summary>
        public static XYZ GetCenterPoint(this Line line) => (line.GetEndPoint(0) + line.GetEndPoint(1)) / 2;

        /// <summary>
        /// Линия, удлиненная на заданную длину в обе стороны
        /// </summary>
        public static Line GetExtended(this Line line, double length)
        {
            var direction = line.Direction;
            return Line.CreateBound(line.GetEndPoint(0) - direction * length, line.GetEndPoint(1) + direction * length);
        }

        /// <summary>
        /// Кривые пересекаются или касаются
        /// </summary>
        public static bool IsIntersectCurve(this Curve curve, Curve other)
        {
            var result = curve.Intersect(other);
            return result == SetComparisonResult.Overlap || result == SetComparisonResult.Equal;
        }

        /// <summary>
        /// Линия параллельна направлению с заданным допуском
        /// </summary>
        public static bool IsParallelTo(this Line line, XYZ direction, double tolerance) =>
            line.Direction.IsParallelTo(direction, tolerance);

        /// <summary>
        /// Линии параллельны с заданным допуском
        /// </summary>
        public static bool IsParallelTo(this Line line, Line other, double tolerance) =>
            line.Direction.IsParallelTo(other.Direction, tolerance);

        /// <summary>
        /// У кривых есть общий конец (с заданным допуском)
        /// </summary>
        public static bool HasSameEndPoint(this Curve curve, Curve other, double tolerance)
        {
            for (var i = 0; i < 2; i++)
            {
                for (var j = 0; j < 2; j++)
                {
                    if (curve.GetEndPoint(i).IsAlmostEqualTo(other.GetEndPoint(j), tolerance))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Кривые пересекаются: точки пересечения с параметрами точки на каждой кривой
        /// </summary>
        public static bool IsIntersectCurve(this Curve curve, Curve other, out List<CurveIntersectionPoint> points)
        {
            points = new List<CurveIntersectionPoint>();
            var result = curve.Intersect(other, out var results);
            if (result != SetComparisonResult.Overlap && result != SetComparisonResult.Subset && result != SetComparisonResult.Superset)
                return false;
            if (results != null)
            {
                foreach (IntersectionResult r in results)
                    points.Add(new CurveIntersectionPoint(r.XYZPoint, r.UVPoint?.U ?? r.Parameter, r.UVPoint?.V ?? 0));
            }

            return points.Count > 0;
        }

        /// <summary>
        /// Все точки ребер тела (точки разбиения каждого ребра, без повторов)
        /// </summary>
        public static IEnumerable<XYZ> GetAllPoint(this Solid solid) =>
            Distinct(solid.Edges.Cast<Edge>().SelectMany(e => e.Tessellate()));

        /// <summary>
        /// Все точки ребер грани (точки разбиения каждого ребра ее контуров, без повторов)
        /// </summary>
        public static IEnumerable<XYZ> GetAllPoint(this Face face) =>
            Distinct(face.EdgeLoops.Cast<EdgeArray>().SelectMany(l => l.Cast<Edge>()).SelectMany(e => e.Tessellate()));

        /// <summary>
        /// Две самые удаленные друг от друга точки
        /// </summary>
        public static (XYZ, XYZ) GetFurthestPoints(this IList<XYZ> points)
        {
            var result = (points[0], points[0]);
            var max = -1.0;
            for (var i = 0; i < points.Count; i++)
            {
                for (var j = i + 1; j < points.Count; j++)
                {
                    var distance = points[i].DistanceTo(points[j]);
                    if (distance > max)
                    {
                        max = distance;
                        result = (points[i], points[j]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Часть линии внутри тела (первый отрезок) или null, если линия не проходит через тело
        /// </summary>
        public static Curve GetInsideLine(this Solid solid, Line line)
        {
            var intersection = solid.IntersectWithCurve(
                line, new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside });
            return intersection.SegmentCount > 0 ? intersection.GetCurveSegment(0) : null;
        }

        /// <summary>
        /// Объединение тел (тела, которые не объединяются, пропускаются)
        /// </summary>
        public static Solid GetUnionSolid(IList<Solid> solids)
        {
            Solid union = null;
            foreach (var solid in solids.Where(s => s != null && s.Volume > 0))
            {
                try
                {
                    union = union == null
                        ? solid
                        : BooleanOperationsUtils.ExecuteBooleanOperation(union, solid, BooleanOperationsType.Union);
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                {
                    // the boolean failed for this solid: the union goes on without it
                }
            }

            return union ?? solids.FirstOrDefault();
        }

        /// <summary>
        /// Кривые цепочки, в которой соседние прямые на одной прямой (сонаправленные и касающиеся) слиты в одну.
        /// Если <paramref name="isClosed"/>, то цепочка замкнута и последняя прямая сливается и с первой
        /// </summary>
        public static List<Curve> MergeStraightLines(List<Curve> curves, bool isClosed)
        {
            var result = new List<Curve>();
            foreach (var curve in curves)
            {
                if (result.Count > 0 && TryMerge(result[result.Count - 1], curve, out var merged))
                    result[result.Count - 1] = merged;
                else
                    result.Add(curve);
            }

            if (isClosed && result.Count > 1 && TryMerge(result[result.Count - 1], result[0], out var closing))
            {
                result[0] = closing;
                result.RemoveAt(result.Count - 1);
            }

            return result;
        }

        /// <summary>
        /// Цепочка кривых, замкнутая линией от конца последней кривой к началу первой, если между ними разрыв
        /// </summary>
        public static List<Curve> GetClosed(List<Curve> curves)
        {
            var result = curves.ToList();
            if (result.Count == 0)
                return result;
            var closing = result[result.Count - 1].GetEndPoint(1).TryCreateLine(result[0].GetEndPoint(0));
            if (closing != null)
                result.Add(closing);
            return result;
        }

        /// <summary>
        /// Упорядочить и развернуть кривые на месте так, чтобы каждая начиналась в конце предыдущей
        /// </summary>
        /// <exception cref="InvalidOperationException">Кривые не складываются в цепочку с таким допуском</exception>
        public static void Orient(List<Curve> curves, double tolerance)
        {
            for (var i = 0; i + 1 < curves.Count; i++)
            {
                var end = curves[i].GetEndPoint(1);
                var next = -1;
                for (var j = i + 1; j < curves.Count && next < 0; j++)
                {
                    if (curves[j].GetEndPoint(0).IsAlmostEqualTo(end, tolerance))
                    {
                        next = j;
                    }
                    else if (curves[j].GetEndPoint(1).IsAlmostEqualTo(end, tolerance))
                    {
                        curves[j] = curves[j].CreateReversed();
                        next = j;
                    }
                }

                if (next < 0)
                    throw new InvalidOperationException("The curves don't join into a chain");
                (curves[i + 1], curves[next]) = (curves[next], curves[i + 1]);
            }
        }

        private static bool TryMerge(Curve first, Curve second, out Curve merged)
        {
            merged = null;
            if (!(first is Line a) || !(second is Line b) || !a.Direction.IsAlmostEqualTo(b.Direction, Tolerance) ||
                !a.GetEndPoint(1).IsAlmostEqualTo(b.GetEndPoint(0), Tolerance))
                return false;
            merged = Line.CreateBound(a.GetEndPoint(0), b.GetEndPoint(1));
            return true;
        }

        private static IEnumerable<XYZ> Distinct(IEnumerable<XYZ> points)
        {
            var result = new List<XYZ>();
            foreach (var point in points)
            {
                if (!result.Any(p => p.IsAlmostEqualTo(point, Tolerance)))
                    result.Add(point);
            }

            return result;
        }
    }
}
