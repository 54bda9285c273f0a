/*
 * Computes the geometry of background rebar for one wall: vertical bar spans between the wall's
 * ends and cross intersections, horizontal help lines trimmed to the wall solid, start and end
 * points of the two horizontal rows, and removal or lifting of stirrup points near wall ends and
 * intersections. GetWallParts walks the ordered chain end 0, cross intersections, end 1 and turns
 * each neighbouring pair into a WallPart, while the help-line methods modify the caller's
 * List<Line> in place. The stirrup methods share one rule,
 * GetNotAllowableToCreateStirrupsDistanceForIntersection, which gives a keep-out distance and a
 * bar diameter per intersection; points inside that distance are either deleted or raised by the
 * diameter. Distances for stirrup checks are measured in plan, on a horizontal plane through the
 * location line origin. GetWallParts sorts the wall's CrossIntersectionsWithThisWall list in
 * place, so later readers of that list see it ordered from end 0.
 */
namespace jalviTec.Utils.ReinforcementCalculation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Enums;
    using Models;
    using Models.ReinforcementAdvancedData;
    using RenbeRia;
    using RenbeRia.Utils;
    using Reinforcement.Common;
    using Reinforcement.Common.Enums;
    using Reinforcement.Common.Models;
    using Reinforcement.Common.Models.Intersections;
    using Reinforcement.Common.Services;

    /// <summary>Вспомогательные методы расчета армирования от/до фоновой арматуры</summary>
    internal static class BackgroundHelpers
    {
        /// <summary>Получение участков армирований</summary>
        /// <param name="advancedWall">Расширенная стена</param>
        public static IEnumerable<WallPart> GetWallParts(AdvancedWall advancedWall)
        {
            // Settings come from the wall's own reinforcement data; millimetre values are
            // converted with MmToFt before they are used as model lengths.
            WallReinforcementData data = advancedWall.ReinforcementData;
            var parts = new List<WallPart>();
            // Tolerance on a dot product of unit vectors, so it compares cosines: 0.01 accepts
            // directions within about 8 degrees of exactly equal or exactly opposite.
            double tolerance = 0.01;

            if (advancedWall.CrossIntersectionsWithThisWall.Any())
            {
                // Orders cross intersections by distance from end 0 of the location line, so the
                // chain built below runs steadily along the wall; this sorts the wall's own list,
                // not a copy.
                advancedWall.CrossIntersectionsWithThisWall.Sort(
                    (i1, i2) => advancedWall.LocationLine.GetEndPoint(0).DistanceTo(i1.IntersectionPoint).CompareTo(
                        advancedWall.LocationLine.GetEndPoint(0).DistanceTo(i2.IntersectionPoint)));
            }

            // Chain of boundaries: start end, cross intersections, finish end. A null end entry
            // means that end of the wall is free. With N cross intersections the chain has N + 2
            // entries and yields N + 1 parts, e.g. two cross walls give four entries and three
            // parts.
            var allIntersections = new List<BaseIntersection>();
            allIntersections.Add(advancedWall.AdvancedEnd0Intersection);
            allIntersections.AddRange(advancedWall.CrossIntersectionsWithThisWall);
            allIntersections.Add(advancedWall.AdvancedEnd1Intersection);
            var pt0 = advancedWall.LocationLine.GetEndPoint(0);
            var pt1 = advancedWall.LocationLine.GetEndPoint(1);
            // Vertical plane through the location line with the wall orientation as normal. A
            // point lifted to pt0.Z and projected onto it lands on the infinite location line, so
            // every projected point lies on the wall axis and the direction tests below give a dot
            // product of about +1 or −1.
            var wallPlane = Plane.CreateByNormalAndOrigin(advancedWall.Wall.Orientation, pt0);
            // Each iteration handles the span between boundary i − 1 (its start) and boundary i
            // (its finish).
            for (int i = 1; i < allIntersections.Count; i++)
            {
                // Set only when the part starts at a free end; every other part keeps 0.
                var offsetFt = 0.0; // смещение вертикального участка стержня начала, в случае поднятия фона из-за угловых У-образных стержней
                // определение позиций вертикальных стержней
                Autodesk.Revit.DB.XYZ startPosition;
                // Start of the span is either the free wall end or the previous intersection.
                if (allIntersections[i - 1] == null)
                {
                    // означает, что начало стены свободно
                    if (data.UshapedVerticalCreate && data.UShapedVerticalMoveBackgroundIfHitBend)
                    {
                        // Room taken by the U-shaped end bar: end cover + bar diameter + normative
                        // bend radius, all in millimetres. Example: cover 30, diameter 12 and bend
                        // radius 30 give 72; with VerticalFromWallEndOffset 50 the first vertical
                        // bar would fall inside the bend, so offsetFt becomes 22 mm in feet.
                        var maxHook = data.HorizontalEndCover + data.UshapedVerticalRebarBarType.ModelDiameterMm +
                                      RebarBendRuleService.Instance.GetNormativeBendRadiusInMm(
                                          data.UshapedVerticalRebarBarType,
                                          RebarDeformationType.Deformed);
                        // When the end offset already clears the hook, offsetFt stays 0.
                        if (data.VerticalFromWallEndOffset < maxHook)
                            offsetFt = (maxHook - data.VerticalFromWallEndOffset).MmToFt();
                    }

                    // The start position always uses VerticalFromWallEndOffset from end 0; the
                    // hook offset goes to WallPart separately and does not move this point.
                    startPosition = pt0 + advancedWall.LocationLine.Direction * data.VerticalFromWallEndOffset.MmToFt();
                }
                else
                {
                    // A non-null boundary is cast to WallsIntersection, so any other
                    // BaseIntersection type here throws InvalidCastException. Its vertical-rebar
                    // points are flattened to the wall base height and projected onto the wall
                    // plane.
                    var points = new List<XYZ>();
                    foreach (var p in ((WallsIntersection)allIntersections[i - 1]).GetPointsForVerticalRebars())
                        points.Add(
                            RenbeRia.Utils.GeometryUtils.ProjectOnto(wallPlane, new XYZ(p.X, p.Y, pt0.Z)));

                    // The intersection point, flattened and projected the same way, is the
                    // reference for the side test below.
                    var p0 = RenbeRia.Utils.GeometryUtils.ProjectOnto(
                        wallPlane,
                        new XYZ(allIntersections[i - 1].IntersectionPoint.X, allIntersections[i - 1].IntersectionPoint.Y, pt0.Z));

                    // Drops points on the end-0 side of the intersection, whose direction from p0
                    // is opposite to pt0→pt1 (dot ≈ −1), keeping those toward end 1. The backwards
                    // loop keeps unvisited indices valid during RemoveAt.
                    for (int j = points.Count - 1; j >= 0; j--)
                    {
                        if (Math.Abs(points[j].Subtract(p0).Normalize().DotProduct(pt1.Subtract(pt0).Normalize()) - (-1)) < tolerance)
                            points.RemoveAt(j);
                    }

                    // нужно взять самую дальнюю из служебных вертикальных линий
                    points.Sort((p1, p2) => p1.DistanceTo(pt0).CompareTo(p2.DistanceTo(pt0)));
                    // After sorting by distance from pt0, First() is the kept point nearest end 0,
                    // which is also the one nearest the intersection; the first vertical bar of
                    // this span sits one VerticalStep further along the wall. If every point was
                    // removed, First() throws InvalidOperationException.
                    startPosition = points.First() + advancedWall.LocationLine.Direction * data.VerticalStep.MmToFt();
                }

                // определение позиций вертикальных стержней

                var endFtOffset = 0.0; // смещение вертикального участка стержня конца, в случае поднятия фона из-за угловых У-образных стержней
                Autodesk.Revit.DB.XYZ endPosition;
                // Finish of the span mirrors the start: either the free wall end or the next
                // intersection.
                if (allIntersections[i] == null)
                {
                    // означает, что конец стены свободен
                    if (data.UshapedVerticalCreate && data.UShapedVerticalMoveBackgroundIfHitBend)
                    {
                        // Same hook clearance as at the start, compared with the same
                        // VerticalFromWallEndOffset; only endFtOffset is set here.
                        var maxHook = data.HorizontalEndCover + data.UshapedVerticalRebarBarType.ModelDiameterMm +
                                      RebarBendRuleService.Instance.GetNormativeBendRadiusInMm(
                                          data.UshapedVerticalRebarBarType,
                                          RebarDeformationType.Deformed);
                        if (data.VerticalFromWallEndOffset < maxHook)
                            endFtOffset = (maxHook - data.VerticalFromWallEndOffset).MmToFt();
                    }

                    // The end position steps back from end 1 by VerticalFromWallEndOffset.
                    endPosition = pt1 - advancedWall.LocationLine.Direction * data.VerticalFromWallEndOffset.MmToFt();
                }
                else
                {
                    // Points of the next intersection are prepared exactly as for the start
                    // boundary, with the same cast to WallsIntersection.
                    var points = new List<XYZ>();
                    foreach (var p in ((WallsIntersection)allIntersections[i]).GetPointsForVerticalRebars())
                        points.Add(
                            RenbeRia.Utils.GeometryUtils.ProjectOnto(wallPlane, new XYZ(p.X, p.Y, pt0.Z)));

                    var p0 = RenbeRia.Utils.GeometryUtils.ProjectOnto(
                        wallPlane,
                        new XYZ(allIntersections[i].IntersectionPoint.X, allIntersections[i].IntersectionPoint.Y, pt0.Z));

                    for (int j = points.Count - 1; j >= 0; j--)
                    {
                        // Mirror of the start filter: removes points whose direction from the
                        // intersection matches pt0→pt1 (dot ≈ +1), i.e. those beyond it toward end
                        // 1, keeping points on this span's side.
                        if (Math.Abs(points[j].Subtract(p0).Normalize().DotProduct(pt1.Subtract(pt0).Normalize()) - 1) < tolerance)
                            points.RemoveAt(j);
                    }

                    // нужно взять самую дальнюю из служебных вертикальных линий
                    points.Sort((p1, p2) => p1.DistanceTo(pt0).CompareTo(p2.DistanceTo(pt0)));
                    // Last() is the kept point farthest from end 0, i.e. nearest the intersection
                    // on this side; the span ends one VerticalStep before it. An empty list makes
                    // Last() throw.
                    endPosition = points.Last() - advancedWall.LocationLine.Direction * data.VerticalStep.MmToFt();
                }

                // Each part records both bar positions, its bounding intersections (null for a
                // free end) and both hook offsets, which are nonzero only at free ends.
                parts.Add(new WallPart(startPosition, endPosition, allIntersections[i - 1], allIntersections[i], offsetFt, endFtOffset));
            }

            return parts;
        }

        /// <summary>Обработка прямых, полученных в результате примыканий: обрезка по верхним и нижним граням стены</summary>
        /// <param name="advancedWall">Расширенная стена</param>
        /// <param name="linesByIntersections">Прямые, полученные в результате примыканий</param>
        private static IEnumerable<Line> ProcessingLinesByIntersections(AdvancedWall advancedWall, List<Line> linesByIntersections)
        {
            // First pass drops lines that share no segment with the wall solid; backwards
            // iteration keeps unvisited indices valid during RemoveAt.
            for (int counter = linesByIntersections.Count - 1; counter >= 0; counter--)
            {
                var sci = advancedWall.Geometry.WallSolid.IntersectWithCurve(
                    linesByIntersections[counter],
                    new SolidCurveIntersectionOptions());
                if (sci.SegmentCount == 0)
                    linesByIntersections.RemoveAt(counter);
            }

            // Second pass trims each line at the top faces it crosses, keeping end point 0 and
            // moving end point 1 to the crossing point.
            for (var i = 0; i < linesByIntersections.Count; i++)
            {
                var line = linesByIntersections[i];
                // Each overlapping face rebuilds the line from the untrimmed copy held in line, so
                // when several top faces are crossed, the last one in TopFaces sets the upper end.
                foreach (PlanarFace ps in advancedWall.Geometry.TopFaces)
                {
                    // Overlap is the result Face.Intersect reports when the line crosses the face;
                    // any other result leaves the line unchanged.
                    if (ps.Intersect(line, out var resultArray) != SetComparisonResult.Overlap)
                        continue;

                    // Only the first intersection point reported for the face is used.
                    var intersectPoint = resultArray.get_Item(0).XYZPoint;
                    linesByIntersections[i] = Line.CreateBound(line.GetEndPoint(0), intersectPoint);
                }
            }

            // Third pass trims at bottom faces, keeping end point 1 as left by the top-face pass;
            // the same last-face-wins rule applies.
            for (var i = 0; i < linesByIntersections.Count; i++)
            {
                var line = linesByIntersections[i];
                foreach (PlanarFace ps in advancedWall.Geometry.BottomFaces)
                {
                    if (ps.Intersect(line, out var resultArray) != SetComparisonResult.Overlap)
                        continue;

                    var intersectPoint = resultArray.get_Item(0).XYZPoint;
                    linesByIntersections[i] = Line.CreateBound(intersectPoint, line.GetEndPoint(1));
                }
            }

            // The list passed in is modified and returned as the same instance, so the caller's
            // list shows all removals and replacements.
            ReinforcementUtils.RemoveHelpLinesThatTooSmall(linesByIntersections);

            return linesByIntersections;
        }

        /// <summary>Обрезать горизонтальные прямые (фоновые) по месту пересечения со стеной</summary>
        /// <param name="helpLines">Информация по служебным прямым, которые необходимо обрезать</param>
        /// <param name="advancedWall">Расширенная стена, по которой идет резка</param>
        public static void CutHorizontalLinesByWallSolid(this List<Line> helpLines, AdvancedWall advancedWall)
        {
            // Amount pulled back from every end of a piece that was created by cutting; it equals
            // the horizontal end cover in feet.
            double forDeleting = advancedWall.ReinforcementData.HorizontalEndCover.MmToFt();
            double tolerance = 0.01;
            var wallSolid = advancedWall.Geometry.WallSolid;

            // Both end boundaries and all cross intersections contribute their UnionSolid, so a
            // help line running through a joint is cut at the outer contour of wall plus joint
            // rather than at the joint face.
            var intersections = new List<BaseIntersection>
            {
                advancedWall.AdvancedEnd0Intersection,
                advancedWall.AdvancedEnd1Intersection
            };
            intersections.AddRange(advancedWall.CrossIntersectionsWithThisWall);

            foreach (var intersection in intersections)
            {
                // A free end has no intersection object and adds nothing.
                if (intersection == null)
                    continue;

                // A failed Boolean union is ignored and wallSolid keeps the result of the last
                // successful step.
                try
                {
                    wallSolid = BooleanOperationsUtils.ExecuteBooleanOperation(
                        wallSolid,
                        intersection.UnionSolid,
                        BooleanOperationsType.Union);
                }
                catch 
                {
                    // ignore
                }
            }

            // Solids of joined columns are merged the same way, so lines running into a column
            // continue through it.
            foreach (var joinedColumn in advancedWall.JoinedColumns.Value)
            {
                try
                {
                    var testGeom = joinedColumn.get_Geometry(new Options
                    {
                        IncludeNonVisibleObjects = false,
                        DetailLevel = ViewDetailLevel.Fine,
                        ComputeReferences = false
                    });
                    if (testGeom != null)
                    {
                        testGeom = testGeom.GetTransformed(Transform.Identity);
                        foreach (var geometryObject in testGeom)
                        {
                            // Only top-level solids with volume are merged; other geometry objects
                            // are skipped. An exception stops processing of that one column only.
                            if (geometryObject is Solid solid && solid.HasVolume())
                            {
                                wallSolid = BooleanOperationsUtils.ExecuteBooleanOperation(
                                    wallSolid,
                                    solid,
                                    BooleanOperationsType.Union);
                            }
                        }
                    }
                }
                catch
                {
                    // ignore
                }
            }

            var helpLinesToAdd = new List<Line>();
            // Backwards over the original lines; replacement pieces are gathered separately and
            // appended after the loop, so they are never cut again and indices stay valid.
            for (int i = helpLines.Count - 1; i >= 0; i--)
            {
                var helpLine = helpLines[i];
                // Pieces of the help line that lie inside the merged solid.
                var cuttedLines = jalviTec.Utils.GeometryUtils.GetResultOfIntersectionWithSolid(
                    wallSolid,
                    helpLine,
                    SolidCurveIntersectionMode.CurveSegmentsInside);

                if (cuttedLines.Count > 0)
                {
                    // Neighbouring pieces are bridged across small openings only when the setting
                    // is on and there are at least two pieces.
                    if (cuttedLines.Count > 1 && advancedWall.ReinforcementData.HorizontalNotCutBySmallOpenings)
                    {
                        cuttedLines = JoinHorizontalLinesBySmallOpenings(advancedWall, cuttedLines, wallSolid);
                    }

                    // The original line is replaced by its pieces.
                    helpLines.RemoveAt(i);

                    foreach (var cuttedLine in cuttedLines)
                    {
                        var newLine = cuttedLine;
                        // Piece starts at the original start: that end is an original end and is
                        // kept, while the other end, made by the cut, is pulled back by
                        // forDeleting. Example: original 0–10 ft, piece 0–6 and forDeleting 0.1
                        // give 0–5.9.
                        if (Math.Abs(helpLine.GetEndPoint(0).DistanceTo(newLine.GetEndPoint(0))) < tolerance
                            && helpLine.GetEndPoint(1).DistanceTo(newLine.GetEndPoint(1)) > 0)
                        {
                            newLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(
                                newLine.GetEndPoint(0),
                                newLine.GetEndPoint(0) + (newLine.GetEndPoint(1) - newLine.GetEndPoint(0)).Normalize() *
                                (newLine.Length - forDeleting));
                        }
                        else if (Math.Abs(helpLine.GetEndPoint(0).DistanceTo(newLine.GetEndPoint(1))) < tolerance
                                 && helpLine.GetEndPoint(1).DistanceTo(newLine.GetEndPoint(0)) > 0)
                        {
                            // Piece runs backwards with its end at the original start: the line is
                            // rebuilt from that end and shortened at the other, so the result
                            // points opposite to the piece.
                            newLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(
                                newLine.GetEndPoint(1),
                                newLine.GetEndPoint(1) + (newLine.GetEndPoint(0) - newLine.GetEndPoint(1)).Normalize() *
                                (newLine.Length - forDeleting));
                        }
                        else if (Math.Abs(helpLine.GetEndPoint(1).DistanceTo(newLine.GetEndPoint(0))) < tolerance
                                 && helpLine.GetEndPoint(0).DistanceTo(newLine.GetEndPoint(1)) > 0)
                        {
                            // Piece starts at the original end point 1: that end is kept and the
                            // opposite end is shortened.
                            newLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(
                                newLine.GetEndPoint(0),
                                newLine.GetEndPoint(0) + (newLine.GetEndPoint(1) - newLine.GetEndPoint(0)).Normalize() *
                                (newLine.Length - forDeleting));
                        }
                        else if (Math.Abs(helpLine.GetEndPoint(1).DistanceTo(newLine.GetEndPoint(1))) < tolerance
                                 && helpLine.GetEndPoint(0).DistanceTo(newLine.GetEndPoint(0)) > 0)
                        {
                            // Piece ends at the original end point 1: it is rebuilt from that end
                            // and shortened at its start.
                            newLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(
                                newLine.GetEndPoint(1),
                                newLine.GetEndPoint(1) + (newLine.GetEndPoint(0) - newLine.GetEndPoint(1)).Normalize() *
                                (newLine.Length - forDeleting));
                        }
                        else if (helpLine.GetEndPoint(0).DistanceTo(newLine.GetEndPoint(0)) > 0
                                 && helpLine.GetEndPoint(1).DistanceTo(newLine.GetEndPoint(1)) > 0)
                        {
                            // Neither end matches: both are cut ends and each is pulled in by
                            // forDeleting, e.g. piece 2–6 becomes 2.1–5.9. A piece identical to
                            // the original line, in the same direction, matches no branch and
                            // keeps its full length.
                            newLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(
                                newLine.GetEndPoint(0) + (newLine.GetEndPoint(1) - newLine.GetEndPoint(0)).Normalize() *
                                forDeleting,
                                newLine.GetEndPoint(1) + (newLine.GetEndPoint(0) - newLine.GetEndPoint(1)).Normalize() *
                                forDeleting);
                        }

                        // Pieces for which TryCreateLine gave null are dropped.
                        if (newLine != null) helpLinesToAdd.Add(newLine);
                    }
                }
                else
                {
                    // A line with no segment inside the solid is removed without replacement.
                    helpLines.RemoveAt(i);
                }
            }

            // Replacements end up after all untouched lines, so the order of the list changes.
            helpLines.AddRange(helpLinesToAdd);
        }

        /// <summary>Удаление горизонтальных линий, которые лежат в плоске горизонтальной грани этой же стены</summary>
        /// <param name="helpLines">Информация по служебным прямым, которые необходимо просмотреть и удалить ненужные</param>
        /// <param name="advancedWall">Расширенная стена, проверяются пересечения стержней со гранями этой стены</param>
        public static void RemoveHorizontalLinesThatLieOnHorizontalFaces(this List<Line> helpLines, AdvancedWall advancedWall)
        {
            // Top, bottom and other horizontal faces of the wall are tested together.
            var allHorizontalFaces = new List<PlanarFace>();
            allHorizontalFaces.AddRange(advancedWall.Geometry.TopFaces);
            allHorizontalFaces.AddRange(advancedWall.Geometry.BottomFaces);
            allHorizontalFaces.AddRange(advancedWall.Geometry.OtherHorizontalFaces);
            for (int i = helpLines.Count - 1; i >= 0; i--)
            {
                var line = helpLines[i];
                // Only the midpoint of each line is tested; a line lying partly on a face with its
                // midpoint off it is kept.
                var midPoint = line.GetCenterPoint();
                var delete = false;
                foreach (var face in allHorizontalFaces)
                {
                    var p = face.Project(midPoint);
                    // Project gives null when no projection onto the face is found; Distance is
                    // the gap between the midpoint and its projection, so 0.01 ft or less counts
                    // as lying on the face.
                    if (p != null && /* точка лежит в грани */ p.Distance <= 0.01)
                    {
                        delete = true;
                        break;
                    }
                }

                if (delete)
                    helpLines.RemoveAt(i);
            }
        }

        /// <summary>Получить начальную и конечную точки для первого и второго ряда горизонтальной фоновой арматуры</summary>
        /// <param name="advancedWall">Расширенная стена</param>
        /// <param name="firstRowStartPoint">Начальная точка первго ряда горизонтального</param>
        /// <param name="firstRowEndPoint">Конечная точка первого ряда горизонтального</param>
        /// <param name="secondRowStartPoint">Начальная точка второго ряда горизонтального</param>
        /// <param name="secondRowEndPoint">Конечная точка второго ряда горизонтального</param>
        public static void GetStartAndEndPointsForHorizontalRebars(
            AdvancedWall advancedWall,
            out XYZ firstRowStartPoint,
            out XYZ firstRowEndPoint,
            out XYZ secondRowStartPoint,
            out XYZ secondRowEndPoint)
        {
            var wallDirection = advancedWall.LocationLine.Direction;
            // All construction lines are flattened to the base height of end 0, so crossings with
            // other walls are found in one horizontal plane.
            var z = advancedWall.LocationLine.GetEndPoint(0).Z;
            double tolerance = 0.01;

            // The rows sit at ±backgroundOffset from the location line along the wall orientation;
            // the first row is on the orientation side.
            var backgroundOffset = advancedWall.GetBackgroundHorizontalRebarOffset();

            firstRowStartPoint = advancedWall.LocationLine.GetEndPoint(0) + (advancedWall.Wall.Orientation * backgroundOffset);
            secondRowStartPoint = advancedWall.LocationLine.GetEndPoint(0) - (advancedWall.Wall.Orientation * backgroundOffset);
            firstRowEndPoint = advancedWall.LocationLine.GetEndPoint(1) + (advancedWall.Wall.Orientation * backgroundOffset);
            secondRowEndPoint = advancedWall.LocationLine.GetEndPoint(1) - (advancedWall.Wall.Orientation * backgroundOffset);

            // Test lines reach 10 ft past both row ends, so faces of walls joined beyond the
            // location line end are still crossed.
            var firstRowTestLine = Line.CreateBound(firstRowStartPoint - wallDirection * 10, firstRowEndPoint + wallDirection * 10);
            var secondRowTestLine = Line.CreateBound(secondRowStartPoint - wallDirection * 10, secondRowEndPoint + wallDirection * 10);

            if (advancedWall.AdvancedEnd0Intersection != null)
            {
                var offsetLines = new List<Line>();
                // Each other wall at the end-0 joint contributes its two side faces as lines: its
                // location line at base height, extended 10 ft both ways and offset by half its
                // width to either side. The current wall itself is skipped.
                foreach (AdvancedWall aw in advancedWall.AdvancedEnd0Intersection.Elements.OfType<AdvancedWall>())
                {
                    if (aw == advancedWall)
                        continue;

                    var awPt0 = aw.LocationLine.GetEndPoint(0);
                    awPt0 = new XYZ(awPt0.X, awPt0.Y, z);
                    awPt0 -= aw.LocationLine.Direction * 10d;
                    var awPt1 = aw.LocationLine.GetEndPoint(1);
                    awPt1 = new XYZ(awPt1.X, awPt1.Y, z);
                    awPt1 += aw.LocationLine.Direction * 10d;
                    var line1 = Line.CreateBound(
                        awPt0 + (aw.Wall.Orientation * (aw.Wall.Width / 2)),
                        awPt1 + (aw.Wall.Orientation * (aw.Wall.Width / 2)));
                    var line2 = Line.CreateBound(
                        awPt0 - (aw.Wall.Orientation * (aw.Wall.Width / 2)),
                        awPt1 - (aw.Wall.Orientation * (aw.Wall.Width / 2)));
                    offsetLines.Add(line1);
                    offsetLines.Add(line2);
                }

                var firstRowIntersections = new List<XYZ>();
                var secondRowIntersections = new List<XYZ>();
                foreach (var line in offsetLines)
                {
                    // Faces parallel to the rows (|cos| within 0.01 of 1) give no single crossing
                    // and are skipped; both rows share one direction, so testing against the first
                    // row line covers both.
                    if (Math.Abs(Math.Abs(line.Direction.DotProduct(firstRowTestLine.Direction)) - 1) < tolerance)
                        continue;

                    // Only the first reported crossing per face line is used.
                    if (RenbeRia.Utils.GeometryUtils.IsIntersectCurve(line, firstRowTestLine, out var curveIntersections))
                        firstRowIntersections.Add(curveIntersections.First().Point);

                    if (RenbeRia.Utils.GeometryUtils.IsIntersectCurve(line, secondRowTestLine, out curveIntersections))
                        secondRowIntersections.Add(curveIntersections.First().Point);
                }

                // The start moves to a crossing only if it lies farther from the row end than the
                // current start, which pushes it to the far face of the joined wall. Example: row
                // from x = 0 to 10 and a 0.6 ft wall centred on x = 0 give crossings at −0.3 and
                // 0.3; −0.3 is 10.3 from the end and wins.
                foreach (var intersection in firstRowIntersections)
                {
                    if (intersection.DistanceTo(firstRowEndPoint) > firstRowStartPoint.DistanceTo(firstRowEndPoint))
                        firstRowStartPoint = intersection;
                }

                foreach (var intersection in secondRowIntersections)
                {
                    if (intersection.DistanceTo(secondRowEndPoint) > secondRowStartPoint.DistanceTo(secondRowEndPoint))
                        secondRowStartPoint = intersection;
                }
            }

            // Mirror for end 1: faces of walls joined there can move the row end away from the
            // start point, which may already have been moved.
            if (advancedWall.AdvancedEnd1Intersection != null)
            {
                var offsetLines = new List<Line>();
                foreach (AdvancedWall aw in advancedWall.AdvancedEnd1Intersection.Elements.OfType<AdvancedWall>())
                {
                    if (aw == advancedWall)
                        continue;

                    var awPt0 = aw.LocationLine.GetEndPoint(0);
                    awPt0 = new XYZ(awPt0.X, awPt0.Y, z);
                    awPt0 -= aw.LocationLine.Direction * 10d;
                    var awPt1 = aw.LocationLine.GetEndPoint(1);
                    awPt1 = new XYZ(awPt1.X, awPt1.Y, z);
                    awPt1 += aw.LocationLine.Direction * 10d;
                    var line1 = Line.CreateBound(
                        awPt0 + (aw.Wall.Orientation * (aw.Wall.Width / 2)),
                        awPt1 + (aw.Wall.Orientation * (aw.Wall.Width / 2)));
                    var line2 = Line.CreateBound(
                        awPt0 - (aw.Wall.Orientation * (aw.Wall.Width / 2)),
                        awPt1 - (aw.Wall.Orientation * (aw.Wall.Width / 2)));
                    offsetLines.Add(line1);
                    offsetLines.Add(line2);
                }

                var firstRowIntersections = new List<XYZ>();
                var secondRowIntersections = new List<XYZ>();
                foreach (var line in offsetLines)
                {
                    if (Math.Abs(Math.Abs(line.Direction.DotProduct(firstRowTestLine.Direction)) - 1) < tolerance)
                        continue;

                    if (RenbeRia.Utils.GeometryUtils.IsIntersectCurve(line, firstRowTestLine, out var curveIntersections))
                        firstRowIntersections.Add(curveIntersections.First().Point);

                    if (RenbeRia.Utils.GeometryUtils.IsIntersectCurve(line, secondRowTestLine, out curveIntersections))
                        secondRowIntersections.Add(curveIntersections.First().Point);
                }

                foreach (var intersection in firstRowIntersections)
                {
                    if (intersection.DistanceTo(firstRowStartPoint) > firstRowEndPoint.DistanceTo(firstRowStartPoint))
                        firstRowEndPoint = intersection;
                }

                foreach (var intersection in secondRowIntersections)
                {
                    if (intersection.DistanceTo(secondRowStartPoint) > secondRowEndPoint.DistanceTo(secondRowStartPoint))
                        secondRowEndPoint = intersection;
                }
            }

            // Every point is then pulled inward along the wall by the horizontal end cover, e.g. a
            // start at x = −0.3 moves to −0.3 plus the cover in feet.
            firstRowStartPoint += wallDirection * advancedWall.ReinforcementData.HorizontalEndCover.MmToFt();
            secondRowStartPoint += wallDirection * advancedWall.ReinforcementData.HorizontalEndCover.MmToFt();
            firstRowEndPoint -= wallDirection * advancedWall.ReinforcementData.HorizontalEndCover.MmToFt();
            secondRowEndPoint -= wallDirection * advancedWall.ReinforcementData.HorizontalEndCover.MmToFt();
        }

        /// <summary>Проверка и удаление точек хомутов, которые лежат близко от концов стены</summary>
        /// <param name="advancedWall">Расширенная стена</param>
        /// <param name="points">Информация по точкам хомутов для проверки и удаления</param>
        /// <param name="isCreatedIntersectionsReinforcement">Создано армирование примыканий</param>
        public static void RemoveStirrupsPointsByWallEnds(AdvancedWall advancedWall, List<StirrupPoint> points, bool isCreatedIntersectionsReinforcement)
        {
            // An empty list is left untouched.
            if (!points.Any())
                return;

            // Zone at a free end occupied by U-shaped bars: end cover plus U-bar length converted
            // to feet, plus the U-bar diameter. Example: cover 30 mm and length 400 mm give 430 mm
            // ≈ 1.411 ft, plus the diameter.
            var tolerance = (advancedWall.ReinforcementData.HorizontalEndCover +
                             advancedWall.ReinforcementData.UshapedVerticalLength).MmToFt() +
                            advancedWall.ReinforcementData.UshapedVerticalRebarBarType.ModelDiameterFt;
            // Horizontal plane at the location line origin; points and ends are projected onto it,
            // so all distances are measured in plan regardless of stirrup height.
            var wallBottomPlane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, advancedWall.LocationLine.Origin);

            // в первую очередь проверяем примыкания других стен к этой стене
            var pointsOnPlanes = GetIntersectionPointsOnWallBottomPlane(advancedWall);
            // Points within the keep-out distance of a qualifying cross intersection are removed
            // before any end checks.
            foreach (var point in pointsOnPlanes)
            {
                RemovePointsOfStirrupsByIntersections(
                    points,
                    wallBottomPlane,
                    point.Item1,
                    point.Item2);
            }

            var wall0EndOnPlane = RenbeRia.Utils.GeometryUtils.ProjectOnto(
                wallBottomPlane,
                advancedWall.LocationLine.GetEndPoint(0));
            var wall1EndOnPlane = RenbeRia.Utils.GeometryUtils.ProjectOnto(
                wallBottomPlane,
                advancedWall.LocationLine.GetEndPoint(1));

            // проверка концов стен - для хомутов вокруг тела с горизонтальным направлением стоек
            // хомуты нигде более не должны перехлестывать
            if (advancedWall.ReinforcementData.StirrupRotate)
            {
                // With StirrupRotate set, end checks run only for the HorizontalBars girth type;
                // other girth types keep every point near the ends.
                if (advancedWall.ReinforcementData.StirrupGirthType == StirrupGirthType.HorizontalBars)
                {
                    RemovePointsOfStirrupsByWallEnds(
                        advancedWall,
                        points,
                        wallBottomPlane,
                        wall0EndOnPlane,
                        tolerance,
                        wall1EndOnPlane,
                        isCreatedIntersectionsReinforcement);
                }
            }
            else
            {
                // Without StirrupRotate every girth type gets end checks; the loop below applies
                // the same rules as RemovePointsOfStirrupsByWallEnds with the same zone.
                if (advancedWall.ReinforcementData.StirrupGirthType == StirrupGirthType.HorizontalBars)
                {
                    RemovePointsOfStirrupsByWallEnds(
                        advancedWall,
                        points,
                        wallBottomPlane,
                        wall0EndOnPlane,
                        tolerance,
                        wall1EndOnPlane,
                        isCreatedIntersectionsReinforcement);
                }
                else
                {
                    for (int i = points.Count - 1; i >= 0; i--)
                    {
                        var projectionPoint = RenbeRia.Utils.GeometryUtils.ProjectOnto(wallBottomPlane, points[i].Point);
                        // Free-end rule, only when U-shaped vertical bars are created: a point
                        // within the zone of an end without an intersection is removed.
                        if (advancedWall.ReinforcementData.UshapedVerticalCreate)
                        {
                            if (advancedWall.AdvancedEnd0Intersection == null
                                && projectionPoint.DistanceTo(wall0EndOnPlane) <= tolerance)
                            {
                                points.RemoveAt(i);
                                continue;
                            }

                            if (advancedWall.AdvancedEnd1Intersection == null
                                && projectionPoint.DistanceTo(wall1EndOnPlane) <= tolerance)
                            {
                                points.RemoveAt(i);
                                continue;
                            }
                        }

                        // Ends that have an intersection are checked only when intersection
                        // reinforcement has been created.
                        if (!isCreatedIntersectionsReinforcement)
                            continue;

                        if (advancedWall.AdvancedEnd0Intersection != null)
                        {
                            // The end intersection is cast to WallsIntersection; its keep-out
                            // distance is 0 when it creates no bars of its type, and then no point
                            // is removed for it.
                            var notAllowableToCreateStirrupsDistance =
                                GetNotAllowableToCreateStirrupsDistanceForIntersection(
                                    (WallsIntersection)advancedWall.AdvancedEnd0Intersection,
                                    out _);

                            if (notAllowableToCreateStirrupsDistance > 0)
                            {
                                if (projectionPoint.DistanceTo(wall0EndOnPlane) <= notAllowableToCreateStirrupsDistance)
                                {
                                    points.RemoveAt(i);
                                    continue;
                                }
                            }
                        }

                        if (advancedWall.AdvancedEnd1Intersection != null)
                        {
                            var notAllowableToCreateStirrupsDistance =
                                GetNotAllowableToCreateStirrupsDistanceForIntersection(
                                    (WallsIntersection)advancedWall.AdvancedEnd1Intersection,
                                    out _);

                            if (notAllowableToCreateStirrupsDistance > 0)
                            {
                                if (projectionPoint.DistanceTo(wall1EndOnPlane) <= notAllowableToCreateStirrupsDistance)
                                    points.RemoveAt(i);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Проверка и смещение точек хомутов, которые лежат близко от концов стены</summary>
        /// <param name="advancedWall">Расширенная стена</param>
        /// <param name="points">Информация по точкам хомутов для проверки и смещения вверх</param>
        /// <param name="isCreatedIntersectionsReinforcement">Создано армирование примыканий</param>
        /// <returns>Наибольший диаметр смещения - информация по смещению требуется для того, чтобы в случае смещения, сдвинуть видимую область</returns>
        public static double MoveUpStirrupsPointsByWallEnds(AdvancedWall advancedWall, List<StirrupPoint> points, bool isCreatedIntersectionsReinforcement)
        {
            // NaN means no point was moved; it is returned as is for an empty list or when no
            // point falls in any zone.
            double maxDetailDiameter = double.NaN;
            if (!points.Any())
                return maxDetailDiameter;

            var wallBottomPlane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, advancedWall.LocationLine.Origin);

            // в первую очередь проверяем примыкания других стен к этой стене
            var pointsOnPlanes = GetIntersectionPointsOnWallBottomPlane(advancedWall);
            // Cross intersections are handled first and the largest lift is carried forward. A NaN
            // from an intersection that moved nothing never replaces a number, because comparisons
            // with NaN are false.
            foreach (var point in pointsOnPlanes)
            {
                var detailDiameter = MoveUpPointsOfStirrupsByIntersections(
                    advancedWall,
                    points,
                    wallBottomPlane,
                    point.Item1,
                    point.Item2);
                if (double.IsNaN(maxDetailDiameter) || detailDiameter > maxDetailDiameter)
                    maxDetailDiameter = detailDiameter;
            }

            var wall0EndOnPlane = RenbeRia.Utils.GeometryUtils.ProjectOnto(
                wallBottomPlane,
                advancedWall.LocationLine.GetEndPoint(0));
            var wall1EndOnPlane = RenbeRia.Utils.GeometryUtils.ProjectOnto(
                wallBottomPlane,
                advancedWall.LocationLine.GetEndPoint(1));
            // Same free-end zone as in RemoveStirrupsPointsByWallEnds.
            var distanceFromEndToMove = (advancedWall.ReinforcementData.HorizontalEndCover +
                                  advancedWall.ReinforcementData.UshapedVerticalLength).MmToFt() +
                                 advancedWall.ReinforcementData.UshapedVerticalRebarBarType.ModelDiameterFt;

            // Unlike the removal method there is no StirrupRotate switch: end checks apply to
            // every girth type.
            for (int i = points.Count - 1; i >= 0; i--)
            {
                var projectionPoint = RenbeRia.Utils.GeometryUtils.ProjectOnto(wallBottomPlane, points[i].Point);
                if (advancedWall.ReinforcementData.UshapedVerticalCreate)
                {
                    // The free-end lift equals the U-bar diameter.
                    var detailDiameter = advancedWall.ReinforcementData.UshapedVerticalRebarBarType.ModelDiameterFt;
                    
                    if (advancedWall.AdvancedEnd0Intersection == null
                        && projectionPoint.DistanceTo(wall0EndOnPlane) <= distanceFromEndToMove)
                    {
                        if (double.IsNaN(maxDetailDiameter) || detailDiameter > maxDetailDiameter)
                            maxDetailDiameter = detailDiameter;
                        // Lifts add up: a point inside several zones, e.g. near a cross
                        // intersection and an end, or near both free ends of a short wall, is
                        // raised once per zone.
                        points[i].MovePoint(XYZ.BasisZ, detailDiameter);
                        // DetailDiameter is recorded only for the HorizontalBars girth type;
                        // points of other types are moved without it.
                        if (advancedWall.ReinforcementData.StirrupGirthType == StirrupGirthType.HorizontalBars)
                            points[i].DetailDiameter = detailDiameter;
                    }

                    if (advancedWall.AdvancedEnd1Intersection == null
                        && projectionPoint.DistanceTo(wall1EndOnPlane) <= distanceFromEndToMove)
                    {
                        if (double.IsNaN(maxDetailDiameter) || detailDiameter > maxDetailDiameter)
                            maxDetailDiameter = detailDiameter;
                        points[i].MovePoint(XYZ.BasisZ, detailDiameter);
                        if (advancedWall.ReinforcementData.StirrupGirthType == StirrupGirthType.HorizontalBars)
                            points[i].DetailDiameter = detailDiameter;
                    }
                }

                if (!isCreatedIntersectionsReinforcement)
                    continue;

                // An intersection at an end raises points by its largest bar diameter, only when
                // intersection reinforcement exists and its keep-out distance is positive.
                if (advancedWall.AdvancedEnd0Intersection != null)
                {
                    var notAllowableToCreateStirrupsDistance =
                        GetNotAllowableToCreateStirrupsDistanceForIntersection(
                            (WallsIntersection)advancedWall.AdvancedEnd0Intersection,
                            out var detailDiameter);

                    if (notAllowableToCreateStirrupsDistance > 0)
                    {
                        if (projectionPoint.DistanceTo(wall0EndOnPlane) <= notAllowableToCreateStirrupsDistance)
                        {
                            if (double.IsNaN(maxDetailDiameter) || detailDiameter > maxDetailDiameter)
                                maxDetailDiameter = detailDiameter;
                            points[i].MovePoint(XYZ.BasisZ, detailDiameter);
                            if (advancedWall.ReinforcementData.StirrupGirthType == StirrupGirthType.HorizontalBars)
                                points[i].DetailDiameter = detailDiameter;
                        }
                    }
                }

                if (advancedWall.AdvancedEnd1Intersection != null)
                {
                    var notAllowableToCreateStirrupsDistance =
                        GetNotAllowableToCreateStirrupsDistanceForIntersection(
                            (WallsIntersection)advancedWall.AdvancedEnd1Intersection,
                            out var detailDiameter);

                    if (notAllowableToCreateStirrupsDistance > 0)
                    {
                        if (projectionPoint.DistanceTo(wall1EndOnPlane) <= notAllowableToCreateStirrupsDistance)
                        {
                            if (double.IsNaN(maxDetailDiameter) || detailDiameter > maxDetailDiameter)
                                maxDetailDiameter = detailDiameter;
                            points[i].MovePoint(XYZ.BasisZ, detailDiameter);
                            if (advancedWall.ReinforcementData.StirrupGirthType == StirrupGirthType.HorizontalBars)
                                points[i].DetailDiameter = detailDiameter;
                        }
                    }
                }
            }

            return maxDetailDiameter;
        }

        /// <summary>Получить данные по объединенным хомутам из точек</summary>
        /// <param name="advancedWall">Расширенная стена</param>
        /// <param name="points">Точки хомутов</param>
        /// <param name="rebarCenterOffset">Отступ центра стержня отн. грани</param>
        /// <param name="bendRadius">Радиус огибания</param>
        /// <param name="rebarBarType">Типоразмер стержня</param>
        /// <param name="stirrupNormal">Нормаль хомута</param>
        /// <returns>Список объектов типа RebarCreationData</returns>
        public static List<RebarCreationData> GetStirrupsSortedDataFromPoints(
            AdvancedWall advancedWall,
            List<StirrupPoint> points,
            double rebarCenterOffset,
            double bendRadius,
            RebarBarType rebarBarType,
            XYZ stirrupNormal)
        {
            // Groups consecutive points into runs of equal spacing; each run becomes one
            // RebarCreationData built from the curves of its first point, its count and its
            // spacing. Only neighbours are compared, so the list must already be in stirrup order.
            var result = new List<RebarCreationData>();
            var quantity = 0;
            var distanceBetween = 0.0;
            List<Curve> curves = null;

            for (var i = 0; i < points.Count; i++)
            {
                if (i == 0)
                {
                    // The first point opens the first run with quantity 1; curves are built around
                    // it with rebarCenterOffset doubled.
                    curves = ReinforcementUtils.GetCurvesForBackgroundReinforcementStirrup(
                        advancedWall,
                        points[i],
                        rebarCenterOffset * 2,
                        bendRadius,
                        rebarBarType);
                    quantity++;
                }
                else
                {
                    // Spacing of this run still unknown (0 within 0.0001): the distance to the
                    // previous point sets it.
                    if (Math.Abs(distanceBetween) < 0.0001)
                    {
                        distanceBetween = points[i].DistanceTo(points[i - 1]);
                        quantity++;
                    }
                    else
                    {
                        // The same spacing within 0.01 ft extends the run.
                        if (Math.Abs(distanceBetween - points[i].DistanceTo(points[i - 1])) < 0.01)
                        {
                            quantity++;
                        }
                        else
                        {
                            // Spacing changed: close the run, then start a new one at the current
                            // point with quantity 1 and unknown spacing. Example: points at 0,
                            // 0.5, 1.0, 1.8, 2.6 give a run of 3 at 0.5 and a run of 2 at 0.8 that
                            // starts at 1.8.
                            result.Add(
                                new RebarCreationData(
                                    curves,
                                    stirrupNormal,
                                    quantity,
                                    advancedWall.Wall,
                                    distanceBetween));
                            distanceBetween = 0.0;
                            quantity = 1;

                            curves = ReinforcementUtils.GetCurvesForBackgroundReinforcementStirrup(
                                advancedWall,
                                points[i],
                                rebarCenterOffset * 2,
                                bendRadius,
                                rebarBarType);
                        }
                    }
                }
            }

            // The last open run is emitted after the loop; a run with a single point has spacing
            // 0.
            result.Add(
                new RebarCreationData(
                    curves,
                    stirrupNormal,
                    quantity,
                    advancedWall.Wall,
                    distanceBetween));
            return result;
        }

        /// <summary>Получение линий для вертикальных стержней с примыканий</summary>
        /// <param name="advancedWall">Расширенная стена</param>
        /// <param name="intersection">Примыкание стен</param>
        /// <param name="wallMaxHeight">Максимальная высота стены, используемая при построении керна</param>
        public static IEnumerable<Line> GetVerticalRebarsHelpLinesFromIntersection(AdvancedWall advancedWall, WallsIntersection intersection, double wallMaxHeight)
        {
            // The base height of every candidate line is the Z of location line end 0.
            var wallLoc = advancedWall.LocationLine.GetEndPoint(0);
            var result = new List<Line>();
            foreach (var pt in intersection.GetPointsForVerticalRebars(advancedWall, wallMaxHeight))
            {
                // Vertical candidate from the base up to wallMaxHeight plus one foot, so it
                // overshoots the top and face trimming can set the real upper end.
                var testLine = Line.CreateBound(new XYZ(pt.X, pt.Y, wallLoc.Z), new XYZ(pt.X, pt.Y, wallLoc.Z + wallMaxHeight + 1));
                var solidCurveIntersectionOptions = new SolidCurveIntersectionOptions
                {
                    ResultType = SolidCurveIntersectionMode.CurveSegmentsInside
                };
                // Only candidates passing through the wall solid are kept;
                // ProcessingLinesByIntersections then checks the solid again, trims to top and
                // bottom faces and removes short results.
                var sci = advancedWall.Geometry.WallSolid.IntersectWithCurve(testLine, solidCurveIntersectionOptions);
                if (sci.SegmentCount > 0)
                {
                    result.Add(testLine);
                }
            }

            return ProcessingLinesByIntersections(advancedWall, result);
        }

        /// <summary>Получить значение анкеровки вертикальных стыков в примыкании</summary>
        /// <param name="intersection">Примыкание</param>
        /// <param name="line">Линия, которая задает путь вертикальной арматуры</param>
        /// <param name="floorThicknessInFt">Значение толщины перекрытия, которое подразумевается существующим в конструкции [фт]</param>
        public static double GetVerticalIntersectionJointAnchoring(WallsIntersection intersection, Line line, out double floorThicknessInFt)
        {
            // The first wall of the intersection whose solid holds part of the line decides the
            // result; walls the line misses are skipped.
            foreach (var wall in intersection.Elements.OfType<AdvancedWall>())
            {
                var sci = wall.Geometry.WallSolid.IntersectWithCurve(line, new SolidCurveIntersectionOptions
                              {
                                  ResultType = SolidCurveIntersectionMode.CurveSegmentsInside
                              });
                if (sci.SegmentCount <= 0)
                    continue;

                var data = wall.ReinforcementData;
                // Anchoring length and assumed floor thickness come from that wall's settings, in
                // millimetres converted to feet.
                var anchoring = data.IntersectionVerticalJointsAnchoring.MmToFt();
                var thickness = data.IntersectionVerticalJointsFloorThickness.MmToFt();
                var action = data.IntersectionVerticalJointsNoPlateAction;

                // A floor found above the line takes precedence over the no-plate action: the
                // result is its thickness plus anchoring. Example: floor 200 and anchoring 500
                // give 700 mm in feet, with floorThicknessInFt set to 200 mm in feet.
                var floor = wall.GetAboveFloor(line);
                if (floor != null)
                {
                    floorThicknessInFt = floor.Thickness.MmToFt();
                    return floorThicknessInFt + anchoring;
                }

                // With NotCreateJoints this wall gives no answer and the search moves on to the
                // next wall; an action value not handled below also falls through to the next
                // wall.
                if (action == BackgroundVerticalJointsNoPlateAction.NotCreateJoints)
                {
                    continue;
                }

                // Anchoring is counted from the wall top, so no floor thickness is added.
                if (action == BackgroundVerticalJointsNoPlateAction.CalculateAnchoringFromWallTop)
                {
                    floorThicknessInFt = 0.0;
                    return anchoring;
                }

                // A floor of the configured thickness is assumed to exist although none was found.
                if (action == BackgroundVerticalJointsNoPlateAction.ConsiderFloorConventionallyExistent)
                {
                    floorThicknessInFt = thickness;
                    return thickness + anchoring;
                }
            }

            // No wall produced a value, so both anchoring and floor thickness are zero.
            floorThicknessInFt = 0;
            return 0.0;
        }

        /// <summary>
        /// Removes points near wall ends: within distanceForEnds of a free end when U-shaped bars
        /// are created and, once intersection reinforcement exists, within the keep-out distance of
        /// an end intersection. Each point is removed at most once thanks to continue after
        /// RemoveAt, and the backwards loop keeps indices valid.
        /// </summary>
        private static void RemovePointsOfStirrupsByWallEnds(
            AdvancedWall advancedWall,
            List<StirrupPoint> points,
            Plane wallBottomPlane,
            XYZ wall0EndOnPlane,
            double distanceForEnds,
            XYZ wall1EndOnPlane,
            bool isCreatedIntersectionsReinforcement)
        {
            for (int i = points.Count - 1; i >= 0; i--)
            {
                var projectionPoint = RenbeRia.Utils.GeometryUtils.ProjectOnto(wallBottomPlane, points[i].Point);
                if (advancedWall.ReinforcementData.UshapedVerticalCreate)
                {
                    if (advancedWall.AdvancedEnd0Intersection == null
                        && projectionPoint.DistanceTo(wall0EndOnPlane) <= distanceForEnds)
                    {
                        points.RemoveAt(i);
                        continue;
                    }

                    if (advancedWall.AdvancedEnd1Intersection == null
                        && projectionPoint.DistanceTo(wall1EndOnPlane) <= distanceForEnds)
                    {
                        points.RemoveAt(i);
                        continue;
                    }
                }

                if (!isCreatedIntersectionsReinforcement)
                    continue;

                if (advancedWall.AdvancedEnd0Intersection != null)
                {
                    var notAllowableToCreateStirrupsDistance =
                        GetNotAllowableToCreateStirrupsDistanceForIntersection(
                            (WallsIntersection)advancedWall.AdvancedEnd0Intersection,
                            out _);

                    if (notAllowableToCreateStirrupsDistance > 0)
                    {
                        if (projectionPoint.DistanceTo(wall0EndOnPlane) <= notAllowableToCreateStirrupsDistance)
                        {
                            points.RemoveAt(i);
                            continue;
                        }
                    }
                }

                if (advancedWall.AdvancedEnd1Intersection != null)
                {
                    var notAllowableToCreateStirrupsDistance =
                        GetNotAllowableToCreateStirrupsDistanceForIntersection(
                            (WallsIntersection)advancedWall.AdvancedEnd1Intersection,
                            out _);

                    if (notAllowableToCreateStirrupsDistance > 0)
                    {
                        if (projectionPoint.DistanceTo(wall1EndOnPlane) <= notAllowableToCreateStirrupsDistance)
                        {
                            points.RemoveAt(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every point whose plan projection lies within the intersection's keep-out
        /// distance of intersectionPointOnPlane. Because the test uses &lt;=, a point exactly at
        /// the intersection is removed even when that distance is 0.
        /// </summary>
        private static void RemovePointsOfStirrupsByIntersections(
            List<StirrupPoint> points,
            Plane wallBottomPlane,
            WallsIntersection intersection,
            XYZ intersectionPointOnPlane)
        {
            for (int i = points.Count - 1; i >= 0; i--)
            {
                var projectionPoint = RenbeRia.Utils.GeometryUtils.ProjectOnto(wallBottomPlane, points[i].Point);
                if (projectionPoint.DistanceTo(intersectionPointOnPlane)
                    <= GetNotAllowableToCreateStirrupsDistanceForIntersection(
                        intersection,
                        out _))
                    points.RemoveAt(i);
            }
        }

        /// <summary>
        /// Raises points inside the intersection's keep-out distance by its largest bar diameter
        /// and returns the largest lift used, or NaN if no point was inside. A point exactly at the
        /// intersection matches even with distance 0 and is then moved by 0.
        /// </summary>
        private static double MoveUpPointsOfStirrupsByIntersections(
            AdvancedWall advancedWall,
            List<StirrupPoint> points,
            Plane wallBottomPlane,
            WallsIntersection intersection,
            XYZ intersectionPointOnPlane)
        {
            double maxDetailDiameter = double.NaN;
            for (int i = points.Count - 1; i >= 0; i--)
            {
                var projectionPoint = RenbeRia.Utils.GeometryUtils.ProjectOnto(wallBottomPlane, points[i].Point);
                if (projectionPoint.DistanceTo(intersectionPointOnPlane)
                    <= GetNotAllowableToCreateStirrupsDistanceForIntersection(
                        intersection,
                        out var detailDiameter))
                {
                    if (double.IsNaN(maxDetailDiameter) || detailDiameter > maxDetailDiameter)
                        maxDetailDiameter = detailDiameter;
                    points[i].MovePoint(XYZ.BasisZ, detailDiameter);
                    if (advancedWall.ReinforcementData.StirrupGirthType == StirrupGirthType.HorizontalBars)
                        points[i].DetailDiameter = detailDiameter;
                }
            }

            return maxDetailDiameter;
        }

        /// <summary>
        /// Keep-out distance around an intersection in feet: the larger anchoring of its enabled
        /// bar pair plus half the widest wall. Example: corner anchorings 400 and 600 with wall
        /// widths 200 and 300 give 600 + 150 = 750 mm ≈ 2.461 ft. Also gives the larger of the two
        /// bar diameters; both are 0 when the intersection has no data or bars of its type are
        /// switched off.
        /// </summary>
        private static double GetNotAllowableToCreateStirrupsDistanceForIntersection(
            WallsIntersection wallsIntersection, out double biggestDetailDiameter)
        {
            double notAllowableToCreateStirrupsDistance = 0;
            biggestDetailDiameter = 0.0;
            var data = wallsIntersection.ReinforcementData;
            if (data == null)
                return notAllowableToCreateStirrupsDistance;

            // The width is halved before MmToFt, so widths are in millimetres like the anchorings.
            var widthFt = (wallsIntersection.Widths.Max() / 2).MmToFt();

            // IntersectionType holds one value, so at most one of the three blocks applies.
            if (wallsIntersection.IntersectionType == IntersectionType.Corner && data.CornerCreate)
            {
                notAllowableToCreateStirrupsDistance = Math.Max(data.CornerFirstBarAnchoring, data.CornerSecondBarAnchoring)
                                                           .MmToFt() +
                                                       widthFt;
                biggestDetailDiameter = Math.Max(
                    data.CornerFirstBarRebarBarType.ModelDiameterFt,
                    data.CornerSecondBarRebarBarType.ModelDiameterFt);
            }

            if (wallsIntersection.IntersectionType == IntersectionType.Tshaped && data.TshapedCreate)
            {
                notAllowableToCreateStirrupsDistance = Math.Max(data.TshapedFirstBarAnchoring, data.TshapedSecondBarAnchoring)
                                                           .MmToFt() +
                                                       widthFt;
                biggestDetailDiameter = Math.Max(
                    data.TshapedFirstBarRebarBarType.ModelDiameterFt,
                    data.TshapedSecondBarRebarBarType.ModelDiameterFt);
            }

            if (wallsIntersection.IntersectionType == IntersectionType.Cross && data.CrossCreate)
            {
                notAllowableToCreateStirrupsDistance = Math.Max(data.CrossFirstBarAnchoring, data.CrossSecondBarAnchoring)
                                                           .MmToFt() +
                                                       widthFt;
                biggestDetailDiameter = Math.Max(
                    data.CrossFirstBarRebarBarType.ModelDiameterFt,
                    data.CrossSecondBarRebarBarType.ModelDiameterFt);
            }

            return notAllowableToCreateStirrupsDistance;
        }

        /// <summary>
        /// Pairs each cross intersection that has reinforcement data with its intersection point
        /// projected onto the horizontal plane through the location line origin. Only
        /// CrossIntersectionsWithThisWall are read; end intersections are handled by the callers'
        /// end checks.
        /// </summary>
        private static List<Tuple<WallsIntersection, XYZ>> GetIntersectionPointsOnWallBottomPlane(AdvancedWall advancedWall)
        {
            var wallBottomPlane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, advancedWall.LocationLine.Origin);

            var pointsOnPlanes = new List<Tuple<WallsIntersection, XYZ>>();

            var intersections =
                advancedWall.CrossIntersectionsWithThisWall
                            .OfType<WallsIntersection>()
                            .Where(i => i.ReinforcementData != null);
            foreach (WallsIntersection intersection in intersections)
            {
                // ReinforcementData is cast to WallsIntersectionReinforcementData here, and the
                // null-conditional makes a missing TShapedData count as not being the flange.
                if (intersection.IntersectionType == IntersectionType.Tshaped
                    && ((WallsIntersectionReinforcementData)intersection.ReinforcementData).TshapedReinforcementType is IntersectionTshapedReinforcementType.TypeA or IntersectionTshapedReinforcementType.TypeB
                    && intersection.TShapedData?.FlangeElement == advancedWall)
                {
                    // если в примыкании уже есть хомуты, то их не нужно удалять
                    continue;
                }

                pointsOnPlanes.Add(
                    new Tuple<WallsIntersection, XYZ>(
                        intersection,
                        RenbeRia.Utils.GeometryUtils.ProjectOnto(wallBottomPlane, intersection.IntersectionPoint)));
            }

            return pointsOnPlanes;
        }
        
        /// <summary>
        /// Merges neighbouring pieces of one help line across gaps that count as small openings.
        /// Pieces are oriented and sorted along the wall from end 0; each gap is checked for width
        /// against BackgroundSmallOpeningsMaxWidth and, with a vertical probe through it, for
        /// height against BackgroundSmallOpeningsMaxHeight. The caller's list is reoriented and
        /// sorted in place, while the result is a new list.
        /// </summary>
        private static List<Line> JoinHorizontalLinesBySmallOpenings(AdvancedWall advancedWall, List<Line> lines, Solid solid)
        {
            var rd = advancedWall.ReinforcementData;
            var maxWidthInFt = rd.BackgroundSmallOpeningsMaxWidth.MmToFt();
            var maxHeightInFt = rd.BackgroundSmallOpeningsMaxHeight.MmToFt();
            var basePoint = advancedWall.LocationLine.GetEndPoint(0);

            // Swaps each piece so its end point 0 is the one nearer the wall's end 0.
            for (var i = 0; i < lines.Count; i++)
            {
                if (lines[i].GetEndPoint(1).DistanceTo(basePoint)
                    < lines[i].GetEndPoint(0).DistanceTo(basePoint))
                    lines[i] = lines[i].GetSwapped();
            }

            lines.Sort(
                (l1, l2) => l1.GetEndPoint(0).DistanceTo(basePoint)
                    .CompareTo(l2.GetEndPoint(0).DistanceTo(basePoint)));

            var result = new List<Line>();
            // The first piece is added only at i == 1; after that each piece enters as currentLine
            // or inside a merged line.
            for (var i = 1; i < lines.Count; i++)
            {
                var prevLine = lines[i - 1];
                var currentLine = lines[i];

                // Gap width is the distance from the previous piece's end to the current piece's
                // start.
                if (prevLine.GetEndPoint(1).DistanceTo(currentLine.GetEndPoint(0)) <= maxWidthInFt)
                {
                    var middlePoint = (prevLine.GetEndPoint(1) + currentLine.GetEndPoint(0)) / 2;
                    var testHorizontalLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(prevLine.GetEndPoint(1), currentLine.GetEndPoint(0));
                    if (testHorizontalLine != null)
                    {
                        // Vertical probe through the gap midpoint, reaching a full wall height
                        // below and above it.
                        var testVerticalLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(
                            middlePoint - XYZ.BasisZ * advancedWall.GetFullHeightOfWall(),
                            middlePoint + XYZ.BasisZ * advancedWall.GetFullHeightOfWall());

                        if (testVerticalLine != null)
                        {
                            // Segments of the probe outside the solid; the one crossing the gap
                            // line gives the opening's vertical extent.
                            var crossLines = jalviTec.Utils.GeometryUtils.GetResultOfIntersectionWithSolid(
                                solid,
                                testVerticalLine,
                                SolidCurveIntersectionMode.CurveSegmentsOutside);

                            Line needToCheckHeightLine = null;
                            foreach (var curveLine in crossLines)
                            {
                                // An exception from one crossing test only skips that segment.
                                try
                                {
                                    if (RenbeRia.Utils.GeometryUtils.IsIntersectCurve(curveLine, testHorizontalLine))
                                    {
                                        needToCheckHeightLine = curveLine;
                                        break;
                                    }
                                }
                                catch
                                {
                                    // ignore
                                }
                            }

                            // Merge when the opening found is no taller than the limit; when no
                            // segment crosses the gap there is no merge.
                            if (needToCheckHeightLine != null && needToCheckHeightLine.Length <= maxHeightInFt)
                            {
                                // объединение
                                var joinStart = prevLine.GetEndPoint(0);
                                // If the last result already ends where prevLine ends, prevLine
                                // was merged before, so that line grows instead of a new one being
                                // added. Example: 0–3, 3.5–6, 6.5–8 with small gaps give 0–6 and
                                // then 0–8.
                                if (result.Count > 0 && result[result.Count - 1].GetEndPoint(1).IsAlmostEqualTo(prevLine.GetEndPoint(1)))
                                {
                                    joinStart = result[result.Count - 1].GetEndPoint(0);
                                    result.RemoveAt(result.Count - 1);
                                }

                                result.Add(Line.CreateBound(joinStart, currentLine.GetEndPoint(1)));
                            }
                            else
                            {
                                // Opening too tall or not found: both pieces stay separate.
                                if (i == 1) result.Add(prevLine);
                                result.Add(currentLine);
                            }
                        }
                    }
                }
                else
                {
                    // Gap too wide: pieces stay separate. Example: merged 0–6 followed by 9–10
                    // with a 1 ft width limit remain two lines.
                    if (i == 1) result.Add(prevLine);
                    result.Add(currentLine);
                }
            }

            return result;
        }
    }
}
