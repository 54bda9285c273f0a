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
        /// Точка пересечения неограниченной линии с плоскостью; lineParameter - расстояние от начала линии до неё
        /// (null, если линия параллельна плоскости)
        /// </summary>
        public static XYZ GetLinePlaneIntersection(this Line line, Plane plane, ref double lineParameter)
        {
            var start = line.GetEndPoint(0);
            var direction = line.Direction;
            var denominator = plane.Normal.DotProduct(direction);
            if (Math.Abs(denominator) < 1e-12)
                return null;
            lineParameter = plane.Normal.DotProduct(plane.Origin - start) / denominator;
            return start + direction * lineParameter;
        }

        /// <summary>
        /// Две наиболее удалённые друг от друга точки
        /// </summary>
        public static Tuple<XYZ, XYZ> GetFurthestPoints(IList<XYZ> points)
        {
            Tuple<XYZ, XYZ> result = null;
            var maxDistance = -1.0;
            for (var i = 0; i < points.Count; i++)
            {
                for (var j = i + 1; j < points.Count; j++)
                {
                    var distance = points[i].DistanceTo(points[j]);
                    if (distance > maxDistance)
                    {
                        maxDistance = distance;
                        result = Tuple.Create(points[i], points[j]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Кривая проходит через солид
        /// </summary>
        public static bool IsIntersectSolid(this Curve curve, Solid solid) =>
            solid != null && curve != null &&
            solid.IntersectWithCurve(curve, new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside }).SegmentCount > 0;

        /// <summary>
        /// Объединение солидов; при ignoreErrors солиды, которые не удалось объединить, пропускаются
        /// </summary>
        public static Solid GetUnionSolid(IList<Solid> solids, bool ignoreErrors)
        {
            Solid result = null;
            foreach (var solid in solids.Where(s => s != null))
            {
                if (result == null)
                {
                    result = solid;
                    continue;
                }

                try
                {
                    result = BooleanOperationsUtils.ExecuteBooleanOperation(result, solid, BooleanOperationsType.Union);
                }
                catch (Exception) when (ignoreErrors)
                {
                }
            }

            return result;
        }

        /// <summary>
        /// Солиды пересекаются (их общая часть имеет объём)
        /// </summary>
        public static bool Intersect(this Solid solid, Solid other)
        {
            if (solid == null || other == null)
                return false;
            var intersection = BooleanOperationsUtils.ExecuteBooleanOperation(solid, other, BooleanOperationsType.Intersect);
            return intersection != null && intersection.Volume > 0;
        }

        /// <summary>
        /// Солид имеет объём
        /// </summary>
        public static bool HasVolume(this Solid solid) => solid != null && solid.Volume > 0;

        /// <summary>
        /// Часть отрезка внутри солида (наиболее длинная), или исходный отрезок, если он не проходит через солид
        /// </summary>
        public static Line GetInsideLine(this Solid solid, Line line)
        {
            var inside = solid.IntersectWithCurve(line, new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside });
            return inside.OfType<Line>().OrderByDescending(l => l.Length).FirstOrDefault() ?? line;
        }

        /// <summary>
        /// Начальные точки кривых контура
        /// </summary>
        public static IEnumerable<XYZ> GetEndPoints(this CurveLoop curveLoop) => curveLoop.Select(c => c.GetEndPoint(0));

        /// <summary>
        /// Плоскость плоской грани
        /// </summary>
        public static Plane GetPlane(this PlanarFace face) => Plane.CreateByNormalAndOrigin(face.FaceNormal, face.Origin);

        /// <summary>
        /// Вектор от начала кривой до её конца
        /// </summary>
        public static XYZ GetVectorByEnds(this Curve curve) => curve.GetEndPoint(1) - curve.GetEndPoint(0);

        /// <summary>
        /// Конец отрезка, ближайший к точке
        /// </summary>
        public static XYZ GetNearestEndTo(this Line line, XYZ point) =>
            line.GetEndPoint(0).DistanceTo(point) <= line.GetEndPoint(1).DistanceTo(point) ? line.GetEndPoint(0) : line.GetEndPoint(1);

        /// <summary>
        /// У кривых есть общая конечная точка
        /// </summary>
        public static bool HasSameEndPoint(this Curve curve, Curve other, double tolerance) =>
            new[] { curve.GetEndPoint(0), curve.GetEndPoint(1) }
                .Any(p => p.DistanceTo(other.GetEndPoint(0)) <= tolerance || p.DistanceTo(other.GetEndPoint(1)) <= tolerance);

        /// <summary>
        /// Кривые идут в одном направлении: отрезки параллельны, дуги имеют общий центр (в плане)
        /// </summary>
        public static bool IsSameDirection(this Curve curve, Curve other)
        {
            switch (curve)
            {
                case Line line when other is Line otherLine:
                    return line.Direction.CrossProduct(otherLine.Direction).GetLength() < Tolerance;
                case Arc arc when other is Arc otherArc:
                    return Math.Abs(arc.Center.X - otherArc.Center.X) < Tolerance && Math.Abs(arc.Center.Y - otherArc.Center.Y) < Tolerance;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Точка внутри контура (в плане)
        /// </summary>
        public static bool IsPointInsideCurveLoop(this XYZ point, CurveLoop curveLoop)
        {
            var points = curveLoop.SelectMany(c => c.Tessellate().Take(c.Tessellate().Count - 1)).ToList();
            var inside = false;
            for (var i = 0; i < points.Count; i++)
            {
                var a = points[i];
                var b = points[(i + 1) % points.Count];
                if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < ((b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y)) + a.X)
                    inside = !inside;
            }

            return inside;
        }

        /// <summary>
        /// Кривые образуют замкнутые контуры профиля стены: каждая конечная точка принадлежит ровно двум кривым
        /// </summary>
        public static bool IsValidWallProfile(this IList<Curve> curves)
        {
            if (curves.Count < 3)
                return false;
            var ends = curves.SelectMany(c => new[] { c.GetEndPoint(0), c.GetEndPoint(1) }).ToList();
            return ends.All(p => ends.Count(o => o.DistanceTo(p) <= Tolerance) == 2);
        }

        /// <summary>
        /// Разбивает перекрывающиеся отрезки одной прямой на части, оставляя части, покрытые нечётное число раз
        /// (дважды покрытые части взаимно уничтожаются); прочие кривые остаются как есть
        /// </summary>
        public static List<Curve> BreakOverlappingLines(this IList<Curve> curves)
        {
            var result = curves.Where(c => !(c is Line)).ToList();
            var lines = curves.OfType<Line>().ToList();
            var used = new HashSet<Line>();
            foreach (var line in lines)
            {
                if (used.Contains(line))
                    continue;
                var origin = line.GetEndPoint(0);
                var direction = line.Direction;
                var collinear = lines.Where(l => !used.Contains(l) && l.Direction.CrossProduct(direction).GetLength() < Tolerance &&
                                                 (l.GetEndPoint(0) - origin).CrossProduct(direction).GetLength() < Tolerance).ToList();
                collinear.ForEach(l => used.Add(l));
                var parameters = collinear
                    .SelectMany(l => new[] { (l.GetEndPoint(0) - origin).DotProduct(direction), (l.GetEndPoint(1) - origin).DotProduct(direction) })
                    .OrderBy(t => t)
                    .ToList();
                var distinct = new List<double>();
                foreach (var t in parameters.Where(t => !distinct.Any() || t - distinct.Last() > Tolerance))
                    distinct.Add(t);
                for (var i = 1; i < distinct.Count; i++)
                {
                    var middle = (distinct[i - 1] + distinct[i]) / 2;
                    var coverage = collinear.Count(l =>
                    {
                        var t0 = (l.GetEndPoint(0) - origin).DotProduct(direction);
                        var t1 = (l.GetEndPoint(1) - origin).DotProduct(direction);
                        return middle > Math.Min(t0, t1) && middle < Math.Max(t0, t1);
                    });
                    if (coverage % 2 == 1)
                        result.Add(Line.CreateBound(origin + direction * distinct[i - 1], origin + direction * distinct[i]));
                }
            }

            return result;
        }

        /// <summary>
        /// Элемент одной из категорий
        /// </summary>
        public static bool IsAnyOf(this Element element, IEnumerable<BuiltInCategory> categories) =>
            categories.Any(element.Is);
    }
}
