/*
 * Computes the geometry of vertical reinforcement for one wall. There are three kinds of output:
 * bar polylines at wall intersections, evenly stepped pairs of vertical help lines along each wall
 * part, and extra pairs at free wall ends and next to adjacent walls. The first method returns its
 * bars as RebarCreationData; the others store their results on the AdvancedWall through
 * AddLinePairs, AddEndAdditionalLinePairs and TryAddVerticalLinePair. All of them read the wall's
 * ReinforcementData and its end and cross intersections. Millimetre settings are converted to feet
 * with MmToFt before they are combined with Revit coordinates.
 */
namespace jalviTec.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Enums;
    using RenbeRia.Utils;
    using Models;
    using Reinforcement.Common.Models;
    using Reinforcement.Common.Models.Intersections;
    using ReinforcementCalculation;

    /// <summary>
    /// Сервис для расчета трассировок стержней армирования
    /// </summary>
    public static partial class ReinforcementCalculationService
    {
        /// <summary>
        /// Расчет данных для вертикальных стержней на пересечениях стен
        /// </summary>
        public static List<RebarCreationData> CalculateDataForIntersectionsVerticalRebars(AdvancedWall advancedWall)
        {
            // Returned as is, and empty, when the wall has no intersections at all.
            var result = new List<RebarCreationData>();
            
            // Collection order is end 0, end 1, then cross intersections, so bars come out grouped
            // in that order.
            var intersections = new List<BaseIntersection>();
            if (advancedWall.AdvancedEnd0Intersection != null)
                intersections.Add(advancedWall.AdvancedEnd0Intersection);
            if (advancedWall.AdvancedEnd1Intersection != null)
                intersections.Add(advancedWall.AdvancedEnd1Intersection);
            advancedWall.CrossIntersectionsWithThisWall.ForEach(intersections.Add);

            if (!intersections.Any())
                return result;

            // Допуск для сравнения величины заглушки с нулем
            const double safeOffset = 0.01;

            // The flag is set once per wall, not per intersection. If an end 1 intersection
            // exists, every bar built below gets the negated location direction, including bars at
            // end 0 and at cross intersections.
            int multiplyJointsDisplacementDirection = 0;
            if (advancedWall.AdvancedEnd1Intersection is not null)
                multiplyJointsDisplacementDirection = 1;

            var reinforcementData = advancedWall.ReinforcementData;

            // Passed to every help line query so the lines span the wall's full height.
            var fullHeight = advancedWall.GetFullHeightOfWall();
            // The cover is in feet from here on and is only used to pull a bar top down, never to
            // raise it.
            var verticalEndCover = NumericExtensions.MmToFt(reinforcementData.VerticalEndCover);
            // This diameter is used only by the Bottle branch, as the sideways offset of the
            // cranked top segment.
            var verticalInIntersectionsRebarDiameter = reinforcementData.VerticalInIntersectionsUseMainVerticalSettings
                ? reinforcementData.VerticalRebarBarType.ModelDiameterFt
                : reinforcementData.VerticalInIntersectionsRebarBarType.ModelDiameterFt;

            // The lookup runs for every joint type except None, and only when UpperFloors is still
            // empty, so a second call on the same wall does not repeat it.
            if (reinforcementData.IntersectionVerticalJointsType != IntersectionVerticalJointsType.None)
            {
                // Нужно найти элементы выше этой стены для вычисления высоты заглушек, то есть длины вертикальных стержней
                if (!advancedWall.UpperFloors.Any())
                {
                    advancedWall.FindUpperElements();
                }
            }

            // Each intersection is cast to WallsIntersection, so every intersection in the list
            // must be of that type or the cast throws InvalidCastException.
            foreach (var intersection in intersections)
            {
                // Each help line returned here becomes exactly one bar, or none if its line cannot
                // be built.
                var verticalLines = BackgroundHelpers.GetVerticalRebarsHelpLinesFromIntersection(
                    advancedWall, (WallsIntersection)intersection, fullHeight).ToList();

                // No joint: the bar runs from the help line bottom to its top lowered by the end
                // cover.
                if (reinforcementData.IntersectionVerticalJointsType == IntersectionVerticalJointsType.None)
                {
                    foreach (var line in verticalLines)
                    {
                        // Example: a help line from z 0 to z 10 ft with a 50 mm cover (about 0.164
                        // ft) gives a bar ending at about z 9.836 ft. A null from TryCreateLine
                        // skips the bar without error.
                        var rebarLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(line.GetEndPoint(0), line.GetEndPoint(1) - XYZ.BasisZ * verticalEndCover);
                        if (rebarLine is not null)
                        {
                            // A single straight segment with count 1, laid out along the wall
                            // direction chosen by the flag above.
                            result.Add(new RebarCreationData(
                                new List<Line>() { rebarLine },
                                multiplyJointsDisplacementDirection == 0
                                    ? advancedWall.LocationLine.Direction
                                    : advancedWall.LocationLine.Direction.Negate(),
                                1,
                                advancedWall.Wall));
                        }
                    }
                }
                else if (reinforcementData.IntersectionVerticalJointsType == IntersectionVerticalJointsType.StickOut)
                {
                    // Stick-out joint: the bar top is raised above the help line instead of being
                    // covered.
                    var foundationStickOut = NumericExtensions.MmToFt(reinforcementData.IntersectionVerticalJointsStickOut);
                    foreach (var line in verticalLines)
                    {
                        // Example: a 500 mm stick-out adds about 1.64 ft above the help line top,
                        // with no cover deducted.
                        var rebarLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(line.GetEndPoint(0), line.GetEndPoint(1) + XYZ.BasisZ * foundationStickOut);
                        if (rebarLine is not null)
                        {
                            result.Add(new RebarCreationData(
                                new List<Line>() { rebarLine },
                                multiplyJointsDisplacementDirection == 0
                                    ? advancedWall.LocationLine.Direction
                                    : advancedWall.LocationLine.Direction.Negate(),
                                1,
                                advancedWall.Wall));
                        }
                    }
                }
                else
                {
                    #region ---------------------------------------------------------- Вертикальный или гнутый фальц

                    // Straight joint: the length comes from the per-line anchoring rather than
                    // from a fixed setting.
                    if (reinforcementData.IntersectionVerticalJointsType == IntersectionVerticalJointsType.Straight)
                    {
                        foreach (var line in verticalLines)
                        {
                            // Величина заглушки 
                            var anchoring = BackgroundHelpers.GetVerticalIntersectionJointAnchoring((WallsIntersection)intersection, line, out _);

                            // An anchoring smaller than 0.01 ft in magnitude (about 3 mm) counts
                            // as no joint, so the cover is applied. Otherwise the top is moved by
                            // the signed anchoring, so a negative value shortens the bar.
                            Line rebarLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(
                                line.GetEndPoint(0),
                                Math.Abs(anchoring) < safeOffset
                                    ? line.GetEndPoint(1) - XYZ.BasisZ * verticalEndCover
                                    : line.GetEndPoint(1) + XYZ.BasisZ * anchoring);
                            if (rebarLine is not null)
                            {
                                result.Add(new RebarCreationData(
                                    new List<Line>() { rebarLine },
                                    multiplyJointsDisplacementDirection == 0
                                        ? advancedWall.LocationLine.Direction
                                        : advancedWall.LocationLine.Direction.Negate(),
                                    1,
                                    advancedWall.Wall));
                            }
                        }
                    }
                    else if (reinforcementData.IntersectionVerticalJointsType == IntersectionVerticalJointsType.Bottle)
                    {
                        // Bottle joint: each bar is either a plain straight bar or a three-segment
                        // cranked bar, depending on its anchoring.
                        foreach (var line in verticalLines)
                        {
                            // The out value is the height, above the help line top, where the
                            // offset vertical jog starts.
                            var anchoring = BackgroundHelpers.GetVerticalIntersectionJointAnchoring((WallsIntersection)intersection, line, out var additionalAnchoring);
                            // Same 0.01 ft tolerance as the straight joint: a near-zero anchoring
                            // gives a plain bar with the cover deducted.
                            if (Math.Abs(anchoring) < safeOffset)
                            {
                                // Стержень без заглушки
                                Line rebarLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(
                                    line.GetEndPoint(0),
                                    line.GetEndPoint(1) - XYZ.BasisZ * verticalEndCover);
                                if (rebarLine is not null)
                                {
                                    result.Add(new RebarCreationData(
                                        new List<Line>() { rebarLine },
                                        multiplyJointsDisplacementDirection == 0
                                            ? advancedWall.LocationLine.Direction
                                            : advancedWall.LocationLine.Direction.Negate(),
                                        1,
                                        advancedWall.Wall));
                                }
                            }
                            else
                            {
                                // Стержень с заглушкой

                                // Внутренняя компонента
                                var direction = GetDisplacementVectorForBendJointInIntersection((WallsIntersection)intersection, line);

                                // Будем расчитывать от вершины линии рабочей длины, в неё включим 1см для заглушки

                                Line lineToIntersection = RenbeRia.Utils.GeometryUtils.TryCreateLine(
                                    line.GetEndPoint(0),
                                    line.GetEndPoint(1) + XYZ.BasisZ * NumericExtensions.MmToFt(10));

                                // The crank is shifted sideways from the help line top by exactly
                                // one bar diameter along the displacement direction.
                                XYZ thirdPoint = line.GetEndPoint(1) + direction * verticalInIntersectionsRebarDiameter;

                                // Example: with help line top H, additionalAnchoring 300 mm and
                                // anchoring 800 mm, the jog runs from H+290 mm to H+800 mm above
                                // the offset point.
                                Line jogLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(
                                    thirdPoint + XYZ.BasisZ * (additionalAnchoring - NumericExtensions.MmToFt(10)),
                                    thirdPoint + XYZ.BasisZ * anchoring);

                                // The slanted segment joins H+10 mm on the original axis to the
                                // jog start on the offset axis, so the three curves form one
                                // continuous chain.
                                Line secondLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(
                                    lineToIntersection.GetEndPoint(1),
                                    jogLine.GetEndPoint(0));

                                // This overload takes no count. The bar normal is the displacement
                                // direction crossed with Z, so it lies horizontal and
                                // perpendicular to the crank.
                                result.Add(new RebarCreationData(
                                    new List<Curve>(3) { lineToIntersection, secondLine, jogLine },
                                    direction.CrossProduct(XYZ.BasisZ).Normalize(),
                                    advancedWall.Wall));
                            }
                        }
                    }

                    #endregion
                }
            }

            // The list holds one entry per created bar, across all intersections.
            return result;
        }

        /// <summary>
        /// Формирование пар вертикальных линий для фонового армирования
        /// </summary>
        /// <param name="advancedWall">Стена</param>
        public static void CalculateBackgroundVerticalHelpLinePairs(this AdvancedWall advancedWall)
        {
            // The diameter of the main vertical bar type goes to every pair added below.
            var data = advancedWall.ReinforcementData;
            var diameter = data.VerticalRebarBarType.ModelDiameterFt;
            var allLinePairs = new List<VerticalLinePair>();
            var verticalStep = NumericExtensions.MmToFt(data.VerticalStep);
            // Each wall part is laid out on its own, and its pairs are sorted and shifted before
            // they join the shared list.
            var wallParts = BackgroundHelpers.GetWallParts(advancedWall);
            foreach (var wallPart in wallParts)
            {
                var wallPartLinePairs = new List<VerticalLinePair>();
                var startPoint = wallPart.VerticalRebarsStartPoint;
                var endPoint = wallPart.VerticalRebarsEndPoint;
                // Positions below are measured along this unit vector from the part's start point;
                // some schemes place points slightly beyond either end.
                var vector = (endPoint - startPoint).Normalize();
                var distance = startPoint.DistanceTo(endPoint);
                // Example: distance 1040 mm and step 200 mm give n = 5 whole steps and a remainder
                // r = 40 mm.
                var r = distance % verticalStep;
                var n = (int)(distance / verticalStep);
                // A remainder under 0.01 ft is treated as zero, so the step divides the part
                // exactly.
                if (Math.Abs(r) < 0.01)
                {
                    // n+1 points from start to end inclusive. Example: 1000 mm at a 200 mm step
                    // gives points at 0, 200, 400, 600, 800 and 1000.
                    for (var i = 0; i <= n; i++)
                    {
                        var point = startPoint + vector * verticalStep * i;
                        if (i == 0 && wallPart.IntersectionNearStartPoint is null)
                            wallPartLinePairs.TryAddVerticalLinePair(advancedWall, point, diameter);
                        else if (i == n && wallPart.IntersectionNearEndPoint is null)
                            wallPartLinePairs.TryAddVerticalLinePair(advancedWall, point, diameter);
                        else
                            wallPartLinePairs.TryAddVerticalLinePair(advancedWall, point, diameter);
                    }
                }
                else
                {
                    // Middle: whole steps are laid from both ends, and the leftover span is placed
                    // in the middle.
                    if (data.VerticalAdditionalStepPosition == AdditionalStepPosition.Middle)
                    {
                        // A remainder no more than one diameter plus 50 mm is too short a gap. It
                        // is replaced by half of (step + r), rounded to 10 mm with Math.Round ties
                        // to even. Example: r 40 mm, diameter 12 mm gives 28 < 50, so r becomes
                        // 120 mm.
                        if (r - data.VerticalRebarBarType.ModelDiameterFt < NumericExtensions.MmToFt(50))
                        {
                            r = NumericExtensions.MmToFt(Math.Round((NumericExtensions.FtToMm(verticalStep + r) / 2) / 10) * 10);
                        }

                        // До середины - шаг
                        var mod = n / 2;
                        // Points at 0 to mod steps from the start, with mod = n/2. Example: 1040
                        // mm, n 5, mod 2 gives 0, 200 and 400. The middle point added after the
                        // loops sits at mod steps plus r, here 400 + 120 = 520.
                        for (var i = 0; i <= mod; i++)
                        {
                            var point = startPoint + vector * verticalStep * i;
                            if (i == 0 && wallPart.IntersectionNearStartPoint is null)
                                wallPartLinePairs.TryAddVerticalLinePair(advancedWall, point, diameter);
                            else
                                wallPartLinePairs.TryAddVerticalLinePair(advancedWall, point, diameter);
                        }

                        // После середины - шаг
                        for (var i = 0; i < n - mod; i++)
                        {
                            // n − mod points stepping back from the end. Example: 1040, 840 and
                            // 640, so the gaps around the middle point 520 are 120 and 120 instead
                            // of a single 240.
                            var point = endPoint - vector * verticalStep * i;
                            if (i == n - mod - 1 && wallPart.IntersectionNearEndPoint is null)
                                wallPartLinePairs.TryAddVerticalLinePair(advancedWall, point, diameter);
                            else
                                wallPartLinePairs.TryAddVerticalLinePair(advancedWall, point, diameter);
                        }

                        // Середина
                        wallPartLinePairs.TryAddVerticalLinePair(
                            advancedWall,
                            startPoint + (vector * verticalStep * mod) + (vector * r),
                            diameter);
                    }
                    else if (data.VerticalAdditionalStepPosition == AdditionalStepPosition.OnEnd)
                    {
                        // OnEnd: the short leftover gap goes at one end. If the remainder is too
                        // small, half of (step + r) is used. One whole step is then given up at a
                        // free end, or r becomes 50 mm plus VerticalBinding when both ends have
                        // intersections.
                        if (r - data.VerticalRebarBarType.ModelDiameterFt < NumericExtensions.MmToFt(50))
                        {
                            // Free end: a point is placed r before the end. Example: 1040 mm gives
                            // r 120 and n 4, so the point is at 920.
                            if (wallPart.IntersectionNearEndPoint is null)
                            {
                                // первый шаг в конце
                                r = NumericExtensions.MmToFt(Math.Round((NumericExtensions.FtToMm(verticalStep + r) / 2) / 10) * 10);
                                n -= 1;
                                wallPartLinePairs.TryAddVerticalLinePair(advancedWall, endPoint - vector * r, diameter);
                            }
                            else if (wallPart.IntersectionNearStartPoint is null)
                            {
                                // первый шаг в начале
                                r = NumericExtensions.MmToFt(Math.Round((NumericExtensions.FtToMm(verticalStep + r) / 2) / 10) * 10);
                                // Free start, end at an intersection: the same rule mirrored, with
                                // a point r after the start (120 mm in the example).
                                n -= 1;
                                wallPartLinePairs.TryAddVerticalLinePair(advancedWall, startPoint + vector * r, diameter);
                            }
                            else
                            {
                                // первый шаг в начале и конце - добавляем 50 со смещением
                                r = NumericExtensions.MmToFt(50 + data.VerticalBinding);
                            }
                        }

                        // Whole steps are laid from the start when the end is free, otherwise from
                        // the end. Example with a free end: 0, 200, 400, 600, 800, then 920 and
                        // 1040.
                        for (var i = 0; i <= n; i++)
                        {
                            if (wallPart.IntersectionNearEndPoint is null)
                            {
                                var point = startPoint + vector * verticalStep * i;
                                wallPartLinePairs.TryAddVerticalLinePair(advancedWall, point, diameter);
                            }
                            else
                            {
                                // первый шаг в конце
                                var point = endPoint - vector * verticalStep * i;
                                wallPartLinePairs.TryAddVerticalLinePair(advancedWall, point, diameter);
                            }
                        }

                        // A closing point goes at the free end, or at the start when only the
                        // start is free. With both ends at intersections it goes at startPoint
                        // minus one step plus r.
                        if (wallPart.IntersectionNearEndPoint is null)
                        {
                            wallPartLinePairs.TryAddVerticalLinePair(advancedWall, endPoint, diameter);
                        }
                        else if (wallPart.IntersectionNearStartPoint is null)
                        {
                            wallPartLinePairs.TryAddVerticalLinePair(advancedWall, startPoint, diameter);
                        }
                        else
                        {
                            // первый шаг в начале и конце - добавляем 50 со смещением
                            wallPartLinePairs.TryAddVerticalLinePair(
                                advancedWall,
                                startPoint - vector * NumericExtensions.MmToFt(data.VerticalStep) + (vector * r),
                                diameter);
                        }
                    }
                    else if (data.VerticalAdditionalStepPosition == AdditionalStepPosition.OnBothEnd)
                    {
                        // OnBothEnd with both ends free: the remainder is split equally between
                        // the two ends.
                        if (wallPart.IntersectionNearEndPoint is null && wallPart.IntersectionNearStartPoint is null)
                        {
                            for (var i = 0; i <= n; i++)
                            {
                                // Example: 1040 mm and r 40 mm give points at 20, 220 and on to
                                // 1020, plus the exact start 0 and end 1040 added next.
                                var point = startPoint + (r / 2 * vector) + (vector * verticalStep * i);
                                wallPartLinePairs.TryAddVerticalLinePair(advancedWall, point, diameter);
                            }

                            wallPartLinePairs.TryAddVerticalLinePair(advancedWall, startPoint, diameter);
                            wallPartLinePairs.TryAddVerticalLinePair(advancedWall, endPoint, diameter);
                        }
                        else
                        {
                            // Only the start is at an intersection. The stepped row starts (step −
                            // r)/2 before the start point, so the last regular point lands that
                            // far short of a whole step from the end.
                            if (wallPart.IntersectionNearEndPoint is null)
                            {
                                // Начало со смещением
                                var startOffset = (verticalStep - r) / 2 * vector;
                                // Example: 1040 mm with offset 80 gives −80, 120, 320, 520, 720
                                // and 920, and then the end point at 1040.
                                for (var i = 0; i <= n; i++)
                                {
                                    var point = startPoint - startOffset + (vector * verticalStep * i);
                                    wallPartLinePairs.TryAddVerticalLinePair(advancedWall, point, diameter);
                                }

                                wallPartLinePairs.TryAddVerticalLinePair(advancedWall, endPoint, diameter);
                            }
                            else if (wallPart.IntersectionNearStartPoint is null)
                            {
                                // Конец со смещением
                                var startOffset = (verticalStep - r) / 2 * vector;
                                // Mirror case: the row starts (step − r)/2 beyond the end point
                                // and steps back, and the start point is added last.
                                for (var i = 0; i <= n; i++)
                                {
                                    var point = endPoint + startOffset - (vector * verticalStep * i);
                                    wallPartLinePairs.TryAddVerticalLinePair(advancedWall, point, diameter);
                                }

                                wallPartLinePairs.TryAddVerticalLinePair(advancedWall, startPoint, diameter);
                            }
                            else
                            {
                                // Начало со смещением
                                var startOffset = (verticalStep - r) / 2 * vector;
                                // Both ends at intersections: n+2 points spanning distance + step
                                // − r, overhanging (step − r)/2 at each end. Example: 1040 mm
                                // gives −80 to 1120.
                                for (var i = 0; i <= n + 1; i++)
                                {
                                    var point = startPoint - startOffset + (vector * verticalStep * i);
                                    wallPartLinePairs.TryAddVerticalLinePair(advancedWall, point, diameter);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any other position value spreads the points evenly at a spacing no
                        // larger than the step.
                        if (wallPart.IntersectionNearEndPoint is null && wallPart.IntersectionNearStartPoint is null)
                        {
                            wallPartLinePairs.TryAddVerticalLinePair(advancedWall, startPoint, diameter);
                            wallPartLinePairs.TryAddVerticalLinePair(advancedWall, endPoint, diameter);

                            // Дополнительное количество
                            // полная длина
                            var fullDistanceFormEnd = startPoint.DistanceTo(endPoint);
                            n = (int)(fullDistanceFormEnd / verticalStep);

                            // шаг всех от конца
                            var tempStepFromEnd = fullDistanceFormEnd / (n + 1);

                            for (var i = 1; i <= n; i++)
                            {
                                var point = startPoint + (vector * tempStepFromEnd * i);
                                wallPartLinePairs.TryAddVerticalLinePair(advancedWall, point, diameter);
                            }
                        }
                        else
                        {
                            if (wallPart.IntersectionNearEndPoint is null)
                            {
                                // Free end only: a virtual origin one step before the start is
                                // counted into the length but never added itself.
                                var fullDistanceFormStart = startPoint.DistanceTo(endPoint) + NumericExtensions.MmToFt(data.VerticalStep);
                                n = (int)(fullDistanceFormStart / verticalStep);
                                // Example: 1040 + 200 = 1240 mm gives n 6 and a spacing of about
                                // 177.1 mm, so points run from about −22.9 to 862.9, and then the
                                // end point 1040 is added.
                                var tempStepFromStart = fullDistanceFormStart / (n + 1);
                                for (var i = 1; i <= n; i++)
                                {
                                    var point = startPoint - (vector * verticalStep) + (vector * tempStepFromStart * i);
                                    wallPartLinePairs.TryAddVerticalLinePair(advancedWall, point, diameter);
                                }

                                wallPartLinePairs.TryAddVerticalLinePair(advancedWall, endPoint, diameter);
                            }
                            else if (wallPart.IntersectionNearStartPoint is null)
                            {
                                // Mirror case: the virtual origin is one step beyond the end,
                                // points are laid back toward the start, and the start point is
                                // added last.
                                var fullDistanceFormEnd = startPoint.DistanceTo(endPoint) + NumericExtensions.MmToFt(data.VerticalStep);
                                n = (int)(fullDistanceFormEnd / verticalStep);
                                var tempStepFromEnd = fullDistanceFormEnd / (n + 1);
                                for (var i = 1; i <= n; i++)
                                {
                                    var point = endPoint + (vector * verticalStep) - (vector * tempStepFromEnd * i);
                                    wallPartLinePairs.TryAddVerticalLinePair(advancedWall, point, diameter);
                                }

                                wallPartLinePairs.TryAddVerticalLinePair(advancedWall, startPoint, diameter);
                            }
                            else
                            {
                                // Both ends at intersections: virtual origins one step outside
                                // each end. Example: 1440 mm gives n 7 and a spacing of 180, so
                                // points run from −20 to 1060.
                                var fullDistanceFormStart = startPoint.DistanceTo(endPoint) + (NumericExtensions.MmToFt(data.VerticalStep) * 2);
                                n = (int)(fullDistanceFormStart / verticalStep);
                                var tempStepFromStart = fullDistanceFormStart / (n + 1);
                                for (var i = 1; i <= n; i++)
                                {
                                    var point = startPoint - (vector * verticalStep) + (vector * tempStepFromStart * i);
                                    wallPartLinePairs.TryAddVerticalLinePair(advancedWall, point, diameter);
                                }
                            }
                        }
                    }
                }

                // Ascending distance of each pair's middle point from the part start, so the first
                // pair is nearest the start and the last is nearest the end.
                wallPartLinePairs.Sort(
                    (p1, p2) => p1.MiddlePoint.DistanceTo(startPoint).CompareTo(p2.MiddlePoint.DistanceTo(startPoint)));

                // At a free start with a positive shift, the pair nearest the start is moved
                // inward. At least two pairs are needed to define the direction.
                if (wallPart.IntersectionNearStartPoint is null &&
                    wallPart.StartPointShiftInFt > 0 &&
                    wallPartLinePairs.Count > 1)
                {
                    var first = wallPartLinePairs.FirstOrDefault();
                    if (first is not null)
                    {
                        var second = wallPartLinePairs.LastOrDefault();
                        if (second is not null)
                        {
                            // The direction points from the first pair toward the last, so the
                            // first pair moves StartPointShiftInFt along the wall into the part.
                            first.Move((second.MiddlePoint - first.MiddlePoint).Normalize(), wallPart.StartPointShiftInFt);
                        }
                    }
                }

                // The same rule at a free end, moving the last pair back toward the first by
                // EndPointShiftInFt.
                if (wallPart.IntersectionNearEndPoint is null &&
                    wallPart.EndPointShiftInFt > 0 &&
                    wallPartLinePairs.Count > 1)
                {
                    var first = wallPartLinePairs.FirstOrDefault();
                    if (first is not null)
                    {
                        var second = wallPartLinePairs.LastOrDefault();
                        if (second is not null)
                        {
                            second.Move((first.MiddlePoint - second.MiddlePoint).Normalize(), wallPart.EndPointShiftInFt);
                        }
                    }
                }

                // Pairs from all parts are merged only after each part is sorted, so sorting never
                // mixes parts.
                allLinePairs.AddRange(wallPartLinePairs);
            }

            // Вычеркиваем линии внутри полигонов пересечений
            foreach (var item in allLinePairs)
            {
                // Only the two end intersections are tested here, and cross intersections are not.
                // A line is cleared if it lies on either end polygon.
                if (advancedWall.AdvancedEnd0Intersection is not null)
                {
                    if (item.FirstLine is not null && ((WallsIntersection)advancedWall.AdvancedEnd0Intersection).IsVerticalRebarLineOnIntersectionPolygonByVerticalRebarsLocationLines(item.FirstLine))
                    {
                        // Clearing sets the line to null but keeps the pair, so a pair may reach
                        // AddLinePairs with one or both lines null.
                        item.FirstLine = null;
                    }

                    if (item.SecondLine is not null && ((WallsIntersection)advancedWall.AdvancedEnd0Intersection).IsVerticalRebarLineOnIntersectionPolygonByVerticalRebarsLocationLines(item.SecondLine))
                    {
                        item.SecondLine = null;
                    }
                }

                if (advancedWall.AdvancedEnd1Intersection is not null)
                {
                    if (item.FirstLine is not null && ((WallsIntersection)advancedWall.AdvancedEnd1Intersection).IsVerticalRebarLineOnIntersectionPolygonByVerticalRebarsLocationLines(item.FirstLine))
                    {
                        item.FirstLine = null;
                    }

                    if (item.SecondLine is not null && ((WallsIntersection)advancedWall.AdvancedEnd1Intersection).IsVerticalRebarLineOnIntersectionPolygonByVerticalRebarsLocationLines(item.SecondLine))
                    {
                        item.SecondLine = null;
                    }
                }
            }

            // All pairs are handed to the wall in one call, after the crossing-out.
            advancedWall.AddLinePairs(allLinePairs);
        }

        /// <summary>
        /// Формирование дополнительных пар вертикальных линий у концов стены
        /// </summary>
        /// <param name="advancedWall">Стена</param>
        public static void GenerateBackgroundEndsAdditionalVerticalHelpLinePairs(this AdvancedWall advancedWall)
        {
            // The location line runs from end 0 to end 1, so its direction points into the wall
            // from end 0 and its negation points into the wall from end 1.
            var lc = advancedWall.LocationLine;
            if (advancedWall.AdvancedEnd0Intersection == null)
            {
                // Extra pairs are built only at an end with no intersection.
                AddEndAdditionalLinePairs(
                    advancedWall,
                    lc.GetEndPoint(0),
                    lc.Direction);
            }

            if (advancedWall.AdvancedEnd1Intersection == null)
            {
                // The end 1 case uses the same helper with the direction reversed, so both ends
                // lay out inward.
                AddEndAdditionalLinePairs(
                    advancedWall,
                    lc.GetEndPoint(1),
                    lc.Direction.Negate());
            }
        }

        /// <summary>
        /// Формирование дополнительных пар вертикальных линий у концов стены
        /// в пределах пересечений, в которых проводит соответствующая обработка
        /// </summary>
        /// <param name="advancedWall">Стена</param>
        public static void GenerateBackgroundNearIntersectionsAdditionalVerticalHelpLinePairs(this AdvancedWall advancedWall)
        {
            // The tolerance is in feet and decides whether a wall end point already lies on a face
            // of an adjacent wall.
            const double tolerance = 0.01;
            var data = advancedWall.ReinforcementData;
            // The spacing below uses the settings for additional bars, not the main vertical bar
            // settings.
            var diameter = data.NearIntersectionsAdditionalBarRebarBarType.ModelDiameterFt;
            var wallEdgeOffset = NumericExtensions.MmToFt(data.NearIntersectionsAdditionalBarWallEdgeOffset);
            // The end slots may hold null and are skipped in the loop, while cross intersections
            // are appended after them.
            var intersections = new List<BaseIntersection>
            {
                advancedWall.AdvancedEnd0Intersection,
                advancedWall.AdvancedEnd1Intersection
            };
            intersections.AddRange(advancedWall.CrossIntersectionsWithThisWall);
            foreach (var intersection in intersections)
            {
                if (intersection is null)
                    continue;

                // For every intersection, both ends of this wall's location line are examined, not
                // just the end that touches it.
                for (var i = 0; i < 2; i++)
                {
                    var point = advancedWall.LocationLine.GetEndPoint(i);
                    var adjacentWallFaces = new List<XYZ>();
                    foreach (var elementInIntersection in intersection.Elements.OfType<AdvancedWall>())
                    {
                        // Only other walls in the intersection supply faces, because elements are
                        // matched by Revit element Id.
                        if (elementInIntersection.Wall.Id == advancedWall.Wall.Id)
                            continue;

                        foreach (var alongFace in elementInIntersection.Geometry.AlongFaces)
                        {
                            // Each along face is treated as an infinite plane, and the wall end
                            // point is projected perpendicular onto it.
                            var plane = Plane.CreateByNormalAndOrigin(alongFace.FaceNormal, alongFace.Origin);
                            var projectionOnWallFace = RenbeRia.Utils.GeometryUtils.ProjectOnto(plane, point);
                            // An end point already lying on the face is skipped, because it gives
                            // no usable direction.
                            if (projectionOnWallFace.DistanceTo(point) < tolerance)
                                continue;

                            // Only faces whose perpendicular from the point runs along this wall's
                            // axis are kept, which means faces that cut across the wall.
                            if (RenbeRia.Utils.GeometryUtils.IsParallelTo(advancedWall.LocationLine, (projectionOnWallFace - point).Normalize(), 1e-09))
                                adjacentWallFaces.Add(projectionOnWallFace);
                        }
                    }

                    // Without such a face there is no edge to measure from, so this end is
                    // skipped.
                    if (!adjacentWallFaces.Any())
                        continue;

                    // The nearest crossing face is used as the edge the additional bars start
                    // from.
                    var faceWallPoint = GeometryUtils.GetNearestPointTo(point, adjacentWallFaces);
                    // The unit vector runs from that face back toward the wall end point and sets
                    // the layout direction of the row.
                    var vector = (point - faceWallPoint).Normalize();
                    // Example: a wall edge offset of 50 mm puts the first pair 50 mm from the
                    // adjacent face, measured toward this wall's end point.
                    var additionalStepPoint = faceWallPoint + (vector * wallEdgeOffset);
                    // Nothing is added when the first point falls inside the intersection polygon.
                    if (intersection.IsInIntersectionPolygon(additionalStepPoint))
                        continue;

                    var additionalStep = NumericExtensions.MmToFt(data.NearIntersectionsAdditionalBarStep);
                    var count = data.NearIntersectionsAdditionalBarPairNumber;
                    // Up to NearIntersectionsAdditionalBarPairNumber pairs are placed, each one
                    // additionalStep further along the vector.
                    for (var j = 0; j < count; j++)
                    {
                        // The lines are rebuilt from the current point on each pass, because the
                        // point advances after every successful add.
                        var linesForRebar = GetLinesForAdditionalVerticalRebars(
                            advancedWall,
                            additionalStepPoint,
                            data.NearIntersectionsAdditionalBarRebarBarType.ModelDiameterFt);
                        // Pairs are added to the wall with the NearIntersectionAdditional type,
                        // and the new pair is returned through vlp.
                        if (advancedWall.TryAddVerticalLinePair(
                                additionalStepPoint,
                                linesForRebar.Item1,
                                linesForRebar.Item2,
                                VerticalLinePairType.NearIntersectionAdditional,
                                diameter,
                                out var vlp))
                        {
                            // The direction is recorded on each pair before the point moves on to
                            // the next position.
                            vlp.LayoutDirection = vector;
                            additionalStepPoint += vector * additionalStep;
                        }
                        else
                        {
                            // The first rejected pair ends the row for this end, so later
                            // positions are never tried.
                            break;
                        }
                    }
                }
            }
        }
    }
}
