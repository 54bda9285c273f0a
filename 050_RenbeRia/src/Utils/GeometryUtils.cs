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
        /// Кривые пересекаются или касаются; точки пересечения записываются в <paramref name="points"/>
        /// </summary>
        public static bool IsIntersectCurve(this Curve curve, Curve other, ref List<CurveIntersectionPoint> points)
        {
            var result = curve.Intersect(other, out var resultArray);
            points = resultArray?.Select(r => new CurveIntersectionPoint(
                r.XYZPoint, r.UVPoint?.U ?? r.Parameter, r.UVPoint?.V ?? other.Project(r.XYZPoint).Parameter)).ToList()
                ?? new List<CurveIntersectionPoint>();
            return result == SetComparisonResult.Overlap || result == SetComparisonResult.Equal;
        }

        /// <summary>
        /// Результат сравнения кривых - один из заданных
        /// </summary>
        /// <param name="curve">Кривая</param>
        /// <param name="other">Другая кривая</param>
        /// <param name="results">Результаты сравнения, которые считаются пересечением</param>
        public static bool IsIntersectCurve(this Curve curve, Curve other, List<SetComparisonResult> results) =>
            results.Contains(curve.Intersect(other));

        /// <summary>
        /// Кривая проходит через тело
        /// </summary>
        public static bool IsIntersectSolid(this Curve curve, Solid solid) =>
            solid != null &&
            solid.IntersectWithCurve(curve, new SolidCurveIntersectionOptions()).SegmentCount > 0;

        /// <summary>
        /// Точка - конец кривой
        /// </summary>
        public static bool IsEndPoint(this Curve curve, XYZ point, double tolerance) =>
            curve.GetEndPoint(0).DistanceTo(point) <= tolerance || curve.GetEndPoint(1).DistanceTo(point) <= tolerance;

        /// <summary>
        /// Упорядочить кривые в цепочку: конец каждой кривой - начало следующей (кривые при необходимости
        /// разворачиваются). Если цепочка не складывается, выбрасывается исключение
        /// </summary>
        public static void Orient(this List<Curve> curves, double tolerance = 1e-9)
        {
            for (var i = 1; i < curves.Count; i++)
            {
                var end = curves[i - 1].GetEndPoint(1);
                var next = -1;
                var reverse = false;
                for (var j = i; j < curves.Count && next < 0; j++)
                {
                    if (curves[j].GetEndPoint(0).DistanceTo(end) <= tolerance)
                        next = j;
                    else if (curves[j].GetEndPoint(1).DistanceTo(end) <= tolerance)
                        (next, reverse) = (j, true);
                }

                if (next < 0)
                    throw new InvalidOperationException("The curves do not make a chain");
                var curve = curves[next];
                curves.RemoveAt(next);
                curves.Insert(i, reverse ? curve.CreateReversed() : curve);
            }
        }

        /// <summary>
        /// Объединить соседние линии, лежащие на одной прямой
        /// </summary>
        /// <param name="curves">Кривые цепочки</param>
        /// <param name="isClosed">Цепочка замкнута: последняя кривая соседствует с первой</param>
        public static List<Curve> MergeStraightLines(this List<Curve> curves, bool isClosed = true)
        {
            var result = new List<Curve>();
            foreach (var curve in curves)
            {
                if (result.Count > 0 && TryMerge(result[result.Count - 1], curve) is { } merged)
                    result[result.Count - 1] = merged;
                else
                    result.Add(curve);
            }

            if (isClosed && result.Count > 2 && TryMerge(result[result.Count - 1], result[0]) is { } closing)
            {
                result[0] = closing;
                result.RemoveAt(result.Count - 1);
            }

            return result;
        }

        /// <summary>
        /// Замкнуть цепочку кривых: разрывы между концом кривой и началом следующей (и между последней и
        /// первой) заполняются отрезками
        /// </summary>
        public static List<Curve> GetClosed(this List<Curve> curves)
        {
            var result = new List<Curve>();
            for (var i = 0; i < curves.Count; i++)
            {
                result.Add(curves[i]);
                var gap = TryCreateLine(curves[i].GetEndPoint(1), curves[(i + 1) % curves.Count].GetEndPoint(0));
                if (gap != null)
                    result.Add(gap);
            }

            return result;
        }

        /// <summary>
        /// Проекции кривых на плоскость (кривые, вырождающиеся в точку, пропускаются)
        /// </summary>
        public static List<Curve> GetOnPlane(this IEnumerable<Curve> curves, Plane plane)
        {
            var result = new List<Curve>();
            foreach (var curve in curves)
            {
                if (curve is Arc arc && arc.Normal.IsParallelTo(plane.Normal))
                {
                    var start = plane.ProjectOnto(arc.GetEndPoint(0));
                    var end = plane.ProjectOnto(arc.GetEndPoint(1));
                    if (start.DistanceTo(end) > Tolerance)
                        result.Add(Arc.Create(start, end, plane.ProjectOnto(arc.Evaluate(0.5, true))));
                    continue;
                }

                var points = curve is Line ? new List<XYZ> { curve.GetEndPoint(0), curve.GetEndPoint(1) } : curve.Tessellate();
                var projected = points.Select(plane.ProjectOnto).ToList();
                for (var i = 1; i < projected.Count; i++)
                {
                    if (TryCreateLine(projected[i - 1], projected[i]) is { } line)
                        result.Add(line);
                }
            }

            return result;
        }

        private static Curve TryMerge(Curve first, Curve second)
        {
            if (first is not Line a || second is not Line b || !a.IsParallelTo(b) ||
                a.Direction.DotProduct(b.Direction) < 0 || a.GetEndPoint(1).DistanceTo(b.GetEndPoint(0)) > Tolerance)
                return null;
            return Line.CreateBound(a.GetEndPoint(0), b.GetEndPoint(1));
        }
    }
}
