using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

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
        /// Линия параллельна направлению
        /// </summary>
        public static bool IsParallelTo(this Line line, XYZ direction) => line.Direction.IsParallelTo(direction);

        /// <summary>
        /// У тела есть грани и объем
        /// </summary>
        public static bool HasVolume(this Solid solid) => solid != null && solid.Faces.Size > 0 && solid.Volume > 0;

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
        /// Кривые пересекаются или касаются; точки их пересечения
        /// </summary>
        public static bool IsIntersectCurve(this Curve curve, Curve other, out IList<CurveOverlapPoint> points)
        {
            var result = curve.Intersect(other, CurveIntersectResultOption.Detailed);
            points = result.GetOverlaps();
            return result.Result == SetComparisonResult.Overlap || result.Result == SetComparisonResult.Equal;
        }

        /// <summary>
        /// Точка пересечения прямой (без границ) с плоскостью; null - прямая параллельна плоскости.
        /// Параметр - расстояние от начала линии до точки по ее направлению
        /// </summary>
        public static XYZ GetLinePlaneIntersection(this Line line, Plane plane, ref double lineParameter)
        {
            var origin = line.IsBound ? line.GetEndPoint(0) : line.Origin;
            var denominator = plane.Normal.DotProduct(line.Direction);
            if (Math.Abs(denominator) < Tolerance)
                return null;

            lineParameter = plane.Normal.DotProduct(plane.Origin - origin) / denominator;
            return origin + line.Direction * lineParameter;
        }

        /// <summary>
        /// Проекция линии на плоскость
        /// </summary>
        public static Line ProjectOnto(this Plane plane, Line line) =>
            Line.CreateBound(plane.ProjectOnto(line.GetEndPoint(0)), plane.ProjectOnto(line.GetEndPoint(1)));

        /// <summary>
        /// Кривая пересекает тело; отрезки кривой внутри тела
        /// </summary>
        public static bool IsIntersectSolid(this Curve curve, Solid solid, out List<Curve> insideCurves)
        {
            var intersection = solid.IntersectWithCurve(curve, new SolidCurveIntersectionOptions());
            insideCurves = Enumerable.Range(0, intersection.SegmentCount).Select(intersection.GetCurveSegment).ToList();
            return insideCurves.Count > 0;
        }
    }
}
