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
        /// Векторы перпендикулярны
        /// </summary>
        public static bool IsPerpendicularTo(this XYZ vector, XYZ other) =>
            System.Math.Abs(vector.Normalize().DotProduct(other.Normalize())) < Tolerance;

        /// <summary>
        /// Линии параллельны
        /// </summary>
        public static bool IsParallelTo(this Line line, Line other) => line.Direction.IsParallelTo(other.Direction);

        /// <summary>
        /// Линия параллельна направлению
        /// </summary>
        public static bool IsParallelTo(this Line line, XYZ direction) => line.Direction.IsParallelTo(direction);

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
        /// Кривые пересекаются; точки пересечения с параметрами на обеих кривых
        /// </summary>
        public static bool IsIntersectCurve(Curve curve, Curve other, ref List<RenbeRia.Models.CurveIntersectionPoint> intersectionPoints)
        {
            intersectionPoints = new List<RenbeRia.Models.CurveIntersectionPoint>();
            var result = curve.Intersect(other, out var resultArray);
            if (result != SetComparisonResult.Overlap || resultArray == null)
                return false;
            foreach (IntersectionResult intersection in resultArray)
            {
                var otherParameter = other.Project(intersection.XYZPoint)?.Parameter ?? 0;
                intersectionPoints.Add(new RenbeRia.Models.CurveIntersectionPoint(intersection.XYZPoint, intersection.Parameter, otherParameter));
            }

            return intersectionPoints.Count > 0;
        }

        /// <summary>
        /// Солид имеет объем
        /// </summary>
        public static bool HasVolume(this Solid solid) => solid != null && solid.Volume > 0;

        /// <summary>
        /// Часть линии внутри солида: от начала первого внутреннего отрезка до конца последнего, или null
        /// </summary>
        public static Line GetInsideLine(this Solid solid, Line line)
        {
            var result = solid?.IntersectWithCurve(line, new SolidCurveIntersectionOptions
            {
                ResultType = SolidCurveIntersectionMode.CurveSegmentsInside
            });
            if (result == null || result.SegmentCount == 0)
                return null;
            return Line.CreateBound(result.GetCurveSegment(0).GetEndPoint(0), result.GetCurveSegment(result.SegmentCount - 1).GetEndPoint(1));
        }

        /// <summary>
        /// Точка пересечения неограниченной линии с плоскостью и ее параметр на линии
        /// </summary>
        public static XYZ GetLinePlaneIntersection(this Line line, Plane plane, out double lineParameter)
        {
            var start = line.GetEndPoint(0);
            var distance = plane.Normal.DotProduct(plane.Origin - start) / plane.Normal.DotProduct(line.Direction);
            lineParameter = line.GetEndParameter(0) + distance;
            return start + line.Direction * distance;
        }

        /// <summary>
        /// Упорядочивает кривые в цепочку: каждая следующая начинается в конце предыдущей (кривые разворачиваются при необходимости)
        /// </summary>
        public static void Orient(this List<Curve> curves)
        {
            for (var i = 1; i < curves.Count; i++)
            {
                var end = curves[i - 1].GetEndPoint(1);
                var next = curves.Skip(i).OrderBy(c => Math.Min(c.GetEndPoint(0).DistanceTo(end), c.GetEndPoint(1).DistanceTo(end))).First();
                curves.Remove(next);
                curves.Insert(i, next.GetEndPoint(0).DistanceTo(end) <= next.GetEndPoint(1).DistanceTo(end) ? next : next.CreateReversed());
            }
        }
    }
}
