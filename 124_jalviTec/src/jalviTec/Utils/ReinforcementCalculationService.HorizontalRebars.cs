/*
 * Computes rebar geometry for a Revit wall held in an AdvancedWall: extra vertical bar pairs near
 * a wall end, horizontal help lines for background bars, U-shaped horizontal bars closing both
 * wall ends, and creation data for background horizontal bars. AddEndAdditionalLinePairs calls
 * GetLinesForAdditionalVerticalRebars once per pair and registers each result through
 * TryAddVerticalLinePair. CalculateBackgroundHorizontalHelpLines returns its lines and also
 * refills PointsOfHorizontalRebarsForWall0End and PointsOfHorizontalRebarsForWall1End on the wall.
 * The U-shaped and background horizontal methods read LinesOfBackgroundVerticalRebars and
 * LinesOfBackgroundHorizontalRebars, which must already be filled. Settings are in millimetres and
 * are converted to feet with MmToFt before any geometry is built.
 */
namespace jalviTec.Utils
{
    using Models;
    using Autodesk.Revit.DB;
    using Reinforcement.Common.Utils;
    using System;
    using Models;
    using System.Collections.Generic;
    using System.Linq;
    using Reinforcement.Common.Models;
    using Reinforcement.Common.Models.ShapeHolders;
    using Enums;
    using RenbeRia.Utils;
    using ReinforcementCalculation;
    using Curve = Autodesk.Revit.DB.Curve;
    using Line = Autodesk.Revit.DB.Line;
    using JetBrains.Annotations;
    using ModPlusAPI;

    public static partial class ReinforcementCalculationService
    {
        /// <summary>
        /// Places up to EndVerticalAdditionalBarPairNumber additional vertical pairs, starting at
        /// the background line nearest the wall end and moving along layoutDirection. It does
        /// nothing when there are no background vertical lines, and it stops at the first pair that
        /// cannot be added.
        /// </summary>
        private static void AddEndAdditionalLinePairs(
            AdvancedWall advancedWall,
            XYZ wallEndPoint,
            XYZ layoutDirection)
        {
            if (advancedWall.LinesOfBackgroundVerticalRebars == null)
                return;

            var data = advancedWall.ReinforcementData;
            var pairType = VerticalLinePairType.EndAdditional;
            var diameterFt = data.EndVerticalAdditionalBarRebarBarType.ModelDiameterFt;
            // After sorting by distance to the wall end, index 0 is the nearest background line
            // and index 1 the second nearest. Index 1 is used below as the neighbour for the
            // minimum-gap check.
            var usedHelpLinePoints = advancedWall.LinesOfBackgroundVerticalRebars.Select(l => l.MiddlePoint).ToList();
            if (usedHelpLinePoints.Count == 0)
                return;
            usedHelpLinePoints.Sort((p1, p2) =>
                p1.DistanceTo(wallEndPoint).CompareTo(p2.DistanceTo(wallEndPoint)));
            // The wall end is snapped to the background vertical line nearest to it, so additional
            // pairs are counted from the outermost existing vertical rebar rather than from the
            // raw wall end. The 50 mm check below needs a second background line and is skipped
            // without one.
            wallEndPoint = usedHelpLinePoints.First();
            // Only the first pair is offset by the extreme indent. For example, an indent of 50 mm
            // puts the first pair 50 mm from the outermost background line, and later pairs follow
            // at the step spacing.
            wallEndPoint += layoutDirection * data.EndVerticalAdditionalBarExtremeRebarIndent.MmToFt();
            var step = data.EndVerticalAdditionalBarStep.MmToFt();
            var pairNumber = data.EndVerticalAdditionalBarPairNumber;
            for (var i = 0; i < pairNumber; i++)
            {
                // Each pair gets one vertical line per wall face, both at the current
                // wallEndPoint. Either line can come back null when the probe misses the wall
                // solid.
                var lines = GetLinesForAdditionalVerticalRebars(
                    advancedWall,
                    wallEndPoint,
                    data.EndVerticalAdditionalBarRebarBarType.ModelDiameterFt);
                // A failed add ends the whole method with return rather than continuing the loop,
                // so no pairs are attempted after the first failure.
                if (advancedWall.TryAddVerticalLinePair(
                        wallEndPoint,
                        lines.Item1,
                        lines.Item2,
                        pairType,
                        diameterFt,
                        out var pair))
                {
                    pair.LayoutDirection = layoutDirection;
                    
                    // Сдвиг при пороге в 50 мм, если ближайший шаг все-таки меньше 50
                    var dist = usedHelpLinePoints.Count > 1 ? usedHelpLinePoints[1].DistanceTo(wallEndPoint).FtToMm() : 50;
                    if (dist < 50)
                    {
                        pair.Move(layoutDirection, (50 - dist).MmToFt());
                    }

                    // The step is added to the unshifted position, so a 50 mm correction applied
                    // to one pair does not carry over to the spacing of the next pair.
                    wallEndPoint += layoutDirection * step;
                }
                else
                {
                    return;
                }
            }
        }
        
