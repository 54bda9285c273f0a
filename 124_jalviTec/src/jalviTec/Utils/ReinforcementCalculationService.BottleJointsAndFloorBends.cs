/*
 * Builds the sketch geometry for wall vertical bars at the wall top, where they must join the
 * storey above. The result is a straight bar, a bar bent sideways into the floor, or a
 * three-segment cranked bar whose upper part is shifted sideways and runs up past the floor.
 * CalculateBackgroundVerticalBottleJoints makes the decision. It measures the gap between the bar
 * top and the upper wall, reads the wall's ReinforcementData options, and then appends either a
 * shortened Line to linesForCreating or a ShapeHolder to one of the caller's shape lists.
 * Bent-into-floor shapes come from GetCurvesForCreateBendInExistFloor, which chooses a wall side
 * and delegates to CurvesForCreateBendInExistFloor. Millimetre settings are converted with MmToFt
 * to Revit's internal feet before any point arithmetic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Utils;
using jalviTec.Enums;
using jalviTec.Models;
using jalviTec.Models.ReinforcementAdvancedData;
using Reinforcement.Common.Models.ShapeHolders;
using Reinforcement.Common.Utils;
using ModPlusAPI.Windows;

namespace jalviTec.Utils
{
    public static partial class ReinforcementCalculationService
    {
        #region Background vertical bottle joints

        /// <summary>
        /// Builds a three-curve bar that leaves the top of verticalLine, slopes sideways across the
        /// face of upperWallToBendIn and rises inside that wall. On success it appends the shape
        /// and returns true. It returns false when the upper wall is not found on either probe, and
        /// also when an exception is shown in the exception box.
        /// </summary>
        private static bool TryToCreateBendedRebarByWallWidthDifference(
            List<BaseShapeHolder> curvesPointListsForCreationBendedRebars, 
            Line verticalLine, 
            AdvancedFloor upperFloor, 
            SimpleAdvancedWall upperWallToBendIn, 
            WallReinforcementData rd, 
            double straightAnchoringInFt, 
            double endsCoverInFt)
        {
            try
            {
                // Example, with the bar top at relative Z 0, a 200 mm floor and 800 mm straight
                // anchoring: the first probe sits at 250 mm, the second leg runs from 190 mm to
                // 800 mm, and the first leg ends at 10 mm.
                var floorThicknessInFt = upperFloor.Thickness.MmToFt();
                // This probe point lies 50 mm above the floor top, so the horizontal probe crosses
                // the upper wall's body rather than the floor.
                var firstBendedLineOuterSidePoint =
                    verticalLine.GetEndPoint(1) 
                    + XYZ.BasisZ * (floorThicknessInFt + NumericExtensions.MmToFt(50));

                // The line reaches 1000 ft each way along the upper wall's orientation, so it
                // spans the whole wall thickness; the next call clips it to the wall interior.
                var firstBendedFictiveLine = 
                    Line.CreateBound(
                        firstBendedLineOuterSidePoint - upperWallToBendIn.Wall.Orientation * 1000,
                        firstBendedLineOuterSidePoint + upperWallToBendIn.Wall.Orientation * 1000);

                firstBendedFictiveLine = upperWallToBendIn.GetFirstInnerIntersectSegment(firstBendedFictiveLine);

                if (firstBendedFictiveLine != null)
                {
                    var fictivePoint1 = firstBendedFictiveLine.GetEndPoint(0);
                    var fictivePoint2 = firstBendedFictiveLine.GetEndPoint(1);

                    // The clipped endpoint nearer to the probe point is the upper wall face
                    // closest to the bar, and the bar must move sideways to reach it.
                    var pointOnInnerSide =
                        fictivePoint1.DistanceTo(firstBendedLineOuterSidePoint) < fictivePoint2.DistanceTo(firstBendedLineOuterSidePoint) 
                        ? fictivePoint1 
                        : fictivePoint2;

                    var distanceToPointOnInnerSize = pointOnInnerSide.DistanceTo(firstBendedLineOuterSidePoint);

                    var directionByInnerSize = (pointOnInnerSide - firstBendedLineOuterSidePoint).Normalize();

                    // The second leg starts 10 mm below the floor top, so the sloped connection
                    // finishes inside the floor depth.
                    var secondBendedLineOuterSidePoint =
                        verticalLine.GetEndPoint(1)
                        + XYZ.BasisZ * (floorThicknessInFt - NumericExtensions.MmToFt(10));

                    // The shift equals the distance to the near face plus VerticalBinding, which
                    // places the second leg that far inside the upper wall.
                    var secondBendedFictiveLinePoint1 =
                        secondBendedLineOuterSidePoint +
                        directionByInnerSize * (distanceToPointOnInnerSize + (rd.VerticalBinding.MmToFt()));

                    // The height here works out so that the leg ends exactly straightAnchoringInFt
                    // above the original bar top: (floor − 10 mm) + (10 mm + anchoring − floor).
                    var secondBendedFictiveLinePoint2 = secondBendedFictiveLinePoint1 
                                                       + XYZ.BasisZ
                                                       * (NumericExtensions.MmToFt(10) + straightAnchoringInFt - floorThicknessInFt);

                    var secondBendedFictiveLine =
                        Line.CreateBound(secondBendedFictiveLinePoint1, secondBendedFictiveLinePoint2);

                    var secondInnerIntersectSegment = upperWallToBendIn.GetFirstInnerIntersectSegment(secondBendedFictiveLine);

                    // The shape is accepted only when the wall's interior segment starts on the
                    // fictive leg itself, so the leg actually enters the upper wall.
                    if (secondInnerIntersectSegment != null
                        && secondBendedFictiveLine.IsPointBelongs(secondInnerIntersectSegment.GetEndPoint(0)))
                    {
                        // When the upper wall ends below the planned leg end, the leg is cut back
                        // to the wall end minus endsCoverInFt so it keeps end cover.
                        if (secondInnerIntersectSegment.GetEndPoint(1).Z < secondBendedFictiveLine.GetEndPoint(1).Z)
                        {
                            secondBendedFictiveLine =
                                Line.CreateBound(
                                    secondBendedFictiveLine.GetEndPoint(0),
                                    secondInnerIntersectSegment.GetEndPoint(1) - XYZ.BasisZ * endsCoverInFt);
                        }

                        // The original bar is raised by 10 mm. With the 190 mm start of the second
                        // leg in the example above, the connection rises 180 mm while it moves
                        // sideways.
                        var firstBendedResultLine =
                            Line.CreateBound(
                                verticalLine.GetEndPoint(0),
                                verticalLine.GetEndPoint(1) + XYZ.BasisZ * NumericExtensions.MmToFt(10));

                        var connectionLine = Line.CreateBound(
                            firstBendedResultLine.GetEndPoint(1),
                            secondBendedFictiveLine.GetEndPoint(0));

                        curvesPointListsForCreationBendedRebars.Add(
                            new ShapeHolder(
                                new List<Curve>
                                {
                                    firstBendedResultLine,
                                    connectionLine,
                                    secondBendedFictiveLine
                                },
                                firstBendedResultLine.GetEndPoint(0)));

                        return true;
                    }
                }

                return false;
            }
            catch (Exception exception)
            {
                // A geometry failure is reported to the user and treated as "not created", so
                // callers can fall back to another shape.
                exception.ShowInExceptionBox();
                return false;
            }
        }
        
        /// <summary>
        /// Calculate background vertical bottle joints
        /// </summary>
        /// <param name="linesForCreating"></param>
        /// <param name="curvesPointListsForCreation"></param>
        /// <param name="curvesPointListsForCreationBendedRebars"></param>
        /// <param name="verticalLine"></param>
        /// <param name="advancedWall"></param>
        /// <param name="upperWallAboveCurrentLine"></param>
        /// <param name="upperFloor"></param>
        /// <param name="modelRebarDiameter"></param>
        private static void CalculateBackgroundVerticalBottleJoints(
            List<Line> linesForCreating,
            List<BaseShapeHolder> curvesPointListsForCreation,
            List<BaseShapeHolder> curvesPointListsForCreationBendedRebars,
            Line verticalLine,
            AdvancedWall advancedWall, 
            SimpleAdvancedWall upperWallAboveCurrentLine,
            AdvancedFloor upperFloor, 
            double modelRebarDiameter)
        {
            if (verticalLine == null)
                return;

            var rd = advancedWall.ReinforcementData;

            var verticalEndCoverInFt = rd.VerticalEndCover.MmToFt();

            var minimalAnchoring = rd.BackgroundVerticalJointsFirstAnchoring.MmToFt();

            var considerFloorThickness = rd.BackgroundVerticalJointsFloorThickness.MmToFt();

            // A null upper wall, or a line that does not meet it, leaves innerSegment null, and
            // the else branch at the end then builds a cranked bar.
            var innerSegment = upperWallAboveCurrentLine?.GetFirstInnerIntersectSegment(verticalLine, 1000);

            if (innerSegment != null)
            {
                // This distance runs from the bar top to the point where the upper wall begins
                // along the bar line.
                var distanceToUpperWall = innerSegment.GetEndPoint(0).DistanceTo(verticalLine.GetEndPoint(1));

                if (upperFloor != null)
                {
                    // With a real floor, its thickness is removed, so the remainder is the gap
                    // between the floor top and the upper wall's start.
                    distanceToUpperWall -= upperFloor.Thickness.MmToFt();
                }
                else if (rd.BackgroundVerticalJointsNoPlateAction == BackgroundVerticalJointsNoPlateAction.ConsiderFloorConventionallyExistent)
                {
                    // The conventional floor thickness is subtracted only if the result stays
                    // non-negative, so a short gap is never turned into a negative one.
                    if (distanceToUpperWall - considerFloorThickness >= 0)
                        distanceToUpperWall -= considerFloorThickness;
                }

                // A remainder under 0.01 ft (about 3 mm) means the upper wall sits directly on the
                // floor above this bar.
                if (Math.Abs(distanceToUpperWall) < 0.01)
                {
                    // A short overlap with the upper wall (at most 400 mm, or at most twice its
                    // width) is handled by the opening-related options. Longer overlaps always get
                    // the cranked bar.
                    if (innerSegment.Length <= NumericExtensions.MmToFt(400)
                        || innerSegment.Length
                        <= (upperWallAboveCurrentLine.Wall.Width * 2))
                    {
                        // If openings are excluded by condition, the bar is either bent into the
                        // floor or cut short by the vertical end cover. It never gets the cranked
                        // form.
                        if (rd.BackgroundVerticalJointsExcludeUnderOpeningsByCondition)
                        {
                            if (rd.BackgroundVerticalJointsIfOpeningAction == BackgroundVerticalJointsIfOpeningAction.BendInFloorIfExist)
                            {
                                // An existing floor supplies its own thickness. Without a floor,
                                // the configured conventional thickness stands in and no solid is
                                // clipped against.
                                var bendShape =
                                    upperFloor != null
                                        ? GetCurvesForCreateBendInExistFloor(
                                            verticalLine,
                                            advancedWall,
                                            upperFloor,
                                            upperFloor.Thickness.MmToFt(),
                                            minimalAnchoring)
                                        : GetCurvesForCreateBendInExistFloor(
                                            verticalLine, 
                                            advancedWall, 
                                            null,
                                            considerFloorThickness, 
                                            minimalAnchoring);

                                // If no side can take the bend, the bar falls back to a straight
                                // line cut down by the vertical end cover.
                                if (bendShape != null)
                                    curvesPointListsForCreation.Add(bendShape);
                                else
                                    linesForCreating.AddLineWithElongation(verticalLine, false, verticalEndCoverInFt);
                            }
                            else
                            {
                                linesForCreating.AddLineWithElongation(verticalLine, false, verticalEndCoverInFt);
                            }
                        }
                        else
                        {
                            CalculateBackgroundVerticalBottleJointsSecondPart();
                        }
                    }
                    else
                    {
                        CalculateBackgroundVerticalBottleJointsSecondPart();
                    }
                }
                else
                {
                    // A gap between the floor and the upper wall means no direct continuation.
                    // Only NotCreateJoints and BendInFloorIfExist add anything here; any other
                    // action value adds nothing for this bar.
                    if (rd.BackgroundVerticalJointsIfOpeningAction == BackgroundVerticalJointsIfOpeningAction.NotCreateJoints)
                    {
                        linesForCreating.AddLineWithElongation(verticalLine, false, verticalEndCoverInFt);
                    }
                    else if (rd.BackgroundVerticalJointsIfOpeningAction == BackgroundVerticalJointsIfOpeningAction.BendInFloorIfExist)
                    {
                        var bendShape =
                            upperFloor != null
                                ? GetCurvesForCreateBendInExistFloor(
                                    verticalLine,
                                    advancedWall,
                                    upperFloor,
                                    upperFloor.Thickness.MmToFt(),
                                    minimalAnchoring)
                                : GetCurvesForCreateBendInExistFloor(
                                    verticalLine, 
                                    advancedWall, 
                                    null,
                                    considerFloorThickness, 
                                    minimalAnchoring);

                        if (bendShape != null)
                            curvesPointListsForCreation.Add(bendShape);
                        else
                            linesForCreating.AddLineWithElongation(verticalLine, false, verticalEndCoverInFt);
                    }
                }
            }
            else
            {
                CalculateBackgroundVerticalBottleJointsSecondPart();
            }

            // The local function captures rd, upperFloor, verticalLine and the other arguments of
            // the outer method. Its geometry matches CreateBendedRebar, except that the floor
            // thickness is chosen here.
            void CalculateBackgroundVerticalBottleJointsSecondPart()
            {
                try
                {
                    // The thickness is the real floor's, or the conventional one when that option
                    // is set, otherwise zero, so the crank then starts right at the wall top.
                    var floorThickness = upperFloor != null
                        ? upperFloor.Thickness.MmToFt()
                        : rd.BackgroundVerticalJointsNoPlateAction == BackgroundVerticalJointsNoPlateAction.ConsiderFloorConventionallyExistent
                            ? considerFloorThickness
                            : 0.0;

                    var straightAnchoringInFt = rd.BackgroundVerticalJointsFirstAnchoring.MmToFt();

                    var offsetFromWallTopInFt =
                        rd.BackgroundVerticalBottleJointsOffsetFromWallTop.MmToFt();

                    var offsetFromFloorTopInFt = rd.BackgroundVerticalBottleJointsOffsetFromFloorTop.MmToFt();

                    var bendHeightInFt = rd.BackgroundVerticalBottleJointsBendHeight.MmToFt();

                    var useDiameterAsBendH = rd.BackgroundVerticalBottleJointsUseDiameterAsBendHeight;

                    var l1 = verticalLine.GetEndPoint(0);
                    var l2 = verticalLine.GetEndPoint(1);

                    var wallOutlineCurves = advancedWall.LocationPlane;

                    // The top point is projected onto the wall's LocationPlane. The vector from
                    // the bar top to that projection gives the sideways direction of the crank.
                    var outLinePoint = wallOutlineCurves.ProjectOnto(l2);

                    var directionOutLine = (outLinePoint - l2).Normalize();

                    // The sideways offset is either the model bar diameter or the configured bend
                    // height.
                    var p2new = useDiameterAsBendH
                        ? l2 + directionOutLine * modelRebarDiameter
                        : l2 + directionOutLine * bendHeightInFt;

                    // Example, with the top at relative Z 0, a 300 mm wall-top offset, a 200 mm
                    // floor, a 100 mm floor-top offset and 600 mm anchoring: the bend starts at
                    // −300 mm, the shifted bar reaches 300 mm, and it ends at 800 mm.
                    var topBendPoint = l2 - verticalLine.Direction * offsetFromWallTopInFt;
                    var bindPoint = p2new + verticalLine.Direction * (floorThickness + offsetFromFloorTopInFt);
                    var shrankPoint = p2new + verticalLine.Direction * (floorThickness + straightAnchoringInFt);

                    // The shape origin is the bar's start point. The curves are straight up to
                    // topBendPoint, sloped to bindPoint, then straight to shrankPoint.
                    curvesPointListsForCreationBendedRebars
                        .Add(
                            new ShapeHolder(
                                new List<Curve>
                                {
                                    Line.CreateBound(l1, topBendPoint),
                                    Line.CreateBound(topBendPoint, bindPoint),
                                    Line.CreateBound(bindPoint, shrankPoint)
                                },
                                verticalLine.GetEndPoint(0)));
                }
                catch (Exception exception)
                {
                    exception.ShowInExceptionBox();
                }
            }

        }

        /// <summary>
        /// Create bended rebars
        /// </summary>
        /// <param name="curvesPointListsForCreationBendedRebars"></param>
        /// <param name="verticalLine"></param>
        /// <param name="floorThickness"></param>
        /// <param name="advancedWall"></param>
        /// <param name="modelRebarDiameter"></param>
        private static void CreateBendedRebar(
            List<BaseShapeHolder> curvesPointListsForCreationBendedRebars,
            Line verticalLine,
            double floorThickness,
            AdvancedWall advancedWall,
            double modelRebarDiameter)
        {
            // This method produces the same cranked geometry as the local function in
            // CalculateBackgroundVerticalBottleJoints, but the floor thickness comes from the
            // caller.
            try
            {
                var reinforcementData = advancedWall.ReinforcementData;

                var straightAnchoringInFt = reinforcementData.BackgroundVerticalJointsFirstAnchoring.MmToFt();

                var offsetFromWallTopInFt =
                    reinforcementData.BackgroundVerticalBottleJointsOffsetFromWallTop.MmToFt();

                var offsetFromFloorTopInFt =
                    reinforcementData.BackgroundVerticalBottleJointsOffsetFromFloorTop.MmToFt();

                var bendHeightInFt = reinforcementData.BackgroundVerticalBottleJointsBendHeight.MmToFt();

                var useDiameterAsBendHeight = reinforcementData.BackgroundVerticalBottleJointsUseDiameterAsBendHeight;
                
                var lineStartPoint = verticalLine.GetEndPoint(0);
                var lineEndPoint = verticalLine.GetEndPoint(1);

                var wallOutlineCurves = advancedWall.LocationPlane;

                var movedLineEndPoint = wallOutlineCurves.ProjectOnto(lineEndPoint);

                var directionOutLine = (movedLineEndPoint - lineEndPoint).Normalize();

                // The offset vector points from the bar top toward its projection on the wall's
                // LocationPlane. Its length is the diameter or the configured bend height.
                var vectorForMoveEndPoint = 
                    useDiameterAsBendHeight 
                    ? (modelRebarDiameter * directionOutLine)
                    : (bendHeightInFt * directionOutLine);

                var newLineEndPoint = lineEndPoint + vectorForMoveEndPoint;

                // topBendPoint sits offsetFromWallTop back along the bar from its top. Both upper
                // points are measured from the shifted top along the bar direction.
                var topBendPoint = lineEndPoint - verticalLine.Direction * offsetFromWallTopInFt;
                var bindPoint = newLineEndPoint 
                                + verticalLine.Direction * (floorThickness + offsetFromFloorTopInFt);

                var shrankPoint = newLineEndPoint
                                  + verticalLine.Direction * (floorThickness + straightAnchoringInFt);

                curvesPointListsForCreationBendedRebars
                    .Add(
                        new ShapeHolder(
                            new List<Curve>
                            {
                                Line.CreateBound(lineStartPoint, topBendPoint),
                                Line.CreateBound(topBendPoint, bindPoint),
                                Line.CreateBound(bindPoint, shrankPoint)
                            },
                            verticalLine.GetEndPoint(0)));
            }
            catch (Exception exception)
            {
                // On failure, nothing is appended and the error is shown to the user.
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        #region GetCurvesForCreateBendInExistFloor

        /// <summary>
        /// Calculate rebar curves for create bend in floor rebar (wall bottom)
        /// </summary>
        /// <param name="verticalLine"></param>
        /// <param name="advancedWall"></param>
        /// <param name="upperFloor">Upper floor -  if it is not null then has to be give #<paramref name="floorThicknessInFt"/> to it</param>
        /// <param name="floorThicknessInFt"></param>
        /// <param name="anchoring"></param>
        /// <returns></returns>
        private static BaseShapeHolder GetCurvesForCreateBendInExistFloor(
            Line verticalLine,
            AdvancedWall advancedWall,
            AdvancedFloor upperFloor,
            double floorThicknessInFt,
            double anchoring)
        {
            // A null line yields null, and callers then fall back to a straight bar. Any exception
            // below, including one from a missing wall segment, also ends in null.
            if (verticalLine == null)
                return null;
            
            try
            {
                var rd = advancedWall.ReinforcementData;

                var horizontalEndCover = rd.HorizontalEndCover;

                var considerFloorThicknessIfIsBindToFloorTop = rd.BackgroundVerticalJointBindToFloorTop.MmToFt();

                var considerFloorThicknessIfIsBindToFloorBottom =
                    rd.BackgroundVerticalJointsBindToFloorBottom.MmToFt();

                // The probe origin sits 50 mm below the bar top, so the horizontal rays start
                // inside the wall.
                var defaultOrigin = verticalLine.GetEndPoint(1) - XYZ.BasisZ * NumericExtensions.MmToFt(50);
                var lineAlongNearSide = Line.CreateBound(defaultOrigin, defaultOrigin - advancedWall.Wall.Orientation * 1000);

                // innerSegment1 runs against the wall orientation and innerSegment2 runs along it.
                // Each length is the distance from the bar to that wall face.
                var innerSegment1 = advancedWall.GetFirstInnerIntersectSegment(lineAlongNearSide, false);

                var lineAlongFarSide = Line.CreateBound(defaultOrigin, defaultOrigin + advancedWall.Wall.Orientation * 1000);

                var innerSegment2 = advancedWall.GetFirstInnerIntersectSegment(lineAlongFarSide, false);

                // The origin is raised 100 mm, to 50 mm above the bar top, before the rays are
                // cast into the floor.
                defaultOrigin += XYZ.BasisZ * NumericExtensions.MmToFt(100);

                var farSideLineInFloor = Line.CreateBound(
                    defaultOrigin,
                    defaultOrigin + innerSegment2.Direction * (innerSegment2.Length + anchoring));

                var nearSideLineInFloor = Line.CreateBound(
                    defaultOrigin,
                    defaultOrigin + innerSegment1.Direction * (innerSegment1.Length + anchoring));

                // With a floor, each ray is clipped to the floor solid. Without one, the full ray
                // counts as available floor.
                var farSideFloorSegment = upperFloor != null
                    ? upperFloor.GetFirstInnerIntersectSegment(farSideLineInFloor)
                    : farSideLineInFloor;

                var nearSideFloorSegment = upperFloor != null
                    ? upperFloor.GetFirstInnerIntersectSegment(nearSideLineInFloor)
                    : nearSideLineInFloor;

                // A side can take the bend only when the floor reaches more than 200 mm past that
                // wall face. For example, with an 80 mm face distance, the clipped floor segment
                // must be longer than 280 mm.
                var isAbleFarSide = farSideFloorSegment != null
                                    && farSideFloorSegment.Length - innerSegment2.Length > NumericExtensions.MmToFt(200);

                var isAbleNearSide = nearSideFloorSegment != null
                                     && nearSideFloorSegment.Length - innerSegment1.Length > NumericExtensions.MmToFt(200);

                // The side whose face is nearer the bar is preferred. On equal lengths, the
                // innerSegment1 side is preferred.
                if (innerSegment2.Length < innerSegment1.Length)
                {
                    // When both sides qualify, the horizontal leg sits BindToFloorTop below the
                    // floor top on the preferred side. For example, with a 200 mm floor and a 50
                    // mm setting, it sits at 150 mm.
                    if (isAbleFarSide && isAbleNearSide)
                        return CurvesForCreateBendInExistFloor(upperFloor, verticalLine, anchoring, floorThicknessInFt - considerFloorThicknessIfIsBindToFloorTop, innerSegment2, horizontalEndCover);
                    // When only the preferred side qualifies, the leg height is the
                    // BindToFloorBottom setting itself, not a value derived from the floor
                    // thickness.
                    if (isAbleFarSide)
                        return CurvesForCreateBendInExistFloor(upperFloor, verticalLine, anchoring, considerFloorThicknessIfIsBindToFloorBottom, innerSegment2, horizontalEndCover);
                    // When only the other side qualifies, that side is used with the floor-top
                    // binding. If neither side qualifies, the method returns null.
                    if (isAbleNearSide)
                        return CurvesForCreateBendInExistFloor(upperFloor, verticalLine, anchoring, floorThicknessInFt - considerFloorThicknessIfIsBindToFloorTop, innerSegment1, horizontalEndCover);
                }
                else
                {
                    if (isAbleNearSide && isAbleFarSide)
                        return CurvesForCreateBendInExistFloor(upperFloor, verticalLine, anchoring, floorThicknessInFt - considerFloorThicknessIfIsBindToFloorTop, innerSegment1, horizontalEndCover);
                    if (isAbleNearSide)
                        return CurvesForCreateBendInExistFloor(upperFloor, verticalLine, anchoring, considerFloorThicknessIfIsBindToFloorBottom, innerSegment1, horizontalEndCover);
                    if (isAbleFarSide)
                        return CurvesForCreateBendInExistFloor(upperFloor, verticalLine, anchoring, floorThicknessInFt - considerFloorThicknessIfIsBindToFloorTop, innerSegment2, horizontalEndCover);
                }
            }
            catch
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Builds a two-curve bend without a floor. It uses the conventional floor thickness minus
        /// BindToFloorTop as the bend height and turns toward the nearer wall face, with no
        /// clipping and no end cover. There is no try block here, so exceptions reach the caller.
        /// </summary>
        private static BaseShapeHolder GetCurvesForCreateBendInNotExistFloor(Line verticalLine, AdvancedWall advancedWall, double anchoring)
        {
            if (verticalLine == null)
                return null;

            WallReinforcementData wallReinforcementData = advancedWall.ReinforcementData;

            double backgroundVerticalJointsFloorThicknessInFt = wallReinforcementData.BackgroundVerticalJointsFloorThickness.MmToFt();

            double backgroundVerticalJointsBindToFloorInFt = wallReinforcementData.BackgroundVerticalJointBindToFloorTop.MmToFt();

            XYZ basePoint = verticalLine.GetEndPoint(1) - XYZ.BasisZ.Multiply(NumericExtensions.MmToFt(50.0));

            // inner line segment at the left of the verticalLine
            Line line1 = Line.CreateBound(basePoint, basePoint - advancedWall.Wall.Orientation * 1000.0);

            Line innerSegment1 = advancedWall.GetFirstInnerIntersectSegment(line1, false);
            
            // inner line segment at the right of the verticalLine
            Line line2 = Line.CreateBound(basePoint, basePoint + advancedWall.Wall.Orientation * 1000.0);

            Line innerSegment2 = advancedWall.GetFirstInnerIntersectSegment(line2, false);

            // The ternary picks the shorter inner segment. On equal lengths it picks
            // innerSegment1.
            return CurvesForCreateBendInExistFloor(null, verticalLine, anchoring, backgroundVerticalJointsFloorThicknessInFt - backgroundVerticalJointsBindToFloorInFt, innerSegment1.Length > innerSegment2.Length ? innerSegment2 : innerSegment1, 0);
        }
        #endregion

        /// <summary>
        /// Builds the L-shaped bar: the vertical part is extended upward by bindToFloor, then a
        /// horizontal leg runs along innerSegment.
        /// </summary>
        private static BaseShapeHolder CurvesForCreateBendInExistFloor(
            AdvancedFloor advancedFloor,
            Line verticalLine, 
            double anchoring, 
            double bindToFloor, 
            Line innerSegment, 
            int endCoverInMm)
        {
            // bindToFloor is added to the bar top's Z. Callers pass a height measured from that
            // top, such as floor thickness minus the top binding.
            var line1 = Line.CreateBound(verticalLine.GetEndPoint(0),
                verticalLine.GetEndPoint(1)
                + XYZ.BasisZ.Multiply(bindToFloor));

            // The leg length is the distance to the wall face plus anchoring, so the leg reaches
            // anchoring beyond the face.
            var line2 = Line.CreateBound(line1.GetEndPoint(1), line1.GetEndPoint(1)
                             + innerSegment.Direction.Multiply(innerSegment.Length + anchoring));

            if (advancedFloor != null)
            {
                // With a floor, the leg is recomputed against the floor solid, using the end cover
                // in millimetres, so it stays within the floor.
                line2 = RebarSketchUtils.GetLineIntersectedWithSolid(line2, line1.GetEndPoint(1), advancedFloor.Solid, endCoverInMm);
            }

            return new ShapeHolder(new List<Curve>(2) { line1, line2 }, verticalLine.GetEndPoint(0));
        }

        /// <summary>
        /// Get anchoring length from wall top with consideration of the no plate condition
        /// </summary>
        /// <param name="anchoringFromSettings"></param>
        /// <param name="upperFloor"></param>
        /// <param name="rd"></param>
        /// <returns></returns>
        private static double GetFromWallTopAnchoringLength(
            double anchoringFromSettings,
            AdvancedFloor upperFloor, 
            WallReinforcementData rd)
        {
            // Example: with a 200 mm floor and 600 mm anchoring, the result is 800 mm converted to
            // feet. CalculateAnchoringFromWallTop and any unlisted option both return the bare
            // setting.
            if (upperFloor != null)
                return upperFloor.Thickness.MmToFt() + anchoringFromSettings;
            if (rd.BackgroundVerticalJointsNoPlateAction ==
                BackgroundVerticalJointsNoPlateAction.CalculateAnchoringFromWallTop)
                return anchoringFromSettings;
            if (rd.BackgroundVerticalJointsNoPlateAction ==
                BackgroundVerticalJointsNoPlateAction.ConsiderFloorConventionallyExistent)
                return rd.BackgroundVerticalJointsFloorThickness.MmToFt() + anchoringFromSettings;
            return anchoringFromSettings;
        }
        #endregion

        /// <summary>
        /// This method moves only the line's end point along the global Z axis: upward when
        /// plusLength is true, downward otherwise. It is meant for vertical lines, and its callers
        /// here use it to cut a bar down by the end cover.
        /// </summary>
        private static void AddLineWithElongation(this ICollection<Line> lines, Line lineForAdd, bool plusLength, double additionalLengthInFt)
        {
            if (lineForAdd != null)
            {
                var lineWithElongation =
                    lineForAdd.GetEndPoint(0)
                        .TryCreateLine(
                            plusLength 
                            ? lineForAdd.GetEndPoint(1) + XYZ.BasisZ * additionalLengthInFt 
                            : lineForAdd.GetEndPoint(1) - XYZ.BasisZ * additionalLengthInFt);

                // A null line, or a null result from TryCreateLine, leaves the collection
                // unchanged.
                if (lineWithElongation != null)
                    lines.Add(lineWithElongation);
            }
        }
    }
}
