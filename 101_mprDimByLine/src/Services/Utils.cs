using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprDimByLine.Models;
using RenbeRia.Utils;

namespace mprDimByLine.Services
{
    /// <summary>
    /// Геометрия образмеривания по линии: пересечения с рабочей линией на плоскости вида и разделение
    /// параллельных линий, граней и ребер на среднее и крайние
    /// </summary>
    internal static class Utils
    {
        private const double Tolerance = 1e-6;

        /// <summary>
        /// Линия пересекает рабочую линию, если смотреть на плоскость (обе спроецированы на нее). Линия,
        /// которая видна точкой или идет вдоль рабочей линии, ее не пересекает
        /// </summary>
        public static bool IntersectOnPlane(Line workLine, Line line, Plane plane)
        {
            var projectedWorkLine = plane.ProjectOnto(workLine.GetEndPoint(0)).TryCreateLine(plane.ProjectOnto(workLine.GetEndPoint(1)));
            var projectedLine = plane.ProjectOnto(line.GetEndPoint(0)).TryCreateLine(plane.ProjectOnto(line.GetEndPoint(1)));
            return projectedWorkLine != null && projectedLine != null &&
                   !projectedWorkLine.IsParallelTo(projectedLine) &&
                   projectedWorkLine.Intersect(projectedLine) == SetComparisonResult.Overlap;
        }

        /// <summary>
        /// Грань пересекает рабочую линию на плоскости: ее пересекает хотя бы одно ребро грани
        /// </summary>
        public static bool IntersectOnPlane(Line workLine, PlanarFace face, Plane plane)
        {
            return face.EdgeLoops.OfType<EdgeArray>()
                .SelectMany(a => a.OfType<Edge>())
                .Select(e => e.Tessellate())
                .Any(points => points.Zip(points.Skip(1), (p0, p1) => p0.TryCreateLine(p1))
                    .Any(l => l != null && IntersectOnPlane(workLine, l, plane)));
        }

        /// <summary>
        /// Рабочая линия проходит сквозь стену (через ее тело)
        /// </summary>
        public static bool IntersectWithWall(Line workLine, Wall wall, View view)
        {
            var geometryElement = wall.get_Geometry(new Options { View = view });
            return geometryElement != null && geometryElement.OfType<Solid>().Any(s =>
                s.IntersectWithCurve(workLine, new SolidCurveIntersectionOptions()).SegmentCount > 0);
        }

        /// <summary>
        /// Направление наружной стороны прямой стены. Для стены не по прямой - false
        /// </summary>
        public static bool TryGetOrientation(Wall wall, out XYZ orientation)
        {
            orientation = null;
            if (!(wall.Location is LocationCurve { Curve: Line }))
                return false;
            orientation = wall.Orientation;
            return orientation != null;
        }

        /// <summary>
        /// Параллельные линии: крайние, средняя (посередине между крайними) и расстояние между крайними на
        /// плоскости
        /// </summary>
        public static MiddleSideInfo<Line> GetMiddleAndSideLines(List<Line> lines, Plane plane)
        {
            return GetMiddleAndSide(lines, lines.FirstOrDefault(), l => l, plane);
        }

        /// <summary>
        /// Параллельные ребра: крайние, среднее и расстояние между крайними на плоскости
        /// </summary>
        public static MiddleSideInfo<Edge> GetMiddleAndSideEdges(List<Edge> edges, Plane plane)
        {
            var items = edges.Where(e => e.AsCurve() is Line).ToList();
            return GetMiddleAndSide(items, (Line)items.FirstOrDefault()?.AsCurve(), e => (Line)e.AsCurve(), plane);
        }

        /// <summary>
        /// Параллельные грани: крайние, средняя и расстояние между крайними по нормали
        /// </summary>
        public static MiddleSideInfo<PlanarFace> GetMiddleAndSidePlanarFaces(List<PlanarFace> faces)
        {
            var normal = faces.FirstOrDefault()?.FaceNormal;
            return GetMiddleAndSide(faces, f => normal.DotProduct(f.Origin));
        }

        private static MiddleSideInfo<T> GetMiddleAndSide<T>(List<T> items, Line firstLine, Func<T, Line> getLine, Plane plane)
            where T : GeometryObject
        {
            if (firstLine == null)
                return new MiddleSideInfo<T>();

            // offset across the lines on the plane
            var direction = plane.ProjectOnto(firstLine.GetEndPoint(1)) - plane.ProjectOnto(firstLine.GetEndPoint(0));
            var across = plane.Normal.CrossProduct(direction).Normalize();
            return GetMiddleAndSide(items, i => across.DotProduct(plane.ProjectOnto(getLine(i).GetEndPoint(0))));
        }

        private static MiddleSideInfo<T> GetMiddleAndSide<T>(List<T> items, Func<T, double> getOffset)
            where T : GeometryObject
        {
            var info = new MiddleSideInfo<T>();
            if (items.Count == 0)
                return info;

            var ordered = items.Select(i => (Item: i, Offset: getOffset(i))).OrderBy(i => i.Offset).ToList();
            var first = ordered.First();
            var last = ordered.Last();
            info.Side.Add(first.Item);
            if (last.Offset - first.Offset > Tolerance)
                info.Side.Add(last.Item);
            info.SideDistance = last.Offset - first.Offset;
            var center = (first.Offset + last.Offset) / 2;
            info.Middle = ordered.Where(i => Math.Abs(i.Offset - center) < Tolerance).Select(i => i.Item).FirstOrDefault();
            return info;
        }
    }
}
