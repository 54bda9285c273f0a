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
        /// Проекция линии на плоскость
        /// </summary>
        public static Line ProjectOnto(this Plane plane, Line line) =>
            Line.CreateBound(plane.ProjectOnto(line.GetEndPoint(0)), plane.ProjectOnto(line.GetEndPoint(1)));

        /// <summary>
        /// Точка лежит в плоскости (вектор от начала плоскости к точке перпендикулярен нормали)
        /// </summary>
        public static bool IsPointPerpendicularTo(this Plane plane, XYZ point) =>
            Math.Abs(plane.Normal.DotProduct(point - plane.Origin)) <= Tolerance;

        /// <summary>
        /// Проекция линии на плоскость
        /// </summary>
        public static Line GetProjected(this Line line, Plane plane) =>
            Line.CreateBound(plane.ProjectOnto(line.GetEndPoint(0)), plane.ProjectOnto(line.GetEndPoint(1)));

        /// <summary>
        /// Проекция кривой на плоскость; кривая, не являющаяся отрезком, считается лежащей в плоскости,
        /// параллельной заданной, и переносится по нормали
        /// </summary>
        public static Curve GetProjected(this Curve curve, Plane plane) =>
            curve is Line line
                ? line.GetProjected(plane)
                : curve.CreateTransformed(Transform.CreateTranslation(
                    plane.ProjectOnto(curve.GetEndPoint(0)) - curve.GetEndPoint(0)));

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
        /// Дуги параллельны: их плоскости параллельны, а центры лежат на одной оси, перпендикулярной плоскостям
        /// </summary>
        public static bool IsParallelTo(this Arc arc, Arc other) =>
            arc.Normal.IsParallelTo(other.Normal) &&
            (arc.Center.IsAlmostEqualTo(other.Center) || (other.Center - arc.Center).IsParallelTo(arc.Normal));

        /// <summary>
        /// Линии параллельны с заданным допуском
        /// </summary>
        public static bool IsParallelTo(this Line line, Line other, double tolerance) =>
            line.Direction.IsParallelTo(other.Direction, tolerance);

        /// <summary>
        /// Точка совпадает с одним из концов линии с заданным допуском
        /// </summary>
        public static bool IsEndPoint(this Curve line, XYZ point, double tolerance = Tolerance) =>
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
        /// Кривая с переставленными концами
        /// </summary>
        public static Curve GetSwapped(this Curve curve) => curve.CreateReversed();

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
        /// Две наиболее удаленные друг от друга точки из концов двух кривых
        /// </summary>
        public static Tuple<XYZ, XYZ> GetFurthestPoints(this Curve curve, Curve other) =>
            new[] { curve.GetEndPoint(0), curve.GetEndPoint(1), other.GetEndPoint(0), other.GetEndPoint(1) }.GetFurthestPoints();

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
        /// Линия параллельна направлению
        /// </summary>
        public static bool IsParallelTo(this Line line, XYZ direction) => line.Direction.IsParallelTo(direction);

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
        /// Боковая грань стены со стороны заданного слоя оболочки (внешней или внутренней) или null
        /// </summary>
        public static Face GetSideFaceFromWall(this Wall wall, ShellLayerType shellLayerType) =>
            HostObjectUtils.GetSideFaces(wall, shellLayerType)
                .Select(wall.GetGeometryObjectFromReference)
                .OfType<Face>()
                .FirstOrDefault();

        /// <summary>
        /// Расстояние от плоскости до точки
        /// </summary>
        public static double DistanceTo(this Plane plane, XYZ point) => Math.Abs(plane.Normal.DotProduct(point - plane.Origin));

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
        /// Все точки ребер тела
        /// </summary>
        public static IEnumerable<XYZ> GetAllPoint(this Solid solid) =>
            solid.Edges.Cast<Edge>().SelectMany(e => e.Tessellate());

        /// <summary>
        /// Все точки ребер грани
        /// </summary>
        public static IEnumerable<XYZ> GetAllPoint(this Face face) =>
            face.EdgeLoops.Cast<EdgeArray>().SelectMany(l => l.Cast<Edge>()).SelectMany(e => e.Tessellate());

        /// <summary>
        /// Объединение тел
        /// </summary>
        /// <param name="solids">Тела</param>
        /// <param name="ignoreErrors">Пропускать тела, объединение с которыми не удалось (иначе - исключение)</param>
        public static Solid GetUnionSolid(this IEnumerable<Solid> solids, bool ignoreErrors = true)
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
        /// <summary>
        /// Кривая пересекает тело; отрезки кривой внутри тела
        /// </summary>
        public static bool IsIntersectSolid(this Curve curve, Solid solid, out List<Curve> insideCurves)
        {
            var intersection = solid.IntersectWithCurve(curve, new SolidCurveIntersectionOptions());
            insideCurves = Enumerable.Range(0, intersection.SegmentCount).Select(intersection.GetCurveSegment).ToList();
            return insideCurves.Count > 0;
        }

        /// <summary>
        /// Кривая проходит через тело
        /// </summary>
        public static bool IsIntersectSolid(this Curve curve, Solid solid) =>
            solid != null &&
            solid.IntersectWithCurve(curve, new SolidCurveIntersectionOptions()).SegmentCount > 0;

        /// <summary>
        /// Тело имеет объем
        /// </summary>
        public static bool HasVolume(this Solid solid) => solid != null && solid.Volume > 0;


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

        /// <summary>
        /// Точка пересечения неограниченной линии с плоскостью; lineParameter - расстояние от начала линии до неё
        /// (null и NaN, если линия параллельна плоскости)
        /// </summary>
        public static XYZ GetLinePlaneIntersection(this Line line, Plane plane, out double lineParameter)
        {
            var start = line.GetEndPoint(0);
            var direction = line.Direction;
            var denominator = plane.Normal.DotProduct(direction);
            lineParameter = double.NaN;
            if (Math.Abs(denominator) < 1e-12)
                return null;
            lineParameter = plane.Normal.DotProduct(plane.Origin - start) / denominator;
            return start + direction * lineParameter;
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
