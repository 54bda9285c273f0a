/*
 * Describes the outline of one floor opening and the rectangle around it, aligned to the floor's
 * longitudinal and transverse directions; the opening's length, height and centre are read from
 * these. The constructor builds that rectangle at once from the boundary's tessellated points and
 * marks the geometry invalid when four corners are not found. CanBeGrouped and IsAllowableForGroup
 * compare the rectangles and outlines of two openings to decide whether they lie within 100 mm of
 * each other. FloorOpening takes one such geometry or a group of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using pelleLia.Utils;
using RenbeRia.Models;
using RenbeRia.Utils;
using Reinforcement.Common.Utils;
using GeometryUtils = RenbeRia.Utils.GeometryUtils;

namespace pelleLia.Models
{
    /// <summary>
    /// Fixed after construction apart from IsValid, which GetBoundingBox may clear.
    /// </summary>
    public class FloorOpeningGeometry
    {
        private readonly AdvancedFloor _advancedFloor;

        /// <summary>
        /// Отверстие действительно
        /// </summary>
        public bool IsValid { get; private set; } = true;

        /// <summary>
        /// Tolerance on |dot| − 1 that CanBeGrouped uses to decide whether the connecting segment
        /// follows a floor direction.
        /// </summary>
        private readonly double _tolerance = 0.01;

        /// <summary>
        /// Инициализация класса <see cref="FloorOpeningGeometry"/>
        /// </summary>
        /// <param name="boundary">Граница отверстия</param>
        /// <param name="advancedFloor">Продвинутая плита</param>
        public FloorOpeningGeometry(ExtBoundary boundary, AdvancedFloor advancedFloor)
        {
            // Must be set before GetBoundingBox, which reads the floor directions.
            _advancedFloor = advancedFloor;
            Boundary = boundary;
            // Null, with IsValid set to false, when the corner search does not find four points.
            BoundingBox = GetBoundingBox();
        }

        /// <summary>
        /// Граница геометрии
        /// </summary>
        public ExtBoundary Boundary { get; }

        /// <summary>
        /// Граница линиями = Минимальный описанный прямоугольник
        /// </summary>
        public ExtBoundary BoundingBox { get; }

        /// <summary>
        /// Высота отверстия
        /// </summary>
        public double Height
        {
            get
            {
                // Recomputed on every read. Arc-only outlines take the longest rectangle edge
                // parallel to the transverse direction, rectangular outlines use
                // GetRectangularHeight, and other outlines take the longest transverse edge or 0
                // when there is none.
                double height = 0;
                List<Line> w = BoundingBox.GetAllCurvesAsLines().Where(l =>
                    GeometryUtils.IsParallelTo(l, _advancedFloor.TransverseDirection)).ToList();

                if (Boundary.AllArcs)
                {
                    height = w.Max(l => l.Length);
                }
                else if (Boundary.IsRectangular())
                {
                    height = Boundary.GetRectangularHeight();
                }
                else
                {
                    var heights = w.Select(l => l.Length).ToList();
                    if (heights.Any())
                    {
                        height = heights.Max();
                    }
                }

                return height;
            }
        }

        /// <summary>
        /// Ширина отверстия
        /// </summary>
        public double Length
        {
            get
            {
                // Same rule as Height along the longitudinal direction, with GetRectangularWidth
                // for rectangular outlines.
                double length = 0;
                List<Line> lengthLines = BoundingBox.GetAllCurvesAsLines().Where(l =>
                    GeometryUtils.IsParallelTo(l, _advancedFloor.LongitudinalDirection)).ToList();

                if (Boundary.AllArcs)
                {
                    length = lengthLines.Max(l => l.Length);
                }
                else if (Boundary.IsRectangular())
                {
                    length = Boundary.GetRectangularWidth();
                }
                else
                {
                    var lengths = lengthLines.Select(l => l.Length).ToList();
                    if (lengths.Any())
                    {
                        length = lengths.Max();
                    }
                }

                return length;
            }
        }

        /// <summary>
        /// Геометрический центр (используется BoundingBox)
        /// </summary>
        public XYZ GeometricCenter => BoundingBox.GetCenterPoint();

        /// <summary>
        /// Допустим для группы
        /// </summary>
        /// <param name="group">Группа</param>
        public bool IsAllowableForGroup(List<FloorOpeningGeometry> group)
        {
            // True as soon as one member can be grouped with this geometry; an empty group gives
            // false.
            foreach (FloorOpeningGeometry floorOpeningGeometry in group)
            {
                if (CanBeGrouped(floorOpeningGeometry))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Проверка можно ли объединить геометрии отверстий
        /// </summary>
        /// <param name="floorOpeningGeometry">Геометрию отверстия с которой объединяем</param>
        public bool CanBeGrouped(FloorOpeningGeometry floorOpeningGeometry)
        {
            XYZ p1 = GeometricCenter;
            XYZ p2 = floorOpeningGeometry.GeometricCenter;

            // A line joins the two rectangle centres; when TryCreateLine gives null (for instance,
            // coinciding centres) the result is false.
            Line dir = GeometryUtils.TryCreateLine(p1, p2);
            if (dir != null)
            {
                XYZ firstPoint = null;
                XYZ secondPoint = null;

                // The first edge of each rectangle crossed by the centre line gives the point
                // where that line leaves the rectangle, so the segment between the two points
                // spans the gap.
                foreach (Line l in BoundingBox.GetAllCurvesAsLines())
                {
                    if (GeometryUtils.IsIntersectCurve(l, dir, out List<CurveIntersectionPoint> intersectPoints))
                    {
                        firstPoint = intersectPoints.First().Point;
                        break;
                    }
                }

                foreach (Line l in floorOpeningGeometry.BoundingBox.GetAllCurvesAsLines())
                {
                    if (GeometryUtils.IsIntersectCurve(l, dir, out List<CurveIntersectionPoint> intersectPoints))
                    {
                        secondPoint = intersectPoints.First().Point;
                        break;
                    }
                }

                if (firstPoint != null && secondPoint != null)
                {
                    // Как мы нашли такую пару точек - таким способом мы же находим минимальное расстояние между отверстиями.
                    Line resultCurve = GeometryUtils.TryCreateLine(firstPoint, secondPoint);
                    // A null segment between the exit points counts as touching rectangles and
                    // groups them.
                    if (resultCurve != null)
                    {
                        double minDistance;
                        // When the gap segment follows a floor direction, its length is the gap;
                        // otherwise the smallest distance between tessellated points of both
                        // outlines is used. E.g. facing edges 80 mm apart along the longitudinal
                        // direction give 80 ≤ 100 and group, while 120 mm does not.
                        if (Math.Abs(Math.Abs(_advancedFloor.LongitudinalDirection.DotProduct(resultCurve.Direction)) - 1) < _tolerance
                            || Math.Abs(Math.Abs(_advancedFloor.TransverseDirection.DotProduct(resultCurve.Direction)) - 1) < _tolerance)
                        {
                            // В унисон арматуре - берём длину линии
                            minDistance = resultCurve.Length;
                        }
                        else
                        {
                            minDistance = pelleLia.Utils.GeometryUtils.GetMinDistanceBetweenPointLists(Boundary.GetTessellatedPoints().ToList(),
                                                floorOpeningGeometry.Boundary.GetTessellatedPoints().ToList());
                        }

                        // A NaN distance never groups.
                        if (!double.IsNaN(minDistance) && minDistance.FtToMm() <= 100)
                            return true;
                    }
                    else
                    {
                        // Пересекаются
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the rectangle: lines through every tessellated point in both floor directions,
        /// the outermost pair per direction, and their four crossings as corners.
        /// </summary>
        private ExtBoundary GetBoundingBox()
        {
            List<XYZ> points = Boundary.GetTessellatedPoints().ToList();
            // Сначала удлиняем линии
            double dist = Boundary.GetExactLength();
            XYZ longitudinalDirection = _advancedFloor.LongitudinalDirection;
            XYZ transverseDirection = _advancedFloor.TransverseDirection;

            List<Line> lValues = new List<Line>();
            List<Line> wValues = new List<Line>();
            foreach (var point in points)
            {
                lValues.Add(Line.CreateBound(point + longitudinalDirection * dist, point - longitudinalDirection * dist));
                wValues.Add(Line.CreateBound(point + transverseDirection * dist, point - transverseDirection * dist));
            }

            // затем необходимо выбрать 2 самых дальних линии - начало координат не имеет значения
            double maxLParDist = 0;
            Line maxULine = null;
            Line maxDLine = null;
            // Ordered pairs are compared by their distance measured with the floor's up direction;
            // the widest pair holds the outer sides, and a zero width leaves them null.
            for (int i = 0; i < lValues.Count; i++)
            {
                Line curveFirst = lValues[i];
                for (int j = 0; j < lValues.Count; j++)
                {
                    if (i == j)
                        continue;

                    Line curveSecond = lValues[j];

                    double par = pelleLia.Utils.GeometryUtils.GetDistanceBetweenParallelLines(curveFirst, curveSecond, _advancedFloor.Geometry.UpDirection);
                    if (par > maxLParDist)
                    {
                        maxLParDist = par;
                        maxULine = curveFirst;
                        maxDLine = curveSecond;
                    }
                }
            }

            lValues = new List<Line> { maxULine, maxDLine };

            double maxWParDist = 0;
            maxULine = null;
            maxDLine = null;
            for (int i = 0; i < wValues.Count; i++)
            {
                Line curve = wValues[i];
                for (int j = 0; j < wValues.Count; j++)
                {
                    if (i == j)
                        continue;
                    Line curveSecond = wValues[j];

                    double par = pelleLia.Utils.GeometryUtils.GetDistanceBetweenParallelLines(curve, curveSecond, _advancedFloor.Geometry.UpDirection);
                    if (par > maxWParDist)
                    {
                        maxWParDist = par;
                        maxULine = curve;
                        maxDLine = curveSecond;
                    }
                }
            }

            wValues = new List<Line> { maxULine, maxDLine };

            List<XYZ> newBoundsPoints = new List<XYZ>();
            foreach (Line l in lValues)
            {
                foreach (Line w in wValues)
                {
                    if (l.IsIntersectCurve(w, out List<CurveIntersectionPoint> intersectionPoints))
                    {
                        foreach (CurveIntersectionPoint intersectionPoint in intersectionPoints)
                        {
                            newBoundsPoints.AddIfNotSimilar(intersectionPoint.Point);
                        }
                    }
                }
            }

            // Anything but four distinct crossings marks the geometry invalid and leaves
            // BoundingBox null.
            if (newBoundsPoints.Count != 4)
            {
                IsValid = false;
                return null;
            }

            List<Curve> edge = new List<Curve>();

            // Each unordered corner pair is tested once (j > i). Only pairs whose direction
            // matches a floor direction within 1e-9 become edges, so the rectangle's diagonals are
            // left out.
            for (int i = 0; i < newBoundsPoints.Count - 1; i++)
            {
                for (int j = i + 1; j < newBoundsPoints.Count; j++)
                {
                    XYZ first = newBoundsPoints[i];
                    XYZ second = newBoundsPoints[j];

                    XYZ direction = (second - first).Normalize();

                    if (IsParallelTo(direction, _advancedFloor.LongitudinalDirection) || IsParallelTo(direction, _advancedFloor.TransverseDirection))
                    {
                        edge.Add(Line.CreateBound(first, second));
                    }
                }
            }

            return new ExtBoundary(edge, Enums.BoundaryType.HoleBoundingBox);
        }

        /// <summary>
        /// Compares |dot| with 1, so opposite directions also count as parallel; the caller passes
        /// a normalized first vector.
        /// </summary>
        private static bool IsParallelTo(XYZ vector, XYZ checkedVector, double tolerance = 1e-09)
        {
            return Math.Abs(Math.Abs(vector.DotProduct(checkedVector)) - 1) < tolerance;
        }
    }
}
