/*
 * Gathers the doors, windows and wall openings that cut a Revit wall into shared OpeningInfo
 * records, adds the walls bounding that wall, and turns the collected faces into a closed contour
 * on a base plane. TryFindOpeningInfos runs first on the base wall: it creates at most one record
 * per element id and sorts the wall's planar faces into horizontal and base-wall vertical lists.
 * ProcessFindWallBoundaries must run after it, because a boundary-wall vertical face is kept only
 * when it is coplanar with a base-wall face already stored. GetPreparedOpeningContours then
 * crosses those faces with a center loop and sets a CurveLoop on each record, reporting geometry
 * errors to a ResultService. The caller's OpeningInfo list is the shared state that every step
 * reads and mutates.
 */
namespace renreRa.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Models;
    using ModPlusAPI;
    using ModPlusAPI.Services;
    using RenbeRia.Utils;
    using Factories;

    /// <summary>
    /// Opening search utils
    /// </summary>
    public static class OpeningUtils
    {
        /// <summary>
        /// Trying to find Wall or Curtain wall (Wall) OpeningInfo
        /// </summary>
        /// <param name="openingInfos"><see cref="List{T}"/> <see cref="OpeningInfo"/> objects</param>
        /// <param name="wall">Object of type <see cref="WallWrapper"/></param>
        /// <param name="fillSolid">True for save opening solid</param>
        /// <param name="shouldProcessFrenchWindows">Determine that need to process vertical rectangular (french) windows</param>
        /// <returns>True if new opening info has been found</returns>
        public static bool TryFindOpeningInfos(
            List<OpeningInfo> openingInfos,
            WallWrapper wall,
            bool fillSolid,
            bool shouldProcessFrenchWindows)
        {
            // Becomes true only when a new record is added; faces added to records that already
            // existed do not change it.
            var result = false;
            if (wall.Solid is null)
                return false;

            // Identity fallback lets points and vectors pass through unchanged when the wrapper
            // has no transform.
            var wallTransform = wall.Transform ?? Autodesk.Revit.DB.Transform.Identity;
            // Only planar faces are examined, so curved faces of the wall solid contribute
            // nothing.
            foreach (var wallPlanarFace in wall.Solid.Faces.OfType<Autodesk.Revit.DB.PlanarFace>())
            {
                ICollection<Autodesk.Revit.DB.ElementId> ids;
                try
                {
                    // The generating ids are the elements that produced this face, including the
                    // wall itself and inserts cutting it; a face the API rejects with
                    // ArgumentException is skipped.
                    ids = wall.Wall.GetGeneratingElementIds(wallPlanarFace);
                }
                catch (Autodesk.Revit.Exceptions.ArgumentException)
                {
                    continue;
                }

                foreach (var id in ids)
                {
                    if (id == wall.Id)
                        continue;

                    var element = wall.Document.GetElement(id);
                    // Only FamilyInstance and Opening elements go on; the next check narrows
                    // family instances to the window and door categories.
                    if (!(element is Autodesk.Revit.DB.FamilyInstance || element is Autodesk.Revit.DB.Opening))
                        continue;

                    if (element is Autodesk.Revit.DB.FamilyInstance fi &&
                        (!fi.Is(Autodesk.Revit.DB.BuiltInCategory.OST_Windows) && !fi.Is(Autodesk.Revit.DB.BuiltInCategory.OST_Doors)))
                        continue;

                    // Rejects elements hosted on another wall unless that wall runs the same
                    // direction and the opening lies strictly inside this wall's length.
                    if (!IsWallCutByOpening(element, wall.Wall))
                        continue;

                    // The lookup by id makes the list act as a set, so an opening reached through
                    // several faces keeps a single record that collects all of them.
                    var openingInfo = openingInfos.FirstOrDefault(o => o.ElementId == id);
                    if (openingInfo is null)
                    {
                        var isWindow = false;
                        var needFindBoundaryWalls = false;
                        Autodesk.Revit.DB.XYZ facingVector = null;
                        Autodesk.Revit.DB.Element hostWall = null;
                        if (element is Autodesk.Revit.DB.FamilyInstance familyInstance)
                        {
                            isWindow = familyInstance.Is(Autodesk.Revit.DB.BuiltInCategory.OST_Windows);
                            hostWall = familyInstance.Host;
                            // Boundary walls are flagged for search only when the instance has
                            // both a FromRoom and a ToRoom.
                            needFindBoundaryWalls =
                                familyInstance.FromRoom is not null && familyInstance.ToRoom is not null;
                            // Stays null for Opening elements, so the facing-vector fallback below
                            // applies only to family instances.
                            facingVector = wallTransform.OfVector(familyInstance.FacingOrientation);
                        }
                        else if (element is Autodesk.Revit.DB.Opening opening)
                        {
                            hostWall = opening.Host;
                        }

                        // An element without a host gets no record, and because openingInfo stays
                        // null none of its faces are stored either.
                        if (hostWall is not null)
                        {
                            Autodesk.Revit.DB.XYZ openingPerpendicularVector;
                            // The host's location is cast directly to LocationCurve, so hosts here
                            // are expected to be curve-driven walls.
                            var wallCurve = ((Autodesk.Revit.DB.LocationCurve)hostWall.Location).Curve;
                            if (wallCurve is Autodesk.Revit.DB.Line line)
                            {
                                // For a straight host, the transformed line's vector crossed with
                                // Z is horizontal and perpendicular to it: a wall along (1,0,0)
                                // gives (0,-1,0); this result is not normalized.
                                var vector = line.CreateTransformed(wall.Transform).GetVectorByEnds();
                                openingPerpendicularVector = vector.CrossProduct(Autodesk.Revit.DB.XYZ.BasisZ);
                            }
                            else if (element is Autodesk.Revit.DB.Opening openingElement)
                            {
                                // For a curved host, an Opening uses the first and last rectangle
                                // points; crossing their difference with Z and normalizing gives a
                                // horizontal unit vector.
                                if (openingElement.IsRectBoundary)
                                {
                                    var p1 = openingElement.BoundaryRect.First();
                                    var p2 = openingElement.BoundaryRect.Last();
                                    openingPerpendicularVector = (p2 - p1)
                                        .CrossProduct(Autodesk.Revit.DB.XYZ.BasisZ)
                                        .Normalize();
                                }
                                else
                                {
                                    // A non-rectangular boundary uses the start of the first curve
                                    // and the end of the second, so it needs at least two boundary
                                    // curves.
                                    var p1 = openingElement.BoundaryCurves[0].GetEndPoint(0);
                                    var p2 = openingElement.BoundaryCurves[1].GetEndPoint(1);
                                    openingPerpendicularVector = (p2 - p1)
                                        .CrossProduct(Autodesk.Revit.DB.XYZ.BasisZ)
                                        .Normalize();
                                }

                                // Both Opening branches work in untransformed coordinates, so the
                                // result is moved into wall space here.
                                openingPerpendicularVector = wallTransform.OfVector(openingPerpendicularVector);
                            }
                            else
                            {
                                // A family instance in a curved host falls back to its transformed
                                // facing vector.
                                openingPerpendicularVector = facingVector;
                            }

                            openingInfo = new OpeningInfo(id, openingPerpendicularVector, wall, isWindow, needFindBoundaryWalls, facingVector)
                            {
                                Center = GetOpeningCenter(element, wallTransform)
                            };
                            // Solids are collected for windows when French window processing is
                            // requested, or for every opening when fillSolid is set; only solids
                            // with volume are kept.
                            if ((openingInfo.IsWindow && shouldProcessFrenchWindows) || fillSolid)
                            {
                                openingInfo.Solids.AddRange(element.get_Geometry(GeometryOptions.Options)
                                    .GetTransformed(wall.Transform ?? Autodesk.Revit.DB.Transform.Identity)
                                    .OfType<Autodesk.Revit.DB.Solid>()
                                    .Where(s => s.HasVolume()));
                            }

                            result = true;
                            openingInfos.Add(openingInfo);
                        }
                    }

                    // Runs for new and existing records alike, storing this face as a base-wall
                    // face.
                    if (openingInfo != null)
                        AddWallFaceToOpeningInfo(wallPlanarFace, openingInfo, true);
                }
            }

            return result;
        }

        /// <summary>
        /// Getting prepared opening contours
        /// </summary>
        /// <param name="openingContours">Contours of opening</param>
        /// <param name="centerLoopCurves">Curves of center torrinex loop</param>
        /// <param name="plane">Base plane</param>
        /// <param name="resultService">Result service for attention need to verify insert</param>
        /// <returns>List of <see cref="OpeningInfo"/> objects</returns>
        public static List<OpeningInfo> GetPreparedOpeningContours(
            List<OpeningInfo> openingContours,
            IList<Autodesk.Revit.DB.Curve> centerLoopCurves,
            Autodesk.Revit.DB.Plane plane,
            ResultService resultService)
        {
            // Each record is updated in place, and the same list instance is returned.
            foreach (var opening in openingContours)
            {
                var openingContourPoints = GetOpeningContourPoints(centerLoopCurves, opening, plane);
                // A null list (no face crossed the loop) gives a null count, which compares false,
                // so that opening is skipped just like one with three or fewer points.
                if (openingContourPoints?.Count > 3)
                {
                    try
                    {
                        // CurveLoop is assigned only when a polygon was built; on failure the
                        // record keeps its previous value.
                        if (GeometryHelper.TryCreatePolygonFromPoints(
                                openingContourPoints,
                                plane.Normal,
                                out var curveLoop))
                            opening.CurveLoop = curveLoop;
                    }
                    catch (Exception exception)
                    {
                        // The error is logged against the opening's element id and the loop
                        // continues with the next opening.
                        resultService.Add(
                            string.Format(Language.GetItem("msg8"), exception.Message),
                            opening.ElementId.ToString(),
                            ModPlusAPI.Enums.ResultItemType.Error);
                    }
                }
            }

            return openingContours;
        }

        /// <summary>
        /// Find opening info in recursively walls boundaries
        /// </summary>
        /// <param name="openingInfos"><see cref="List{T}"/> <see cref="OpeningInfo"/> objects</param>
        /// <param name="boundaryWall">Object of type <see cref="WallWrapper"/></param>
        /// <param name="roomSolid"><see cref="Autodesk.Revit.DB.Solid"/> for room solid</param>
        /// <param name="plane"><see cref="Autodesk.Revit.DB.Plane"/> for room base plane</param>
        public static void ProcessFindWallBoundaries(
            List<OpeningInfo> openingInfos,
            WallWrapper boundaryWall,
            Autodesk.Revit.DB.Solid roomSolid,
            Autodesk.Revit.DB.Plane plane)
        {
            // Seeding the visited set with the start wall stops it from being processed again as
            // its own bound wall.
            ProcessFindWallBoundaries(
                new HashSet<Autodesk.Revit.DB.ElementId> { boundaryWall.Id },
                openingInfos,
                boundaryWall,
                roomSolid,
                plane);
        }

        private static void ProcessFindWallBoundaries(
            HashSet<Autodesk.Revit.DB.ElementId> processedIds,
            List<OpeningInfo> openingInfos,
            WallWrapper boundaryWall,
            Autodesk.Revit.DB.Solid roomSolid,
            Autodesk.Revit.DB.Plane plane)
        {
            // Stops the walk once more than 100 walls are recorded, bounding recursion through
            // long chains of joined walls.
            if (processedIds.Count > 100)
                return;

            var boundWalls = RevitDataFactory.GetBoundWallWrappers(boundaryWall);
            foreach (var boundWall in boundWalls)
            {
                // Filter too little walls
                if (boundWall.Height < 100.MmToFt())
                    continue;

                // HashSet.Add returns false for a wall already visited, which breaks cycles
                // between mutually joined walls.
                if (!processedIds.Add(boundWall.Id))
                    continue;

                // Depth-first: a wall adds its contribution to the records, then its own bound
                // walls are walked with the same visited set.
                FindSomeOpeningInfosInBoundWall(openingInfos, boundWall, roomSolid, plane);
                ProcessFindWallBoundaries(processedIds, openingInfos, boundWall, roomSolid, plane);
            }
        }

        private static void FindSomeOpeningInfosInBoundWall(
            List<OpeningInfo> openingInfos,
            WallWrapper wall,
            Autodesk.Revit.DB.Solid roomSolid,
            Autodesk.Revit.DB.Plane plane)
        {
            var wallSolid = wall.Solid;
            if (wallSolid is null)
                return;

            // Checking is wall located above base plane
            var isAbove = wall.GetMinZ() > (plane.Origin.Z + 0.0001);
            // Per-wall set, so a wall adds its width once per opening even when the opening
            // generates several of its faces.
            var processedIds = new HashSet<Autodesk.Revit.DB.ElementId>();
            foreach (var wallPlanarFace in wallSolid.Faces.OfType<Autodesk.Revit.DB.PlanarFace>())
            {
                ICollection<Autodesk.Revit.DB.ElementId> ids;
                try
                {
                    ids = wall.Wall.GetGeneratingElementIds(wallPlanarFace);
                }
                catch (Autodesk.Revit.Exceptions.ArgumentException)
                {
                    continue;
                }

                foreach (var id in ids)
                {
                    if (id == wall.Id)
                        continue;

                    var element = wall.Document.GetElement(id);
                    if (!(element is Autodesk.Revit.DB.FamilyInstance || element is Autodesk.Revit.DB.Opening))
                        continue;

                    if (element is Autodesk.Revit.DB.FamilyInstance fi &&
                        (!fi.Is(Autodesk.Revit.DB.BuiltInCategory.OST_Windows) && !fi.Is(Autodesk.Revit.DB.BuiltInCategory.OST_Doors)))
                        continue;

                    var openingInfo = openingInfos.FirstOrDefault(o => o.ElementId == id);
                    // Bound walls only extend records found on the base wall; they never create
                    // new ones.
                    if (openingInfo is null)
                        continue;

                    if (!IsWallCutByOpening(element, wall.Wall))
                        continue;

                    // Walls above the plane add faces but no width or wall id.
                    if (!isAbove && processedIds.Add(id))
                    {
                        openingInfo.WallWidth += wall.Width;
                        openingInfo.WallIds.Add(wall.Id);
                        // Width inside the room grows only for walls whose solid intersects the
                        // room solid.
                        if (wallSolid.Intersect(roomSolid))
                        {
                            openingInfo.WallWidthInsideRoom += wall.Width;
                        }
                    }

                    // Faces are passed as boundary faces, so only those coplanar with stored
                    // base-wall faces survive.
                    AddWallFaceToOpeningInfo(wallPlanarFace, openingInfo, false);
                }
            }
        }

        private static List<Autodesk.Revit.DB.XYZ> GetOpeningContourPoints(
            IList<Autodesk.Revit.DB.Curve> centerLoopCurves,
            OpeningInfo opening,
            Autodesk.Revit.DB.Plane plane)
        {
            // Boundary-wall faces come first, then base-wall faces, and both feed every branch
            // below.
            var openingFaces = opening.BoundWallsVerticalFaces.Concat(opening.BaseWallVerticalFaces).ToList();
            var intersectsCount = 0;
            foreach (var openingFace in openingFaces)
            {
                var intersect = false;
                // TakeWhile stops at the first overlapping curve, so each face adds at most one to
                // the count: two jamb faces both crossing the loop give 2.
                foreach (var curve in centerLoopCurves.TakeWhile(_ => !intersect))
                {
                    if (openingFace.Intersect(curve) == Autodesk.Revit.DB.SetComparisonResult.Overlap)
                    {
                        intersectsCount++;
                        intersect = true;
                    }
                }
            }

            // No crossing means no contour, and the caller skips the opening.
            if (intersectsCount == 0)
                return default;

            // With one crossing and a known center, the vertical-face points are mirrored to make
            // a symmetric point set.
            if (intersectsCount == 1 && opening.Center is not null)
            {
                var openingVerticalFacesPoints = GetVerticalFacesPoints(openingFaces, plane);
                if (openingVerticalFacesPoints.Any())
                {
                    // A perpendicular of (0,-1,0) gives a normal of (-1,0,0), so the mirror plane
                    // contains the perpendicular and Z and reflects points along the wall's
                    // length.
                    var reflectionNormal = opening.PerpendicularVector.CrossProduct(Autodesk.Revit.DB.XYZ.BasisZ)
                        .Normalize();

                    var transform = Autodesk.Revit.DB.Transform.CreateReflection(
                        Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(reflectionNormal, opening.Center));

                    return openingVerticalFacesPoints
                        .Concat(openingVerticalFacesPoints.Select(transform.OfPoint))
                        .ToList();
                }
            }

            var result = new List<Autodesk.Revit.DB.XYZ>();

            // Reached when there are several crossings, or one crossing without a center or
            // without vertical-face points; horizontal faces are used only for a single crossing.
            if (intersectsCount == 1 && opening.HorizontalFaces.Any())
            {
                // Faces lying in the base plane within 0.0001 are preferred; if none do, all
                // horizontal faces are used.
                var horizontalFaces = opening.HorizontalFaces
                    .Where(f => Math.Abs((f.Origin - plane.Origin).DotProduct(plane.Normal)) < 0.0001)
                    .ToList();
                if (!horizontalFaces.Any())
                    horizontalFaces = opening.HorizontalFaces;
                foreach (var planarFace in horizontalFaces)
                {
                    // Only straight edges are used, and both end points are projected, so a shared
                    // corner appears twice and points are not deduplicated.
                    var lines = planarFace.GetEdgesAsCurveLoops()
                        .SelectMany(cl => cl.ToList())
                        .OfType<Autodesk.Revit.DB.Line>();
                    foreach (var line in lines)
                    {
                        result.Add(GeometryUtils.ProjectOnto(plane, line.GetEndPoint(0)));
                        result.Add(GeometryUtils.ProjectOnto(plane, line.GetEndPoint(1)));
                    }
                }
            }
            else
            {
                // Two or more crossings use the raw vertical-face points without mirroring.
                result.AddRange(GetVerticalFacesPoints(openingFaces, plane));
            }

            return result;
        }

        private static List<Autodesk.Revit.DB.XYZ> GetVerticalFacesPoints(
            IEnumerable<Autodesk.Revit.DB.PlanarFace> verticalFaces,
            Autodesk.Revit.DB.Plane plane)
        {
            var contourPoints = new List<Autodesk.Revit.DB.XYZ>();
            var lineParameter = 0.0;
            foreach (var openingPlanarFace in verticalFaces)
            {
                var verticalEdges = openingPlanarFace.GetEdgesAsCurveLoops()
                    .SelectMany(cl => cl.ToList())
                    .OfType<Autodesk.Revit.DB.Line>();
                foreach (var verticalEdge in verticalEdges)
                {
                    // Only edges that reach the plane are intersected.
                    if (!IsCrossPlane(verticalEdge, plane))
                        continue;

                    // Intersection points that come back null are dropped.
                    var point = GeometryUtils.GetLinePlaneIntersection(verticalEdge, plane, out lineParameter);
                    if (point != null)
                        contourPoints.Add(point);
                }
            }

            return contourPoints;
        }

        private static Autodesk.Revit.DB.XYZ GetOpeningCenter(
            Autodesk.Revit.DB.Element openingElement,
            Autodesk.Revit.DB.Transform transform)
        {
            // A family instance with a point location gives that point; a rectangular Opening
            // gives the midpoint of its first and last points, e.g. (0,0,0) and (2,0,3) give
            // (1,0,1.5); anything else yields null.
            var center = openingElement switch
            {
                Autodesk.Revit.DB.FamilyInstance fi when fi.Location is Autodesk.Revit.DB.LocationPoint point => point.Point,
                Autodesk.Revit.DB.Opening { IsRectBoundary: true } o => (o.BoundaryRect.First() + o.BoundaryRect.Last()) / 2,
                _ => default
            };

            // The center is moved into wall space, or null is returned so the mirrored branch in
            // GetOpeningContourPoints is skipped.
            return center is null
                ? null
                : (transform ?? Autodesk.Revit.DB.Transform.Identity).OfPoint(center);
        }

        private static bool IsCrossPlane(Autodesk.Revit.DB.Line line, Autodesk.Revit.DB.Plane plane)
        {
            // Signed distances from the plane along its normal.
            var distance1 = (line.GetEndPoint(0) - plane.Origin).DotProduct(plane.Normal);
            var distance2 = (line.GetEndPoint(1) - plane.Origin).DotProduct(plane.Normal);

            // True when the end points are on opposite sides or within 0.0001 of the plane:
            // distances -2 and 3 pass, 1 and 3 fail, 0.00005 and 5 pass.
            return Math.Min(distance1, distance2) <= 0.0001 && Math.Max(distance1, distance2) >= -0.0001;
        }

        private static void AddWallFaceToOpeningInfo(
            Autodesk.Revit.DB.PlanarFace planarFace,
            OpeningInfo openingInfo,
            bool isBaseWall)
        {
            // Faces with a Z-parallel normal are stored as horizontal; Z-perpendicular normals are
            // stored as vertical; sloped faces are dropped.
            var faceNormal = planarFace.FaceNormal;
            if (GeometryUtils.IsParallelTo(faceNormal, Autodesk.Revit.DB.XYZ.BasisZ))
            {
                openingInfo.HorizontalFaces.Add(planarFace);
            }
            else if (GeometryUtils.IsPerpendicularTo(faceNormal, Autodesk.Revit.DB.XYZ.BasisZ))
            {
                // Base-wall vertical faces are always kept, and boundary faces are tested against
                // them, so the base wall must be processed first.
                if (isBaseWall)
                {
                    openingInfo.BaseWallVerticalFaces.Add(planarFace);
                }
                else
                {
                    // if face of boundary wall have same project
                    if (GeometryHelper.AnyCoplanar(openingInfo.BaseWallVerticalFaces, planarFace, 0.0001))
                        openingInfo.BoundWallsVerticalFaces.Add(planarFace);
                }
            }
        }

        private static bool IsWallCutByOpening(
            Autodesk.Revit.DB.Element openingElement,
            Autodesk.Revit.DB.Wall wall)
        {
            // The host is taken from either a FamilyInstance or an Opening; any other element, or
            // a non-wall host, is rejected.
            var host = (openingElement as Autodesk.Revit.DB.FamilyInstance)?.Host ??
                       (openingElement as Autodesk.Revit.DB.Opening)?.Host;
            if (!(host is Autodesk.Revit.DB.Wall openingHost))
                return false;

            if (openingHost.Id == wall.Id)
                return true;

            // A different host wall counts only if both walls are curve-driven and run the same
            // direction.
            var openingHostCurve = (openingHost.Location as Autodesk.Revit.DB.LocationCurve)?.Curve;
            var wallCurve = (wall.Location as Autodesk.Revit.DB.LocationCurve)?.Curve;
            if (openingHostCurve == null || wallCurve == null ||
                !GeometryHelper.IsSameDirection(openingHostCurve, wallCurve))
                return false;

            // A null view requests the model bounding box; without one the opening cannot be
            // placed.
            var bb = openingElement.get_BoundingBox(null);
            if (bb == null)
                return false;

            // Curve.Project returns the closest point on the bounded curve, so a center beyond the
            // wall's end projects onto that end: with a wall from (0,0) to (10,0), a center at
            // x=12 lands on (10,0) and is rejected.
            var center = wallCurve.Project((bb.Min + bb.Max) / 2)?.XYZPoint;

            return center is not null &&
                   center.DistanceTo(wallCurve.GetEndPoint(0)) > 0.0001 &&
                   center.DistanceTo(wallCurve.GetEndPoint(1)) > 0.0001;
        }
    }
}