        /// <summary>
        /// Получение линий для создания вертикальных стержней относительно фоновой арматуры
        /// </summary>
        private static Tuple<Line, Line> GetLinesForAdditionalVerticalRebars(
            AdvancedWall advancedWall,
            XYZ middlePoint,
            double diameterFt)
        {
            var data = advancedWall.ReinforcementData;

            // VerticalBinding is the cover to the vertical bars in millimetres. Together with half
            // the wall width, it fixes how far each face line sits from the middle point.
            var rebarCover = data.VerticalBinding.MmToFt();

            // With equal diameters, the offset is half the width minus the cover. For example, a
            // 300 mm wall with 40 mm cover gives 110 mm to each side of middlePoint.
            var offsetToLineForFirstLine = (advancedWall.Wall.Width / 2) - rebarCover;

            // Обрабатываем случай, когда радиус вертикального доборного стержня не равен радиусу фоновых вертикальных стержней
            if (data.VerticalRebarBarType.SameModelDiameter(diameterFt) == false)
            {
                // Проверяем в какую сторону выполняется изменение радиуса
                if (data.HorizontalLocation == BackgroundHorizontalRebarsLocation.Outside)
                {
                    // When horizontal bars are Outside, the offset shrinks by the difference in
                    // radii. Continuing the example, a 16 mm additional bar against a 12 mm
                    // background bar gives 110 − 2 = 108 mm.
                    offsetToLineForFirstLine = (advancedWall.Wall.Width / 2) - rebarCover - ((diameterFt / 2) - (data.VerticalRebarBarType.ModelDiameterFt / 2));
                }
                else
                {
                    // Otherwise the offset grows by the same difference in radii, so the example
                    // gives 112 mm.
                    offsetToLineForFirstLine = (advancedWall.Wall.Width / 2) - rebarCover + ((diameterFt / 2) - (data.VerticalRebarBarType.ModelDiameterFt / 2));
                }
            }

            // Each probe line starts at the face point and rises wallHeight plus one foot. It is
            // then clipped to the parts that lie inside the wall solid.
            var wallHeight = advancedWall.GetFullHeightOfWall();

            Line lineFirst = null, lineSecond = null;

            // Ищем отрезки пересечения с телом стены
            var options = new SolidCurveIntersectionOptions() { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside };

            // Считаем с одной стороны стены
            var firstLinePoint = middlePoint + (advancedWall.Wall.Orientation * offsetToLineForFirstLine);
            var line = Line.CreateBound(firstLinePoint, firstLinePoint + (XYZ.BasisZ * (wallHeight + 1)));
            var curveArray = advancedWall.Geometry.WallSolid.IntersectWithCurve(line, options);
            // The probe only yields a line when the solid intersection returns at least one
            // segment and the tessellation produces at least two points.
            if (curveArray != null && curveArray.SegmentCount > 0)
            {
                var points = new List<XYZ>();
                for (var i = 0; i < curveArray.SegmentCount; i++)
                {
                    points.AddRange(curveArray.GetCurveSegment(i).Tessellate());
                }

                if (points.Count > 1)
                {
                    // Points from every inside segment are merged and sorted by Z, and the line
                    // runs from the lowest point to the highest. If the probe passes through
                    // several separate pieces of solid, the result spans the gap between them as
                    // one line.
                    points = points.OrderBy(p => p.Z).ToList();
                    lineFirst = RenbeRia.Utils.GeometryUtils.TryCreateLine(points.First(), points.Last());
                }
            }

            // Считаем с другой стороны стены
            var secondPoint = middlePoint - (advancedWall.Wall.Orientation * offsetToLineForFirstLine);
            line = Line.CreateBound(secondPoint, secondPoint + (XYZ.BasisZ * (wallHeight + 1)));
            curveArray = advancedWall.Geometry.WallSolid.IntersectWithCurve(line, options);
            if (curveArray != null && curveArray.SegmentCount > 0)
            {
                var points = new List<XYZ>();
                for (var i = 0; i < curveArray.SegmentCount; i++)
                {
                    points.AddRange(curveArray.GetCurveSegment(i).Tessellate());
                }

                if (points.Count > 1)
                {
                    points = points.OrderBy(p => p.Z).ToList();
                    lineSecond = RenbeRia.Utils.GeometryUtils.TryCreateLine(points.First(), points.Last());
                }
            }

            // Item1 is the line on the +Orientation face and Item2 the line on the −Orientation
            // face. Each item stays null when its probe did not produce a line.
            return new Tuple<Line, Line>(lineFirst, lineSecond);
        }

