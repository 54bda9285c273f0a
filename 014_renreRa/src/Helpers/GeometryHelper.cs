namespace renreRa.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using RenbeRia.Utils;

    /// <summary>
    /// Геометрические вычисления построения отделки
    /// </summary>
    public static class GeometryHelper
    {
        private const double Tolerance = 0.0001;

        /// <summary>
        /// Точка лежит с той стороны плоскости, куда смотрит её нормаль (или на плоскости)
        /// </summary>
        /// <param name="point">Точка</param>
        /// <param name="plane">Плоскость</param>
        public static bool IsInside(XYZ point, Plane plane) =>
            plane.Normal.DotProduct(point - plane.Origin) >= -Tolerance;

        /// <summary>
        /// Горизонтальная плоскость на заданной отметке
        /// </summary>
        /// <param name="z">Отметка</param>
        public static Plane GetPlane(double z) => Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, z));

        /// <summary>
        /// Кривые идут в одном направлении: отрезки параллельны, дуги имеют общий центр
        /// </summary>
        /// <param name="curve">Кривая</param>
        /// <param name="other">Другая кривая</param>
        public static bool IsSameDirection(Curve curve, Curve other) => curve.IsSameDirection(other);

        /// <summary>
        /// Начало отрезка ближе к точке, чем его конец
        /// </summary>
        /// <param name="line">Отрезок</param>
        /// <param name="point">Точка</param>
        public static bool IsStartPointCloser(Line line, XYZ point) =>
            line.GetEndPoint(0).DistanceTo(point) < line.GetEndPoint(1).DistanceTo(point);

        /// <summary>
        /// Кривая, продлённая с обоих концов на заданную длину (дуга - на длину дуги)
        /// </summary>
        /// <param name="curve">Кривая</param>
        /// <param name="length">Длина продления</param>
        public static Curve GetExtendedCurve(Curve curve, double length)
        {
            if (curve is Line line)
            {
                var direction = line.Direction;
                return Line.CreateBound(line.GetEndPoint(0) - (direction * length), line.GetEndPoint(1) + (direction * length));
            }

            if (curve is Arc arc && arc.Radius > 0)
            {
                var extended = arc.Clone();
                var delta = length / arc.Radius;
                var start = arc.GetEndParameter(0) - delta;
                var end = arc.GetEndParameter(1) + delta;
                if (end - start < 2 * Math.PI)
                {
                    extended.MakeBound(start, end);
                    return extended;
                }
            }

            return curve;
        }

        /// <summary>
        /// Дуга с тем же центром и радиусом от начала исходной до новой конечной точки
        /// </summary>
        /// <param name="arc">Дуга</param>
        /// <param name="end">Новая конечная точка</param>
        public static Arc GetArcTrimmedOrExtended(Arc arc, XYZ end)
        {
            // дуга идёт против часовой стрелки при нормали вверх, по часовой - при нормали вниз
            var start = arc.GetEndPoint(0);
            var sign = arc.Normal.Z < 0 ? -1 : 1;
            var startAngle = Angle(arc, start);
            var sweep = sign * (Angle(arc, end) - startAngle);
            while (sweep <= 0)
                sweep += 2 * Math.PI;
            var middleAngle = startAngle + (sign * sweep / 2);
            var middle = new XYZ(arc.Center.X + (Math.Cos(middleAngle) * arc.Radius), arc.Center.Y + (Math.Sin(middleAngle) * arc.Radius), start.Z);
            return Arc.Create(start, end, middle);
        }

        /// <summary>
        /// Солид стены: её геометрия в координатах текущего документа (объединение солидов, если их несколько)
        /// </summary>
        /// <param name="wall">Стена</param>
        /// <param name="transform">Преобразование в координаты текущего документа</param>
        public static Solid GetWallSolid(Wall wall, Transform transform)
        {
            var solids = GetSolids(wall, transform);
            if (!solids.Any())
                return null;
            return solids.Count == 1 ? solids[0] : GeometryUtils.GetUnionSolid(solids, false);
        }

        /// <summary>
        /// Солиды с объемом из геометрии элемента в координатах текущего документа
        /// </summary>
        /// <param name="element">Элемент</param>
        /// <param name="transform">Преобразование</param>
        public static List<Solid> GetSolids(Element element, Transform transform)
        {
            var geometry = element.get_Geometry(GeometryOptions.Options);
            if (geometry == null)
                return new List<Solid>();
            return geometry.GetTransformed(transform ?? Transform.Identity)
                .SelectMany(g => g is GeometryInstance instance ? instance.GetInstanceGeometry().Cast<GeometryObject>() : new[] { g })
                .OfType<Solid>()
                .Where(s => s.Volume > 0)
                .ToList();
        }

        /// <summary>
        /// Среди граней есть лежащая в одной плоскости с заданной
        /// </summary>
        /// <param name="faces">Грани</param>
        /// <param name="face">Грань</param>
        /// <param name="tolerance">Допуск</param>
        public static bool AnyCoplanar(IEnumerable<PlanarFace> faces, PlanarFace face, double tolerance) =>
            faces.Any(f => f.FaceNormal.CrossProduct(face.FaceNormal).GetLength() < tolerance &&
                           Math.Abs(f.FaceNormal.DotProduct(face.Origin - f.Origin)) < tolerance);

        /// <summary>
        /// Точки, упорядоченные вдоль оси
        /// </summary>
        /// <param name="points">Точки</param>
        /// <param name="axis">Ось</param>
        public static List<XYZ> SortAlongAxis(List<XYZ> points, XYZ axis) =>
            points.OrderBy(p => p.DotProduct(axis)).ToList();

        /// <summary>
        /// Точка с наименьшей проекцией на направление
        /// </summary>
        /// <param name="points">Точки</param>
        /// <param name="direction">Направление</param>
        public static XYZ GetPointWithMinProjection(List<XYZ> points, XYZ direction) =>
            points.OrderBy(p => p.DotProduct(direction)).First();

        /// <summary>
        /// Ближайший к плоскости отрезок, лежащий параллельно ей
        /// </summary>
        /// <param name="plane">Плоскость</param>
        /// <param name="lines">Отрезки</param>
        /// <param name="closestLine">Найденный отрезок</param>
        public static bool TryGetClosestParallelLine(Plane plane, IList<Line> lines, out Line closestLine)
        {
            closestLine = lines
                .Where(l => Math.Abs(l.Direction.DotProduct(plane.Normal)) < Tolerance)
                .OrderBy(l => Math.Abs(plane.Normal.DotProduct(l.GetEndPoint(0) - plane.Origin)))
                .FirstOrDefault();
            return closestLine != null;
        }

        /// <summary>
        /// Отрезки, имеющие общую конечную точку с заданным (без него самого)
        /// </summary>
        /// <param name="line">Отрезок</param>
        /// <param name="lines">Отрезки</param>
        public static List<Line> GetConnectedLines(Line line, IList<Line> lines) =>
            lines.Where(l => !ReferenceEquals(l, line) && !IsSameLine(l, line) &&
                             new[] { l.GetEndPoint(0), l.GetEndPoint(1) }.Any(p =>
                                 p.IsAlmostEqualTo(line.GetEndPoint(0), Tolerance) || p.IsAlmostEqualTo(line.GetEndPoint(1), Tolerance)))
                .ToList();

        /// <summary>
        /// Замкнутый многоугольник по точкам (обход вокруг их центра в плоскости с заданной нормалью)
        /// </summary>
        /// <param name="points">Точки</param>
        /// <param name="normal">Нормаль плоскости</param>
        public static CurveLoop CreatePolygonFromPoints(IList<XYZ> points, XYZ normal)
        {
            if (!TryCreatePolygonFromPoints(points, normal, out var curveLoop))
                throw new InvalidOperationException("Cannot create polygon from points");
            return curveLoop;
        }

        /// <summary>
        /// Замкнутый многоугольник по точкам (обход вокруг их центра в плоскости с заданной нормалью)
        /// </summary>
        /// <param name="points">Точки</param>
        /// <param name="normal">Нормаль плоскости</param>
        /// <param name="curveLoop">Многоугольник</param>
        public static bool TryCreatePolygonFromPoints(IList<XYZ> points, XYZ normal, out CurveLoop curveLoop)
        {
            curveLoop = null;
            var distinct = new List<XYZ>();
            foreach (var point in points)
            {
                if (!distinct.Any(p => p.IsAlmostEqualTo(point, Tolerance)))
                    distinct.Add(point);
            }

            if (distinct.Count < 3)
                return false;

            var n = normal.Normalize();
            var center = distinct.Aggregate(XYZ.Zero, (s, p) => s + p) / distinct.Count;
            var xAxis = (distinct[0] - center) - (n * n.DotProduct(distinct[0] - center));
            if (xAxis.GetLength() < Tolerance)
                xAxis = (distinct[1] - center) - (n * n.DotProduct(distinct[1] - center));
            xAxis = xAxis.Normalize();
            var yAxis = n.CrossProduct(xAxis);
            var ordered = distinct
                .OrderBy(p => Math.Atan2((p - center).DotProduct(yAxis), (p - center).DotProduct(xAxis)))
                .ToList();

            curveLoop = new CurveLoop();
            for (var i = 0; i < ordered.Count; i++)
            {
                var next = ordered[(i + 1) % ordered.Count];
                if (ordered[i].DistanceTo(next) < Tolerance)
                    continue;
                curveLoop.Append(Line.CreateBound(ordered[i], next));
            }

            return true;
        }

        /// <summary>
        /// Контуры, в которых соседние сонаправленные отрезки объединены в один
        /// </summary>
        /// <param name="curveLoops">Контуры</param>
        public static IList<CurveLoop> MergeCollinearCurves(IEnumerable<CurveLoop> curveLoops)
        {
            var result = new List<CurveLoop>();
            foreach (var curveLoop in curveLoops)
            {
                var curves = curveLoop.ToList();
                var merged = new List<Curve>();
                foreach (var curve in curves)
                {
                    if (merged.LastOrDefault() is Line last && curve is Line line &&
                        last.Direction.IsAlmostEqualTo(line.Direction, Tolerance) &&
                        last.GetEndPoint(1).IsAlmostEqualTo(line.GetEndPoint(0), Tolerance))
                    {
                        merged[merged.Count - 1] = Line.CreateBound(last.GetEndPoint(0), line.GetEndPoint(1));
                    }
                    else
                    {
                        merged.Add(curve);
                    }
                }

                // замыкание: последний и первый отрезки на одной прямой
                if (merged.Count > 2 && merged.Last() is Line lastLine && merged.First() is Line firstLine &&
                    lastLine.Direction.IsAlmostEqualTo(firstLine.Direction, Tolerance) &&
                    lastLine.GetEndPoint(1).IsAlmostEqualTo(firstLine.GetEndPoint(0), Tolerance))
                {
                    merged[0] = Line.CreateBound(lastLine.GetEndPoint(0), firstLine.GetEndPoint(1));
                    merged.RemoveAt(merged.Count - 1);
                }

                result.Add(CurveLoop.Create(merged));
            }

            return result;
        }

        /// <summary>
        /// Новые контуры из копий кривых (без слишком коротких кривых)
        /// </summary>
        /// <param name="curveLoops">Контуры</param>
        public static IList<CurveLoop> ReCreate(IEnumerable<CurveLoop> curveLoops) =>
            curveLoops
                .Select(loop => CurveLoop.Create(loop.Where(c => c.Length > Tolerance).Select(c => c.Clone()).ToList()))
                .ToList();

        private static bool IsSameLine(Line line, Line other) =>
            (line.GetEndPoint(0).IsAlmostEqualTo(other.GetEndPoint(0), Tolerance) && line.GetEndPoint(1).IsAlmostEqualTo(other.GetEndPoint(1), Tolerance)) ||
            (line.GetEndPoint(0).IsAlmostEqualTo(other.GetEndPoint(1), Tolerance) && line.GetEndPoint(1).IsAlmostEqualTo(other.GetEndPoint(0), Tolerance));

        private static double Angle(Arc arc, XYZ point) => Math.Atan2(point.Y - arc.Center.Y, point.X - arc.Center.X);
    }
}
