/*
 * Turns guide lines for vertical wall rebars into per-segment lines for a Revit wall, working in
 * place on a list of VerticalLinePair. CutVerticalRebarsHelpLinesByWallSolid splits each pair's
 * lines by the wall solid. Through CutVerticalLineByWallSolid and JoinVerticalLinesBySmallOpenings
 * it can rejoin pieces across small openings. GetOrderedFromPoint orders the pieces from a bottom
 * face, and one new single-line pair per kept piece is appended. RemoveMatchPairs and
 * MergeVerticalLinePairs null out entries during their scans and compact the list at the end;
 * MergeVerticalLinePairs joins a first-only and a second-only pair found at the same spot.
 * CutVerticalRebarsHelpLinesByWallFaces trims existing lines to the wall's bottom and top faces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using jalviTec.Models;
using Reinforcement.Common.Utils;

namespace jalviTec.Utils
{
    /// <summary>
    /// The public methods return nothing; they work by changing the passed list and the pairs in
    /// it.
    /// </summary>
    public static class LinePairListExtensions
    {
        /// <summary>
        /// Every original pair keeps its place in the list but ends with both lines null. The
        /// pieces of its lines are collected as new single-line pairs and appended after the loop,
        /// because adding to the list while the foreach enumerates it would throw.
        /// </summary>
        public static void CutVerticalRebarsHelpLinesByWallSolid(this List<VerticalLinePair> linePairs, AdvancedWall advancedWall)
        {
            var wallSolid = advancedWall.Geometry.WallSolid;
            var bottomFaces = advancedWall.Geometry.BottomFaces;

            var verticalEndCover = advancedWall.ReinforcementData.VerticalEndCover.MmToFt();
            var considerEndCoverAtWallBottom = advancedWall.ReinforcementData.ConsiderEndCoverAtWallBottom;
            var heightAboveOpeningForVerticalReinforcement =
                advancedWall.ReinforcementData.HeightAboveOpeningForVerticalReinforcement.MmToFt();
            var excludeVerticalReinforcementUnderOpeningByCondition = advancedWall.ReinforcementData.ExcludeVerticalReinforcementUnderOpeningByCondition;
            // Lengths are compared against this margin, which is twice the wall width but never
            // less than the converted 400. For example, with Width = 1 the margin is 2; with Width
            // = 0.5 it is 400.MmToFt() whenever that exceeds 1.
            var maxMarginForBackgroundSmallOpenings = Math.Max(advancedWall.Width * 2, 400.MmToFt());

            var dividedPairs = new List<VerticalLinePair>();
            foreach (var linePair in linePairs)
            {
                // The SecondLine block below repeats this logic; the only difference is which
                // constructor slot receives the piece.
                if (linePair.FirstLine != null)
                {
                    var resultLines = CutVerticalLineByWallSolid(advancedWall, wallSolid, linePair.FirstLine);
                    if (resultLines.Count == 0)
                    {
                        linePair.FirstLine = null;
                    }
                    else
                    {
                        // The line is cleared before its pieces are added as new pairs, so the
                        // original and the pieces never both carry it. If no bottom face qualifies
                        // below, the line yields no pairs at all.
                        linePair.FirstLine = null;
                        var firstLine = resultLines.First();
                        // The start of the first returned piece is the probe used to find the
                        // bottom face the line belongs to.
                        var ptCurve = firstLine.GetEndPoint(0);
                        foreach (var bottomFace in bottomFaces)
                        {
                            var isLieOnFace = false;
                            // A null projection is treated as lying on the face, with zero
                            // distance and the probe itself as the projected point.
                            var projectedResult = bottomFace.Project(ptCurve);
                            var (distance, xyzPoint) = projectedResult == null
                                ? (0, ptCurve)
                                : (projectedResult.Distance, projectedResult.XYZPoint);
                            if (projectedResult == null)
                                isLieOnFace = true;
                            // A face qualifies if the probe is within 0.01 of it, or if the step
                            // from the projected point to the probe runs parallel to the rebar
                            // line. The || short-circuits before Line.CreateBound whenever the
                            // distance is tiny, so a line between near-coincident points is never
                            // built.
                            if (Math.Abs(distance) < 0.01 || Line.CreateBound(xyzPoint, ptCurve).IsParallelTo(firstLine))
                            {
                                // Index 0 becomes the piece nearest the bottom face and the last
                                // index the piece farthest from it.
                                var ordered = GetOrderedFromPoint(resultLines, xyzPoint);
                                for (var index = 0; index < ordered.Count; index++)
                                {
                                    var l = ordered[index];
                                    // Pieces lying on any transverse vertical face are dropped
                                    // entirely.
                                    if (!GeomUtils.IsLieOnAnyPlanarFace(l, advancedWall.Geometry.TransverseVerticalFaces))
                                    {
                                        if (index == 0)
                                        {
                                            if (isLieOnFace)
                                            {
                                                // On a null projection, a line that was not split
                                                // and is shorter than
                                                // heightAboveOpeningForVerticalReinforcement is
                                                // dropped.
                                                if (ordered.Count == 1 && l.Length < heightAboveOpeningForVerticalReinforcement)
                                                    continue;
                                            }

                                            // With the exclusion option on and the line split into
                                            // several pieces, a bottom piece no longer than the
                                            // margin is dropped, unless the probe lay on the face.
                                            if (excludeVerticalReinforcementUnderOpeningByCondition && !isLieOnFace && ordered.Count > 1 && l.Length <= maxMarginForBackgroundSmallOpenings)
                                            {
                                                continue;
                                            }

                                            // End cover is taken off the start of the bottom piece
                                            // only on a null projection or when the setting asks
                                            // for it. The last two arguments are !isLieOnFace and
                                            // whether the line stayed whole.
                                            dividedPairs.Add(
                                                new VerticalLinePair(
                                                    advancedWall.LocationPlane.ProjectOnto(l.GetEndPoint(0)),
                                                    isLieOnFace || considerEndCoverAtWallBottom
                                                        ? Line.CreateBound(
                                                            l.GetEndPoint(0) + l.Direction * verticalEndCover,
                                                            l.GetEndPoint(1))
                                                        : l,
                                                    null,
                                                    linePair.Type,
                                                    linePair.ModelRebarDiameter,
                                                    !isLieOnFace,
                                                    ordered.Count == 1)
                                                {
                                                    LayoutDirection = linePair.LayoutDirection
                                                });
                                        }
                                        else if (index == ordered.Count - 1)
                                        {
                                            // The topmost piece of a split line is kept only if it
                                            // reaches heightAboveOpeningForVerticalReinforcement.
                                            // It always loses end cover at its start, which sits
                                            // at the upper edge of a gap in the solid.
                                            if (l.Length < heightAboveOpeningForVerticalReinforcement)
                                                continue;
                                            dividedPairs.Add(
                                                new VerticalLinePair(
                                                    advancedWall.LocationPlane.ProjectOnto(l.GetEndPoint(0)),
                                                    Line.CreateBound(l.GetEndPoint(0) + l.Direction * verticalEndCover,
                                                        l.GetEndPoint(1)), null, linePair.Type,
                                                    linePair.ModelRebarDiameter, false, true)
                                                {
                                                    LayoutDirection = linePair.LayoutDirection
                                                });
                                        }
                                        else
                                        {
                                            // Middle pieces have no length filter; they lose end
                                            // cover at their start and get false for both trailing
                                            // flags.
                                            dividedPairs.Add(
                                                new VerticalLinePair(
                                                    advancedWall.LocationPlane.ProjectOnto(l.GetEndPoint(0)),
                                                    Line.CreateBound(l.GetEndPoint(0) + l.Direction * verticalEndCover,
                                                        l.GetEndPoint(1)), null, linePair.Type,
                                                    linePair.ModelRebarDiameter, false, false)
                                                {
                                                    LayoutDirection = linePair.LayoutDirection
                                                });
                                        }
                                    }
                                }

                                // Only the first qualifying bottom face is used.
                                break;
                            }
                        }
                    }
                }

                // Mirrors the FirstLine block, including clearing the line and stopping at the
                // first qualifying bottom face.
                if (linePair.SecondLine != null)
                {
                    var resultLines = CutVerticalLineByWallSolid(advancedWall, wallSolid, linePair.SecondLine);
                    if (resultLines.Count == 0)
                    {
                        linePair.SecondLine = null;
                    }
                    else
                    {
                        linePair.SecondLine = null;
                        var firstLine = resultLines.First();
                        var ptCurve = firstLine.GetEndPoint(0);
                        foreach (var bottomFace in bottomFaces)
                        {
                            var isLieOnFace = false;
                            var projectedResult = bottomFace.Project(ptCurve);
                            var (distance, xyzPoint) = projectedResult == null
                                ? (0, ptCurve)
                                : (projectedResult.Distance, projectedResult.XYZPoint);
                            if (projectedResult == null)
                                isLieOnFace = true;
                            if (Math.Abs(distance) < 0.01 || Line.CreateBound(xyzPoint, ptCurve).IsParallelTo(firstLine))
                            {
                                var ordered = GetOrderedFromPoint(resultLines, xyzPoint);
                                for (var index = 0; index < ordered.Count; index++)
                                {
                                    var l = ordered[index];
                                    if (!GeomUtils.IsLieOnAnyPlanarFace(l, advancedWall.Geometry.TransverseVerticalFaces))
                                    {
                                        if (index == 0)
                                        {
                                            if (isLieOnFace)
                                            {
                                                if (ordered.Count == 1 &&
                                                    l.Length < heightAboveOpeningForVerticalReinforcement)
                                                    continue;
                                            }

                                            if (excludeVerticalReinforcementUnderOpeningByCondition && !isLieOnFace && ordered.Count > 1 && l.Length <= maxMarginForBackgroundSmallOpenings)
                                            {
                                                continue;
                                            }

                                            // The piece goes into the second-line slot; the
                                            // first-line slot is left null.
                                            dividedPairs.Add(
                                                new VerticalLinePair(
                                                    advancedWall.LocationPlane.ProjectOnto(l.GetEndPoint(0)),
                                                    null,
                                                    isLieOnFace || considerEndCoverAtWallBottom
                                                        ? Line.CreateBound(
                                                            l.GetEndPoint(0) + l.Direction * verticalEndCover,
                                                            l.GetEndPoint(1))
                                                        : l,
                                                    linePair.Type,
                                                    linePair.ModelRebarDiameter,
                                                    !isLieOnFace,
                                                    ordered.Count == 1)
                                                {
                                                    LayoutDirection = linePair.LayoutDirection
                                                });
                                        }
                                        else if (index == ordered.Count - 1)
                                        {
                                            if (l.Length < heightAboveOpeningForVerticalReinforcement)
                                                continue;
                                            dividedPairs.Add(
                                                new VerticalLinePair(
                                                    advancedWall.LocationPlane.ProjectOnto(l.GetEndPoint(0)), null,
                                                    Line.CreateBound(l.GetEndPoint(0) + l.Direction * verticalEndCover,
                                                        l.GetEndPoint(1)), linePair.Type,
                                                    linePair.ModelRebarDiameter, false, true)
                                                {
                                                    LayoutDirection = linePair.LayoutDirection
                                                });
                                        }
                                        else
                                        {
                                            dividedPairs.Add(
                                                new VerticalLinePair(
                                                    advancedWall.LocationPlane.ProjectOnto(l.GetEndPoint(0)), null,
                                                    Line.CreateBound(l.GetEndPoint(0) + l.Direction * verticalEndCover,
                                                        l.GetEndPoint(1)), linePair.Type,
                                                    linePair.ModelRebarDiameter, false, false)
                                                {
                                                    LayoutDirection = linePair.LayoutDirection
                                                });
                                        }
                                    }
                                }

                                break;
                            }
                        }
                    }
                }
            }

            // The new pairs follow the originals, whose lines are now all null.
            linePairs.AddRange(dividedPairs);
        }

        /// <summary>
        /// In a quadratic scan, each surviving pair nulls every other entry it matches. The pair
        /// the outer loop reaches first keeps its place, and nulled entries are skipped as both
        /// matcher and target. Compaction happens only after the scan.
        /// </summary>
        public static void RemoveMatchPairs(this List<VerticalLinePair> linePairs)
        {
            for (var index1 = 0; index1 < linePairs.Count; index1++)
            {
                var linePair1 = linePairs[index1];
                if (linePair1 == null)
                    continue;
                for (var index2 = 0; index2 < linePairs.Count; index2++)
                {
                    if (index1 == index2)
                        continue;
                    var linePair2 = linePairs[index2];
                    if (linePair2 == null)
                        continue;
                    if (linePair1.IsMatch(linePair2))
                    {
                        // The entry is nulled rather than removed so that both loop indices stay
                        // valid during the scan.
                        linePairs[index2] = null;
                    }
                }
            }

            // Removal runs backwards so that RemoveAt does not shift the indices still to be
            // checked.
            for (var index = linePairs.Count - 1; index >= 0; index--)
            {
                if (linePairs[index] == null)
                    linePairs.RemoveAt(index);
            }
        }

        /// <summary>
        /// Joins two pairs at the same MiddlePoint when one holds only a second line and the other
        /// only a first line of equal length and start height. The pair holding the first line
        /// receives the second line, and the other entry is nulled and later removed.
        /// </summary>
        public static void MergeVerticalLinePairs(this List<VerticalLinePair> linePairs)
        {
            // The tolerance is used for the middle-point distance, the length difference and the
            // start Z difference alike.
            const double epsilon = 0.01;
            for (var index1 = 0; index1 < linePairs.Count; index1++)
            {
                var linePair1 = linePairs[index1];
                if (linePair1 == null)
                    continue;
                for (var index2 = 0; index2 < linePairs.Count; index2++)
                {
                    if (index1 == index2)
                        continue;
                    var linePair2 = linePairs[index2];
                    if (linePair2 == null)
                        continue;
                    if (Math.Abs(linePair1.MiddlePoint.DistanceTo(linePair2.MiddlePoint)) > epsilon)
                        continue;

                    // Example: pair 1 has only SecondLine (length 10, start Z 0) and pair 2 has
                    // only FirstLine (length 10.005, start Z 0.003). Both differences are within
                    // 0.01, so pair 2 takes the line as its SecondLine.
                    if (linePair1.FirstLine == null && linePair2.SecondLine == null &&
                        linePair1.SecondLine != null && linePair2.FirstLine != null)
                    {
                        var line21 = linePair2.FirstLine;
                        var line12 = linePair1.SecondLine;
                        if (Math.Abs(line21.Length - line12.Length) > epsilon)
                            continue;

                        if (Math.Abs(line21.GetEndPoint(0).Z - line12.GetEndPoint(0).Z) > epsilon)
                            continue;

                        linePair2.SecondLine = line12;
                        linePairs[index1] = null;
                        // The break ends the search because pair 1 has been consumed; the outer
                        // loop then moves on.
                        break;
                    }

                    // This is the mirror case, where pair 1 holds the first line and absorbs pair
                    // 2.
                    if (linePair1.SecondLine == null && linePair2.FirstLine == null &&
                        linePair1.FirstLine != null && linePair2.SecondLine != null)
                    {
                        var line11 = linePair1.FirstLine;
                        var line22 = linePair2.SecondLine;
                        if (Math.Abs(line11.Length - line22.Length) > epsilon)
                            continue;

                        if (Math.Abs(line11.GetEndPoint(0).Z - line22.GetEndPoint(0).Z) > epsilon)
                            continue;

                        // Pair 1 now has both lines, so neither merge condition can match it
                        // again.
                        linePair1.SecondLine = line22;
                        linePairs[index2] = null;
                        break;
                    }
                }
            }

            // Compacts backwards, as in RemoveMatchPairs.
            for (var index = linePairs.Count - 1; index >= 0; index--)
            {
                if (linePairs[index] == null)
                    linePairs.RemoveAt(index);
            }
        }


        /// <summary>
        /// Обрезка линий стержней полученных ранее (т.е. уже обрезанных по грани решетки проемов) по пересечению с гранями стен
        /// </summary>
        public static void CutVerticalRebarsHelpLinesByWallFaces(this List<VerticalLinePair> linePairs, AdvancedWall advancedWall)
        {
            // At a bottom face the start point is replaced, and at a top face the end point, so
            // lines are expected to run upward from endpoint 0. Each face trims the line as
            // already trimmed by earlier faces, and only the first intersection point res[0] is
            // used.
            foreach (var linePair in linePairs)
            {
                foreach (var bottomFace in advancedWall.Geometry.BottomFaces)
                {
                    if (linePair.FirstLine != null && bottomFace.Intersect(linePair.FirstLine, out var res) == SetComparisonResult.Overlap)
                    {
                        var ptIntersect = res[0].XYZPoint;
                        linePair.FirstLine = Line.CreateBound(ptIntersect, linePair.FirstLine.GetEndPoint(1));
                    }

                    if (linePair.SecondLine != null && bottomFace.Intersect(linePair.SecondLine, out res) == SetComparisonResult.Overlap)
                    {
                        var ptIntersect = res[0].XYZPoint;
                        linePair.SecondLine = Line.CreateBound(ptIntersect, linePair.SecondLine.GetEndPoint(1));
                    }
                }

                foreach (var topFace in advancedWall.Geometry.TopFaces)
                {
                    if (linePair.FirstLine != null && topFace.Intersect(linePair.FirstLine, out var res) == SetComparisonResult.Overlap)
                    {
                        var ptIntersect = res[0].XYZPoint;
                        linePair.FirstLine = Line.CreateBound(linePair.FirstLine.GetEndPoint(0), ptIntersect);
                    }

                    if (linePair.SecondLine != null && topFace.Intersect(linePair.SecondLine, out res) == SetComparisonResult.Overlap)
                    {
                        var ptIntersect = res[0].XYZPoint;
                        linePair.SecondLine = Line.CreateBound(linePair.SecondLine.GetEndPoint(0), ptIntersect);
                    }
                }
            }
        }

        /// <summary>
        /// Flips, in the passed list itself, every line whose end is closer to pt than its start.
        /// It then returns a new list sorted by start distance. Example: with pt at Z 0, the pieces
        /// 5→3 and 1→2 become 3→5 and 1→2, and they are returned in the order 1→2, 3→5.
        /// </summary>
        private static List<Line> GetOrderedFromPoint(IList<Line> lines, XYZ pt)
        {
            for (var index = 0; index < lines.Count; index++)
            {
                // Точку начала помещаем в начало
                var pointStart = lines[index].GetEndPoint(0);
                var pointEnd = lines[index].GetEndPoint(1);
                if (pointEnd.DistanceTo(pt) < pointStart.DistanceTo(pt))
                    lines[index] = Line.CreateBound(pointEnd, pointStart);
            }

            return lines.OrderBy(l => l.GetEndPoint(0).DistanceTo(pt)).ToList();
        }

        /// <summary>
        /// Returns the pieces GetResultOfIntersectionWithSolid gives for the line and the solid,
        /// rejoined across small openings when the setting asks.
        /// </summary>
        private static List<Line> CutVerticalLineByWallSolid(AdvancedWall advancedWall, Solid solid, Line line)
        {
            var resultLines = GeometryUtils.GetResultOfIntersectionWithSolid(solid, line);

            // A gap needs at least two pieces, and JoinVerticalLinesBySmallOpenings reads
            // lines[0], so a single piece or an empty result never reaches it.
            if (resultLines.Count > 1 && advancedWall.ReinforcementData.VerticalNotCutBySmallOpenings)
            {
                resultLines = JoinVerticalLinesBySmallOpenings(advancedWall, resultLines, solid);
            }

            return resultLines;
        }

        /// <summary>
        /// Closes a gap between consecutive pieces when the gap is at most maxHeight tall. It must
        /// also pass through an opening at most maxWidth wide, measured along the wall. The width
        /// is found by sending a horizontal line through the gap's centre and taking the
        /// outside-the-solid segment that crosses the gap. The passed list is reoriented and sorted
        /// in place.
        /// </summary>
        private static List<Line> JoinVerticalLinesBySmallOpenings(
            AdvancedWall advancedWall,
            List<Line> lines,
            Solid solid)
        {
            var reinforcementData = advancedWall.ReinforcementData;
            var maxWidth = reinforcementData.BackgroundSmallOpeningsMaxWidth.MmToFt();
            var maxHeight = reinforcementData.BackgroundSmallOpeningsMaxHeight.MmToFt();

            for (var i = 0; i < lines.Count; i++)
            {
                // Each piece is made to point upward so that endpoint 1 is its top and endpoint 0
                // its bottom.
                if (lines[i].GetEndPoint(0).Z > lines[i].GetEndPoint(1).Z)
                    lines[i] = lines[i].GetSwapped();
            }

            // After sorting by start Z, each piece is compared only with the last entry of result,
            // so a run of small gaps collapses into one line step by step.
            lines.Sort(
                (l1, l2) => l1.GetEndPoint(0).Z.CompareTo(l2.GetEndPoint(0).Z));
            var result = new List<Line> { lines[0] };
            for (int i = 1; i < lines.Count; i++)
            {
                var firstLine = result[result.Count - 1];
                var secondLine = lines[i];

                // Example: pieces 0→3 and 3.5→6 with maxHeight 1 have a gap of 0.5, so the opening
                // width is checked next.
                if (firstLine.GetEndPoint(1).DistanceTo(secondLine.GetEndPoint(0)) <= maxHeight)
                {
                    var centerPoint = (firstLine.GetEndPoint(1) + secondLine.GetEndPoint(0)) / 2;
                    // If no line can be made across the gap, the pieces stay separate.
                    var firstL = RenbeRia.Utils.GeometryUtils.TryCreateLine(
                        firstLine.GetEndPoint(1), secondLine.GetEndPoint(0));
                    if (firstL == null)
                    {
                        result.Add(secondLine);
                        continue;
                    }
                    // The probe runs along the wall's location line and reaches
                    // LocationLine.Length to each side of the gap centre, so it spans the wall
                    // from any point on it.
                    var l = RenbeRia.Utils.GeometryUtils.TryCreateLine(
                        centerPoint - advancedWall.LocationLine.Direction * advancedWall.LocationLine.Length,
                        centerPoint + advancedWall.LocationLine.Direction * advancedWall.LocationLine.Length);
                    if (l == null)
                    {
                        result.Add(secondLine);
                        continue;
                    }
                    // Outside segments are the parts of the probe lying in voids or beyond the
                    // wall.
                    var intersections = GeometryUtils.GetResultOfIntersectionWithSolid(
                        solid, l, SolidCurveIntersectionMode.CurveSegmentsOutside);

                    Line left = null;
                    // An exception from the crossing test is treated as no crossing.
                    foreach (var item in intersections)
                    {
                        try
                        {
                            if (item.IsIntersectCurve(firstL))
                            {
                                left = item;
                                break;
                            }
                        }
                        catch
                        {
                            // ignore
                        }
                    }

                    if (left != null && left.Length <= maxWidth)
                    {
                        result[result.Count - 1] = Line.CreateBound(firstLine.GetEndPoint(0),
                            secondLine.GetEndPoint(1));
                    }
                    else
                    {
                        result.Add(secondLine);
                    }
                }
                else
                {
                    result.Add(secondLine);
                }
            }

            return result;
        }
    }
}
