/*
 * Builds the curve geometry for vertical joint bars where a wall's vertical bar lines meet the
 * floor slab or the wall above. Each method takes the VerticalLinePair lines of an AdvancedWall
 * and probes the upper floor, the upper walls and the wall's own top faces. Depending on the
 * ReinforcementData options, it appends plain lines (through AddLineWithElongation) to a line
 * list, or adds bent ShapeHolder shapes to left or right shape lists that the caller owns and
 * fills over several calls. In the bend and L-bar methods, a pair's first line feeds the right
 * list and its second line feeds the left list. Lengths read from the data in millimetres are
 * converted with MmToFt before they are mixed with Revit geometry, whose internal unit is the
 * foot.
 */
namespace jalviTec.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Enums;
    using Models;
    using Reinforcement.Common.Utils;
    using Models.ReinforcementAdvancedData;
    using RenbeRia.Utils;
    using Reinforcement.Common.Enums;
    using Reinforcement.Common.Models.ShapeHolders;

    /// <summary>
    /// Calculation of lines with vertical reinforcement in wall
    /// </summary>
    public static partial class ReinforcementCalculationService
    {
        /// <summary>
        /// Adds at most one two-segment L bar per pair, from the wall up into the upper slab and
        /// then sideways into it, but only where the bar stands near a slab edge. The bar goes to
        /// the list opposite its line: the first line goes to the right list and the second line to
        /// the left list.
        /// </summary>
        private static void TryCreateAdditionalLShapedBar(
            List<BaseShapeHolder> curvesPointListsForCreationByLeft, 
            List<BaseShapeHolder> curvesPointListsForCreationByRight, 
            VerticalLinePair linePair, 
            AdvancedWall advancedWall,
            AdvancedFloor upperFloor) 
        {
            // Without an upper floor there is no slab to anchor into, so nothing is added.
            if (upperFloor == null) return;
            var orientation = advancedWall.Wall.Orientation;
            Line line = null;
            XYZ direction = null;
            List<BaseShapeHolder> bindThisSide = null;
            if (linePair.FirstLine != null)
            {
                var ptS = linePair.FirstLine.GetEndPoint(1); // Upper end of line
                // ptF is moved 10 mm past the line's top end so the probe point lies just beyond
                // the bar rather than exactly on its end.
                var ptF = ptS + linePair.FirstLine.Direction * NumericExtensions.MmToFt(10);
                // A horizontal probe reaching 10 ft each way along the wall orientation is cut by
                // the floor. Only the segments that contain ptF are kept, which is the slab strip
                // directly above this bar.
                var isLines = upperFloor
                    .GetInnerIntersectSegments(Line.CreateBound(ptF - orientation * 10, ptF + orientation * 10))
                    .Where(l => l.IsPointBelongs(ptF))
                    .ToList();
                var isLine = isLines.FirstOrDefault();
                // A strip no longer than the wall width is ignored; the slab has to reach beyond
                // the wall for an L bar to make sense.
                if (isLine != null && isLine.Length > advancedWall.Width)
                {
                    var distancePrevious = isLine.GetEndPoint(0).DistanceTo(ptF);
                    var distanceNext = isLine.GetEndPoint(1).DistanceTo(ptF);
                    // ptF must be within half the wall width of one end of the strip, so the bar
                    // sits near a slab edge. The direction then runs from that edge through ptF
                    // into the slab. Example: for a 200 mm wall, a ptF 60 mm from the strip start
                    // gives 60 < 100, so the start end is chosen.
                    if (distancePrevious < advancedWall.Wall.Width.GetHalf())
                    {
                        line = linePair.FirstLine;
                        direction = (ptF - isLine.GetEndPoint(0)).Normalize();
                        // The first line's bar goes to the right list, matching the side
                        // convention used in CreateCurvesForBendInPlateJoints.
                        bindThisSide = curvesPointListsForCreationByRight;
                    }
                    else if (distanceNext < advancedWall.Wall.Width.GetHalf())
                    {
                        line = linePair.FirstLine;
                        direction = (ptF - isLine.GetEndPoint(1)).Normalize();
                        bindThisSide = curvesPointListsForCreationByRight;
                    }
                }
            }

            // The second line is tried only when the first produced nothing, so one pair never
            // gets two L bars.
            if (line == null && direction == null)
            {
                if (linePair.SecondLine != null)
                {
                    var ptS = linePair.SecondLine.GetEndPoint(1); // Upper end of line
                    var ptF = ptS + linePair.SecondLine.Direction * NumericExtensions.MmToFt(10);
                    var isLines = upperFloor
                        .GetInnerIntersectSegments(Line.CreateBound(ptF - orientation * 10, ptF + orientation * 10))
                        .Where(l => l.IsPointBelongs(ptF))
                        .ToList();
                    var isLine = isLines.FirstOrDefault();
                    if (isLine != null && isLine.Length > advancedWall.Width)
                    {
                        var distancePrevious = isLine.GetEndPoint(0).DistanceTo(ptF);
                        var distanceNext = isLine.GetEndPoint(1).DistanceTo(ptF);
                        if (distancePrevious < advancedWall.Wall.Width.GetHalf())
                        {
                            line = linePair.SecondLine;
                            direction = (ptF - isLine.GetEndPoint(0)).Normalize();
                            // The second line's bar goes to the left list.
                            bindThisSide = curvesPointListsForCreationByLeft;
                        }
                        else if (distanceNext < advancedWall.Wall.Width.GetHalf())
                        {
                            line = linePair.SecondLine;
                            direction = (ptF - isLine.GetEndPoint(1)).Normalize();
                            bindThisSide = curvesPointListsForCreationByLeft;
                        }
                    }
                }
            }

            // line, direction and bindThisSide are always assigned together, so bindThisSide is
            // set whenever this block runs.
            if (line != null && direction != null)
            {
                var rd = advancedWall.ReinforcementData;
                // The data lengths are converted from mm to feet; the bar diameter is already in
                // feet.
                var vBinding = NumericExtensions.MmToFt(rd.VerticalBinding);
                var vdia = rd.VerticalRebarBarType.ModelDiameterFt;
                var bjTop = NumericExtensions.MmToFt(rd.BackgroundVerticalJointBindToFloorTop);
                var bjBind = NumericExtensions.MmToFt(rd.BackgroundVerticalStraightJointsAdditionalLShapedBarInWallAnchoring);
                var bjSlabAnchoring = NumericExtensions.MmToFt(rd.BackgroundVerticalStraightJointsAdditionalLShapedBarInSlabAnchoring);

                // The slab's intersection with the slightly extended bar line gives the segment of
                // that line inside the slab; if the line misses the floor, no bar is added.
                var slabLine = upperFloor.GetFirstInnerIntersectSegment(line.GetExtended(10));
                if (slabLine != null)
                {
                    // The segment is shifted along the wall line by one vertical bar diameter so
                    // the L bar does not coincide with the vertical bar's axis.
                    slabLine = (Line)slabLine.CreateTransformed(Transform.CreateTranslation(
                        advancedWall.LocationLine.Direction * vdia));
                    // start lies bjBind behind the segment's start, reaching back into the wall by
                    // the wall anchoring length. middlePt lies bjTop short of the segment's end.
                    var start = slabLine.GetEndPoint(0) - slabLine.Direction * bjBind;
                    var middlePt = slabLine.GetEndPoint(1) - slabLine.Direction * bjTop;
                    // The horizontal leg length is the wall width minus the vertical binding plus
                    // the slab anchoring. Example: 0.656 ft (200 mm) - 0.164 ft (50 mm) + 1.312 ft
                    // (400 mm) = 1.804 ft.
                    var finishPt = middlePt + direction * (advancedWall.Wall.Width - vBinding + bjSlabAnchoring);
                    // start is stored as the shape's anchor point.
                    bindThisSide.Add(new ShapeHolder(new List<Curve> { Line.CreateBound(start, middlePt), Line.CreateBound(middlePt, finishPt) }, start));
                }
            }
        }

        /// <summary>
        /// For every pair, either adds two straight bars or bends both lines into the floor above:
        /// a real floor if one is found, or a notional one when settings allow. A second pass then
        /// adds the finish anchoring to every bent shape gathered in both lists, including shapes
        /// the lists already held before this call.
        /// </summary>
        private static void CreateCurvesForBendInPlateJoints(
            AdvancedWall advancedWall,
            bool createStraightBarsIfCantBend,
            double firstAnchoringInFt,
            double secondAnchoringInFt,
            double alongDisplacementInFt,
            double toCenterDisplacement,
            IEnumerable<VerticalLinePair> linePairs,
            List<Line> linesForStraightBars,
            List<BaseShapeHolder> curvesPointListsForCreationByLeft,
            List<BaseShapeHolder> curvesPointListsForCreationByRight,
            bool createStraightRebarsIfNoPlate)
        {
            var rd = advancedWall.ReinforcementData;
            var verticalEndCover = NumericExtensions.MmToFt(rd.VerticalEndCover);
            var bgVerticalJointBindToFloorTop = NumericExtensions.MmToFt(rd.BackgroundVerticalJointBindToFloorTop);
            // A tolerance of 0.01 ft, used below to treat displacements, gaps and dot products as
            // zero.
            var doubleToCheck = 0.01;
            var startAnchoring = firstAnchoringInFt;
            var finishAnchoring = secondAnchoringInFt;
            foreach (var linePair in linePairs)
            {
                var leftLine = linePair.FirstLine;
                var rightLine = linePair.SecondLine;
                // Pairs that cannot form joints get straight bars with the vertical end cover and
                // skip the floor lookup.
                if (!linePair.CanProcessedForJoints)
                {
                    AddLineWithElongation(linesForStraightBars, leftLine, false, verticalEndCover);
                    AddLineWithElongation(linesForStraightBars, rightLine, false, verticalEndCover);
                }
                else
                {
                    // A NaN alongDisplacementInFt turns off both shifts, including the shift
                    // toward the centre.
                    if (!double.IsNaN(alongDisplacementInFt))
                    {
                        var direction = advancedWall.LocationLine.Direction;
                        if (leftLine != null)
                        {
                            // toCenter is taken from the unshifted start toward the pair's middle
                            // point, before the line is replaced.
                            var toCenter = (linePair.MiddlePoint - leftLine.GetEndPoint(0)).Normalize();
                            leftLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(leftLine.GetEndPoint(0) + direction * alongDisplacementInFt, leftLine.GetEndPoint(1) + direction * alongDisplacementInFt);
                            // The shift toward the centre happens only when the value is a number
                            // beyond the tolerance, so 0 or 0.005 leaves the line where it is.
                            if (!double.IsNaN(toCenterDisplacement) && Math.Abs(toCenterDisplacement) > doubleToCheck)
                                leftLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(
                                    leftLine.GetEndPoint(0) + toCenter * toCenterDisplacement,
                                    leftLine.GetEndPoint(1) + toCenter * toCenterDisplacement);
                        }

                        if (rightLine != null)
                        {
                            var toCenter = (linePair.MiddlePoint - rightLine.GetEndPoint(0)).Normalize();
                            rightLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(rightLine.GetEndPoint(0) + direction * alongDisplacementInFt, rightLine.GetEndPoint(1) + direction * alongDisplacementInFt);
                            if (!double.IsNaN(toCenterDisplacement) && Math.Abs(toCenterDisplacement) > doubleToCheck)
                                rightLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(
                                    rightLine.GetEndPoint(0) + toCenter * toCenterDisplacement,
                                    rightLine.GetEndPoint(1) + toCenter * toCenterDisplacement);
                        }
                    }

                    // A 1000 ft vertical probe from the pair's middle point finds the floor above.
                    // This one lookup serves both lines of the pair.
                    var aboveFloor = advancedWall.GetAboveFloor(Line.CreateBound(linePair.MiddlePoint, linePair.MiddlePoint + XYZ.BasisZ * 1000));
                    var upperWallAboveCurrentLine = advancedWall.GetAboveWall(leftLine);
                    var upperWallAboveOtherLineInPair = advancedWall.GetAboveWall(rightLine);
                    if (aboveFloor == null)
                    {
                        // With NotCreateJoints nothing is bent. Straight bars are added only when
                        // createStraightRebarsIfNoPlate is set, and they use the pair's original,
                        // unshifted lines.
                        if (rd.BackgroundVerticalJointsNoPlateAction == BackgroundVerticalJointsNoPlateAction.NotCreateJoints)
                        {
                            if (createStraightRebarsIfNoPlate)
                            {
                                AddLineWithElongation(linesForStraightBars, linePair.FirstLine, false, verticalEndCover);
                                AddLineWithElongation(linesForStraightBars, linePair.SecondLine, false, verticalEndCover);
                            }
                        }
                        else
                        {
                            // With no floor and no wall above either line, both lines are bent as
                            // if a floor existed. A straight bar is the fallback only when
                            // createStraightBarsIfCantBend is set.
                            if (upperWallAboveCurrentLine == null && upperWallAboveOtherLineInPair == null)
                            {
                                var curve = GetCurvesForCreateBendInNotExistFloor(leftLine, advancedWall, 
                                    startAnchoring);
                                if (curve != null)
                                    curvesPointListsForCreationByRight.Add(curve);
                                else if (createStraightBarsIfCantBend)
                                    AddLineWithElongation(linesForStraightBars, leftLine, false, verticalEndCover);
                                curve = GetCurvesForCreateBendInNotExistFloor(rightLine, advancedWall, 
                                    startAnchoring);
                                if (curve != null)
                                    curvesPointListsForCreationByLeft.Add(curve);
                                else if (createStraightBarsIfCantBend)
                                    AddLineWithElongation(linesForStraightBars, rightLine, false, verticalEndCover);
                            }
                            else
                            {
                                // The threshold is the configured floor thickness minus the bind
                                // to the floor top. Example: 200 mm - 50 mm = 150 mm, so a line is
                                // bent only if the wall above starts more than 150 mm above the
                                // line's top end.
                                var floorBaseThickness = NumericExtensions.MmToFt(rd.BackgroundVerticalJointsFloorThickness) - bgVerticalJointBindToFloorTop;
                                var intersectionLine = upperWallAboveCurrentLine?.GetFirstInnerIntersectSegment(leftLine, 1000);
                                // When no wall stands above this line, intersectionLine is null
                                // and the line drops to the straight fallback.
                                if (intersectionLine != null && leftLine != null && leftLine.GetEndPoint(1).DistanceTo(intersectionLine.GetEndPoint(0)) > floorBaseThickness)
                                {
                                    var curve = GetCurvesForCreateBendInNotExistFloor(leftLine, advancedWall,
                                        startAnchoring);
                                    if (curve != null)
                                        curvesPointListsForCreationByRight.Add(curve);
                                    else if (createStraightBarsIfCantBend)
                                        AddLineWithElongation(linesForStraightBars, leftLine, false, verticalEndCover);
                                }
                                else if (createStraightBarsIfCantBend)
                                {
                                    AddLineWithElongation(linesForStraightBars, leftLine, false, verticalEndCover);
                                }

                                // The right line gets the same test; its bent shape goes to the
                                // left list.
                                intersectionLine = upperWallAboveOtherLineInPair?.GetFirstInnerIntersectSegment(rightLine, 1000);
                                if (intersectionLine != null && rightLine != null && rightLine.GetEndPoint(1).DistanceTo(intersectionLine.GetEndPoint(0)) > floorBaseThickness)
                                {
                                    var curve = GetCurvesForCreateBendInNotExistFloor(rightLine, advancedWall,
                                        startAnchoring);
                                    if (curve != null)
                                        curvesPointListsForCreationByLeft.Add(curve);
                                    else if (createStraightBarsIfCantBend)
                                        AddLineWithElongation(linesForStraightBars, rightLine, false, verticalEndCover);
                                }
                                else if (createStraightBarsIfCantBend)
                                {
                                    AddLineWithElongation(linesForStraightBars, rightLine, false, verticalEndCover);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A real floor exists, so both lines are bent into it using its thickness
                        // converted from mm.
                        var curve = GetCurvesForCreateBendInExistFloor(
                            leftLine, advancedWall, aboveFloor,
                            NumericExtensions.MmToFt(aboveFloor.Thickness), startAnchoring);
                        if (curve != null)
                            curvesPointListsForCreationByRight.Add(curve);
                        else if (createStraightBarsIfCantBend)
                            AddLineWithElongation(linesForStraightBars, leftLine, false, verticalEndCover);
                        curve = GetCurvesForCreateBendInExistFloor(
                            rightLine, advancedWall, aboveFloor,
                            NumericExtensions.MmToFt(aboveFloor.Thickness), startAnchoring);
                        if (curve != null)
                            curvesPointListsForCreationByLeft.Add(curve);
                        else if (createStraightBarsIfCantBend)
                            AddLineWithElongation(linesForStraightBars, rightLine, false, verticalEndCover);
                    }
                }
            }

            // Runs only for a non-zero finishAnchoring. A shape is reshaped when its last and
            // first segments are lines, the last end is apart from the first start, and the two
            // segments are perpendicular (dot product below 0.01).
            if (!double.IsNaN(finishAnchoring) && Math.Abs(finishAnchoring) > doubleToCheck)
            {
                foreach (var curvePointsList in curvesPointListsForCreationByLeft)
                {
                    // Curves that are not lines give null and the shape is left unchanged.
                    var endLine = curvePointsList.Shape.Last() as Line;
                    var startLine = curvePointsList.Shape.First() as Line;
                    if (endLine != null && startLine != null &&
                        endLine.GetEndPoint(1).DistanceTo(startLine.GetEndPoint(0)) > doubleToCheck &&
                        Math.Abs(endLine.Direction.DotProduct(startLine.Direction)) < doubleToCheck) // Bind in normal to start
                    {
                        // newEnd extends endLine's end by finishAnchoring toward startLine's
                        // start. Example: a 0.5 ft anchoring puts newEnd 0.5 ft from that end, on
                        // the way to the start.
                        var newEnd = endLine.GetEndPoint(1) +
                                  Line.CreateBound(endLine.GetEndPoint(1), startLine.GetEndPoint(0)).Direction * finishAnchoring;
                        var lineVector = newEnd - endLine.GetEndPoint(0);
                        var plane = Plane.CreateByNormalAndOrigin(lineVector, newEnd);
                        // line2Start lies finishAnchoring back from startLine's end, along
                        // startLine.
                        var line2Start = startLine.GetEndPoint(1) - startLine.Direction * finishAnchoring;
                        // The reshape happens only when IsPointPerpendicularTo accepts both points
                        // against the plane through newEnd whose normal runs from endLine's start
                        // to newEnd.
                        if (plane.IsPointPerpendicularTo(line2Start) && plane.IsPointPerpendicularTo(newEnd))
                        {
                            // The new shape is endLine, the step toward the start, a connector to
                            // line2Start, and the rest of startLine. The part of startLine before
                            // line2Start is dropped.
                            curvePointsList.Shape = 
                                new List<Curve>
                                {
                                    endLine,
                                    Line.CreateBound(endLine.GetEndPoint(1), newEnd),
                                    Line.CreateBound(newEnd, line2Start),
                                    Line.CreateBound(line2Start, startLine.GetEndPoint(1))
                                };
                            // The anchor point becomes startLine's original start.
                            curvePointsList.SamePoint = startLine.GetEndPoint(0);
                        }
                    }
                }

                // Same reshape for the right list.
                foreach (var curvePointsList in curvesPointListsForCreationByRight)
                {
                    var endLine = curvePointsList.Shape.Last() as Line;
                    var startLine = curvePointsList.Shape.First() as Line;
                    if (endLine != null && startLine != null &&
                        endLine.GetEndPoint(1).DistanceTo(startLine.GetEndPoint(0)) > doubleToCheck &&
                        Math.Abs(endLine.Direction.DotProduct(startLine.Direction)) < doubleToCheck) // Bind in normal to start
                    {
                        var newEnd = endLine.GetEndPoint(1) +
                                     Line.CreateBound(endLine.GetEndPoint(1), startLine.GetEndPoint(0)).Direction * finishAnchoring;
                        var lineVector = newEnd - endLine.GetEndPoint(0);
                        var plane = Plane.CreateByNormalAndOrigin(lineVector, newEnd);
                        var line2Start = startLine.GetEndPoint(1) - startLine.Direction * finishAnchoring;
                        if (plane.IsPointPerpendicularTo(line2Start) && plane.IsPointPerpendicularTo(newEnd))
                        {
                            curvePointsList.Shape =
                                new List<Curve>
                                {
                                    endLine,
                                    Line.CreateBound(endLine.GetEndPoint(1), newEnd),
                                    Line.CreateBound(newEnd, line2Start),
                                    Line.CreateBound(line2Start, startLine.GetEndPoint(1))
                                };
                            curvePointsList.SamePoint = startLine.GetEndPoint(0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Getting bottom point of intersection solid and line
        /// </summary>
        /// <param name="checkedLine">Checked line</param>
        /// <param name="solid">Solid</param>
        /// <param name="coverInMm">Vertical cover for return point</param>
        private static XYZ GetBottomPointBySolid(Line checkedLine, Solid solid, int coverInMm)
        {
            // Only the parts of the line inside the solid are returned.
            var intersectionLine = solid.IntersectWithCurve(checkedLine, new SolidCurveIntersectionOptions
            { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside });
            // Segments are sorted by ascending start Z and LastOrDefault takes the one whose start
            // is highest. The result is null when nothing intersects or when that segment is not a
            // Line.
            var bottomLine = intersectionLine.OrderBy(c => c.GetEndPoint(0).Z).LastOrDefault() as Line;
            // If nothing was found, or the segment starts within 0.01 ft of the checked line's
            // start, that start is returned unchanged.
            if (bottomLine != null && checkedLine.GetEndPoint(0).DistanceTo(bottomLine.GetEndPoint(0)) > 0.01)
            {
                // Otherwise the segment's start is moved along the segment by the cover converted
                // from mm. Example: 30 mm moves it about 0.098 ft.
                var ptEnd = bottomLine.GetEndPoint(0);
                return ptEnd + 
                       (bottomLine.GetEndPoint(1) - bottomLine.GetEndPoint(0)).Normalize() * 
                       NumericExtensions.MmToFt(coverInMm);
            }
            return checkedLine.GetEndPoint(0);
        }

        /// <summary>
        /// Adds one downward-opening U bar per pair, placed over the pair at the top of the wall,
        /// and adds it only to the left list.
        /// </summary>
        private static void CreateCurvesForUShapedJoints(
            AdvancedWall advancedWall,
            IEnumerable<VerticalLinePair> linePairs,
            List<BaseShapeHolder> curvesPointListsForCreationByLeft)
        {
            var rd = advancedWall.ReinforcementData;
            var bgVerticalJointBindToFloorTop = NumericExtensions.MmToFt(rd.BackgroundVerticalJointBindToFloorTop);
            var ushapedWidth = NumericExtensions.MmToFt(rd.BackgroundVerticalSingleUShapedBarsLength);
            // The sum of the two bar radii is the centre-to-centre offset that places the U bar
            // right beside the vertical bar.
            var verticalBarHalfDia = rd.VerticalRebarBarType.ModelDiameterFt / 2 + rd.BackgroundVerticalSingleUShapedBarsRebarBarType.ModelDiameterFt / 2;
            var ushapedBarType = rd.BackgroundVerticalSingleUShapedBarsRebarBarType.GetRebarBarType(RebarNamedShape.UShaped, true);
            var verticalEndCover = rd.VerticalEndCover;
            foreach (var linePair in linePairs)
            {
                // A pair whose width is NaN is skipped.
                var uWidth = linePair.GetWidth();
                if (double.IsNaN(uWidth)) continue;
                var middleVertical = Line.CreateBound(linePair.MiddlePoint, linePair.MiddlePoint + XYZ.BasisZ * 1000);
                var aboveFloor = advancedWall.GetAboveFloor(middleVertical);
                double floorThicknessToCheck;
                // Without a real floor, the configured thickness is used only under
                // ConsiderFloorConventionallyExistent; otherwise the pair is skipped.
                if (aboveFloor == null)
                {
                    if (rd.BackgroundVerticalJointsNoPlateAction ==
                        BackgroundVerticalJointsNoPlateAction.ConsiderFloorConventionallyExistent)
                        floorThicknessToCheck = NumericExtensions.MmToFt(rd.BackgroundVerticalJointsFloorThickness);
                    else continue;
                }
                else
                {
                    floorThicknessToCheck = NumericExtensions.MmToFt(aboveFloor.Thickness);
                }

                XYZ uPoint = null;
                // The first wall top face that the middle vertical crosses gives the base point;
                // the pair is skipped if no face is crossed.
                foreach (PlanarFace face in advancedWall.Geometry.TopFaces)
                {
                    if (face.Intersect(middleVertical, out IntersectionResultArray results) == SetComparisonResult.Overlap
                        && results != null && results.Size > 0)
                    {
                        uPoint = results[0].XYZPoint;
                        break;
                    }
                }

                if (uPoint == null) continue;
                uPoint += advancedWall.LocationLine.Direction * verticalBarHalfDia;
                // The point is raised by the floor thickness minus the bind to the floor top.
                // Example: 200 mm - 50 mm puts it 150 mm above the wall top.
                uPoint += middleVertical.Direction * (floorThicknessToCheck - bgVerticalJointBindToFloorTop);

                // The bar is built downward from uPoint, spanning the pair width; if the creator
                // returns null, nothing is added.
                var ushapedRebar = ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                    uPoint, 
                    middleVertical.Direction.Negate(), 
                    advancedWall, 
                    ushapedBarType, 
                    uWidth, 
                    ushapedWidth, 
                    verticalEndCover);
                if (ushapedRebar != null)
                {
                    curvesPointListsForCreationByLeft.Add(new ShapeHolder(ushapedRebar, uPoint));
                }
            }
        }

        /// <summary>
        /// Chooses the joint for one vertical line: a straight bar into the wall above, a bend into
        /// a real or notional floor, or a bend based on the difference in wall widths, which goes
        /// into the separate bent-bar list.
        /// </summary>
        private static void CalculateBackgroundVerticalStraightJoint(
            List<Line> linesForCreating,
            List<BaseShapeHolder> curvesPointListsForCreation,
            List<BaseShapeHolder> curvesPointListsForCreationBendedRebars,
            Line verticalLine,
            AdvancedWall advancedWall,
            SimpleAdvancedWall upperWallAboveCurrentLine,
            SimpleAdvancedWall upperWallAboveOtherLineInPair,
            SimpleAdvancedWall upperMiddleWall,
            AdvancedFloor upperFloor,
            double straightAnchoringInFt, 
            double inPlateAnchoring)
        {
            if (verticalLine == null) return;
            var wallREData = advancedWall.ReinforcementData;
            var verticalEndCover = NumericExtensions.MmToFt(wallREData.VerticalEndCover);
            var floorBaseThickness = NumericExtensions.MmToFt(wallREData.BackgroundVerticalJointsFloorThickness);
            // The wall above this line is cut by the line, searching up to straightAnchoringInFt.
            var intersectionLine = upperWallAboveCurrentLine?.GetFirstInnerIntersectSegment(verticalLine, straightAnchoringInFt);
            if (intersectionLine != null) // If upper wall exists
            {
                // difference is the gap between the line's top end and where the wall above
                // begins.
                var difference = intersectionLine.GetEndPoint(0).DistanceTo(verticalLine.GetEndPoint(1));
                // A real floor's full thickness is subtracted; a notional floor's thickness is
                // subtracted only if that does not make the gap negative.
                if (upperFloor != null)
                {
                    // Если есть плита, то нужно посчитать также толщину бетона в панели, таким образом допуск > floorBaseThickness
                    difference -= NumericExtensions.MmToFt(upperFloor.Thickness);
                }
                else if (wallREData.BackgroundVerticalJointsNoPlateAction ==
                    BackgroundVerticalJointsNoPlateAction.ConsiderFloorConventionallyExistent)
                {
                    if (difference - floorBaseThickness >= 0)
                    {
                        difference -= floorBaseThickness;
                    }
                }

                // Example: the line top is at 10.0 ft, the wall above starts at 10.656 ft, and the
                // floor is 200 mm (0.656 ft); the gap becomes 0, so this branch runs.
                if (Math.Abs(difference) < 0.01) // Если между линиями нет отверстий и есть зоны непересечений (зоны работы)
                {
                    // The overlap with the wall above counts as short when it is at most 400 mm or
                    // at most twice that wall's width.
                    if (intersectionLine.Length <= NumericExtensions.MmToFt(400) ||
                        intersectionLine.Length <= upperWallAboveCurrentLine.Wall.Width * 2)
                    {
                        if (wallREData.BackgroundVerticalJointsExcludeUnderOpeningsByCondition)
                        {
                            if (wallREData.BackgroundVerticalJointsIfOpeningAction ==
                                BackgroundVerticalJointsIfOpeningAction.BendInFloorIfExist)
                            {
                                // With BendInFloorIfExist the line is bent into the real floor, or
                                // into a notional floor of the configured thickness. If no curve
                                // results, it becomes a straight bar with end cover.
                                var curve = upperFloor != null
                                    ? GetCurvesForCreateBendInExistFloor(
                                        verticalLine, advancedWall, upperFloor,
                                        NumericExtensions.MmToFt(upperFloor.Thickness), inPlateAnchoring)
                                    : GetCurvesForCreateBendInExistFloor(
                                        verticalLine, advancedWall, null, floorBaseThickness, inPlateAnchoring);
                                if (curve != null)
                                    curvesPointListsForCreation.Add(curve);
                                else
                                    AddLineWithElongation(linesForCreating, verticalLine, false, verticalEndCover);
                            }
                            else
                            {
                                AddLineWithElongation(linesForCreating, verticalLine, false, verticalEndCover);
                            }
                        }
                        else
                        {
                            // Otherwise the bar runs straight from the line's start to the top of
                            // the overlap, with zero cover.
                            AddLineWithElongation(linesForCreating,
                                Line.CreateBound(verticalLine.GetEndPoint(0), intersectionLine.GetEndPoint(1)), false, 0);
                        }
                    }
                    else
                    {
                        // For a long overlap, the bar is elongated by the anchoring length when
                        // the overlap can hold it; otherwise it is cut at the overlap's top.
                        if (intersectionLine.Length > straightAnchoringInFt)
                        {
                            AddLineWithElongation(linesForCreating, verticalLine, true, straightAnchoringInFt);
                        }
                        else
                        {
                            AddLineWithElongation(linesForCreating,
                                Line.CreateBound(verticalLine.GetEndPoint(0), intersectionLine.GetEndPoint(1)), false, 0);
                        }
                    }
                }
                else
                {
                    // Если между линиями есть отверстия и зоны непересечний (зоны работы)
                    if (wallREData.BackgroundVerticalJointsIfOpeningAction ==
                        BackgroundVerticalJointsIfOpeningAction.BendInFloorIfExist)
                    {
                        // A gap remains between the line and the wall above, so the same
                        // bend-or-straight choice applies.
                        var curve = upperFloor != null
                            ? GetCurvesForCreateBendInExistFloor(
                                verticalLine, advancedWall, upperFloor,
                                NumericExtensions.MmToFt(upperFloor.Thickness), inPlateAnchoring)
                            : GetCurvesForCreateBendInExistFloor(
                                verticalLine, advancedWall, null, floorBaseThickness, inPlateAnchoring);
                        if (curve != null)
                            curvesPointListsForCreation.Add(curve);
                        else
                            AddLineWithElongation(linesForCreating, verticalLine, false, verticalEndCover);
                    }
                    else
                    {
                        AddLineWithElongation(linesForCreating, verticalLine, false, verticalEndCover);
                    }
                }
            }
            else
            {
                // No wall above this line was intersected. If one and the same wall stands above
                // both lines of the pair, the bend-or-straight choice applies.
                if (upperWallAboveCurrentLine != null && upperWallAboveOtherLineInPair != null &&
                    upperWallAboveCurrentLine.Wall.Id == upperWallAboveOtherLineInPair.Wall.Id) // If wall above two lines without plate
                {
                    if (wallREData.BackgroundVerticalJointsIfOpeningAction ==
                        BackgroundVerticalJointsIfOpeningAction.BendInFloorIfExist)
                    {
                        var curve = upperFloor != null
                            ? GetCurvesForCreateBendInExistFloor(
                                verticalLine, advancedWall, upperFloor,
                                NumericExtensions.MmToFt(upperFloor.Thickness), inPlateAnchoring)
                            : GetCurvesForCreateBendInExistFloor(
                                verticalLine, advancedWall, null, floorBaseThickness, inPlateAnchoring);
                        if (curve != null)
                            curvesPointListsForCreation.Add(curve);
                        else
                            AddLineWithElongation(linesForCreating, verticalLine, false, verticalEndCover);
                    }
                    else
                    {
                        AddLineWithElongation(linesForCreating, verticalLine, false, verticalEndCover);
                    }
                }
                else // If upper floor not exist and not same walls above lines
                {
                    // When a floor exists and there is a wall above the other line, or a middle
                    // wall at least 100 mm thick, a bent bar based on the width difference is
                    // tried; if that fails, a straight bar is used.
                    if (upperWallAboveOtherLineInPair != null && upperFloor != null)
                    {
                        // Создаём анкеровку в плиту в зависимости от разницы половин толщин стен
                        if(!TryToCreateBendedRebarByWallWidthDifference(
                               curvesPointListsForCreationBendedRebars, 
                               verticalLine, upperFloor, upperWallAboveOtherLineInPair,
                               wallREData, straightAnchoringInFt, verticalEndCover))
                            AddLineWithElongation(linesForCreating, verticalLine, false, verticalEndCover);
                    }
                    else if (upperMiddleWall != null && upperFloor != null && 
                             upperMiddleWall.Wall.Width.FtToMm() >= 100)
                    {
                        // Создаём анкеровку в плиту в зависимости от разницы половин толщин стен
                        if (!TryToCreateBendedRebarByWallWidthDifference(
                                curvesPointListsForCreationBendedRebars,
                                verticalLine, upperFloor, upperMiddleWall,
                                wallREData, straightAnchoringInFt, verticalEndCover))
                            AddLineWithElongation(linesForCreating, verticalLine, false, verticalEndCover);
                    }
                    else
                    {
                        // There is nothing to anchor into, so the line is elongated by the
                        // straight anchoring length.
                        AddLineWithElongation(linesForCreating, verticalLine, true, straightAnchoringInFt);
                    }
                }
            }
        }
    }
}