        /// <summary>
        /// Вычисление вспомогательных линий для создания фоновой горизонтальной арматуры
        /// </summary>
        [CanBeNull]
        public static List<Line> CalculateBackgroundHorizontalHelpLines(AdvancedWall advancedWall)
        {
            var data = advancedWall.ReinforcementData;
            var upDirection = advancedWall.UpDirection;

            var helpLines = new List<Line>();

            // Both point lists are replaced on every call. They are refilled at the end of the
            // method from the help lines that survive all the cuts.
            advancedWall.PointsOfHorizontalRebarsForWall0End = new List<XYZ>();
            advancedWall.PointsOfHorizontalRebarsForWall1End = new List<XYZ>();

            var step = data.HorizontalStep.MmToFt();
            var topThickeningStep = data.HorizontalTopThickeningStep.MmToFt();
            var bottomThickeningStep = data.HorizontalBottomThickeningStep.MmToFt();

            BackgroundHelpers.GetStartAndEndPointsForHorizontalRebars(
                advancedWall,
                out var firstRowStartPoint,
                out var firstRowEndPoint,
                out var secondRowStartPoint,
                out var secondRowEndPoint);

            // The first bar offset comes from the explicit setting when one is given. Otherwise it
            // is the bottom thickening step when bottom thickening is on, or else the normal step.
            // For example, a 200 mm step with a 100 mm thickening step and no explicit offset
            // gives 100 mm.
            var firstOffsetZ = data.HorizontalSetFirstRebarOffset 
                ? data.HorizontalFirstRebarOffset.MmToFt() 
                : data.HorizontalBottomThickening ? bottomThickeningStep : step;

            var lastOffsetZ = data.HorizontalSetLastRebarOffset
                ? data.HorizontalLastRebarOffset.MmToFt()
                : data.HorizontalTopThickening ? topThickeningStep : step;

            // Each thickening height is taken either directly in millimetres or as a fraction of
            // the wall height rounded to whole millimetres. For example, a 3000 mm wall with a 1/4
            // fraction gives 750 mm.
            var wallHeight = advancedWall.GetFullHeightOfWall();

            // высота нижнего уширения
            var heightOfBottomPart = data.HorizontalBottomThickeningSetInMm
                ? data.HorizontalBottomThickeningMm.MmToFt()
                : Math.Round(wallHeight.FtToMm() * data.HorizontalBottomThickeningFractionNumerator / data.HorizontalBottomThickeningFractionDenominator).MmToFt();

            // высота верхнего уширения
            var heightOfTopPart = data.HorizontalTopThickeningSetInMm
                ? data.HorizontalTopThickeningMm.MmToFt()
                : Math.Round(wallHeight.FtToMm() * data.HorizontalTopThickeningFractionNumerator / data.HorizontalTopThickeningFractionDenominator).MmToFt();

            // The division routine calls the callback with each bar height z. For every z, the
            // callback builds one line per row at that height.
            RebarSketchUtils.DivideByHeightWithThickening(
               firstRowStartPoint.Z, 
               wallHeight, 
               firstOffsetZ,
               lastOffsetZ,
               data.HorizontalSetLastRebarOffset,
               step,
               data.HorizontalBottomThickening,
               heightOfBottomPart,
               data.HorizontalBottomThickeningStep.MmToFt(),
               data.HorizontalTopThickening,
               heightOfTopPart,
               data.HorizontalTopThickeningStep.MmToFt(),
               z =>
               {
                   var firstHelpLineStart = firstRowStartPoint.GetWithZ(z);
                   var firstHelpLineEnd = firstRowEndPoint.GetWithZ(z);
                   var firstHelpLine = Line.CreateBound(firstHelpLineStart, firstHelpLineEnd);
                   // A line that equals one already in the list is skipped, so two rows that
                   // coincide at the same height add only one line.
                   if (!helpLines.Any(l => l.IsEqualTo(firstHelpLine)))
                       helpLines.Add(firstHelpLine);

                   firstHelpLineStart = secondRowStartPoint.GetWithZ(z);
                   firstHelpLineEnd = secondRowEndPoint.GetWithZ(z);
                   firstHelpLine = Line.CreateBound(firstHelpLineStart, firstHelpLineEnd);
                   if (!helpLines.Any(l => l.IsEqualTo(firstHelpLine)))
                       helpLines.Add(firstHelpLine);
               });

            // Сдвигаем, чтобы не попадать в область вертикальных линий для проверки
            for (var i = 0; i < helpLines.Count; i++)
                helpLines[i] = (Line)helpLines[i].CreateTransformed(
                    Transform.CreateTranslation(upDirection * 1.MmToFt()));

            BackgroundHelpers.CutHorizontalLinesByWallSolid(helpLines, advancedWall);

            // Сдвигаем, чтобы не пересекать смежные линии
            for (var i = 0; i < helpLines.Count; i++)
                helpLines[i] = (Line)helpLines[i].CreateTransformed(
                    Transform.CreateTranslation(upDirection.Negate() * 2.MmToFt()));

            BackgroundHelpers.CutHorizontalLinesByWallSolid(helpLines, advancedWall);

            for (var i = 0; i < helpLines.Count; i++)
                helpLines[i] = (Line)helpLines[i].CreateTransformed(
                    Transform.CreateTranslation(upDirection * 1.MmToFt()));

            // Удаляем линии, лежащие на горизонтальных гранях
            BackgroundHelpers.RemoveHorizontalLinesThatLieOnHorizontalFaces(helpLines, advancedWall);

            ReinforcementUtils.RemoveHelpLinesThatTooSmall(helpLines);

            // Эти линии нужны для вычисления контрольных точек для (например) проверки перепусков для 
            // горизонтальных радиусных арматурных стержней
            var processedZ = new HashSet<int>();
            foreach (var line in helpLines)
            {
                // Heights are truncated to whole millimetres for the duplicate check. For example,
                // 1200.7 mm and 1200.2 mm both count as level 1200, so the two rows at one level
                // add a single pair of control points.
                var height = line.GetEndPoint(0).Z;
                if (!processedZ.Add((int)height.FtToMm()))
                    continue;
                // The control points come from the first row's start and end projected onto the
                // wall location plane, placed at the line's height. They are added in help-line
                // order, not sorted by height.
                var linePoint = advancedWall.LocationPlane.ProjectOnto(firstRowStartPoint);
                var newLineFirstPoint = new XYZ(linePoint.X, linePoint.Y, height);
                advancedWall.PointsOfHorizontalRebarsForWall0End.Add(newLineFirstPoint);

                linePoint = advancedWall.LocationPlane.ProjectOnto(firstRowEndPoint);
                var newLineSecondPoint = new XYZ(linePoint.X, linePoint.Y, height);
                advancedWall.PointsOfHorizontalRebarsForWall1End.Add(newLineSecondPoint);
            }

            return helpLines;
        }

