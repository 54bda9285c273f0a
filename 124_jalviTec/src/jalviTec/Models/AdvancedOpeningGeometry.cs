/*
 * Builds a rectangular outline of a wall opening, lying in the wall's plane, and decides whether
 * two openings sit close enough to be grouped. The element constructor takes the opening's edges
 * that lie on the wall's exterior face, projects them onto a plane through the wall's location
 * line and turns them into a loop. The curve-loop constructor takes a loop as given. Both then
 * derive four box sides from the loop, and Height, Length, GeometricCenter and CanBeGrouped all
 * read those sides. IsValid becomes false when no loop is found, when extraction throws, or when
 * fewer than four sides are built.
 */
namespace jalviTec.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using RenbeRia.Utils;
    using ModPlusAPI.Windows;
    using Reinforcement.Common.Utils;

    /// <summary>
    /// Geometry of opening
    /// </summary>
    public class AdvancedOpeningGeometry
    {
        private readonly AdvancedWall _advancedWall;
        private readonly double _tolerance;

        /// <summary>
        /// Элемент является корректным
        /// </summary>
        public bool IsValid { get; private set; } = true;

        private AdvancedOpeningGeometry(AdvancedWall advancedWall)
        {
            _advancedWall = advancedWall;
            // This one tolerance serves three checks: whether a direction is parallel, whether two
            // points coincide, and the sign test on the wall normal's X.
            _tolerance = 1e-2;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedOpeningGeometry"/> class.
        /// </summary>
        /// <param name="element">Element (hole or build-in)</param>
        /// <param name="advancedWall">Advanced wall</param>
        public AdvancedOpeningGeometry(Element element, AdvancedWall advancedWall)
            : this(advancedWall)
        {
            SourceElement = element;
            // The loop must exist before the box sides are derived, so the box is only built when
            // extraction produced a loop.
            GetCurveLoop();
            if (CurveLoop != null)
                BoundingBoxProjectedOnWallPlane = GetBoundingBoxProjectedOnWallPlane();
            else
                IsValid = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedOpeningGeometry"/> class.
        /// </summary>
        /// <param name="curveLoop">Curve loop</param>
        /// <param name="advancedWall">Advanced wall</param>
        public AdvancedOpeningGeometry(CurveLoop curveLoop, AdvancedWall advancedWall)
            : this(advancedWall)
        {
            SourceElement = null;
            // No extraction runs here, so IsValid stays true unless the box ends up with fewer
            // than four sides.
            CurveLoop = curveLoop;
            BoundingBoxProjectedOnWallPlane = GetBoundingBoxProjectedOnWallPlane();
        }

        /// <summary>
        /// Source element
        /// </summary>
        public Element SourceElement { get; }

        /// <summary>
        /// Curve loop
        /// </summary>
        public CurveLoop CurveLoop { get; private set; }

        /// <summary>
        /// Height
        /// </summary>
        public double Height
        {
            get
            {
                if (BoundingBoxProjectedOnWallPlane.Any())
                {
                    foreach (var line in BoundingBoxProjectedOnWallPlane)
                    {
                        // A side counts as vertical when the absolute dot product of its direction
                        // with Z is within 1e-2 of 1; the first such side gives the height.
                        if (Math.Abs(Math.Abs(line.Direction.DotProduct(XYZ.BasisZ)) - 1) < 1e-2)
                            return line.Length;
                    }
                }

                // NaN means no side of the box is vertical.
                return double.NaN;
            }
        }

        /// <summary>
        /// Length
        /// </summary>
        public double Length
        {
            get
            {
                if (BoundingBoxProjectedOnWallPlane.Any())
                {
                    foreach (var line in BoundingBoxProjectedOnWallPlane)
                    {
                        // The first side that is not vertical gives the length; for this rectangle
                        // that is the top or bottom side.
                        if (Math.Abs(Math.Abs(line.Direction.DotProduct(XYZ.BasisZ)) - 1) > 1e-2)
                            return line.Length;
                    }
                }

                return double.NaN;
            }
        }

        /// <summary>
        /// Общий центр по всем bounding box
        /// </summary>
        public XYZ GeometricCenter
        {
            get
            {
                var points = new List<XYZ>();
                // Adjacent sides share corners, so each corner is added twice before
                // GetCenterPoint receives the list.
                foreach (var line in BoundingBoxProjectedOnWallPlane)
                {
                    points.Add(line.GetEndPoint(0));
                    points.Add(line.GetEndPoint(1));
                }

                return points.GetCenterPoint();
            }
        }

        /// <summary>
        /// Проекция бокс на стену
        /// </summary>
        public List<Line> BoundingBoxProjectedOnWallPlane { get; set; }

        /// <summary>
        /// Возможность добавления к группе
        /// </summary>
        /// <param name="group">Группа</param>
        /// <returns>True if allowable for group</returns>
        public bool IsAllowableForGroup(List<AdvancedOpeningGeometry> group)
        {
            // Passes as soon as any single member is close enough; an empty group always gives
            // false.
            foreach (var advancedOpeningGeometry in group)
            {
                if (CanBeGrouped(advancedOpeningGeometry))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Метод определеняет возможность объединения двух проемов (возможно один из самых сложных методов во всем плагине)
        /// </summary>
        /// <param name="advancedOpeningGeometry">Advanced opening geometry</param>
        /// <returns>True if can be combined to one group</returns>
        public bool CanBeGrouped(AdvancedOpeningGeometry advancedOpeningGeometry)
        {
            var centerLine = GeometricCenter;
            var geometricCenterOtherOpening = advancedOpeningGeometry.GeometricCenter;
            // The segment between the two centers is used to find where each box is crossed; if no
            // line is returned, the method gives false.
            var line = GeometryUtils.TryCreateLine(centerLine, geometricCenterOtherOpening);
            if (line != null)
            {
                // создаем искусственную линию от одного центра к другому и проверяем пересечения с габаритками проемов
                XYZ thisPoint = null;
                XYZ otherPoint = null;
                // Only the first side that crosses the connector is used, and only its first
                // intersection point, which marks where the connector leaves this box.
                foreach (var lineBoundingBox in BoundingBoxProjectedOnWallPlane)
                {
                    if (GeometryUtils.IsIntersectCurve(lineBoundingBox, line, out var intersectionPoints))
                    {
                        thisPoint = intersectionPoints.First().Point;
                        break;
                    }
                }

                foreach (var lineBoundingBox in advancedOpeningGeometry.BoundingBoxProjectedOnWallPlane)
                {
                    if (GeometryUtils.IsIntersectCurve(lineBoundingBox, line, out var intersectionPoints))
                    {
                        otherPoint = intersectionPoints.First().Point;
                        break;
                    }
                }

                // The segment between the two crossing points is the gap between the boxes; if
                // either crossing is missing, the openings are not grouped.
                if (thisPoint != null && otherPoint != null)
                {
                    var lineProjection = GeometryUtils.TryCreateLine(thisPoint, otherPoint);
                    if (lineProjection != null)
                    {
                        double d;
                        // When the gap runs along the wall's location line or straight up, its
                        // full length is the distance.
                        if (Math.Abs(Math.Abs(_advancedWall.LocationLine.Direction.DotProduct(lineProjection.Direction)) - 1) < _tolerance)
                            d = lineProjection.Length;
                        else if (Math.Abs(Math.Abs(lineProjection.Direction.DotProduct(XYZ.BasisZ)) - 1) < _tolerance)
                            d = lineProjection.Length;
                        else
                        {
                            // For an oblique gap, only the horizontal part counts, so a vertical
                            // offset is ignored. For example, a length of 5 with a height
                            // difference of 3 gives d = 4.
                            var l3D = lineProjection.Length;
                            var dHeight = Math.Abs(otherPoint.Z - thisPoint.Z);
                            d = Math.Sqrt(l3D * l3D - dHeight * dHeight);
                        }

                        // Rounding can make the value under the root slightly negative, which
                        // gives NaN, so that case is rejected.
                        if (!double.IsNaN(d))
                        {
                            // The threshold of 100 is applied after the FtToMm conversion.
                            if (d.FtToMm() <= 100)
                                return true;
                        }
                    }
                    else return true;
                }
            }

            return false;
        }

        private void GetCurveLoop()
        {
            // The faces that the source element cuts into the wall; with none, CurveLoop stays
            // null and the constructor marks the geometry invalid.
            var faces = _advancedWall.Geometry.GetOpeningFaces(SourceElement.Id).ToList();
            if (!faces.Any())
                return;

            try
            {
                var faceEnd = _advancedWall.Wall.GetSideFaceFromWall(ShellLayerType.Exterior);
                var faceInterior = _advancedWall.Wall.GetSideFaceFromWall(ShellLayerType.Interior);

                var edgesEnd = new List<Curve>();
                var edgesInterior = new List<Curve>();

                // отбираем ребра, лежащие на сторонах стены
                foreach (var openingFace in faces)
                {
                    foreach (var curveLoop in openingFace.GetEdgesAsCurveLoops())
                    {
                        foreach (var curve in curveLoop)
                        {
                            // One edge can land in both lists. The exterior list is the one
                            // projected later, and the interior list is only used to compare
                            // counts.
                            if (faceEnd.Intersect(curve) == SetComparisonResult.Overlap)
                                edgesEnd.Add(curve);
                            if (faceInterior.Intersect(curve) == SetComparisonResult.Overlap)
                                edgesInterior.Add(curve);
                        }
                    }
                }

                // Collinear pieces are merged so that the counts on the two wall sides can be
                // compared.
                edgesInterior = RenbeRia.Utils.GeometryUtils.MergeStraightLines(edgesInterior);
                edgesEnd = RenbeRia.Utils.GeometryUtils.MergeStraightLines(edgesEnd);

                // выбираем ребра, которые есть на обеих сторонах стены 
                // это и будут нижняя и верхняя границы проема
                if (edgesEnd.Any()
                    && edgesInterior.Any()
                    && edgesInterior.Count == edgesEnd.Count)
                {
                    // The plane has the wall's orientation as its normal and passes through the
                    // location line's origin, so projecting onto it moves the exterior edges onto
                    // the wall's location plane.
                    var plane = Plane.CreateByNormalAndOrigin(_advancedWall.Wall.Orientation, _advancedWall.LocationLine.Origin);
                    var edgesCorrected = edgesEnd.Select(c => c.GetProjected(plane)).ToList();

                    if (edgesCorrected.Count > 2)
                    {
                        // The contour is closed and oriented before CurveLoop.Create; a loop that
                        // still is not contiguous throws and ends in the catch.
                        edgesCorrected = jalviTec.Utils.GeometryUtils.CheckContourIsClosed(edgesCorrected);
                        edgesCorrected.Orient(1e-9);
                        CurveLoop = CurveLoop.Create(edgesCorrected);
                    }
                    else if (edgesCorrected.Count == 2)
                    {
                        // особый случай
                        var curve0 = edgesCorrected[0];
                        var curve1 = edgesCorrected[1];
                        XYZ centerPoint = null;

                        // ищем общую точку - это должен быть центр
                        foreach (var point0 in curve0.Tessellate())
                        {
                            foreach (var point1 in curve1.Tessellate())
                            {
                                if (Math.Abs(point0.DistanceTo(point1)) <= _tolerance)
                                {
                                    centerPoint = point0;
                                    break;
                                }
                            }
                        }

                        // Worked case: curve0 runs from C to A and curve1 from C to B. Curve1 is
                        // shifted by A−C and curve0 by B−C, which gives four edges that close at
                        // A+B−C.
                        if (centerPoint != null)
                        {
                            // перемещаем кривые
                            var endPoint = Math.Abs(curve0.GetEndPoint(0).DistanceTo(centerPoint)) <= _tolerance
                                ? curve0.GetEndPoint(1)
                                : curve0.GetEndPoint(0);

                            var transform0 = Transform.CreateTranslation(endPoint - centerPoint);
                            edgesCorrected.Add(curve1.CreateTransformed(transform0));

                            endPoint = Math.Abs(curve1.GetEndPoint(0).DistanceTo(centerPoint)) <= _tolerance
                            ? curve1.GetEndPoint(1)
                            : curve1.GetEndPoint(0);

                            var transform1 = Transform.CreateTranslation(endPoint - centerPoint);
                            edgesCorrected.Add(curve0.CreateTransformed(transform1));

                            edgesCorrected.Orient(1e-9);
                            CurveLoop = CurveLoop.Create(edgesCorrected);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The error is shown to the user and the geometry is marked invalid; CurveLoop may
                // still be null.
                ExceptionBox.ShowInExceptionBox(exception);
                IsValid = false;
            }
        }

        /// <summary>
        /// Сторонки Bounding Box проема
        /// </summary>
        private List<Line> GetBoundingBoxProjectedOnWallPlane()
        {
            // создаем трансформацию
            var wallPlane = _advancedWall.LocationPlane;
            // The rotation about Z turns the wall normal onto +Y, so the wall plane becomes
            // parallel to XZ. AngleTo gives 0 to π, and the sign of the normal's X picks the turn.
            // For example, normal (1,0,0) turns by π/2, and (−1,0,0) turns by 3π/2; both end at
            // (0,1,0).
            var transform = wallPlane.Normal.X > _tolerance
                ? Transform.CreateRotation(XYZ.BasisZ, wallPlane.Normal.AngleTo(XYZ.BasisY)) // Повороты против часовой
                : Transform.CreateRotation(XYZ.BasisZ, (2 * Math.PI) - wallPlane.Normal.AngleTo(XYZ.BasisY));

            var points = new List<XYZ>();
            foreach (var curve in CurveLoop)
            {
                // Each curve is tessellated, and every point is projected onto the wall plane and
                // then rotated into that frame.
                points.AddRange(curve.Tessellate().Select(xyz => transform.OfPoint(wallPlane.ProjectOnto(xyz))));
            }

            // габаритный box
            double minX = points.Min(p => p.X);
            double maxX = points.Max(p => p.X);
            double minZ = points.Min(p => p.Z);
            double maxZ = points.Max(p => p.Z);
            // After the rotation, all projected points share one Y up to rounding, so the first
            // point supplies it.
            double y = points.First().Y;

            // The sides are built in order left, top, right, bottom from the axis-aligned extremes
            // and then rotated back with the inverse transform.
            var lines = new List<Line>();
            var curveLine = GeometryUtils.TryCreateLine(
                transform.Inverse.OfPoint(new XYZ(minX, y, minZ)),
                transform.Inverse.OfPoint(new XYZ(minX, y, maxZ)));
            if (curveLine != null)
                lines.Add(curveLine);
            curveLine = GeometryUtils.TryCreateLine(
                transform.Inverse.OfPoint(new XYZ(minX, y, maxZ)),
                transform.Inverse.OfPoint(new XYZ(maxX, y, maxZ)));
            if (curveLine != null)
                lines.Add(curveLine);
            curveLine = GeometryUtils.TryCreateLine(
                transform.Inverse.OfPoint(new XYZ(maxX, y, maxZ)),
                transform.Inverse.OfPoint(new XYZ(maxX, y, minZ)));
            if (curveLine != null)
                lines.Add(curveLine);
            curveLine = GeometryUtils.TryCreateLine(
                transform.Inverse.OfPoint(new XYZ(maxX, y, minZ)),
                transform.Inverse.OfPoint(new XYZ(minX, y, minZ)));
            if (curveLine != null)
                lines.Add(curveLine);

            // A side that cannot be created is dropped, so for example a zero-width extent leaves
            // fewer than four sides and marks the geometry invalid.
            if (lines.Count != 4)
                IsValid = false;

            return lines;
        }
    }
}
