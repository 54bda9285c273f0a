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
        /// Кривые пересекаются или касаются; точки пересечения - в <paramref name="intersectionPoints"/>
        /// </summary>
        public static bool IsIntersectCurve(this Curve curve, Curve other, out List<CurveIntersectionPoint> intersectionPoints)
        {
            var result = curve.Intersect(other, out var resultArray);
            intersectionPoints = resultArray == null
                ? new List<CurveIntersectionPoint>()
                : resultArray.Select(r => new CurveIntersectionPoint(r.XYZPoint, r.UVPoint?.U ?? r.Parameter, r.UVPoint?.V ?? 0)).ToList();
            return result == SetComparisonResult.Overlap || result == SetComparisonResult.Equal;
        }

        /// <summary>
        /// Результат сравнения кривых - один из заданных
        /// </summary>
        public static bool IsIntersectCurve(this Curve curve, Curve other, IList<SetComparisonResult> results) =>
            results.Contains(curve.Intersect(other));

        /// <summary>
        /// Линии параллельны с заданным допуском
        /// </summary>
        public static bool IsParallelTo(this Line line, Line other, double tolerance) =>
            line.Direction.IsParallelTo(other.Direction, tolerance);

        /// <summary>
        /// Точка совпадает с одним из концов линии с заданным допуском
        /// </summary>
        public static bool IsEndPoint(this Line line, XYZ point, double tolerance) =>
            line.GetEndPoint(0).DistanceTo(point) <= tolerance || line.GetEndPoint(1).DistanceTo(point) <= tolerance;

        /// <summary>
        /// У линий есть общая конечная точка (с заданным допуском)
        /// </summary>
        public static bool HasSameEndPoint(this Line line, Line other, double tolerance) =>
            line.IsEndPoint(other.GetEndPoint(0), tolerance) || line.IsEndPoint(other.GetEndPoint(1), tolerance);

        /// <summary>
        /// Линия с переставленными концами
        /// </summary>
        public static Line GetSwapped(this Line line) => Line.CreateBound(line.GetEndPoint(1), line.GetEndPoint(0));

        /// <summary>
        /// Две наиболее удаленные друг от друга точки набора
        /// </summary>
        public static Tuple<XYZ, XYZ> GetFurthestPoints(this IEnumerable<XYZ> points)
        {
            var list = points.ToList();
            Tuple<XYZ, XYZ> result = null;
            var maxDistance = -1.0;
            for (var i = 0; i < list.Count; i++)
            {
                for (var j = i + 1; j < list.Count; j++)
                {
                    var distance = list[i].DistanceTo(list[j]);
                    if (distance > maxDistance)
                    {
                        maxDistance = distance;
                        result = Tuple.Create(list[i], list[j]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// В наборе есть точка, совпадающая с заданной (с допуском <see cref="Tolerance"/>)
        /// </summary>
        public static bool HasSimilarPoint(this IEnumerable<XYZ> points, XYZ point) =>
            points.Any(p => p.DistanceTo(point) < Tolerance);

        /// <summary>
        /// Линии перпендикулярны
        /// </summary>
        public static bool IsPerpendicularTo(this Line line, Line other) => line.Direction.IsPerpendicularTo(other.Direction);

        /// <summary>
        /// Линия параллельна направлению с заданным допуском
        /// </summary>
        public static bool IsParallelTo(this Line line, XYZ direction, double tolerance) =>
            line.Direction.IsParallelTo(direction, tolerance);

        /// <summary>
        /// Ближайший к точке конец линии
        /// </summary>
        public static XYZ GetNearestEndTo(this Line line, XYZ point) =>
            line.GetEndPoint(0).DistanceTo(point) <= line.GetEndPoint(1).DistanceTo(point) ? line.GetEndPoint(0) : line.GetEndPoint(1);

        /// <summary>
        /// Линия, укороченная на заданную длину с каждого конца
        /// </summary>
        public static Line GetReduced(this Line line, double length) =>
            Line.CreateBound(line.GetEndPoint(0) + line.Direction * length, line.GetEndPoint(1) - line.Direction * length);

        /// <summary>
        /// Первый отрезок линии внутри тела или null, если линия тело не пересекает
        /// </summary>
        public static Line GetInsideLine(this Solid solid, Line line)
        {
            try
            {
                var result = solid.IntersectWithCurve(line, new SolidCurveIntersectionOptions
                {
                    ResultType = SolidCurveIntersectionMode.CurveSegmentsInside
                });
                return result?.OfType<Line>().FirstOrDefault();
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Расстояние от плоскости до точки
        /// </summary>
        public static double DistanceTo(this Plane plane, XYZ point) => Math.Abs(plane.Normal.DotProduct(point - plane.Origin));

        /// <summary>
        /// Линия параллельна направлению
        /// </summary>
        public static bool IsParallelTo(this Line line, XYZ direction) => line.Direction.IsParallelTo(direction);

        /// <summary>
        /// Линии лежат на одной прямой
        /// </summary>
        public static bool IsLieOnSameStraightLine(this Line line, Line other)
        {
            if (!line.IsParallelTo(other))
                return false;
            var offset = other.GetEndPoint(0) - line.GetEndPoint(0);
            return offset.GetLength() < Tolerance || offset.CrossProduct(line.Direction).GetLength() < Tolerance;
        }

        /// <summary>
        /// Все точки ребер грани
        /// </summary>
        public static IEnumerable<XYZ> GetAllPoint(this Face face) =>
            face.EdgeLoops.Cast<EdgeArray>().SelectMany(loop => loop.Cast<Edge>()).SelectMany(e => e.Tessellate());

        /// <summary>
        /// Все точки ребер тела
        /// </summary>
        public static IEnumerable<XYZ> GetAllPoint(this Solid solid) =>
            solid.Edges.Cast<Edge>().SelectMany(e => e.Tessellate());

        /// <summary>
        /// Объединение тел
        /// </summary>
        /// <param name="solids">Тела</param>
        /// <param name="ignoreErrors">Пропускать тела, объединение с которыми не удалось (иначе - исключение)</param>
        public static Solid GetUnionSolid(IEnumerable<Solid> solids, bool ignoreErrors = true)
        {
            Solid result = null;
            foreach (var solid in solids.Where(s => s != null))
            {
                try
                {
                    result = result == null
                        ? solid
                        : BooleanOperationsUtils.ExecuteBooleanOperation(result, solid, BooleanOperationsType.Union);
                }
                catch (Exception) when (ignoreErrors)
                {
                    // тело, объединение с которым не удалось, пропускается
                }
            }

            return result;
        }

        /// <summary>
        /// Соседние отрезки, лежащие на одной прямой, объединяются в один
        /// </summary>
        /// <param name="curves">Последовательные кривые контура</param>
        /// <param name="mergeLastWithFirst">Объединять также последний отрезок с первым (замкнутый контур)</param>
        public static List<Curve> MergeStraightLines(this List<Curve> curves, bool mergeLastWithFirst = true)
        {
            var result = new List<Curve>();
            foreach (var curve in curves)
            {
                if (result.Count > 0 && TryMerge(result[result.Count - 1], curve, out var merged))
                    result[result.Count - 1] = merged;
                else
                    result.Add(curve);
            }

            if (mergeLastWithFirst && result.Count > 2 && TryMerge(result[result.Count - 1], result[0], out var closing))
            {
                result[0] = closing;
                result.RemoveAt(result.Count - 1);
            }

            return result;
        }

        /// <summary>
        /// Кривые упорядочиваются и разворачиваются так, чтобы каждая начиналась в конце предыдущей
        /// </summary>
        /// <param name="curves">Кривые</param>
        /// <param name="tolerance">Допуск совпадения точек</param>
        public static void Orient(this List<Curve> curves, double tolerance = Tolerance)
        {
            for (var i = 1; i < curves.Count; i++)
            {
                var end = curves[i - 1].GetEndPoint(1);
                for (var j = i; j < curves.Count; j++)
                {
                    var curve = curves[j];
                    if (curve.GetEndPoint(1).DistanceTo(end) <= tolerance && curve.GetEndPoint(0).DistanceTo(end) > tolerance)
                        curve = curve.CreateReversed();
                    if (curve.GetEndPoint(0).DistanceTo(end) > tolerance)
                        continue;
                    curves.RemoveAt(j);
                    curves.Insert(i, curve);
                    break;
                }
            }
        }

        private static bool TryMerge(Curve first, Curve second, out Curve merged)
        {
            merged = null;
            if (first is not Line a || second is not Line b || !a.IsParallelTo(b)
                || a.GetEndPoint(1).DistanceTo(b.GetEndPoint(0)) > Tolerance)
                return false;
            merged = Line.CreateBound(a.GetEndPoint(0), b.GetEndPoint(1));
            return true;
        }
    }
}