        /// <summary>
        /// Вычисление линий для создания горизонтальной арматуры U образного вида
        /// </summary>
        public static List<RebarCreationData> CalculateDataForHorizontalUShaped(AdvancedWall advancedWall)
        {
            // Builds one U-shaped bar per distinct background horizontal level at each end of the
            // wall. It returns an empty list when there are fewer than two background vertical
            // lines. LinesOfBackgroundVerticalRebars must not be null, or ToList throws.
            var data = advancedWall.ReinforcementData;

            var result = new List<RebarCreationData>();

            var pairs = advancedWall.LinesOfBackgroundVerticalRebars.ToList();
            if (pairs.Count < 2)
                return result;

            // Данный код нужен для линий полученных из обрезки (BackgroundHelpers.TryGetShortenLinesForAloneBackgroundVerticalRebars)
            // A так как они разбросаны(по историческим причинам), то нужна сортировка
            var sortPt = advancedWall.LocationLine.GetEndPoint(0) - advancedWall.LocationLine.Direction * 100;
            // sortPt lies 100 feet behind endpoint 0, against the location line direction. Sorting
            // by distance to it orders the vertical lines from the endpoint-0 end towards the
            // other end, so First and Last are the two extreme lines.
            pairs.Sort((p1, p2) => 
                p1.MiddlePoint.DistanceTo(sortPt).CompareTo(p2.MiddlePoint.DistanceTo(sortPt)));

            var horizontalDiameter = data.HorizontalUShapedRebarBarType.ModelDiameterFt;
            var verticalDiameter = data.VerticalRebarBarType.ModelDiameterFt;
            var endDiameter = data.EndVerticalAdditionalBarRebarBarType.ModelDiameterFt;

            // This is the length of the U's back, across the wall thickness: width minus both
            // covers plus the U diameter plus the vertical diameter. For example, 300 − 2×30 + 10
            // + 12 = 262 mm. The end bar diameter replaces the vertical diameter only for Outside
            // placement when end bars are created and are thicker.
            var edgeLengthOfWallSide = 
                data.HorizontalLocation == BackgroundHorizontalRebarsLocation.Outside
                && data.EndVerticalAdditionalBarsCreate 
                && endDiameter > verticalDiameter
                ? advancedWall.Width - (data.VerticalBinding.MmToFt() * 2) + horizontalDiameter + endDiameter
                : advancedWall.Width - (data.VerticalBinding.MmToFt() * 2) + horizontalDiameter + verticalDiameter;

            // When background horizontal bars are also created, the U is raised by half their
            // diameter plus half its own. For example, 12 mm and 10 mm bars give 11 mm, so the two
            // bars touch instead of occupying the same level.
            var zOffset = data.HorizontalUShapedNotCreateHorizontalRebars
                ? 0
                : data.HorizontalRebarBarType.ModelDiameterFt / 2 + horizontalDiameter / 2;

            var horizontalLines = advancedWall.LinesOfBackgroundHorizontalRebars;
            var rebarSetZ = new HashSet<double>();
            foreach (var line in horizontalLines)
            {
                // Levels are rounded to whole millimetres in a set, so the two face lines at one
                // height produce only one U at each end.
                rebarSetZ.Add(Math.Round(line.Origin.Z.FtToMm()));
            }

            var firstShapes = new List<BaseShapeHolder>();
            var secondShapes = new List<BaseShapeHolder>();

            var firstPair = pairs.First();
            var lastPair = pairs.Last();

            // This direction points from the first extreme vertical line to the last one, measured
            // at zero Z. The first U's legs extend along it, and the second U's legs extend
            // against it.
            var locationDirection = (lastPair.ZeroZMiddlePoint - firstPair.ZeroZMiddlePoint).Normalize();
            foreach (double z in rebarSetZ)
            {
                // The U starts at whichever location-line endpoint is closer to the first pair. It
                // is then moved inward by the end cover plus half the bar diameter.
                var start = advancedWall.LocationLine.GetEndPoint(0)
                    .DistanceTo(firstPair.ZeroZMiddlePoint) <
                    advancedWall.LocationLine.GetEndPoint(1).DistanceTo(firstPair.ZeroZMiddlePoint)
                    ? advancedWall.LocationLine.GetEndPoint(0)
                    : advancedWall.LocationLine.GetEndPoint(1);

                start += (data.HorizontalEndCover.MmToFt() + horizontalDiameter.GetHalf()) * locationDirection;

                start = new XYZ(start.X, start.Y, z.MmToFt() + zOffset);

                var edgeStart = start + (advancedWall.Wall.Orientation * edgeLengthOfWallSide.GetHalf());
                var edgeEnd = start - (advancedWall.Wall.Orientation * edgeLengthOfWallSide.GetHalf());

                XYZ endStart, endEnd;

                // BothByWallLength gives both legs the full location-line length. OneByWallLength
                // makes the +Orientation leg full and the other leg the set length minus half the
                // diameter. BothByLength makes both legs the set length minus half the diameter.
                // Any other value throws.
                if (data.HorizontalUShapedEndsType == HorizontalUShapedEndsType.BothByWallLength)
                {
                    endStart = edgeStart + locationDirection * advancedWall.LocationLine.Length;
                    endEnd = edgeEnd + locationDirection * advancedWall.LocationLine.Length;
                }
                else if (data.HorizontalUShapedEndsType == HorizontalUShapedEndsType.OneByWallLength)
                {
                    endStart = edgeStart + locationDirection * advancedWall.LocationLine.Length;
                    endEnd = edgeEnd + locationDirection * (data.HorizontalUShapedEndsLength.MmToFt() - horizontalDiameter.GetHalf());
                }
                else if (data.HorizontalUShapedEndsType == HorizontalUShapedEndsType.BothByLength)
                {
                    endStart = edgeStart + locationDirection * (data.HorizontalUShapedEndsLength.MmToFt() - horizontalDiameter.GetHalf());
                    endEnd = edgeEnd + locationDirection * (data.HorizontalUShapedEndsLength.MmToFt() - horizontalDiameter.GetHalf());
                }
                else
                {
                    throw new ArgumentOutOfRangeException(nameof(data.HorizontalUShapedEndsType));
                }

                // Each shape holds the curves in the order leg, back, leg. Both legs pass through
                // GetLineIntersectedWithSolid together with their corner point, the wall solid and
                // the end cover.
                firstShapes.Add(new ShapeHolder(new List<Curve>(3)
                {
                    RebarSketchUtils.GetLineIntersectedWithSolid(
                        Line.CreateBound(endStart, edgeStart),
                        edgeStart,
                        advancedWall.Solid,
                        data.HorizontalEndCover),
                    Line.CreateBound(edgeStart, edgeEnd),
                    RebarSketchUtils.GetLineIntersectedWithSolid(
                        Line.CreateBound(edgeEnd, endEnd),
                        edgeEnd,
                        advancedWall.Solid,
                        data.HorizontalEndCover)
                }, start));
                
                // Вторая пара линий
                start = advancedWall.LocationLine.GetEndPoint(0)
                    .DistanceTo(lastPair.ZeroZMiddlePoint) <
                        advancedWall.LocationLine.GetEndPoint(1).DistanceTo(lastPair.ZeroZMiddlePoint)
                        ? advancedWall.LocationLine.GetEndPoint(0)
                        : advancedWall.LocationLine.GetEndPoint(1);

                // The second U starts at the location-line endpoint nearer the last pair and is
                // moved back toward the wall interior, so its legs point the opposite way.
                start -= (data.HorizontalEndCover.MmToFt() + horizontalDiameter.GetHalf()) * locationDirection;

                // The second U sits one extra bar diameter higher than the first. Where the legs
                // of the two Us overlap along the wall, for example with full-length legs, they do
                // not lie at the same height.
                start = new XYZ(start.X, start.Y, z.MmToFt() + zOffset + horizontalDiameter);
                
                edgeStart = start + (advancedWall.Wall.Orientation * edgeLengthOfWallSide.GetHalf());
                edgeEnd = start - (advancedWall.Wall.Orientation * edgeLengthOfWallSide.GetHalf());

                if (data.HorizontalUShapedEndsType == HorizontalUShapedEndsType.BothByWallLength)
                {
                    endStart = edgeStart - locationDirection * advancedWall.LocationLine.Length;
                    endEnd = edgeEnd - locationDirection * advancedWall.LocationLine.Length;
                }
                else if (data.HorizontalUShapedEndsType == HorizontalUShapedEndsType.OneByWallLength)
                {
                    // This branch mirrors the first U: here the short leg is on the +Orientation
                    // side and the full leg on the −Orientation side. As a result, the two
                    // full-length legs run along opposite faces.
                    endStart = edgeStart - locationDirection * (data.HorizontalUShapedEndsLength.MmToFt() - horizontalDiameter.GetHalf());
                    endEnd = edgeEnd - locationDirection * advancedWall.LocationLine.Length;
                }
                else if (data.HorizontalUShapedEndsType == HorizontalUShapedEndsType.BothByLength)
                {
                    endStart = edgeStart - locationDirection * (data.HorizontalUShapedEndsLength.MmToFt() - horizontalDiameter.GetHalf());
                    endEnd = edgeEnd - locationDirection * (data.HorizontalUShapedEndsLength.MmToFt() - horizontalDiameter.GetHalf());
                }
                else
                {
                    throw new ArgumentOutOfRangeException(nameof(data.HorizontalUShapedEndsType));
                }

                secondShapes.Add(new ShapeHolder(new List<Curve>(3)
                {
                    RebarSketchUtils.GetLineIntersectedWithSolid(
                        Line.CreateBound(endStart, edgeStart),
                        edgeStart,
                        advancedWall.Solid,
                        data.HorizontalEndCover),
                    Line.CreateBound(edgeStart, edgeEnd),
                    RebarSketchUtils.GetLineIntersectedWithSolid(
                        Line.CreateBound(edgeEnd, endEnd),
                        edgeEnd,
                        advancedWall.Solid,
                        data.HorizontalEndCover)
                }, start));
            }

            // The shapes at the first end are converted first and those at the second end follow,
            // so the result lists all first-end bars before any second-end bar.
            result.AddRange(
                RebarSketchUtils.CreateReinforcementDataFromShapeLists(
                    firstShapes,
                    advancedWall.UpDirection,
                    advancedWall.Wall,
                    null));

            result.AddRange(
                RebarSketchUtils.CreateReinforcementDataFromShapeLists(
                    secondShapes,
                    advancedWall.UpDirection,
                    advancedWall.Wall,
                    null));

            return result;
        }

        /// <summary>
        /// Вычисление линий для создания горизонтальной фоновой арматуры.
        /// </summary>
        public static List<RebarCreationData> CalculateDataForBackgroundHorizontalRebars(AdvancedWall advancedWall)
        {
            // Converts the stored background horizontal lines directly into creation data.
            // LinesOfBackgroundHorizontalRebars must already be filled, or ToList throws on null.
            return RebarSketchUtils.CreateReinforcementDataFromParallelLines(
                advancedWall.LinesOfBackgroundHorizontalRebars.ToList(),
                advancedWall.UpDirection,
                advancedWall.Wall,
                false).ToList();
        }
    }
}
