/*
 * Builds the rebar creation data for one wall's background vertical bars, for the line pairs of
 * one requested type. The public method picks a start end and a bar direction from the wall's
 * location line and sorts the matching pairs from that end. It then branches on the joint type in
 * the wall's reinforcement data: either plain lines whose tops get the end cover or a stick-out,
 * or straight lines plus shape holders built pair by pair from the floor and walls found above.
 * Every collection goes through RebarSketchUtils and gets an ExtData tag for its joint kind, and
 * bars with vertical displacement are returned through the out list. Lengths in the data are
 * millimetres and are converted to feet before any geometry is built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using jalviTec.Models;
using jalviTec.Models.ReinforcementAdvancedData;
using jalviTec.Enums;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.ShapeHolders;
using Reinforcement.Common.Utils;

namespace jalviTec.Utils
{
    /// <summary>
    /// Сервис для расчета армирования стен
    /// </summary>
    public static partial class ReinforcementCalculationService
    {
        #region Public methods

        /// <summary>
        /// Расчёт вертикальной арматуры стен (фоновая вертикальная арматура)
        /// </summary>
        /// <param name="advancedWall">Расширенная модель стены</param>
        /// <param name="linePairType">Тип пар линий, для которых выполняется расчёт</param>
        /// <param name="bottleRebarsData">Данные арматуры со смещением по вертикали</param>
        /// <returns></returns>
        public static List<RebarCreationData> CalculateDataForBackgroundVerticalRebars(
            AdvancedWall advancedWall,
            VerticalLinePairType linePairType,
            out List<RebarCreationData> bottleRebarsData)
        {
            // Both output lists are created before any early return, so the caller always gets
            // non-null lists, which are empty when the wall has nothing to reinforce.
            var result = new List<RebarCreationData>();
            bottleRebarsData = new List<RebarCreationData>();
            
            // A null or empty set of line pairs ends the calculation at once with two empty lists.
            var allLines = advancedWall.LinesOfBackgroundVerticalRebars;
            if (allLines == null || !allLines.Any())
                return result;

            // rData supplies every setting read below: the joint type, the anchoring lengths, the
            // bar types and the switches for alternation and extra bars.
            var rData = advancedWall.ReinforcementData;
            
            // The end cover is stored in millimetres and converted to feet, the unit of Revit
            // geometry. It is the length passed with a false flag to AddLineWithElongation for
            // every bar that gets no joint.
            var wallVerticalEndCover = rData.VerticalEndCover.MmToFt();

            // Floors and walls above are searched only for joint types other than None and
            // StickOut. The search is skipped when both the upper floor and the upper wall
            // collections already hold items, so it is not repeated for a wall that was already
            // processed.
            if (rData.BackgroundVerticalJointsType != BackgroundVerticalJointsType.None &&
                rData.BackgroundVerticalJointsType != BackgroundVerticalJointsType.StickOut &&
                !(advancedWall.UpperFloors.Any() && advancedWall.UpperWalls.Any()))
            {
                // выбранный тип требует проверки перекрытий и пересечений с другими стенами
                advancedWall.FindUpperElements();
            }

            // Получаем точку в начале стены
            int reversedIndex = 0; // 0- первый Конец, 1 - второй Конец
            // The start point defaults to end 0 of the location line, and reversedIndex records
            // which end was chosen.
            var startPoint = advancedWall.LocationLine.GetEndPoint(0);
            // When end 1 has an advanced intersection, the start moves to end 1, so the bars are
            // laid out from the opposite end.
            if (advancedWall.AdvancedEnd1Intersection != null)
            {
                reversedIndex = 1;
                startPoint = advancedWall.LocationLine.GetEndPoint(1);
            }

            // The direction follows the chosen start. For a location line from (0,0) to (5,0) with
            // an intersection at end 1, the start is (5,0) and the direction is (-1,0,0).
            var rebarDirection = reversedIndex == 0
                ? advancedWall.LocationLine.Direction
                : advancedWall.LocationLine.Direction.Negate();

            // Only pairs of the requested type are kept. If none match, the method returns the
            // empty result and the out list stays empty.
            var advancedLinePairs = allLines.Where(p => p.Type == linePairType).ToList();
            if (!advancedLinePairs.Any())
                return result;

            // Сортируем по начальной точке по направлению стены
            advancedLinePairs.Sort(startPoint);

            // With no joints, every pair, processable or not, gets both of its lines ended with
            // the vertical cover, and all of them are converted in one batch.
            if (rData.BackgroundVerticalJointsType == BackgroundVerticalJointsType.None)
            {
                var lines = new List<Line>();
                foreach (var pair in advancedLinePairs)
                {
                    AddLineWithElongation(lines, pair.FirstLine, false, wallVerticalEndCover);
                    AddLineWithElongation(lines, pair.SecondLine, false, wallVerticalEndCover);
                }

                // Без стыков
                result.AddRange(
                    RebarSketchUtils.CreateReinforcementDataFromParallelLines(lines, rebarDirection, advancedWall.Wall));
            }
            else if (rData.BackgroundVerticalJointsType == BackgroundVerticalJointsType.StickOut)
            {
                // The stick-out length is converted from millimetres to feet. Pairs that allow
                // joints get it with a true flag, and the rest get the cover. Nothing above the
                // wall is queried, which is why FindUpperElements was skipped for this type.
                var stickingOut = rData.BackgroundVerticalJointsStickOut.MmToFt();
                var lines = new List<Line>();
                foreach (var pair in advancedLinePairs)
                {
                    if (pair.CanProcessedForJoints)
                    {
                        AddLineWithElongation(lines, pair.FirstLine, true, stickingOut);
                        AddLineWithElongation(lines, pair.SecondLine, true, stickingOut);
                    }
                    else
                    {
                        AddLineWithElongation(lines, pair.FirstLine, false, wallVerticalEndCover);
                        AddLineWithElongation(lines, pair.SecondLine, false, wallVerticalEndCover);
                    }
                }

                result.AddRange(
                    RebarSketchUtils.CreateReinforcementDataFromParallelLines(lines, rebarDirection, advancedWall.Wall));
            }
            else
            {
                // The remaining types build joints. The two breaking-in flags are read here but
                // are used only by the Straight branch.
                var breakingInBottom = rData.BackgroundVerticalJointsBreakingIn;
                var breakingInByOffset = rData.BackgroundVerticalJointsBreakingInByOffset;

                // Both anchoring lengths are converted to feet once and shared by all the joint
                // branches.
                var firstAnchoring = rData.BackgroundVerticalJointsFirstAnchoring.MmToFt();
                var secondAnchoring = rData.BackgroundVerticalJointsSecondAnchoring.MmToFt();

                // lines collects the straight bars of every joint branch and is converted as one
                // batch at the end.
                var lines = new List<Line>();

                // Each pair's two lines feed separate holder lists, the forward one and the
                // reverse one. Each list is converted on its own, and the displacement lists go to
                // the out parameter instead of the result.
                var shapeHolders = new List<BaseShapeHolder>();
                var reverseShapeHolders = new List<BaseShapeHolder>();
                var additionalLShapedBarShapeHolders = new List<BaseShapeHolder>();
                var additionalLShapedBarShapeHoldersReverse = new List<BaseShapeHolder>();
                var verticalDisplacementShapeHolders = new List<BaseShapeHolder>();
                var reverseVerticalDisplacementShapeHolders = new List<BaseShapeHolder>();

                // extData stays empty in the Bottle branch, so shapes made there carry an empty
                // ExtData.
                var extData = string.Empty;

                // Straight joints: the joint distance passed to every joint call equals the first
                // anchoring length.
                if (rData.BackgroundVerticalJointsType == BackgroundVerticalJointsType.Straight)
                {
                    extData = "LShapedBend";
                    var straightJointDistance = firstAnchoring;
                    // Pairs that allow joints are handled first, then the others. Because i
                    // restarts in each group, the even/odd alternation below counts only within a
                    // group.
                    var groupsByPointCheck = new List<List<VerticalLinePair>>
                    {
                        advancedLinePairs.Where(p => p.CanProcessedForJoints).ToList(),
                        advancedLinePairs.Where(p => !p.CanProcessedForJoints).ToList()
                    };
                    foreach (var group in groupsByPointCheck)
                    {
                        for (var i = 0; i < group.Count; i++)
                        {
                            var linePair = group[i];
                            var firstLine = linePair.FirstLine;
                            var secondLine = linePair.SecondLine;
                            // When both breaking-in flags are set, odd-indexed pairs have the
                            // start of each line moved along the line's own direction by the
                            // difference of the two anchorings. For example, with 500 mm and 800
                            // mm the start moves 300 mm (in feet), which staggers neighbouring
                            // bars.
                            if (breakingInBottom && breakingInByOffset)
                            {
                                if (i % 2 != 0)
                                {
                                    if (firstLine != null)
                                    {
                                        firstLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(
                                            firstLine.GetEndPoint(0) + firstLine.Direction *
                                            Math.Abs(secondAnchoring - firstAnchoring),
                                            firstLine.GetEndPoint(1));
                                    }

                                    if (secondLine != null)
                                    {
                                        secondLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(
                                            secondLine.GetEndPoint(0) + secondLine.Direction *
                                            Math.Abs(secondAnchoring - firstAnchoring),
                                            secondLine.GetEndPoint(1));
                                    }
                                }
                            }

                            // Pairs that cannot take joints are ended with the cover, using the
                            // lines that may have been shifted above.
                            if (!linePair.CanProcessedForJoints)
                            {
                                AddLineWithElongation(lines, firstLine, false, wallVerticalEndCover);
                                AddLineWithElongation(lines, secondLine, false, wallVerticalEndCover);
                            }
                            else
                            {
                                // A vertical segment 1000 ft long, starting at the pair's middle
                                // point, is used to find the floor and the wall above the middle
                                // of the pair.
                                var middleLine = Line.CreateBound(linePair.MiddlePoint,
                                    linePair.MiddlePoint + XYZ.BasisZ * 1000);
                                var aboveFloor = advancedWall.GetAboveFloor(middleLine);
                                // When there is no floor above and the settings say not to create
                                // joints in that case, the pair is finished like an unjointed one.
                                if (aboveFloor == null &&
                                    rData.BackgroundVerticalJointsNoPlateAction ==
                                    BackgroundVerticalJointsNoPlateAction.NotCreateJoints)
                                {
                                    AddLineWithElongation(lines, firstLine, false, wallVerticalEndCover);
                                    AddLineWithElongation(lines, secondLine, false, wallVerticalEndCover);
                                }
                                else
                                {
                                    // a, b and c are the walls found above the first line, the
                                    // second line and the pair's middle.
                                    var a = advancedWall.GetAboveWall(firstLine);
                                    var b = advancedWall.GetAboveWall(secondLine);
                                    var c = advancedWall.GetAboveWall(middleLine);

                                    // With breaking-in at the bottom, even-indexed pairs anchor
                                    // with the second length and odd ones with the first. For
                                    // example, i=0 uses secondAnchoring and i=1 uses
                                    // firstAnchoring. This alternation applies even when the
                                    // offset flag is off.
                                    var firstAnchoringCurrent = breakingInBottom && i % 2 == 0
                                        ? secondAnchoring
                                        : firstAnchoring;

                                    // The chosen anchoring, in feet, is turned into the length
                                    // measured from the wall top, taking the floor above (possibly
                                    // null) and the settings into account.
                                    double fromWallTopAnchoring = GetFromWallTopAnchoringLength(
                                        firstAnchoringCurrent, aboveFloor, rData);

                                    // With no wall above either line or the middle, no joint shape
                                    // is needed, and both lines are simply extended at the top by
                                    // that length.
                                    if (a == null && b == null && c == null)
                                    {
                                        AddLineWithElongation(lines, firstLine, true, fromWallTopAnchoring);
                                        AddLineWithElongation(lines, secondLine, true, fromWallTopAnchoring);
                                    }
                                    else
                                    {
                                        // Otherwise a joint is computed for each line. The first
                                        // line fills the forward lists with (a, b), and the second
                                        // fills the reverse lists with b and a swapped, so each
                                        // call receives its own line's wall first.
                                        CalculateBackgroundVerticalStraightJoint(
                                            lines,
                                            shapeHolders,
                                            verticalDisplacementShapeHolders,
                                            firstLine,
                                            advancedWall,
                                            a, b, c,
                                            aboveFloor,
                                            fromWallTopAnchoring,
                                            straightJointDistance);

                                        CalculateBackgroundVerticalStraightJoint(lines,
                                            reverseShapeHolders,
                                            reverseVerticalDisplacementShapeHolders,
                                            secondLine,
                                            advancedWall,
                                            b, a, c,
                                            aboveFloor,
                                            fromWallTopAnchoring,
                                            straightJointDistance);
                                    }

                                    // The optional extra L-shaped bar is attempted for every
                                    // jointed pair, whether or not walls were found above.
                                    if (rData.BackgroundVerticalStraightJointsAdditionalLShapedBar)
                                    {
                                        TryCreateAdditionalLShapedBar(additionalLShapedBarShapeHoldersReverse,
                                            additionalLShapedBarShapeHolders, linePair, advancedWall,
                                            aboveFloor);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (rData.BackgroundVerticalJointsType == BackgroundVerticalJointsType.StraightDifferentTails)
                {
                    // Straight joints with different tails. Unlike Straight, no breaking-in offset
                    // is applied, and the pair's lines are used unchanged.
                    extData = "LShapedBend";
                    // The joint distance is the larger anchoring. For example, 500 mm and 800 mm
                    // give 800 mm in feet, and both lines of the pair share it.
                    var firstDistance = firstAnchoring > secondAnchoring ? firstAnchoring : secondAnchoring;
                    var sideAlternate = rData.BackgroundVerticalStraightDifferentJointsSideAlternate;

                    // The same grouping as in Straight, so the alternation again restarts for the
                    // non-jointed group.
                    var groupsByPointCheck = new List<List<VerticalLinePair>>
                    {
                        advancedLinePairs.Where(p => p.CanProcessedForJoints).ToList(),
                        advancedLinePairs.Where(p => !p.CanProcessedForJoints).ToList()
                    };
                    foreach (var group in groupsByPointCheck)
                    {
                        for (var i = 0; i < group.Count; i++)
                        {
                            var linePair = group[i];

                            if (!linePair.CanProcessedForJoints)
                            {
                                AddLineWithElongation(lines, linePair.FirstLine, false, wallVerticalEndCover);
                                AddLineWithElongation(lines, linePair.SecondLine, false, wallVerticalEndCover);
                            }
                            else
                            {
                                var middleLine = Line.CreateBound(linePair.MiddlePoint,
                                        linePair.MiddlePoint + XYZ.BasisZ * 1000);
                                var aboveFloor = advancedWall.GetAboveFloor(middleLine);
                                if (aboveFloor == null &&
                                    rData.BackgroundVerticalJointsNoPlateAction ==
                                    BackgroundVerticalJointsNoPlateAction.NotCreateJoints)
                                {
                                    AddLineWithElongation(lines, linePair.FirstLine, false, wallVerticalEndCover);
                                    AddLineWithElongation(lines, linePair.SecondLine, false, wallVerticalEndCover);
                                }
                                else
                                {
                                    var a = advancedWall.GetAboveWall(linePair.FirstLine);
                                    var b = advancedWall.GetAboveWall(linePair.SecondLine);
                                    var c = advancedWall.GetAboveWall(middleLine);

                                    if (a == null && b == null && c == null)
                                    {
                                        // With side alternation, even pairs give the first line
                                        // firstAnchoring and the second line secondAnchoring, and
                                        // odd pairs swap them. With 500 and 800 mm, pair 0 gets
                                        // 500/800 and pair 1 gets 800/500.
                                        if (sideAlternate)
                                        {
                                            AddLineWithElongation(
                                                lines, 
                                                linePair.FirstLine, 
                                                true, 
                                                i % 2 == 0 ? firstAnchoring : secondAnchoring);
                                            AddLineWithElongation(
                                                lines, 
                                                linePair.SecondLine, 
                                                true,
                                                i % 2 == 0 ? secondAnchoring : firstAnchoring);
                                        }
                                        else
                                        {
                                            // Without alternation the first line always takes
                                            // firstAnchoring and the second always takes
                                            // secondAnchoring.
                                            AddLineWithElongation(lines, linePair.FirstLine, true, firstAnchoring);
                                            AddLineWithElongation(lines, linePair.SecondLine, true, secondAnchoring);
                                        }
                                    }
                                    else
                                    {
                                        // The same assignment as in the no-wall case above, but
                                        // each length is first converted to a length from the wall
                                        // top.
                                        double firstTop, secondTop;
                                        if (sideAlternate)
                                        {
                                            // первый - firstAnchoring, второй - secondAnchoring
                                            // второй - firstAnchoring, первый - secondAnchoring
                                            if (i % 2 == 0)
                                            {
                                                firstTop = GetFromWallTopAnchoringLength(firstAnchoring, aboveFloor, rData);
                                                secondTop = GetFromWallTopAnchoringLength(secondAnchoring, aboveFloor, rData);
                                            }
                                            else
                                            {
                                                firstTop = GetFromWallTopAnchoringLength(secondAnchoring, aboveFloor, rData);
                                                secondTop = GetFromWallTopAnchoringLength(firstAnchoring, aboveFloor, rData);
                                            }
                                        }
                                        else
                                        {
                                            // первый - firstAnchoring, второй - secondAnchoring
                                            firstTop = GetFromWallTopAnchoringLength(firstAnchoring, aboveFloor, rData);
                                            secondTop = GetFromWallTopAnchoringLength(secondAnchoring, aboveFloor, rData);
                                        }

                                        // The first line goes to the forward lists and the second
                                        // to the reverse lists, each with its own top length but
                                        // the same joint distance.
                                        CalculateBackgroundVerticalStraightJoint(
                                            lines,
                                            shapeHolders,
                                            verticalDisplacementShapeHolders,
                                            linePair.FirstLine,
                                            advancedWall,
                                            a, b, c,
                                            aboveFloor,
                                            firstTop,
                                            firstDistance);

                                        CalculateBackgroundVerticalStraightJoint(
                                            lines,
                                            reverseShapeHolders,
                                            reverseVerticalDisplacementShapeHolders,
                                            linePair.SecondLine,
                                            advancedWall,
                                            b, a, c,
                                            aboveFloor,
                                            secondTop,
                                            firstDistance);
                                    }

                                    // Like in Straight, the extra L-shaped bar depends only on the
                                    // setting and on the floor found above.
                                    if (rData.BackgroundVerticalStraightJointsAdditionalLShapedBar)
                                    {
                                        TryCreateAdditionalLShapedBar(additionalLShapedBarShapeHoldersReverse,
                                            additionalLShapedBarShapeHolders, linePair, advancedWall,
                                            aboveFloor);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (rData.BackgroundVerticalJointsType == BackgroundVerticalJointsType.BendsInPlate)
                {
                    // Bends in the plate: all pairs are handed to the helper with only the first
                    // anchoring. The unused numeric arguments are NaN, and lines is passed so the
                    // helper can add straight bars to it.
                    extData = "LShapedBend";
                    CreateCurvesForBendInPlateJoints(
                        advancedWall,
                        true,
                        firstAnchoring,
                        double.NaN,
                        double.NaN,
                        double.NaN,
                        advancedLinePairs,
                        lines,
                        reverseShapeHolders,
                        shapeHolders,
                        true);
                }
                else if (rData.BackgroundVerticalJointsType == BackgroundVerticalJointsType.BendsInPlateLShapedBars)
                {
                    // Every pair, jointed or not, first becomes two plain bars ended with the
                    // cover, and the L-shaped bend bars are computed separately by the helper.
                    extData = "StraightAndLShapedBend";
                    foreach (var linePair in advancedLinePairs)
                    {
                        AddLineWithElongation(lines, linePair.FirstLine, false, wallVerticalEndCover);
                        AddLineWithElongation(lines, linePair.SecondLine, false, wallVerticalEndCover);
                    }

                    // The sum of the two radii is the centre distance of a vertical bar and an
                    // L-shaped bar that touch. For example, 12 mm and 10 mm give 11 mm in feet.
                    var threePartsRadius =
                        rData.VerticalRebarBarType.ModelDiameterFt / 2d +
                        rData.BackgroundVerticalSingleLShapedBendBarsRebarBarType.ModelDiameterFt / 2d;
                    // NaN means the two bar types have the same diameter, so no correction is
                    // passed to the helper.
                    var threeParts = double.NaN;
                    if (!rData.VerticalRebarBarType.SameDiameters(rData.BackgroundVerticalSingleLShapedBendBarsRebarBarType))
                    {
                        // The correction is half the difference of the diameters, made negative
                        // when the L-shaped bar is thinner. For example, a 12 mm vertical bar with
                        // a 10 mm L-shaped bar gives -1 mm, and with a 16 mm L-shaped bar it gives
                        // +2 mm.
                        threeParts = Math.Abs(rData.VerticalRebarBarType.ModelDiameterFt -
                                              rData.BackgroundVerticalSingleLShapedBendBarsRebarBarType.ModelDiameterFt) / 2d;
                        if (rData.BackgroundVerticalSingleLShapedBendBarsRebarBarType.ModelDiameterFt < 
                            rData.VerticalRebarBarType.ModelDiameterFt)
                            threeParts *= -1;
                    }

                    CreateCurvesForBendInPlateJoints(
                        advancedWall,
                        false,
                        firstAnchoring,
                        secondAnchoring,
                        threePartsRadius,
                        threeParts,
                        advancedLinePairs,
                        lines,
                        reverseShapeHolders,
                        shapeHolders,
                        false);
                }
                else if (rData.BackgroundVerticalJointsType == BackgroundVerticalJointsType.SingleUShaped)
                {
                    // U-shaped joints: all pairs become plain bars ended with the cover, and the
                    // U-shapes go only into the reverse list.
                    extData = "UShapedJoints";
                    foreach (var linePair in advancedLinePairs)
                    {
                        AddLineWithElongation(lines, linePair.FirstLine, false, wallVerticalEndCover);
                        AddLineWithElongation(lines, linePair.SecondLine, false, wallVerticalEndCover);
                    }

                    CreateCurvesForUShapedJoints(advancedWall, advancedLinePairs, reverseShapeHolders);
                }
                else if (rData.BackgroundVerticalJointsType == BackgroundVerticalJointsType.Bottle)
                {
                    // Bottle joints use the same plate check but ask only for the walls above the
                    // two lines, not the middle. The first line fills the reverse lists and the
                    // second fills the forward ones, the opposite of the Straight branches.
                    foreach (var pair in advancedLinePairs)
                    {
                        if (!pair.CanProcessedForJoints)
                        {
                            AddLineWithElongation(lines, pair.FirstLine, false, wallVerticalEndCover);
                            AddLineWithElongation(lines, pair.SecondLine, false, wallVerticalEndCover);
                        }
                        else
                        {
                            var middleLine = Line.CreateBound(pair.MiddlePoint,
                                pair.MiddlePoint + XYZ.BasisZ * 1000);
                            var aboveFloor = advancedWall.GetAboveFloor(middleLine);
                            if (aboveFloor == null &&
                                rData.BackgroundVerticalJointsNoPlateAction ==
                                BackgroundVerticalJointsNoPlateAction.NotCreateJoints)
                            {
                                AddLineWithElongation(lines, pair.FirstLine, false, wallVerticalEndCover);
                                AddLineWithElongation(lines, pair.SecondLine, false, wallVerticalEndCover);
                            }
                            else
                            {
                                var a = advancedWall.GetAboveWall(pair.FirstLine);
                                var b = advancedWall.GetAboveWall(pair.SecondLine);

                                CalculateBackgroundVerticalBottleJoints(
                                    lines,
                                    reverseShapeHolders, reverseVerticalDisplacementShapeHolders,
                                    pair.FirstLine, advancedWall, a, aboveFloor, pair.ModelRebarDiameter);
                                CalculateBackgroundVerticalBottleJoints(
                                    lines,
                                    shapeHolders, verticalDisplacementShapeHolders,
                                    pair.SecondLine, advancedWall, b, aboveFloor, pair.ModelRebarDiameter);
                            }
                        }
                    }
                }

                // All straight bars collected by any joint branch are converted together along the
                // bar direction.
                if (lines.Count > 0)
                {
                    result.AddRange(
                        RebarSketchUtils.CreateReinforcementDataFromParallelLines(lines, rebarDirection,
                            advancedWall.Wall));
                }

                // Each shape list is converted separately, and the callback stamps every created
                // item with the tag chosen by the branch.
                if (shapeHolders.Count > 0)
                {
                    result.AddRange(RebarSketchUtils.CreateReinforcementDataFromShapeLists(shapeHolders,
                        rebarDirection,
                        advancedWall.Wall,
                        data => { data.ExtData = extData; }));
                }

                if (reverseShapeHolders.Count > 0)
                {
                    result.AddRange(RebarSketchUtils.CreateReinforcementDataFromShapeLists(reverseShapeHolders,
                        rebarDirection,
                        advancedWall.Wall,
                        data => { data.ExtData = extData; }));
                }

                // Extra L-shaped bars always get the fixed tag "AdditionalLShapedBend", whichever
                // joint type produced them.
                if (additionalLShapedBarShapeHolders.Count > 0)
                {
                    result.AddRange(RebarSketchUtils.CreateReinforcementDataFromShapeLists(
                        additionalLShapedBarShapeHolders,
                        rebarDirection,
                        advancedWall.Wall,
                        data => { data.ExtData = "AdditionalLShapedBend"; }));
                }

                if (additionalLShapedBarShapeHoldersReverse.Count > 0)
                {
                    result.AddRange(RebarSketchUtils.CreateReinforcementDataFromShapeLists(
                        additionalLShapedBarShapeHoldersReverse,
                        rebarDirection,
                        advancedWall.Wall,
                        data => { data.ExtData = "AdditionalLShapedBend"; }));
                }

                // Displacement shapes go into the out list, not into the result. Each item's tag
                // is the horizontal offset measured from its own sketch.
                if (verticalDisplacementShapeHolders.Count > 0)
                {
                    bottleRebarsData.AddRange(RebarSketchUtils.CreateReinforcementDataFromShapeLists(
                        verticalDisplacementShapeHolders,
                        rebarDirection,
                        advancedWall.Wall,
                        data =>
                        {
                            data.ExtData = GetVerticalDisplacementExtDataForBendedRebar(data);
                        }));
                }

                if (reverseVerticalDisplacementShapeHolders.Count > 0)
                {
                    bottleRebarsData.AddRange(RebarSketchUtils.CreateReinforcementDataFromShapeLists(
                        reverseVerticalDisplacementShapeHolders,
                        rebarDirection,
                        advancedWall.Wall,
                        data =>
                        {
                            data.ExtData = GetVerticalDisplacementExtDataForBendedRebar(data);
                        }));
                }
            }

            // Only the joint branches can fill bottleRebarsData. None and StickOut return it
            // empty.
            return result;
        }

        /// <summary>
        /// Returns the horizontal distance, in whole millimetres as invariant text, between the
        /// first two vertical segments of the sketch in sketch order. It returns an empty string
        /// when fewer than two are found.
        /// </summary>
        private static string GetVerticalDisplacementExtDataForBendedRebar(RebarCreationData data)
        {
            // A segment counts as vertical when the absolute dot product of its direction with Z
            // is within 0.01 of 1, that is, within about 8 degrees of vertical. Arcs and other
            // non-line curves are skipped.
            var allowD = 0.01;
            var allLines = data.Sketch
                .Where(l => l is Line lineCurve && Math.Abs(Math.Abs(lineCurve.Direction.DotProduct(XYZ.BasisZ)) - 1) < allowD)
                .ToList();

            // With fewer than two vertical segments there is no offset to measure, so the tag is
            // empty.
            if (allLines.Count < 2)
                return string.Empty;

            // Both start points are projected onto the horizontal plane through the origin, so any
            // height difference is ignored. For example, starts at x=0 and x≈0.082 ft give about
            // 25 mm.
            var plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
            var d = RenbeRia.Utils.GeometryUtils.ProjectOnto(plane, allLines[0].GetEndPoint(0))
                .DistanceTo(RenbeRia.Utils.GeometryUtils.ProjectOnto(plane, allLines[1].GetEndPoint(0)));

            // Math.Round without a mode rounds halves to even, so 24.5 mm becomes "24" and 25.5 mm
            // becomes "26".
            return Math.Round(d.FtToMm()).ToString(CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
