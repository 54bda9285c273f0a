/*
 * Models a junction where linear elements meet and classifies it as corner, T-shaped, cross or
 * undefined by comparing the elements' location lines flattened to Z = 0. The constructor seeds
 * the junction point; AddIntersectionPoint and AddElement later grow the points and the shared
 * element list. InitializeIntersectionType must be called to fix the type, and it creates the
 * matching CornerData, TShapedData or CrossData. InitializeIntersectionPolygon must run before the
 * polygon tests, because it builds the four-line outline they read. UnionSolid and AngleInDegrees
 * are computed on first read and then cached.
 */
namespace Reinforcement.Common.Models.Intersections
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Enums;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using ReinforcementAdvancedData;
    using Utils;

    public abstract class BaseIntersection : ObservableObject
    {
        private IntersectionType _intersectionType;
        private readonly IList<BaseLinearAdvancedElement> _elements;
        private List<XYZ> _includedIntersectionPoints;
        private Solid _unionSolid;
        /// <summary>
        /// -1 marks "not computed yet"; once computed, the value lies in 0..90.
        /// </summary>
        private int _angleInDegrees = -1;

        protected BaseIntersection(IList<BaseLinearAdvancedElement> elements, XYZ intersectionPoint)
        {
            _elements = elements;
            // Elements is a read-only view over the same list passed in, not a copy, so elements
            // added later through AddElement appear here and in ElementsCount.
            Elements = new ReadOnlyCollection<BaseLinearAdvancedElement>(_elements);
            IntersectionPoint = intersectionPoint;
            // Registers the constructor's point as the first included point, so later
            // AddIntersectionPoint calls average over it too.
            AddIntersectionPoint(intersectionPoint);
        }

        public IIntersectionsGroup ParentGroup { get; set; }

        public IntersectionType IntersectionType
        {
            get => _intersectionType;

            private set
            {
                _intersectionType = value;
                // Undefined leaves every sub data object unset. Assigning a defined type again
                // builds a fresh sub data object.
                if (value != IntersectionType.Undefined)
                    InitializeSubDataByIntersectionType();
            }
        }

        public ReadOnlyCollection<BaseLinearAdvancedElement> Elements { get; }

        public int ElementsCount => _elements.Count;

        public XYZ IntersectionPoint { get; private set; }

        public XYZ IntersectionPointWithZeroZ => new XYZ(IntersectionPoint.X, IntersectionPoint.Y, 0);

        public BaseIntersectionReinforcementData ReinforcementData { get; set; }

        public List<Line> IntersectionPolygon { get; private set; }

        public CornerData CornerData { get; set; }

        public TShapedData TShapedData { get; set; }

        public CrossData CrossData { get; set; }

        /// <summary>
        /// Localized names are looked up by key. Undefined and any other value fall through to the
        /// fourth key.
        /// </summary>
        public string IntersectionTypeDisplayName =>
             IntersectionType switch
             {
                IntersectionType.Corner => Language.GetItem("RevitDlls", "ri1"),
                IntersectionType.Tshaped => Language.GetItem("RevitDlls", "ri2"),
                IntersectionType.Cross => Language.GetItem("RevitDlls", "ri3"),
                _ => Language.GetItem("RevitDlls", "ri4"),
             };

        public Solid UnionSolid
        {
            get
            {
                if (_unionSolid != null)
                    return _unionSolid;

                // Folds the solids pairwise. The first pass unions Elements[0] with Elements[1],
                // and later passes add each next solid to the running result. With fewer than two
                // elements the loop never runs, null is returned, and nothing is cached.
                for (int i = 1; i < Elements.Count; i++)
                {
                    _unionSolid = BooleanOperationsUtils.ExecuteBooleanOperation(
                        _unionSolid == null ? Elements[i - 1].Solid : _unionSolid,
                        Elements[i].Solid,
                        BooleanOperationsType.Union);
                }

                return _unionSolid;
            }
        }

        public int AngleInDegrees
        {
            get
            {
                if (_angleInDegrees != -1)
                    return _angleInDegrees;

                // Only consecutive elements are compared: directions of element 0 with 1, 1 with
                // 2, and so on.
                var dirs = new List<XYZ>();
                foreach (var element in Elements)
                {
                    dirs.Add(element.LocationLine.Direction);
                }

                for (int i = 1; i < dirs.Count; i++)
                {
                    // AngleTo gives 0..π. The value is rounded to whole degrees with banker's
                    // rounding and then folded into 0..90, so 120° becomes 60.
                    int angle = (int)Math.Round(dirs[i].AngleTo(dirs[i - 1]).RadianToDegree(), MidpointRounding.ToEven);
                    if (angle > 90)
                        angle = 180 - angle;

                    // Any parallel or perpendicular pair sets the result to 0. Because 0 is never
                    // replaced by a larger oblique angle, order does not matter, and 0 always
                    // wins. Otherwise the smallest oblique angle is kept: pairs at 60 and 45 give
                    // 45.
                    if (angle is 0 or 90 or 180)
                    {
                        _angleInDegrees = 0;
                    }
                    else
                    {
                        if (_angleInDegrees == -1)
                            _angleInDegrees = angle;
                        else if (angle < _angleInDegrees)
                            _angleInDegrees = angle;
                    }
                }

                return _angleInDegrees;
            }
        }

        /// <summary>
        /// Complement of the main angle, for example 30 → 60. An orthogonal or parallel junction
        /// stays 0.
        /// </summary>
        public int AdjacentAngleInDegrees => AngleInDegrees != 0 ? 90 - AngleInDegrees : 0;

        /// <summary>
        /// This is the only place the type, and with it the sub data, gets assigned.
        /// </summary>
        public void InitializeIntersectionType() => IntersectionType = GetIntersectionType();

        /// <summary>
        /// Checks run in a fixed order and the first match wins. Only two-element junctions are
        /// classified. More elements, or a location line that cannot be flattened, give Undefined.
        /// </summary>
        private IntersectionType GetIntersectionType()
        {
            var intersectionPointWithZeroZ = new XYZ(IntersectionPoint.X, IntersectionPoint.Y, 0);

            if (Elements.Count == 2)
            {
                var line0 = Elements[0].LocationLine.CreateWithZeroZ();
                var line1 = Elements[1].LocationLine.CreateWithZeroZ();
                if (line0 != null && line1 != null)
                {
                    // The lines share an endpoint at the default tolerance of HasSameEndPoint.
                    if (line0.HasSameEndPoint(line1))
                    {
                        return IntersectionType.Corner;
                    }

                    // T-shape: the end of line1 lies on line0 and sits at least half of element
                    // 1's width plus 50 mm from both ends of line0. For a 300 mm wide element 1,
                    // that needs 200 mm of clearance on each side. MmToFt converts to Revit's
                    // internal feet.
                    if (line0.IsIntersectCurve(line1, out var intersectionsLine1) &&
                        intersectionsLine1.Any() &&
                        intersectionsLine1.First().Point is { } point1 &&
                        line1.IsEndPoint(point1) &&
                        line0.IsPointBelongs(point1) &&
                        line0.GetEndPoint(0).DistanceTo(point1) >= Elements[1].Width.GetHalf() + 50.MmToFt() &&
                        line0.GetEndPoint(1).DistanceTo(point1) >=
                        Elements[1].Width.GetHalf() + 50.MmToFt())
                    {
                        return IntersectionType.Tshaped;
                    }

                    // Same test with the roles swapped: line0 ends on the body of line1.
                    if (line1.IsIntersectCurve(line0, out var intersectionsLine0) &&
                        intersectionsLine0.Any() &&
                        intersectionsLine0.First().Point is { } point0 &&
                        line0.IsEndPoint(point0) &&
                        line1.IsPointBelongs(point0) &&
                        line1.GetEndPoint(0).DistanceTo(point0) >= Elements[0].Width.GetHalf() + 50.MmToFt() &&
                        line1.GetEndPoint(1).DistanceTo(point0) >=
                        Elements[0].Width.GetHalf() + 50.MmToFt())
                    {
                        return IntersectionType.Tshaped;
                    }

                    var widths = Elements.Select(e => e.Width).ToArray();
                    // The value is half the smaller width. Rounded to 4 decimals, it becomes the
                    // endpoint tolerance, so widths of 200 and 300 mm give a 100 mm tolerance.
                    var quarter = widths.Min() / 2d;
                    var quarterR = Math.Round(quarter, 4);
                    if (line0.HasSameEndPoint(line1, quarterR))
                    {
                        return IntersectionType.Corner;
                    }

                    // Both lines are extended by that half width plus 10 mm, so lines that stop
                    // short of each other still meet. If the extended lines do not meet, the
                    // method falls through to Undefined.
                    var line0Ext = line0.GetExtended(quarter + 10.MmToFt());
                    var line1Ext = line1.GetExtended(quarter + 10.MmToFt());
                    if (line0Ext.IsIntersectCurve(line1Ext, out var inters))
                    {
                        var p = inters.First().Point;
                        // Cuts line0 at the meeting point and keeps the shorter piece, the stub
                        // between line0's near end and the junction. The stub is shifted along
                        // line1 to line1's midpoint, set to element 1's elevation, and clipped by
                        // element 1's solid. If the solid holds nearly the whole stub (within 0.01
                        // ft), line0's end lies inside element 1's body, which makes a corner.
                        if (TryCut(line0, p, out var cuttedLines))
                        {
                            var shortLine = cuttedLines.OrderBy(l => l.Length).First();
                            var p0 = Plane.CreateByNormalAndOrigin(line1.Direction, line1.GetCenterPoint());
                            var delta = p0.ProjectOnto(shortLine.GetEndPoint(0)) - shortLine.GetEndPoint(0);
                            shortLine = (Line)shortLine.CreateTransformed(Transform.CreateTranslation(delta));
                            shortLine = shortLine.CreateWithZ(Elements[1].LocationLine.Origin.Z);
                            var innerLine1 = Elements[1].Solid.GetInsideLine(shortLine);
                            if (innerLine1 != null && Math.Abs(shortLine.Length - innerLine1.Length) < 0.01)
                                return IntersectionType.Corner;
                        }

                        // Mirror of the previous test: a stub of line1 is checked against element
                        // 0's solid.
                        if (TryCut(line1, p, out cuttedLines))
                        {
                            var shortLine = cuttedLines.OrderBy(l => l.Length).First();
                            var p0 = Plane.CreateByNormalAndOrigin(line0.Direction, line0.GetCenterPoint());
                            var delta = p0.ProjectOnto(shortLine.GetEndPoint(0)) - shortLine.GetEndPoint(0);
                            shortLine = (Line)shortLine.CreateTransformed(Transform.CreateTranslation(delta));
                            shortLine = shortLine.CreateWithZ(Elements[0].LocationLine.Origin.Z);
                            var innerLine0 = Elements[0].Solid.GetInsideLine(shortLine);
                            if (innerLine0 != null && Math.Abs(shortLine.Length - innerLine0.Length) < 0.01)
                                return IntersectionType.Corner;
                        }

                        // Т-образное пересечение
                        if (!line0.IsIntersectCurve(line1))
                        {
                            // The plane is normal to line0 and passes through line1's origin.
                            // Projecting line0's start point onto it slides that point along line0
                            // to where line0's infinite line meets the plane. If that point falls
                            // on line1, line0 points into line1.
                            var p0 = Plane.CreateByNormalAndOrigin(line0.Direction, line1.Origin);
                            var projectedPoint = p0.ProjectOnto(line0.GetEndPoint(0));
                            if (line1.IsPointBelongs(projectedPoint, false)) return IntersectionType.Tshaped;

                            p0 = Plane.CreateByNormalAndOrigin(line1.Direction, line0.Origin);
                            projectedPoint = p0.ProjectOnto(line1.GetEndPoint(0));
                            if (line0.IsPointBelongs(projectedPoint, false)) return IntersectionType.Tshaped;
                        }

                        // крест
                        if (IsEndPoint(line0, intersectionPointWithZeroZ, quarterR) || IsEndPoint(line1, intersectionPointWithZeroZ, quarterR))
                        {
                            // во всех случаях Т-образного пересечения одного конца в зоне узла другим необходимо рассчитывать дистанцию через диагональ
                            var width0 = Elements[0].Width;
                            var width1 = Elements[1].Width;
                            // Example: widths 0.6 and 0.8 ft give a diagonal of 1.0 ft.
                            var diagonal = Math.Sqrt((width0 * width0) + (width1 * width1));
                            if (line0.GetMinDistanceBetweenEndPoints(line1) > diagonal)
                            {
                                // нет общих краевых точек, рассчитываем дистанцию между точками концов двух элементов без учета узла
                                return IntersectionType.Tshaped;
                            }

                            return IntersectionType.Corner;
                        }

                        // Both lines pass through the junction away from their ends.
                        return IntersectionType.Cross;
                    }
                }
            }

            return IntersectionType.Undefined;
        }

        public void InitializeIntersectionPolygon()
        {
            XYZ pTopLeft, pTopRight, pBotLeft, pBotRight;
            try
            {
                // Only the two widest elements shape the polygon. Both of their location lines are
                // extended by the larger of their two widths, so the side lines overlap past each
                // other.
                var topLeft = Elements.OrderByDescending(e => e.Width).Take(2).ToList();
                var mWidthT = RenbeRia.Utils.GeometryUtils.GetExtended(topLeft[0].LocationLine, topLeft.Select(e => e.Width).Max());
                var mWidthB = RenbeRia.Utils.GeometryUtils.GetExtended(topLeft[1].LocationLine, topLeft.Select(e => e.Width).Max());
                // Direction × UpDirection points sideways, and half the width moves the line onto
                // one side face. Negate moves it onto the other side face.
                var left = mWidthT.CreateTransformed(Transform.CreateTranslation(mWidthT.Direction.CrossProduct(topLeft[0].UpDirection) * (topLeft[0].Width / 2)));
                var right = mWidthT.CreateTransformed(Transform.CreateTranslation(mWidthT.Direction.CrossProduct(topLeft[0].UpDirection).Negate() * (topLeft[0].Width / 2)));
                var top = mWidthB.CreateTransformed(Transform.CreateTranslation(mWidthB.Direction.CrossProduct(topLeft[1].UpDirection) * (topLeft[1].Width / 2)));
                var bottom = mWidthB.CreateTransformed(Transform.CreateTranslation(mWidthB.Direction.CrossProduct(topLeft[1].UpDirection).Negate() * (topLeft[1].Width / 2)));

                var points = new List<XYZ>();

                // Each side line of the first element is intersected with each side line of the
                // second, giving four corners. If a pair is parallel, no point is found and First
                // throws, which sends control to the catch block.
                left.IsIntersectCurve(top, out var res);
                points.Add(res.First().Point);

                left.IsIntersectCurve(bottom, out res);
                points.Add(res.First().Point);

                right.IsIntersectCurve(top, out res);
                points.Add(res.First().Point);

                right.IsIntersectCurve(bottom, out res);
                points.Add(res.First().Point);

                // (xTopLeft, yTopLeft) - самая левая точка (Если большая стена по оси x>0, то самая удаленная точка от оси y правее самой левой точки)
                // (xBottomRight, yBottomRight) противоположная точка
                var (item1, item2) = points.GetFurthestPoints();
                pTopLeft = item1;
                pBotRight = item2;
                points.Remove(pTopLeft);
                points.Remove(pBotRight);

                // (xTopRight, yTopRight) - самая правая точка (Если большая стена по оси x>0, то самая удаленная точка от оси y левее самой правой точки)
                // (xBottomLeft, yBottomLeft) - противоположная точка
                pTopRight = points[0];
                pBotLeft = points[1];

                // Corners are moved to the junction's elevation so the polygon is horizontal at
                // that Z.
                pTopLeft = pTopLeft.GetWithZ(IntersectionPoint.Z);
                pTopRight = pTopRight.GetWithZ(IntersectionPoint.Z);
                pBotRight = pBotRight.GetWithZ(IntersectionPoint.Z);
                pBotLeft = pBotLeft.GetWithZ(IntersectionPoint.Z);
            }
            catch
            {
                // Fallback after any exception above. It builds a square of side equal to the
                // largest width, centered on IntersectionPoint and aligned with the first element.
                // For a width of 1 ft, the corners sit ±0.5 ft along the direction and sideways.
                // Its first step is half a width along the direction, and the next one pulls back
                // a full width, so the square ends up centered.
                var dir = Elements.First().LocationLine.Direction;
                var right = dir.CrossProduct(XYZ.BasisZ);
                var maxW = Elements.Select(aw => aw.Width).Max();

                var center = IntersectionPoint + dir * (maxW / 2);
                pTopLeft = center + right * (maxW / 2);
                pTopRight = pTopLeft - dir * maxW;
                pBotRight = pTopRight - right * maxW;
                pBotLeft = pBotRight + dir * maxW;
            }

            IntersectionPolygon = new List<Line>(4)
            {
                Line.CreateBound(pTopLeft, pTopRight),
                Line.CreateBound(pTopRight, pBotRight),
                Line.CreateBound(pBotRight, pBotLeft),
                Line.CreateBound(pBotLeft, pTopLeft)
            };
        }

        /// <summary>
        /// Polygon and point are both flattened to Z = 0, so elevation differences are ignored.
        /// IntersectionPolygon must have been built first.
        /// </summary>
        public bool IsInIntersectionPolygon(XYZ point)
        {
            var zeroZPlane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
            var lines = new List<Line>();
            foreach (var l in IntersectionPolygon)
            {
                lines.Add(Line.CreateBound(zeroZPlane.ProjectOnto(l.GetEndPoint(0)), zeroZPlane.ProjectOnto(l.GetEndPoint(1))));
            }

            point = zeroZPlane.ProjectOnto(point);
            return lines.IsPointInside(point);
        }

        /// <summary>
        /// False for elements that are not part of this junction. Unlike IsInIntersectionPolygon,
        /// nothing is flattened here: the endpoint is lifted to the junction's Z and tested against
        /// the polygon at its stored elevation.
        /// </summary>
        public bool IsElementEndBelongsToIntersectionPolygon(BaseLinearAdvancedElement advancedWall, int endIndex)
        {
            if (!HasElement(advancedWall.Id))
                return false;

            var endPoint = advancedWall.LocationLine.GetEndPoint(endIndex);
            endPoint = new XYZ(endPoint.X, endPoint.Y, IntersectionPoint.Z);
            return IntersectionPolygon.IsPointInside(endPoint);
        }

        public void AddIntersectionPoint(XYZ point)
        {
            if (_includedIntersectionPoints == null)
                _includedIntersectionPoints = new List<XYZ>();
            _includedIntersectionPoints.Add(point);
            // Every added point is kept, and the junction point is recomputed from all of them, so
            // merging nearby points moves it.
            IntersectionPoint = _includedIntersectionPoints.GetCenterPoint();
        }

        /// <summary>
        /// Cached UnionSolid and AngleInDegrees values, once computed, are not recomputed when
        /// elements are added.
        /// </summary>
        public void AddElement(BaseLinearAdvancedElement element) => _elements.Add(element);

        public bool HasElement(ElementId id) => Elements.Any(e => e.Id == id);

        public bool HasAnyElement(IEnumerable<ElementId> ids) =>
            new HashSet<ElementId>(Elements.Select(w => w.Id)).Overlaps(ids);

        /// <summary>
        /// Returns a unit vector pointing away from the junction along the element: start→end when
        /// the start is nearer, otherwise end→start. A tie picks end→start.
        /// </summary>
        public XYZ GetLocationVector(BaseLinearAdvancedElement element)
        {
            var pt0 = element.LocationLine.GetEndPoint(0);
            var pt1 = element.LocationLine.GetEndPoint(1);
            var locationVector = pt0.DistanceTo(IntersectionPoint) < pt1.DistanceTo(IntersectionPoint)
                ? (pt1 - pt0).Normalize()
                : (pt0 - pt1).Normalize();
            return locationVector;
        }

        public PlanarFace GetOppositePlanarFaceForLine(Line line)
        {
            // Reference point: the end of the line farther from the junction point, as given by
            // GetFurthestPoint.
            var farthestPoint = IntersectionPoint.GetFurthestPoint(line);
            var planarFaces = new List<PlanarFace>();
            foreach (var element in Elements)
                foreach (Face solidFace in element.Solid.Faces)
                    if (solidFace is PlanarFace planarFace)
                        planarFaces.Add(planarFace);

            // The test line is stretched by the longest element length plus 10 ft at each end, so
            // it spans every face of every element.
            var len = Elements.Max(w => w.LocationLine.Length) + 10;
            var pt0 = line.GetEndPoint(0) - (line.Direction * len);
            var pt1 = line.GetEndPoint(1) + (line.Direction * len);

            var planarFacesWithPoint = new List<PlanarFaceWithIntersectionPoint>();
            XYZ faceCenterPoint;
            Line testLine;
            foreach (var planarFace in planarFaces)
            {
                faceCenterPoint = planarFace.GetCenterPoint();
                testLine = Line.CreateBound(
                    new XYZ(pt0.X, pt0.Y, faceCenterPoint.Z),
                    new XYZ(pt1.X, pt1.Y, faceCenterPoint.Z));
                // Each face is probed with a horizontal copy of the test line at that face's
                // center Z. Subset means the line hits the face, and the first hit point is
                // stored.
                if (planarFace.Intersect(testLine, out var intersectionResultArray) == SetComparisonResult.Subset)
                {
                    planarFacesWithPoint.Add(new PlanarFaceWithIntersectionPoint(planarFace, intersectionResultArray[0].XYZPoint));
                }
            }

            var zeroPlane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
            // Hits are sorted by plan distance to the reference point, and the last one, the
            // farthest from it, is returned. If nothing is hit, the result is null.
            planarFacesWithPoint.Sort((x1, x2) =>
                zeroPlane.ProjectOnto(x1.IntersectionPoint).DistanceTo(zeroPlane.ProjectOnto(farthestPoint)).CompareTo(
                    zeroPlane.ProjectOnto(x2.IntersectionPoint).DistanceTo(zeroPlane.ProjectOnto(farthestPoint))));
            return planarFacesWithPoint.Any() ? planarFacesWithPoint.Last().PlanarFace : null;
        }

        private void InitializeSubDataByIntersectionType()
        {
            // Corner data is created only for two-element corners. T-shaped and cross data have no
            // element count check.
            if (IntersectionType == IntersectionType.Corner && Elements.Count == 2)
                CornerData = new CornerData(this);

            if (IntersectionType == IntersectionType.Tshaped)
                TShapedData = new TShapedData(this);

            if (IntersectionType == IntersectionType.Cross)
                CrossData = new CrossData(this);
        }

        private static bool IsEndPoint(Line line, XYZ point, double tolerance)
        {
            // Distances are rounded to 4 decimals, matching the rounding of the tolerance passed
            // in.
            return Math.Round(Math.Abs(line.GetEndPoint(0).DistanceTo(point)), 4) <= tolerance ||
                   Math.Round(Math.Abs(line.GetEndPoint(1).DistanceTo(point)), 4) <= tolerance;
        }

        /// <summary>
        /// Splits the line at the point into start→point and point→end. The result is false with an
        /// empty list when the point is not on the line or when either piece cannot be created.
        /// </summary>
        private static bool TryCut(Line line, XYZ point, out List<Line> result)
        {
            result = new List<Line>();
            if (line.IsPointBelongs(point, false))
            {
                var line0 = GeometryUtils.TryCreateLine(line.GetEndPoint(0), point);
                var line1 = GeometryUtils.TryCreateLine(point, line.GetEndPoint(1));
                if (line0 != null && line1 != null)
                {
                    result.Add(line0);
                    result.Add(line1);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Keeps each face with its hit point so the sort can key on the point and still return the
        /// face.
        /// </summary>
        private class PlanarFaceWithIntersectionPoint
        {
            public PlanarFaceWithIntersectionPoint(PlanarFace planarFace, XYZ intersectionPoint)
            {
                PlanarFace = planarFace;
                IntersectionPoint = intersectionPoint;
            }

            public PlanarFace PlanarFace { get; }

            public XYZ IntersectionPoint { get; }
        }
    }
}
