/*
 * Builds section or elevation views, one per straight segment, around rooms, walls or columns, and
 * can place the new views on a sheet. CreateViews opens one transaction group, and each task then
 * gets its own transaction. Inside that transaction, CreateBbResults picks a geometry path from
 * the wrapper type, and each path turns a base line into a BbResult. A BbResult holds an oriented
 * section box, a crop loop and its four corners. CreateView then makes a view from each result,
 * and LocateViewOnSheet lays the views out from left to right on the chosen or new sheet. Lengths
 * from UserSettings are in millimetres and are converted to internal feet with MmToFt before any
 * geometry uses them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using lanvaZo.Enums;
using lanvaZo.Extensions;
using lanvaZo.Models;
using lanvaZo.Wrappers;

namespace lanvaZo.Services
{
    /// <summary>
    /// Holds the document and two helper services, all built from the same UIDocument in the
    /// constructor, and keeps no other state between calls.
    /// </summary>
    public class CreateElementService
    {
        /// <summary>
        /// Differences smaller than this, in sheet units, are treated as zero when a viewport's
        /// vertical shift is worked out in LocateViewOnSheet.
        /// </summary>
        private const double Tolerance = 1e-06;
        private readonly Document _doc;
        private readonly GeometryService _geometryService;
        private readonly EditElementService _editElementService;

        public CreateElementService(UIDocument uiDocument)
        {
            _doc = uiDocument.Document;
            _geometryService = new GeometryService(uiDocument);
            _editElementService = new EditElementService(uiDocument);
        }

        /// <summary>
        /// The group is assimilated, so every task that commits ends up as one undo entry. Each
        /// task still runs in its own transaction, so a task that stops early does not undo the
        /// tasks that committed before it.
        /// </summary>
        public void CreateViews(List<TaskData> tasks, ResultService resultService)
        {
            using (var tg = new TransactionGroup(_doc, Language.GetItem("tr1")))
            {
                tg.Start();

                foreach (var task in tasks)
                {
                    CreateViewByTask(task, resultService);
                }

                tg.Assimilate();
            }
        }

        /// <summary>
        /// The error count is read before the boxes are built, so errors already left by earlier
        /// tasks do not stop this one. Every early return leaves the started transaction
        /// uncommitted, and Revit rolls it back when the using block disposes it. A user cancel is
        /// rethrown, and any other exception is shown to the user and then rolled back the same
        /// way.
        /// </summary>
        private void CreateViewByTask(TaskData task, ResultService resultService)
        {
            var viewFamilyType = GetViewFamilyType(task);

            using (var t = new Transaction(_doc, "1"))
            {
                t.Start();
                try
                {
                    var errorsBefore = resultService.Count(ResultItemType.Error);
                    var bbResults = CreateBbResults(task, resultService);

                    if (!bbResults.Any())
                        return;

                    // Only errors added while building this task's boxes stop this task.
                    if (resultService.Count(ResultItemType.Error) > errorsBefore)
                        return;

                    foreach (var bbResult in bbResults)
                    {
                        bbResult.View = CreateView(bbResult, viewFamilyType, task.UserSettings);
                    }

                    var sheet = GetOrCreateViewSheet(task);
                    if (sheet != null)
                        LocateViewOnSheet(sheet, bbResults);

                    t.Commit();
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    ExceptionBox.Show(exception);
                }
            }
        }

        /// <summary>
        /// Picks the view type in this order: the chosen elevation type when CreateElevation is
        /// set, then the chosen section type when CreateCutView is set. Otherwise it takes the
        /// first Elevation or Section family type found in the document. The result can be null
        /// when no matching type exists.
        /// </summary>
        private ViewFamilyType GetViewFamilyType(TaskData task)
        {
            if (task.UserSettings.CreateElevation
                && task.UserSettings.ElevationFamilyTypeModel?.Id != null
                && task.UserSettings.ElevationFamilyTypeModel.Id != ElementId.InvalidElementId)
            {
                return _doc.GetElement(task.UserSettings.ElevationFamilyTypeModel.Id) as ViewFamilyType;
            }

            if (task.UserSettings.CreateCutView
                && task.UserSettings.SectionFamilyTypeModel?.Id != null
                && task.UserSettings.SectionFamilyTypeModel.Id != ElementId.InvalidElementId)
            {
                return _doc.GetElement(task.UserSettings.SectionFamilyTypeModel.Id) as ViewFamilyType;
            }

            var viewSectionType = task.UserSettings.CreateElevation ? ViewFamily.Elevation : ViewFamily.Section;

            return new FilteredElementCollector(_doc).WhereElementIsElementType()
                .OfClass(typeof(ViewFamilyType))
                .OfType<ViewFamilyType>()
                .FirstOrDefault(x => x.ViewFamily == viewSectionType);
        }

        /// <summary>
        /// When CreateSheet is set, a sheet is made with an invalid title-block id. Otherwise the
        /// stored sheet id is looked up, and an unset id gives null, which skips placing views on a
        /// sheet.
        /// </summary>
        private ViewSheet GetOrCreateViewSheet(TaskData task)
        {
            if (task.UserSettings.SheetModel.CreateSheet)
            {
                return ViewSheet.Create(_doc, ElementId.InvalidElementId);
            }

            return task.UserSettings.SheetModel?.Id != null
                   && task.UserSettings.SheetModel.Id != ElementId.InvalidElementId
                ? _doc.GetElement(task.UserSettings.SheetModel.Id) as ViewSheet
                : null;
        }

        /// <summary>
        /// A wrapper that is not a room, wall or column gives an empty list, and CreateViewByTask
        /// then returns without committing.
        /// </summary>
        private List<BbResult> CreateBbResults(TaskData task, ResultService resultService)
        {
            return task.Wrapper switch
            {
                RoomWrapper roomWrapper => GetBoundingBoxesFromRoom(roomWrapper, task.UserSettings, resultService),
                WallWrapper wallWrapper => GetBoundingBoxesFromWall(wallWrapper, task.UserSettings,
                    GetLocationPoint(wallWrapper, task.UserSettings, task.IsMultipleSelection), resultService),
                ColumnWrapper columnWrapper => GetBoundingBoxesFromColumn(columnWrapper, task.UserSettings, resultService),
                _ => new List<BbResult>()
            };
        }

        /// <summary>
        /// The side-based points are used only when several elements are selected and the
        /// orientation mode is Interior or Exterior. In every other case, GetOffsetPoint on the
        /// geometry service supplies the point.
        /// </summary>
        private XYZ GetLocationPoint(WallWrapper wallWrapper, UserSettings userSettings, bool isMultipleSelection)
        {
            if (isMultipleSelection && userSettings.WallOrientationMode != WallOrientationModes.Manual)
            {
                return userSettings.WallOrientationMode == WallOrientationModes.Interior
                    ? GetInteriorOffsetPoint(wallWrapper)
                    : GetExteriorOffsetPoint(wallWrapper);
            }

            return _geometryService.GetOffsetPoint(wallWrapper);
        }

        private XYZ GetInteriorOffsetPoint(WallWrapper wallWrapper)
        {
            return GetOffsetPointBySide(wallWrapper, ShellLayerType.Interior);
        }

        private XYZ GetExteriorOffsetPoint(WallWrapper wallWrapper)
        {
            return GetOffsetPointBySide(wallWrapper, ShellLayerType.Exterior);
        }

        /// <summary>
        /// Takes the first side face of the requested shell layer and evaluates it at face
        /// parameter (0.5, 0.5). It then moves 0.1 ft along the face normal, so the point sits just
        /// outside that face. For a linked wall, the point and the normal are first moved into host
        /// coordinates. Any exception, or a missing face, falls through to the centroid fallback.
        /// </summary>
        private XYZ GetOffsetPointBySide(WallWrapper wallWrapper, ShellLayerType shellLayerType)
        {
            try
            {
                var sideFaces = HostObjectUtils.GetSideFaces(wallWrapper.RevitWall, shellLayerType);
                if (sideFaces != null && sideFaces.Any())
                {
                    var faceReference = sideFaces.First();
                    var face = wallWrapper.RevitWall.GetGeometryObjectFromReference(faceReference) as Face;

                    if (face != null)
                    {
                        var pointOnFace = face.Evaluate(new UV(0.5, 0.5));
                        var normal = face.ComputeNormal(new UV(0.5, 0.5));

                        if (wallWrapper.LinkTransform != null)
                        {
                            pointOnFace = wallWrapper.LinkTransform.OfPoint(pointOnFace);
                            normal = wallWrapper.LinkTransform.OfVector(normal);
                        }

                        return pointOnFace + normal * 0.1;
                    }
                }
            }
            catch
            {
            }

            return GetCentroidOrPointOnLocationCurve(wallWrapper);
        }

        /// <summary>
        /// Tries the solid's centroid first. If there is no solid or the call throws, it uses the
        /// point halfway along the location curve by normalized parameter.
        /// </summary>
        private XYZ GetCentroidOrPointOnLocationCurve(WallWrapper wallWrapper)
        {
            try
            {
                var solid = wallWrapper.ElementSolid?.ComputeCentroid();
                if (solid != null)
                    return solid;
            }
            catch
            {
            }

            return wallWrapper.LocationCurve.Evaluate(0.5, true);
        }

        /// <summary>
        /// Places viewports edge to edge from the sheet outline's minimum U, with each center at
        /// half its scaled width past the previous right edge. Heights come from the first view's
        /// scale and the first box. For example, with scale 50 and a 10 ft tall first box,
        /// viewTopPointY = 10/50 + 0.7 = 0.9. A box of the same height has a half height of 0.1, so
        /// it is shifted by 0.1 − 0.9 = −0.8 below the outline's vertical middle.
        /// </summary>
        private void LocateViewOnSheet(ViewSheet sheet, IEnumerable<BbResult> bbResults)
        {
            var listBbResult = bbResults.ToList();
            var scale = listBbResult.First().View.Scale;
            if (!listBbResult.Any())
                throw new Exception(Language.GetItem("e7"));
            var sheetOutline = sheet.Outline;
            var viewUMin = sheetOutline.Min.U;

            var viewSplitLine = listBbResult.First().BB.Max.Y -
                                listBbResult.First().BB.Min.Y;
            var viewTopPointY = viewSplitLine / scale + 0.7;
            var vZ = (sheetOutline.Max.V - sheetOutline.Min.V) / 2;
            var uLoc = viewUMin;

            foreach (var bbResult in listBbResult)
            {
                uLoc = uLoc + (bbResult.BB.Max.X - bbResult.BB.Min.X) / scale;
                var currentViewHalfHeight =
                    (bbResult.BB.Max.Y - bbResult.BB.Min.Y) / scale /2;

                var vZMove = Math.Abs(currentViewHalfHeight - viewTopPointY) > Tolerance
                    ? currentViewHalfHeight - viewTopPointY
                    : 0;

                var uCenter = uLoc - (bbResult.BB.Max.X - bbResult.BB.Min.X) / scale /2;
                var vLoc = new XYZ(uCenter, vZ + vZMove, 0);

                // Regenerating after each viewport brings the sheet up to date before the next
                // viewport is created.
                Viewport.Create(_doc, sheet.Id, bbResult.View.Id, vLoc);
                _doc.Regenerate();
            }
        }

        /// <summary>
        /// Flip reverses each boundary loop in place when IsReversed is set. Curved boundary pieces
        /// are split into lines by CurveSplitNumber. Segments of 20 mm or less are dropped before
        /// adjacent collinear lines are merged.
        /// </summary>
        private List<BbResult> GetBoundingBoxesFromRoom(RoomWrapper roomWrapper, UserSettings userSettings, ResultService resultService)
        {
            var lines = roomWrapper.Curves.SelectMany(c =>
            {
                if (userSettings.IsReversed)
                    c.Flip();

                return c.SelectMany(cc => _geometryService.GetLines(cc, userSettings.CurveSplitNumber));
            })
                .Where(l => l.Length.FtToMm() > 20)
                .ToList();

            // Every merged line gets its own offset point from the room, and through it its own
            // view direction.
            var mergedLines = MergeCollinearLines(lines);

            return mergedLines.Select(line => 
                GetBbResult(line, roomWrapper, userSettings, _geometryService.GetOffsetPoint(line, roomWrapper), resultService)).ToList();
        }

        /// <summary>
        /// Merges only neighbours in list order, so lines joined across the loop's closing point
        /// stay separate. For example, (0,0)-(10,0), (10,0)-(20,0) and (20,0)-(20,5) give two
        /// lines: (0,0)-(20,0) and (20,0)-(20,5). A list with one line or none is returned as it
        /// is.
        /// </summary>
        private List<Line> MergeCollinearLines(List<Line> lines)
        {
            if (lines.Count <= 1)
                return lines;

            var mergedLines = new List<Line>();
            var currentLine = lines[0];

            for (int i = 1; i < lines.Count; i++)
            {
                var nextLine = lines[i];

                if (IsLinesCollinearAndAdjacent(currentLine, nextLine))
                {
                    currentLine = MergeTwoLines(currentLine, nextLine);
                }
                else
                {
                    mergedLines.Add(currentLine);
                    currentLine = nextLine;
                }
            }

            mergedLines.Add(currentLine);

            return mergedLines;
        }

        /// <summary>
        /// Lines count as adjacent when the first line's end is within 1 ft of the second line's
        /// start. The cross-product test accepts an angle whose sine is under 0.1 (about 5.7°), and
        /// it does not compare the sign of the two directions.
        /// </summary>
        private static bool IsLinesCollinearAndAdjacent(Line line1, Line line2)
        {
            var end1 = line1.GetEndPoint(1); // Конечная точка первой линии
            var start1 = line2.GetEndPoint(0); // Начальная точка второй линии

            if (end1.DistanceTo(start1) > 1)
            {
                return false;
            }

            var dir1 = line1.Direction;
            var dir2 = line2.Direction;

            // Проверка на коллинеарность с допуском
            var cross = dir1.CrossProduct(dir2);
            return cross.GetLength() < 0.1;
        }

        /// <summary>
        /// The merged line runs from the first line's start to the second line's end, so any gap of
        /// up to 1 ft between them is bridged.
        /// </summary>
        private Line MergeTwoLines(Line line1, Line line2)
        {
            var start = line1.GetEndPoint(0);
            var end = line2.GetEndPoint(1);

            return Line.CreateBound(start, end);
        }

        /// <summary>
        /// For curtain walls, the curve is first built from the solid's points, and the face-based
        /// curve is used if that throws. Every split line shares the same location point, so all of
        /// them take their view side from that one point.
        /// </summary>
        private List<BbResult> GetBoundingBoxesFromWall(WallWrapper wallWrapper, UserSettings userSettings, XYZ locationPoint, ResultService resultService)
        {
            Curve locationCurve;
            if (wallWrapper.RevitWall.CurtainGrid != null)
            {
                try
                {
                    locationCurve = _geometryService.GetWallCurveFromSolidPoints(wallWrapper, locationPoint);
                }
                catch (Exception )
                {
                    locationCurve = GetCurveFromFace(wallWrapper, locationPoint);
                }
            }
            else
            {
                locationCurve = GetCurveFromFace(wallWrapper, locationPoint);
            }

            if (locationCurve == null)
            {
                throw new Exception(Language.GetItem("e9"));
            }
            var wallLines = _geometryService.GetLines(locationCurve, userSettings.CurveSplitNumber);
            return wallLines
                .Select(line => GetBbResult(line, wallWrapper, userSettings, locationPoint, resultService)).ToList();
        }

        /// <summary>
        /// Adds an error and returns an empty list when the column has no solid, has a cylindrical
        /// section, or has no vertical faces. Those errors make CreateViewByTask stop this task.
        /// </summary>
        private List<BbResult> GetBoundingBoxesFromColumn(ColumnWrapper columnWrapper, UserSettings userSettings, ResultService resultService)
        {
            var bbResults = new List<BbResult>();
            if (columnWrapper.ElementSolid == null)
            {
                resultService.Add(Language.GetItem("e5"), ResultItemType.Error);
                return bbResults;
            }

            if (columnWrapper.SectionType == ColumnSectionType.Cylindrical)
            {
                resultService.Add(Language.GetItem("cylindricalColumnsNotSupportError"), ResultItemType.Error);
                return bbResults;
            }

            var verticalFaces = columnWrapper.VerticalFaces;

            if (!verticalFaces.Any())
            {
                resultService.Add(Language.GetItem("verticalFacesNotFound"), ResultItemType.Error);
                return bbResults;
            }

            var points = columnWrapper.ElementSolid.GetPointsFromSolid();
            // The lowest Z of the solid's points sets the level where each face is cut into a base
            // curve.
            var lowestZ = points.Min(p => p.Z);

            foreach (var face in verticalFaces)
            {
                // Non-planar faces are skipped because the view direction is taken from a planar
                // face normal.
                if (face is not PlanarFace planarFace)
                    continue;

                var curve = _geometryService.GetCurveAtLevel(face, lowestZ);

                if (curve == null)
                {
                    continue;
                }

                // A base curve that is not a line is replaced by the chord between its endpoints.
                var line = curve as Line ?? Line.CreateBound(curve.GetEndPoint(0), curve.GetEndPoint(1));


                // The view direction is the face's normal, so each face gets a view of its own.
                var viewDirection = planarFace.FaceNormal;

                var bbResult = GetBbResultForColumnFace(line, columnWrapper, userSettings, viewDirection, resultService);
                if (bbResult != null)
                {
                    bbResults.Add(bbResult);
                }
            }

            return bbResults;
        }

        /// <summary>
        /// Works like GetBbResult, but the box is centered on the column axis instead of the base
        /// line. The Y range is therefore split evenly around half the column height, with the down
        /// and top offsets added to each end. The view direction comes straight from the face, so
        /// this step never reports an error.
        /// </summary>
        private BbResult GetBbResultForColumnFace(Line line, ColumnWrapper columnWrapper, UserSettings userSettings, XYZ viewDirection, ResultService resultService)
        {
            var top = columnWrapper.TopPoint;
            var p1 = line.GetEndPoint(0);
            var p2 = line.GetEndPoint(1);

            // The crop corners go counter-clockwise in the face plane: p3 and p4 are the base ends
            // lowered by DownOffSet, and p5 and p6 are those ends raised to the top height plus
            // TopOffSet.
            var p3 = p1 - XYZ.BasisZ * userSettings.DownOffSet.MmToFt();
            var p4 = p2 - XYZ.BasisZ * userSettings.DownOffSet.MmToFt();
            var p5 = new XYZ(p2.X, p2.Y, top.Z) + XYZ.BasisZ * userSettings.TopOffSet.MmToFt();
            var p6 = new XYZ(p1.X, p1.Y, top.Z) + XYZ.BasisZ * userSettings.TopOffSet.MmToFt();

            // A positive SideOffset widens the crop loop at both ends along the base direction. It
            // does not change the box's X range.
            if (userSettings.SideOffset > 0)
            {
                var sideOffsetInternal = userSettings.SideOffset.MmToFt();
                var right = (p5 - p6).Normalize();
                p5 += right * sideOffsetInternal;
                p6 -= right * sideOffsetInternal;
                p4 += right * sideOffsetInternal;
                p3 -= right * sideOffsetInternal;
            }

            var vector = p2 - p1;
            var halfLength = vector.GetLength() / 2;
            var minX = -halfLength;
            var maxX = halfLength;

            var height = top.Z - p1.Z;
            var halfHeight = height + userSettings.DownOffSet.MmToFt() + userSettings.TopOffSet.MmToFt();

            var minY = -(height / 2 + userSettings.DownOffSet.MmToFt());
            var maxY = height / 2 + userSettings.TopOffSet.MmToFt();

            var minZ = 10.MmToFt();
            var maxZ = -userSettings.InsideOffSet.MmToFt();

            // The floor height from GetHeightBetweenPoints lowers both the box bottom and the two
            // lower crop corners, so the cut reaches through the floor below.
            if (userSettings.CutForBottomFloorLine && columnWrapper.BotFloor?.Solid != null)
            {
                var offset = _geometryService.GetHeightBetweenPoints(columnWrapper.BotFloor.Solid.GetPointsFromSolid());
                minY -= offset;
                p3 -= XYZ.BasisZ * offset;
                p4 -= XYZ.BasisZ * offset;
            }

            if (userSettings.CutForTopFloorLine && columnWrapper.TopFloor?.Solid != null)
            {
                var offset = _geometryService.GetHeightBetweenPoints(columnWrapper.TopFloor.Solid.GetPointsFromSolid());
                maxY += offset;
                p6 += XYZ.BasisZ * offset;
                p5 += XYZ.BasisZ * offset;
            }

            var minPoint = new XYZ(minX, minY, maxZ);
            var maxPoint = new XYZ(maxX, maxY, minZ);

            var axisLine = columnWrapper.AxisLine;

            // Without an axis line, a vertical line is built at the base line's midpoint from the
            // base height to the top. Its middle then becomes the box origin, which matches the
            // symmetric Y range.
            if (axisLine == null)
            {
                var leftOutsideWallCenter = p1 + 0.5 * vector;
                var botZ = (p1.Z + top.Z) / 2;
                axisLine = Line.CreateBound(new XYZ(leftOutsideWallCenter.X, leftOutsideWallCenter.Y, p1.Z), new XYZ(leftOutsideWallCenter.X, leftOutsideWallCenter.Y, top.Z));
            }

            var center = axisLine.Evaluate(0.5, true);
            var rightDir = XYZ.BasisZ;
            // The box frame has X = viewDirection × (−Z), Y pointing up and Z along the view
            // direction. Its depth along Z runs from −InsideOffSet to +10 mm.
            var viewRightDir = viewDirection.CrossProduct(-rightDir);

            var transform = Transform.Identity;
            transform.Origin = center;
            transform.BasisX = viewRightDir;
            transform.BasisY = rightDir;
            transform.BasisZ = viewDirection;

            var bb = new BoundingBoxXYZ
            {
                Transform = transform,
                Min = minPoint,
                Max = maxPoint
            };

            var cropBoundary = new CurveLoop();
            cropBoundary.Append(Line.CreateBound(p3, p4));
            cropBoundary.Append(Line.CreateBound(p4, p5));
            cropBoundary.Append(Line.CreateBound(p5, p6));
            cropBoundary.Append(Line.CreateBound(p6, p3));

            return new BbResult(columnWrapper)
            {
                BB = bb,
                Line = line,
                ViewDirection = viewDirection,
                CropShape = cropBoundary,
                BottomLeftPoint = p3,
                BottomRightPoint = p4,
                TopLeftPoint = p6,
                TopRightPoint = p5
            };
        }

        /// <summary>
        /// Uses the bottom edge of the wall face nearest the location point. Tessellated face
        /// points within 0.0001 ft of the lowest Z form that edge, and the two points furthest
        /// apart become its ends.
        /// </summary>
        private Curve GetCurveFromFace(WallWrapper wallWrapper, XYZ locationPoint)
        {
            var projectFace =
                _geometryService.GetClosedWallFaceByPoint(locationPoint, wallWrapper);

            var points = projectFace.GetCurvesFromFace()
                .SelectMany(c => c.Tessellate())
                .OrderBy(p => p.Z)
                .ToList();

            var firstPoint = points.First();
            var firstZ = firstPoint.Z;

            var locationZPoints = points
                .Where(p => Math.Abs(p.Z - firstZ) <= 0.0001)
                .ToList();

            var (pt1, pt2) = locationZPoints.GetFurthestPoints();
            var locationCurve = Line.CreateBound(pt1, pt2);

            var projectPoint = locationCurve.Project(locationPoint).XYZPoint;
            var locationPointVector = (projectPoint - locationPoint).Normalize();
            // The ends are swapped if needed so that the location point lies to the right of
            // pt1→pt2. This keeps the line direction tied to the side the view is taken from.
            if (locationCurve.Direction.CrossProduct(locationPointVector).DotProduct(XYZ.BasisZ) < 0)
            {
                (pt1, pt2) = (pt2, pt1);
            }

            switch (wallWrapper.LocationCurve)
            {
                case Line _:
                    return Line.CreateBound(pt1, pt2);
                case Arc _:
                    // The arc's third point is any bottom-edge point more than 0.001 ft from both
                    // ends. Location curves other than lines and arcs throw.
                    var middlePoint = locationZPoints.First(p =>
                        p.DistanceTo(pt1) > 0.001 && p.DistanceTo(pt2) > 0.001);
                    return Arc.Create(pt1, pt2, middlePoint);
                default:
                    throw new ArgumentOutOfRangeException("LocationCurve", $"Unsupported location of wall {wallWrapper.LocationCurve.GetType()}");
            }
        }

        /// <summary>
        /// Builds the box for one straight segment with its origin at the segment's midpoint. X
        /// spans ± half the segment length, Y runs up from the base line, and Z is the view
        /// direction. For example, a 4000 mm segment gives X from about −6.56 to +6.56 ft.
        /// </summary>
        private BbResult GetBbResult(Line line, Wrapper wrapper, UserSettings userSettings, XYZ offsetPoint, ResultService resultService)
        {
            var top = wrapper.TopPoint;
            var p1 = line.GetEndPoint(0);
            var p2 = line.GetEndPoint(1);

            var p3 = p1 - XYZ.BasisZ * userSettings.DownOffSet.MmToFt();
            var p4 = p2 - XYZ.BasisZ * userSettings.DownOffSet.MmToFt();
            var p5 = new XYZ(p2.X, p2.Y, top.Z) + XYZ.BasisZ * userSettings.TopOffSet.MmToFt();
            var p6 = new XYZ(p1.X, p1.Y, top.Z) + XYZ.BasisZ * userSettings.TopOffSet.MmToFt();

            if (userSettings.SideOffset > 0)
            {
                var sideOffsetInternal = userSettings.SideOffset.MmToFt();
                var right = (p5 - p6).Normalize();
                p5 += right * sideOffsetInternal;
                p6 -= right * sideOffsetInternal;
                p4 += right * sideOffsetInternal;
                p3 -= right * sideOffsetInternal;
            }

            var vector = p2 - p1;
            var halfLength = vector.GetLength() / 2;
            var minX = -halfLength;
            var maxX = halfLength;

            // The Y range is measured from the base line at the box origin, extended by the down
            // and top offsets like the crop corners.
            var minY = -userSettings.DownOffSet.MmToFt();
            var maxY = top.Z - p1.Z + userSettings.TopOffSet.MmToFt();

            var minZ = 10.MmToFt();
            var maxZ = -userSettings.InsideOffSet.MmToFt();

            // A bottom floor moves the box bottom and the lower crop corners down by the floor
            // height. A top floor moves the box top and the upper corners up by the floor height.
            if (userSettings.CutForBottomFloorLine && wrapper.BotFloor?.Solid != null)
            {
                var offset = _geometryService.GetHeightBetweenPoints(wrapper.BotFloor.Solid.GetPointsFromSolid());
                minY -= offset;
                p3 -= XYZ.BasisZ * offset;
                p4 -= XYZ.BasisZ * offset;
            }

            if (userSettings.CutForTopFloorLine && wrapper.TopFloor?.Solid != null)
            {
                var offset = _geometryService.GetHeightBetweenPoints(wrapper.TopFloor.Solid.GetPointsFromSolid());
                maxY += offset;
                p6 += XYZ.BasisZ * offset;
                p5 += XYZ.BasisZ * offset;
            }

            var minPoint = new XYZ(minX, minY, maxZ);
            var maxPoint = new XYZ(maxX, maxY, minZ);

            var errorsBefore = resultService.Count(ResultItemType.Error);
            var viewDirection = _geometryService.GetViewDirection(line, offsetPoint, resultService);
            // The view direction is the only step here that can report an error; an error it adds
            // stops this line and returns null.
            if (resultService.Count(ResultItemType.Error) > errorsBefore)
                return null;

            var center = p1 + 0.5 * vector;
            var rightDir = XYZ.BasisZ;
            var viewRightDir = viewDirection.CrossProduct(-rightDir);

            var transform = Transform.Identity;
            transform.Origin = center;
            transform.BasisX = viewRightDir;
            transform.BasisY = rightDir;
            transform.BasisZ = viewDirection;

            var bb = new BoundingBoxXYZ
            {
                Transform = transform,
                Min = minPoint,
                Max = maxPoint
            };

            var cropBoundary = new CurveLoop();
            cropBoundary.Append(Line.CreateBound(p3, p4));
            cropBoundary.Append(Line.CreateBound(p4, p5));
            cropBoundary.Append(Line.CreateBound(p5, p6));
            cropBoundary.Append(Line.CreateBound(p6, p3));
            return new BbResult(wrapper)
            {
                BB = bb,
                Line = line,
                ViewDirection = viewDirection,
                CropShape = cropBoundary,
                BottomLeftPoint = p3,
                BottomRightPoint = p4,
                TopLeftPoint = p6,
                TopRightPoint = p5
            };
        }

        /// <summary>
        /// CreateElevation in UserSettings decides between an elevation and a section. The view
        /// family type from GetViewFamilyType is used either way.
        /// </summary>
        private View CreateView(BbResult bbResult, ViewFamilyType viewFamilyType, UserSettings userSettings) => userSettings.CreateElevation
            ? CreateElevation(bbResult, viewFamilyType, userSettings)
            : CreateSection(viewFamilyType, bbResult, userSettings);

        private View CreateSection(ViewFamilyType viewFamilyType, BbResult bbResult, UserSettings userSettings)
        {
            // The section is made from the oriented box. The edit service then applies the user
            // settings and the crop data held in bbResult.
            var viewSection = ViewSection.CreateSection(_doc, viewFamilyType.Id, bbResult.BB);

            return _editElementService.SetSettingsForViewSection(viewSection, userSettings, bbResult);
        }

        private View CreateElevation(BbResult bbResult, ViewFamilyType viewFamilyType, UserSettings userSettings)
        {
            // The marker is placed at the line's center, moved by InsideOffSet along world −Y, at
            // scale 100. The elevation is created in the active view at marker index 1, and index
            // 0 is tried if that call throws.
            var elevationMarker = ElevationMarker.CreateElevationMarker(_doc, viewFamilyType.Id,
                bbResult.Line.GetCenterPoint() - (XYZ.BasisY * userSettings.InsideOffSet.MmToFt()), 100);
            View viewElevation;
            try
            {
                viewElevation = elevationMarker.CreateElevation(_doc, _doc.ActiveView.Id, 1);
            }
            catch
            {
                viewElevation = elevationMarker.CreateElevation(_doc, _doc.ActiveView.Id, 0);
            }

            return _editElementService.SetSettingsForViewElevation(viewElevation, elevationMarker, bbResult, userSettings);
        }

    }
}
