/*
 * Computes rebar geometry for a Revit floor slab and returns it as RebarCreationData lists.
 * CalculateBackgroundHelpLines and DefineBackgroundHelpLinesByAreaReinforcement fill the floor's
 * HelpLines collections for the top and bottom background meshes. While doing so they record,
 * through SetIntersectionData, where those lines cross the slab's outer boundaries and the opening
 * boundaries. The slab-end, opening U-shaped and stirrup methods then read those intersection
 * points, and the opening straight-bar methods read the stored help lines, so help lines must be
 * computed before those methods run. Each intersection point's BasePointForUShapedRebarOnSlabEnds
 * property is overwritten by whichever method touches it last. Settings lengths are in millimetres
 * and are converted to feet with MmToFt before any geometry is built.
 */
namespace pelleLia.Utils.ReinforcementCalculation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using RenbeRia;
    using RenbeRia.Models;
    using RenbeRia.Utils;
    using pelleLia.Application;
    using pelleLia.Enums;
    using pelleLia.Models;
    using Reinforcement.Common.Utils;
    using Reinforcement.Common.Models;

    /// <summary>
    /// Провайдер для расчета геометрии арматурных стержней на <see cref="Floor"/>
    /// </summary>
    public static class ReinforcementCalculationService
    {
        #region For background reinforcement

        /// <summary>
        /// Метод для получения данных арматурных стержней для создания фоновой сетки
        /// </summary>
        /// <param name="floor">Перекрытие</param>
        /// <param name="helpLines">Список чертежных линий</param>
        /// <param name="direction">Направление стержней</param>
        /// <returns>Список сменных данных арматурных стержней для создания</returns>
        public static List<RebarCreationData> GetDataForCreateBackgroundRebars(
            Floor floor,
            IEnumerable<HelpLine> helpLines,
            XYZ direction)
        {
            // Only the bare Line of each help line is passed on, so the edge flags and
            // DirectionToEdge carried by HelpLine play no part here. ToList evaluates the incoming
            // sequence exactly once before the sketch utility receives it.
            return RebarSketchUtils.CreateReinforcementDataFromParallelLines(
                helpLines.Select(l => l.Line).ToList(),
                direction,
                floor,
                false);
        }

        #endregion

        #region For longitudinal u-shaped rebars

        /// <summary>
        /// Метод для подготовки данных для создания продольных П-образных стержней на торцах перекрытия
        /// </summary>
        /// <param name="advancedFloor">Подготовленная модель перекрытия для продвинутого армирования</param>
        /// <param name="rebarBarType">Типоразмер арматурного стержня</param>
        /// <returns>Список сменных данных арматурных стержней для создания</returns>
        /// <remarks>
        /// ВНИМАНИЕ!!!
        /// Фактическая геометрия перекрытия не изменяется при создании арматуры 
        /// только подготовленная модель перекрытия для продвинутого армирования. 
        /// Будьте бдительны, чтобы фактическая толщина защитного слоя (1/2 диаметра стержня) не совпала 
        /// с минимальными размерами границ отверстий, потому что их границы фактически не изменяются, 
        /// необходимо самостоятельно учесть этот момент: либо увеличить защитный слой обетона, 
        /// либо увеличить минимальный допустимый размер границы отверстия)
        /// </remarks>
        public static List<RebarCreationData> CalculateDataForLongitudinalUShapedRebarsOnSlabEnds(
            AdvancedFloor advancedFloor, 
            RebarBarType rebarBarType)
        {
            // Collects U-bars from every curve of every chosen outer boundary. The list stays
            // empty when no curve has longitudinal intersection points.
            var result = new List<RebarCreationData>();
            var rd = advancedFloor.ReinforcementData;
            // The end cover is used twice: it pushes each base point inward from the slab edge,
            // and it is passed on to the shape creator.
            var endCover = rd.RebarsEndCover.MmToFt();
            // Picks which mesh the U-bars follow. With the top option they sit beside top-mesh
            // bars and use the top boundaries; otherwise they follow the bottom mesh.
            var topStep = rd.LongitudinalUShapedRebarsOnSlabEndsStepBy == UShapedRebarsOnSlabEndsStepBy.TopMeshRebars;

            var topDiameter = rd.BackgroundTopMeshLongitudinalWorkingRebarBarType.ModelDiameterFt;
            var botDiameter = rd.BackgroundBottomMeshLongitudinalWorkingRebarBarType.ModelDiameterFt;
            var rebarDiameter = rd.LongitudinalUShapedOnEndsRebarBarType.ModelDiameterFt;
            // The U-bar is shifted sideways by the centre-to-centre distance of two touching bars,
            // so it sits next to the mesh bar rather than on it. Example: a 12 mm mesh bar and a
            // 10 mm U-bar give 6 + 5 = 11 mm, in feet here because ModelDiameterFt is already in
            // feet.
            var bendDiameter = topStep ? topDiameter / 2d + rebarDiameter / 2d : botDiameter / 2d + rebarDiameter / 2d;
            // The leg length from settings loses half the U-bar diameter. For example, 300 mm with
            // a 10 mm bar gives 295 mm, converted to feet.
            var length = rd.LongitudinalUShapedOnEndsRebarLength.MmToFt() - rebarDiameter / 2d;
            var dataForUShapedRebarWithOpening =
                DataForUShapedRebar.Calculate(advancedFloor, rebarDiameter);
            // For the top mesh the offset is negative, so the base point goes down from the top
            // boundary plane by TopLongCenterOffset plus half LongWidth. For the bottom mesh it is
            // positive and rises from the bottom plane by BotLongCenterOffset plus half LongWidth.
            var offSet = topStep
                ? -(dataForUShapedRebarWithOpening.TopLongCenterOffset + dataForUShapedRebarWithOpening.LongWidth / 2d)
                : dataForUShapedRebarWithOpening.BotLongCenterOffset + dataForUShapedRebarWithOpening.LongWidth / 2d;

            // The boundary set must match the mesh chosen above, because the intersection points
            // read below were recorded on that side's boundaries.
            var boundaries = topStep ? advancedFloor.Geometry.TopOuterBoundaries : advancedFloor.Geometry.BottomOuterBoundaries;

            var cutBySlabSolid = rd.LongitudinalUShapedCutBySlabSolid;
            // slabStep is the index stride through the sorted intersections. A multiplicity of 0
            // takes every intersection, and 1 takes every second one.
            var slabStep = (int)rd.LongitudinalUShapedOnEndsStepMultiplicity + 1; // если N - количество в арматуре, то кол-во участков N - 1
            foreach (var outerBoundary in boundaries)
            {
                foreach (var curveInBoundaryData in outerBoundary.Curves)
                {
                    // Intersection points of longitudinal help lines with this boundary curve.
                    // Curves that no longitudinal line crosses are skipped entirely.
                    var boundaryRebarIntersections = curveInBoundaryData.GetLongitudinalIntersectionPoints();
                    if (boundaryRebarIntersections.Count > 0)
                    {
                        foreach (var intersectionPoints in boundaryRebarIntersections)
                        {
                            // Each base point is moved inward from the edge by the end cover and
                            // vertically by offSet. This writes into the shared intersection
                            // objects, replacing any base point an earlier call stored there.
                            intersectionPoints.BasePointForUShapedRebarOnSlabEnds = 
                                intersectionPoints.Point + intersectionPoints.InsideDirection * endCover +
                                advancedFloor.Geometry.UpDirection * offSet;
                        }

                        var firstCurvePoint = curveInBoundaryData.Curve.GetEndPoint(0);
                        var curveEndPoint = curveInBoundaryData.Curve.GetEndPoint(1);
                        // The direction from the curve's first end point to its last orients the
                        // layout so that positive shifts run the same way as the sorted order
                        // below.
                        var curveInBoundaryDirection = (curveEndPoint - firstCurvePoint).Normalize();

                        // Sorting by distance from the curve start puts the points in order along
                        // a straight edge, so the index stride and the "last point" test below
                        // follow the edge.
                        boundaryRebarIntersections.Sort(
                            (i1, i2) =>
                            i1.Point.DistanceTo(firstCurvePoint).CompareTo(i2.Point.DistanceTo(firstCurvePoint)));

                        // U-bars for longitudinal mesh bars are shifted across them, along the
                        // transverse direction. That direction is flipped when it opposes the
                        // curve direction; at a dot product of exactly 0 it is left as is.
                        var layoutDirection = advancedFloor.TransverseDirection;
                        if (layoutDirection.DotProduct(curveInBoundaryDirection) < 0)
                            layoutDirection = layoutDirection.Negate();

                        // Either each U-bar becomes its own single-bar creation data, or
                        // ReinforcementUtils groups the points into sets.
                        if (rd.LongitudinalUShapedCreateEachDetailWithSeparateRebar)
                        {
                            // With 7 intersections and a stride of 2 the loop visits indices 0, 2,
                            // 4 and 6. Index 6 is the last one and gets the opposite shift.
                            for (var i = 0; i < boundaryRebarIntersections.Count; i+= slabStep)
                            {
                                var intersectionPoint = boundaryRebarIntersections[i];
                                // Every bar is shifted forward by bendDiameter, except the last
                                // intersection, which is shifted backward. The last-index test
                                // only matches when the stride lands on it: 6 intersections with a
                                // stride of 2 visit 0, 2 and 4, and none of them is shifted back.
                                var pt = i == boundaryRebarIntersections.Count - 1
                                    ? intersectionPoint.BasePointForUShapedRebarOnSlabEnds -
                                      layoutDirection * bendDiameter
                                    : intersectionPoint.BasePointForUShapedRebarOnSlabEnds + // если последняя пересечение, то уменьшаем отступ на полдиаметра
                                      layoutDirection * bendDiameter;

                                // double.NaN is passed as the minimum length when the option to
                                // skip shorter U-bars is off; otherwise the configured minimum is
                                // converted to feet.
                                var rebarCurves = ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                                    pt,
                                    intersectionPoint.InsideDirection,
                                    advancedFloor.Geometry.UpDirection,
                                    advancedFloor.Geometry.Solid,
                                    rebarBarType,
                                    dataForUShapedRebarWithOpening.LongWidth,
                                    length,
                                    endCover,
                                    cutBySlabSolid,
                                    rd.LongitudinalNotCreateUShapedWithShorterLength ? rd.LongitudinalUShapedMinLength.MmToFt() : double.NaN);
                                // A null or empty curve list from the shape creator produces no
                                // creation data for that position.
                                if (rebarCurves != null && rebarCurves.Any())
                                {
                                    // A set of one bar with zero spacing, laid out along the
                                    // layout direction.
                                    result.Add(new RebarCreationData(
                                        rebarCurves, 
                                        layoutDirection, 
                                        1,
                                        advancedFloor.Floor,
                                        0));
                                }
                            }
                        }
                        else
                        {
                            // The grouped mode passes the same stride, layout direction and shift
                            // to ReinforcementUtils. The lambda's index points into the sorted
                            // list, so sorting must happen before this call for InsideDirection to
                            // match the point.
                            result.AddRange(
                                ReinforcementUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                                    boundaryRebarIntersections,
                                    slabStep,
                                    layoutDirection,
                                    bendDiameter,
                                    advancedFloor.Floor, 
                                    (xyz, i) => ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                                        xyz,
                                        boundaryRebarIntersections[i].InsideDirection,
                                        advancedFloor.Geometry.UpDirection,
                                        advancedFloor.Geometry.Solid,
                                        rebarBarType,
                                        dataForUShapedRebarWithOpening.LongWidth,
                                        length,
                                        endCover,
                                        cutBySlabSolid,
                                        rd.LongitudinalNotCreateUShapedWithShorterLength
                                            ? rd.LongitudinalUShapedMinLength.MmToFt()
                                            : double.NaN)));
                        }
                    }
                }
            }

            return result;
        }

        #endregion

        #region For transverse U-shaped rebar

        /// <summary>
        /// Метод для создания данных арматурных стержней для создания поперечных П-образных стрежней на торцах перекрытия
        /// </summary>
        /// <param name="advancedFloor">Подготовленная модель перекрытия для продвинутого армирования</param>
        /// <param name="rebarBarType">Типоразмер арматурного стержня</param>
        /// <returns>Список сменных данных арматурных стержней для создания</returns>
        /// <remarks>
        /// ВНИМАНИЕ!!!
        /// Фактическая геометрия перекрытия не изменяется при создании арматуры 
        /// только подготовленная модель перекрытия для продвинутого армирования. 
        /// Будьте бдительны, чтобы фактическая толщина защитного слоя (1/2 диаметра стержня) не совпала 
        /// с минимальными размерами границ отверстий, потому что их границы фактически не изменяются, 
        /// необходимо самостоятельно учесть этот момент: либо увеличить защитный слой обетона, 
        /// либо увеличить минимальный допустимый размер границы отверстия)
        /// </remarks>
        public static List<RebarCreationData> CalculateDataForTransverseUShapedRebarsOnSlabEnds(
            AdvancedFloor advancedFloor,
            RebarBarType rebarBarType)
        {
            // Mirrors the longitudinal slab-end method, using transverse intersection points and
            // laying out along the longitudinal direction.
            var result = new List<RebarCreationData>();
            var rd = advancedFloor.ReinforcementData;
            var endCover = rd.RebarsEndCover.MmToFt();
            // When this is set, the step-by choice, leg length, stride, separate-bar mode and
            // minimum length come from the longitudinal settings. Bar diameters, widths, offsets
            // and cutBySlabSolid still come from the transverse settings.
            var repeatLongSettings = rd.RepeatLongitudinalSettingsForTransverseUShapedOnEndsSettings;
            var topStep = repeatLongSettings
                ? rd.LongitudinalUShapedRebarsOnSlabEndsStepBy == UShapedRebarsOnSlabEndsStepBy.TopMeshRebars
                : rd.TransverseUShapedRebarsOnSlabEndsStepBy == UShapedRebarsOnSlabEndsStepBy.TopMeshRebars;

            var topDiameter = rd.BackgroundTopMeshTransverseWorkingRebarBarType.ModelDiameterFt;
            var botDiameter = rd.BackgroundBottomMeshTransverseWorkingRebarBarType.ModelDiameterFt;
            var rebarDiameter = rd.TransverseUShapedOnEndsRebarBarType.ModelDiameterFt;
            // Half the chosen transverse mesh bar diameter plus half the transverse U-bar
            // diameter. For example, 10 mm and 8 mm give 9 mm.
            var bendDiameter = topStep ? topDiameter / 2d + rebarDiameter / 2d : botDiameter / 2d + rebarDiameter / 2d;
            // Leg length minus half the transverse U-bar diameter, taken from whichever settings
            // group repeatLongSettings selects.
            var length = repeatLongSettings
                ? rd.LongitudinalUShapedOnEndsRebarLength.MmToFt() - rebarDiameter / 2d
                : rd.TransverseUShapedOnEndsRebarLength.MmToFt() - rebarDiameter / 2d;
            var dataForUShapedRebarWithOpening = 
                DataForUShapedRebar.Calculate(advancedFloor, rebarDiameter);
            // Uses the transverse centre offsets and TransWidth with the same signs as the
            // longitudinal method: down from the top plane for the top mesh, up from the bottom
            // plane otherwise.
            var offSet = topStep
                ? -(dataForUShapedRebarWithOpening.TopTransCenterOffset + dataForUShapedRebarWithOpening.TransWidth / 2d)
                : dataForUShapedRebarWithOpening.BotTransCenterOffset + dataForUShapedRebarWithOpening.TransWidth / 2d;

            var boundaries = topStep ? advancedFloor.Geometry.TopOuterBoundaries : advancedFloor.Geometry.BottomOuterBoundaries;

            // The stride is the multiplicity plus one from the selected settings group; a
            // multiplicity of 2 takes every third intersection.
            var slabStep = repeatLongSettings ? (int)rd.LongitudinalUShapedOnEndsStepMultiplicity + 1 : (int)rd.TransverseUShapedOnEndsStepMultiplicity + 1; // если N - количество в арматуре, то кол-во участков N - 1
            var createEach = repeatLongSettings
                ? rd.LongitudinalUShapedCreateEachDetailWithSeparateRebar
                : rd.TransverseUShapedCreateEachDetailWithSeparateRebar;
            // The outer condition picks the settings group; the inner one picks that group's
            // minimum length in feet, or NaN when its skip-shorter option is off.
            var minLength = repeatLongSettings
                ? rd.LongitudinalNotCreateUShapedWithShorterLength ? rd.LongitudinalUShapedMinLength.MmToFt() : double.NaN
                : rd.TransverseNotCreateUShapedWithShorterLength ? rd.TransverseUShapedMinLength.MmToFt() : double.NaN;
            var cutBySlabSolid = rd.TransverseUShapedCutBySlabSolid;
            foreach (var outerBoundary in boundaries)
            {
                foreach (var curveInBoundaryData in outerBoundary.Curves)
                {
                    // Points where transverse help lines cross this boundary curve; boundary
                    // curves without any are skipped.
                    var boundaryRebarIntersections = curveInBoundaryData.GetTransverseIntersectionPoints();
                    if (boundaryRebarIntersections.Count > 0)
                    {
                        foreach (var intersectionPoints in boundaryRebarIntersections)
                        {
                            // Stores the base point on the shared intersection object: inward by
                            // the end cover and vertically by offSet.
                            intersectionPoints.BasePointForUShapedRebarOnSlabEnds =
                                intersectionPoints.Point + intersectionPoints.InsideDirection * endCover +
                                advancedFloor.Geometry.UpDirection * offSet;
                        }

                        var firstCurvePoint = curveInBoundaryData.Curve.GetEndPoint(0);
                        var curveEndPoint = curveInBoundaryData.Curve.GetEndPoint(1);
                        var curveInBoundaryDirection = (curveEndPoint - firstCurvePoint).Normalize();

                        // Orders the points by distance from the curve start so the stride and the
                        // last-index check follow the edge.
                        boundaryRebarIntersections.Sort(
                            (i1, i2) =>
                                i1.Point.DistanceTo(firstCurvePoint).CompareTo(i2.Point.DistanceTo(firstCurvePoint)));

                        // Transverse bars are crossed along the longitudinal direction, flipped to
                        // agree with the curve direction.
                        var layoutDirection = advancedFloor.LongitudinalDirection;
                        if (layoutDirection.DotProduct(curveInBoundaryDirection) < 0)
                            layoutDirection = layoutDirection.Negate();

                        if (createEach)
                        {
                            for (var i = 0; i < boundaryRebarIntersections.Count; i += slabStep)
                            {
                                var intersectionPoint = boundaryRebarIntersections[i];
                                // Forward shift by bendDiameter for each visited point; the last
                                // intersection, when visited, is shifted backward instead.
                                var pt = i == boundaryRebarIntersections.Count - 1
                                    ? intersectionPoint.BasePointForUShapedRebarOnSlabEnds -
                                      layoutDirection * bendDiameter
                                    : intersectionPoint.BasePointForUShapedRebarOnSlabEnds + // если последняя пересечение, то уменьшаем отступ на полдиаметра
                                      layoutDirection * bendDiameter;

                                var rebarCurves = ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                                    pt,
                                    intersectionPoint.InsideDirection,
                                    advancedFloor.Geometry.UpDirection,
                                    advancedFloor.Geometry.Solid,
                                    rebarBarType,
                                    dataForUShapedRebarWithOpening.TransWidth,
                                    length,
                                    endCover,
                                    cutBySlabSolid,
                                    minLength);
                                // Positions where the shape creator yields nothing are dropped.
                                if (rebarCurves != null && rebarCurves.Any())
                                {
                                    result.Add(new RebarCreationData(
                                        rebarCurves,
                                        layoutDirection,
                                        1,
                                        advancedFloor.Floor,
                                        0));
                                }
                            }
                        }
                        else
                        {
                            // Grouped mode with the same stride, shift and layout. The lambda
                            // reads InsideDirection by index from the sorted list.
                            result.AddRange(
                                ReinforcementUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                                    boundaryRebarIntersections,
                                    slabStep,
                                    layoutDirection,
                                    bendDiameter,
                                    advancedFloor.Floor,
                                    (xyz, i) => ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                                        xyz,
                                        boundaryRebarIntersections[i].InsideDirection,
                                        advancedFloor.Geometry.UpDirection,
                                        advancedFloor.Geometry.Solid,
                                        rebarBarType,
                                        dataForUShapedRebarWithOpening.TransWidth,
                                        length,
                                        endCover,
                                        cutBySlabSolid,
                                        minLength)));
                        }
                    }
                }
            }

            return result;
        }

        #endregion

        #region For opening reinforcement

        #region For longitudinal straight rebar

        /// <summary>
        /// Метод для подготовки данных для создания продольных прямых стержней армирования отверстия
        /// </summary>
        /// <param name="floorOpening">Проем в перекрытии со всей требуемой информацией для его создания</param>
        /// <returns>Список сменных данных арматурных стержней для создания</returns>
        public static List<RebarCreationData> CalculateDataForOpeningLongitudinalRebars(
            FloorOpening floorOpening)
        {
            // Builds up to two straight bar sets per qualifying opening edge: one at the top mesh
            // level, tagged through ExtData, and one at the bottom level.
            var result = new List<RebarCreationData>();
            var reinforcementData = floorOpening.ReinforcementData;
            var slabRd = floorOpening.AdvancedFloor.ReinforcementData;
            var endCover = slabRd.RebarsEndCover.MmToFt();
            // The opening bar diameter is added to the mesh diameters when the clearance from
            // background bars is computed below.
            var rebarDiameter = reinforcementData.LongitudinalRebarBarType.ModelDiameterFt;
            var anchoring = reinforcementData.LongitudinalAnchoring.MmToFt();
            var offSet = reinforcementData.LongitudinalRebarsOffset.MmToFt();
            var step = reinforcementData.LongitudinalStep.MmToFt();
            var topDiameter = slabRd.BackgroundTopMeshLongitudinalWorkingRebarBarType.ModelDiameterFt;
            var botDiameter = slabRd.BackgroundBottomMeshLongitudinalWorkingRebarBarType.ModelDiameterFt;

            // The background-correction step needs both the global setting and the floor's own
            // flag to be on.
            var createBackgroundLongitudinalRebars = 
                Settings.Instance.CreateBackgroundReinforcement &&
                floorOpening.AdvancedFloor.ReinforcementData.CreateBackgroundReinforcement;

            var outerBoundary = floorOpening.GetBoundaryForReinforcementCreation();

            // Without a boundary for reinforcement there is nothing to lay out, and an empty list
            // is returned.
            if (outerBoundary == null)
                return result;

            // Supplies the vertical centre offset and width that place the top and bottom copies
            // of each bar.
            var dataForUShapedRebarWithoutOpening =
                DataForUShapedRebar.Calculate(floorOpening.AdvancedFloor, rebarDiameter);

            // A plane through the opening's bounding box centre with the transverse direction as
            // its normal. For a bounding-box edge running longitudinally, the vector from its
            // projection on this plane to its centre points away from the opening.
            var targetPlane = 
                Plane.CreateByNormalAndOrigin(
                    floorOpening.AdvancedFloor.TransverseDirection, 
                    floorOpening.BoundingBox.GetCenterPoint());

            foreach (var line in outerBoundary.Curves.Select(c => c.Curve))
            {
                // Only straight edges parallel to the longitudinal direction get longitudinal
                // bars; arcs and other edges are skipped.
                if (!(line is Line line1) || 
                    !GeometryUtils.IsParallelTo(line1, floorOpening.AdvancedFloor.LongitudinalDirection))
                    continue;

                XYZ normal;
                // Example for the bounding-box case: an opening centred at the origin with
                // transverse axis Y and an edge at y = +0.5 ft projects to y = 0, which gives a
                // normal of +Y, away from the hole.
                if (outerBoundary.BoundaryType == BoundaryType.HoleBoundingBox)
                {
                    var centerPoint = line1.GetCenterPoint();
                    var projection = targetPlane.ProjectOnto(centerPoint);
                    normal = (centerPoint - projection).Normalize();
                }
                else
                {
                    // For a real hole outline the direction is found by probing the slab solid on
                    // both sides of the edge.
                    normal = GetOutwardDirectionForHoleBoundaryLine(line1, floorOpening);
                }

                var t0 = line1.GetEndPoint(0);
                var t1 = line1.GetEndPoint(1);
                // The edge is moved away from the hole by the configured offset; a degenerate line
                // from TryCreateLine skips this edge.
                var extLine = GeometryUtils.TryCreateLine(t0 + normal * offSet, t1 + normal * offSet);
                if (extLine == null)
                    continue;
                // The line is lengthened by the anchoring plus the end cover. The end cover is
                // taken back off by GetReduced after trimming to the solid.
                extLine = extLine.GetExtended(anchoring + endCover);
                if (extLine == null)
                    continue;

                // Cloned before correction so the top and bottom copies can each be shifted
                // against their own mesh's help lines.
                var bottomLine = (Line)extLine.Clone();
                if (createBackgroundLongitudinalRebars && reinforcementData.CorrectIfHitByBackgroundLongitudinalRebars)
                {
                    // The minimum centre distance is 30 mm plus half of each bar diameter. For
                    // example, a 12 mm mesh bar and a 12 mm opening bar give 30 + 6 + 6 = 42 mm.
                    extLine = GetCorrectedByHitWithBackground(
                        extLine, 
                        floorOpening.AdvancedFloor.HelpLines.GetTopLongitudinalLinesProjectedOnTopPlane(),
                        normal,
                        floorOpening.AdvancedFloor.Geometry.UpDirection,
                        30.MmToFt() + topDiameter / 2d + rebarDiameter / 2d);
                    bottomLine = GetCorrectedByHitWithBackground(
                        bottomLine,
                        floorOpening.AdvancedFloor.HelpLines.GetBottomLongitudinalLinesProjectedOnTopPlane(),
                        normal,
                        floorOpening.AdvancedFloor.Geometry.UpDirection,
                        30.MmToFt() + botDiameter / 2d + rebarDiameter / 2d);
                }

                // The top copy is lowered by TopLongCenterOffset. The bottom copy is lowered by
                // that offset plus LongWidth, which places it at the lower leg level of the
                // U-shape data.
                extLine = (Line)extLine.CreateTransformed(
                    Transform.CreateTranslation(
                        floorOpening.AdvancedFloor.Geometry.UpDirection.Negate() * dataForUShapedRebarWithoutOpening.TopLongCenterOffset));
                bottomLine = (Line)bottomLine.CreateTransformed(
                    Transform.CreateTranslation(
                        floorOpening.AdvancedFloor.Geometry.UpDirection.Negate() * 
                        (dataForUShapedRebarWithoutOpening.TopLongCenterOffset +
                         dataForUShapedRebarWithoutOpening.LongWidth)));
                // Trimming keeps the part inside the slab solid, and the end cover is then removed
                // from the ends. If GetInsideLine throws, TrimBySolid returns the line unchanged.
                extLine = TrimBySolid(extLine, floorOpening.AdvancedFloor.Geometry.Solid);
                extLine = extLine.GetReduced(endCover);
                bottomLine = TrimBySolid(bottomLine, floorOpening.AdvancedFloor.Geometry.Solid);
                bottomLine = bottomLine.GetReduced(endCover);

                // Lines shorter than 25 mm are not created. The set holds LongitudinalRowCount
                // rows spaced by step along the normal, away from the hole.
                if (extLine?.Length >= 25.MmToFt())
                {
                    result.Add(new RebarCreationData(
                        new List<Line>{extLine},
                        normal,
                        reinforcementData.LongitudinalRowCount,
                        floorOpening.AdvancedFloor.Floor,
                        step){ExtData = "IsFromTopMesh"});
                }

                // The bottom-level set is identical in layout but carries no ExtData tag.
                if (bottomLine?.Length >= 25.MmToFt())
                {
                    result.Add(new RebarCreationData(
                        new List<Line> { bottomLine },
                        normal,
                        reinforcementData.LongitudinalRowCount,
                        floorOpening.AdvancedFloor.Floor,
                        step));
                }
            }

            return result;
        }

        #endregion

        #region For transverse straight rebar

        /// <summary>
        /// Метод для подготовки данных для создания поперечных прямых стержней армирования отверстия
        /// </summary>
        /// <param name="floorOpening">Проем в перекрытии со всей требуемой информацией для его создания</param>
        /// <returns>Список сменных данных арматурных стержней для создания</returns>
        public static List<RebarCreationData> CalculateDataForOpeningTransverseRebars(
            FloorOpening floorOpening)
        {
            // Mirrors the longitudinal straight-bar method for edges parallel to the transverse
            // direction, using the transverse settings and transverse mesh diameters.
            var result = new List<RebarCreationData>();
            var reinforcementData = floorOpening.ReinforcementData;
            var slabRd = floorOpening.AdvancedFloor.ReinforcementData;
            var endCover = slabRd.RebarsEndCover.MmToFt();
            var rebarDiameter = reinforcementData.TransverseRebarBarType.ModelDiameterFt;
            var anchoring = reinforcementData.TransverseAnchoring.MmToFt();
            var offSet = reinforcementData.TransverseRebarsOffset.MmToFt();
            var step = reinforcementData.TransverseStep.MmToFt();
            var topDiameter = slabRd.BackgroundTopMeshTransverseWorkingRebarBarType.ModelDiameterFt;
            var botDiameter = slabRd.BackgroundBottomMeshTransverseWorkingRebarBarType.ModelDiameterFt;

            // Both the global and the floor-level background flags must be on; this flag gates the
            // transverse correction below.
            var createBackgroundLongitudinalRebars =
                Settings.Instance.CreateBackgroundReinforcement &&
                floorOpening.AdvancedFloor.ReinforcementData.CreateBackgroundReinforcement;

            var dataForUShapedRebarWithoutOpening =
                DataForUShapedRebar.Calculate(floorOpening.AdvancedFloor, rebarDiameter);

            var outerBoundary = floorOpening.GetBoundaryForReinforcementCreation();

            if (outerBoundary == null)
                return result;

            // The plane normal is the longitudinal direction, because the edges processed here run
            // transversely and their away-from-hole normal lies along the longitudinal axis.
            var targetPlane = 
                Plane.CreateByNormalAndOrigin(
                    floorOpening.AdvancedFloor.LongitudinalDirection, 
                    floorOpening.BoundingBox.GetCenterPoint());

            foreach (var line in outerBoundary.Curves.Select(c => c.Curve))
            {
                // Only straight edges parallel to the transverse direction get transverse bars.
                if (!(line is Line line1) ||
                    !GeometryUtils.IsParallelTo(line1, floorOpening.AdvancedFloor.TransverseDirection))
                    continue;

                XYZ normal;
                if (outerBoundary.BoundaryType == BoundaryType.HoleBoundingBox)
                {
                    var centerPoint = line1.GetCenterPoint();
                    var projection = targetPlane.ProjectOnto(centerPoint);
                    normal = (centerPoint - projection).Normalize();
                }
                else
                {
                    normal = GetOutwardDirectionForHoleBoundaryLine(line1, floorOpening);
                }

                var t0 = line1.GetEndPoint(0);
                var t1 = line1.GetEndPoint(1);
                // Moves the edge away from the hole by the transverse offset; degenerate results
                // skip the edge.
                var extLine = GeometryUtils.TryCreateLine(t0 + normal * offSet, t1 + normal * offSet);
                if (extLine == null)
                    continue;
                // Adds anchoring plus end cover to the length; the cover is removed again after
                // trimming.
                extLine = extLine.GetExtended(anchoring + endCover);
                if (extLine == null)
                    continue;

                var bottomLine = (Line)extLine.Clone();
                // Correction uses the transverse help lines of each mesh, when the transverse
                // correction option is on.
                if (createBackgroundLongitudinalRebars && reinforcementData.CorrectIfHitByBackgroundTransverseRebars)
                {
                    extLine = GetCorrectedByHitWithBackground(
                        extLine,
                        floorOpening.AdvancedFloor.HelpLines.GetTopTransverseLinesProjectedOnTopPlane(),
                        normal,
                        floorOpening.AdvancedFloor.Geometry.UpDirection,
                        30.MmToFt() + topDiameter / 2d + rebarDiameter / 2d);
                    bottomLine = GetCorrectedByHitWithBackground(
                        bottomLine,
                        floorOpening.AdvancedFloor.HelpLines.GetBottomTransverseLinesProjectedOnTopPlane(),
                        normal,
                        floorOpening.AdvancedFloor.Geometry.UpDirection,
                        30.MmToFt() + botDiameter / 2d + rebarDiameter / 2d);
                }

                // The top copy goes down by TopTransCenterOffset, and the bottom copy by that
                // offset plus TransWidth.
                extLine = (Line)extLine.CreateTransformed(
                    Transform.CreateTranslation(
                        floorOpening.AdvancedFloor.Geometry.UpDirection.Negate() *
                        dataForUShapedRebarWithoutOpening.TopTransCenterOffset));
                bottomLine = (Line)bottomLine.CreateTransformed(
                    Transform.CreateTranslation(
                        floorOpening.AdvancedFloor.Geometry.UpDirection.Negate() *
                        (dataForUShapedRebarWithoutOpening.TopTransCenterOffset + 
                        dataForUShapedRebarWithoutOpening.TransWidth)));
                extLine = TrimBySolid(extLine, floorOpening.AdvancedFloor.Geometry.Solid);
                extLine = extLine.GetReduced(endCover);
                bottomLine = TrimBySolid(bottomLine, floorOpening.AdvancedFloor.Geometry.Solid);
                bottomLine = bottomLine.GetReduced(endCover);

                // Keeps only results of at least 25 mm, with TransverseRowCount rows at the
                // transverse step.
                if (extLine?.Length >= 25.MmToFt())
                {
                    result.Add(new RebarCreationData(
                        new List<Line> { extLine },
                        normal,
                        reinforcementData.TransverseRowCount,
                        floorOpening.AdvancedFloor.Floor,
                        step) { ExtData = "IsFromTopMesh" });
                }

                if (bottomLine?.Length >= 25.MmToFt())
                {
                    result.Add(new RebarCreationData(
                        new List<Line> { bottomLine },
                        normal,
                        reinforcementData.TransverseRowCount,
                        floorOpening.AdvancedFloor.Floor,
                        step));
                }
            }

            return result;
        }

        #endregion

        #region For longitudinal u-shaped rebar

        /// <summary>
        /// Метод для создания данных арматурных стержней для создания продольных П-образных стрежней вокруг проема
        /// </summary>
        /// <param name="floorOpening">Проем в перекрытии со всей требуемой информацией для его создания</param>
        /// <param name="rebarBarType">Типоразмер арматурного стержня</param>
        /// <returns>Список сменных данных арматурных стержней для создания</returns>
        public static List<RebarCreationData> CalculateDataForOpeningUShapedLongitudinalRebars(
            FloorOpening floorOpening, 
            RebarBarType rebarBarType)
        {
            // U-bars closing the ends of longitudinal bars at opening edges that run transversely.
            var result = new List<RebarCreationData>();
            var reinforcementData = floorOpening.ReinforcementData;
            var slabRd = floorOpening.AdvancedFloor.ReinforcementData;
            var endCover = slabRd.RebarsEndCover.MmToFt();
            var rebarDiameter = reinforcementData.LongUShapedRebarBarType.ModelDiameterFt;
            var anchoring = reinforcementData.LongUShapedRebarAnchoring.MmToFt();
            var step = reinforcementData.LongUShapedRebarStep.MmToFt();
            // Leg length is the anchoring minus half the bar diameter. For example, 400 mm
            // anchoring with a 12 mm bar gives 394 mm, in feet.
            var length = anchoring - rebarDiameter / 2d;

            var createBackgroundUShapedLongitudinalRebars =
                Settings.Instance.CreateBackgroundReinforcement &&
                floorOpening.AdvancedFloor.ReinforcementData.CreateBackgroundReinforcement;

            var outerBoundary = floorOpening.GetBoundaryForReinforcementCreation();

            if (outerBoundary == null)
                return result;

            var dataForUShapedRebarWithOpening =
                DataForUShapedRebar.Calculate(floorOpening.AdvancedFloor, rebarDiameter);

            // The plane normal is longitudinal because the edges used here are transverse, and
            // their normal away from the hole lies along the longitudinal axis.
            var targetPlane =
                Plane.CreateByNormalAndOrigin(
                    floorOpening.AdvancedFloor.LongitudinalDirection,
                    floorOpening.BoundingBox.GetCenterPoint());

            // Vertical drop of the base point from the top plane: the top centre offset plus half
            // of LongWidth. GetHalf is the local divide-by-two helper.
            var offSetZ = dataForUShapedRebarWithOpening.TopLongCenterOffset +
                          dataForUShapedRebarWithOpening.LongWidth.GetHalf();
            var cutBySlabSolid = reinforcementData.LongUShapedCutBySlabSolid;
            // If the background-step option is on and background bars exist, one U-bar is placed
            // at each background bar crossing. Otherwise a count and offset come from
            // OpeningsHelper and the configured step.
            if (reinforcementData.LongUShapedUseStepOfBackgroundReinforcement && createBackgroundUShapedLongitudinalRebars)
            {
                foreach (var curveInBoundaryData in outerBoundary.Curves)
                {
                    if (!(curveInBoundaryData.Curve is Line line))
                        continue;

                    // Longitudinal bars cross transverse edges, so only those edges are used.
                    if (!GeometryUtils.IsParallelTo(line, floorOpening.AdvancedFloor.TransverseDirection))
                        continue;

                    XYZ normal;
                    if (outerBoundary.BoundaryType == BoundaryType.HoleBoundingBox)
                    {
                        var centerPoint = line.GetCenterPoint();
                        var projection = targetPlane.ProjectOnto(centerPoint);
                        normal = (centerPoint - projection).Normalize();
                    }
                    else
                    {
                        normal = GetOutwardDirectionForHoleBoundaryLine(line, floorOpening);
                    }

                    // Crossings of longitudinal background help lines with this opening edge; an
                    // edge with none is skipped.
                    var boundaryRebarIntersections = curveInBoundaryData.GetLongitudinalIntersectionPoints();
                    if (!boundaryRebarIntersections.Any())
                        continue;
                    
                    var firstCurvePoint = line.GetEndPoint(0);
                    boundaryRebarIntersections.Sort((p1, p2) =>
                        p1.Point.DistanceTo(firstCurvePoint).CompareTo(p2.Point.DistanceTo(firstCurvePoint)));
                    // The layout direction runs from the first sorted crossing to the last. With a
                    // single crossing, or first and last coinciding, the edge's own direction is
                    // used so that a zero vector is never normalized.
                    var longitudinalDirection = 
                        boundaryRebarIntersections.Count > 1 && !boundaryRebarIntersections.IsSameFirstAndLast()
                        ? (boundaryRebarIntersections.Last().Point - boundaryRebarIntersections.First().Point).Normalize()
                        : line.Direction;

                    for (var i = 0; i < boundaryRebarIntersections.Count; i ++)
                    {
                        var intersectionPoint = boundaryRebarIntersections[i];
                        // Base points move away from the hole by the end cover and down by
                        // offSetZ, overwriting the shared base point on each intersection object.
                        intersectionPoint.BasePointForUShapedRebarOnSlabEnds =
                            intersectionPoint.Point + normal * endCover +
                            floorOpening.AdvancedFloor.Geometry.UpDirection.Negate() * offSetZ;
                    }

                    // The stride is 1, so every crossing gets a bar. The sideways shift is half
                    // this bar plus half the top longitudinal mesh bar, and the lambda ignores the
                    // index because every bar uses the same edge normal.
                    result.AddRange(
                        ReinforcementUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                            boundaryRebarIntersections,
                            1,
                            longitudinalDirection,
                            rebarDiameter / 2d + slabRd.BackgroundTopMeshLongitudinalWorkingRebarBarType.ModelDiameterFt / 2d,
                            floorOpening.AdvancedFloor.Floor,
                            (xyz, _) => ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                                xyz,
                                normal,
                                floorOpening.AdvancedFloor.Geometry.UpDirection,
                                floorOpening.AdvancedFloor.Geometry.Solid,
                                rebarBarType,
                                dataForUShapedRebarWithOpening.LongWidth,
                                length,
                                endCover,
                                cutBySlabSolid,
                                double.NaN)));
                }
            }
            else
            {
                foreach (var line in outerBoundary.Curves.Select(c => c.Curve))
                {
                    if (!(line is Line line1) ||
                        !GeometryUtils.IsParallelTo(line1, floorOpening.AdvancedFloor.TransverseDirection))
                        continue;

                    XYZ normal;
                    if (outerBoundary.BoundaryType == BoundaryType.HoleBoundingBox)
                    {
                        var centerPoint = line1.GetCenterPoint();
                        var projection = targetPlane.ProjectOnto(centerPoint);
                        normal = (centerPoint - projection).Normalize();
                    }
                    else
                    {
                        normal = GetOutwardDirectionForHoleBoundaryLine(line1, floorOpening);
                    }

                    // These start as one bar at mid-edge. The helper receives the raw millimetre
                    // step, not the converted step variable, and may change both values through
                    // ref.
                    var detailCount = 1;
                    var detailOffset = line1.Length / 2d;
                    OpeningsHelper.GetCountAndAlongOffsetForDetail(
                        reinforcementData.LongUShapedRebarStep, 
                        line1,
                        ref detailCount,
                        ref detailOffset);

                    // The base point starts at the edge's first end, moves away from the hole by
                    // the end cover, then along the edge by detailOffset and down by offSetZ.
                    var startPoint = line1.GetEndPoint(0) + normal * endCover;
                    var basePoint = startPoint + line1.Direction * detailOffset +
                                    floorOpening.AdvancedFloor.Geometry.UpDirection.Negate() * offSetZ;
                    var curves = ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                        basePoint,
                        normal,
                        floorOpening.AdvancedFloor.Geometry.UpDirection,
                        floorOpening.AdvancedFloor.Geometry.Solid,
                        rebarBarType,
                        dataForUShapedRebarWithOpening.LongWidth, 
                        length, 
                        endCover, 
                        cutBySlabSolid,
                        double.NaN);

                    // detailCount bars spaced by step in feet along the edge direction, all
                    // sharing one U shape.
                    result.Add(new RebarCreationData(
                        curves, 
                        line1.Direction,
                        detailCount, 
                        floorOpening.AdvancedFloor.Floor, 
                        step));
                }
            }

            return result;
        }

        #endregion

        #region For transverse u-shaped rebar

        /// <summary>
        /// Метод для создания данных арматурных стержней для создания поперечных П-образных стрежней вокруг проема
        /// </summary>
        /// <param name="floorOpening">Проем в перекрытии со всей требуемой информацией для его создания</param>
        /// <param name="rebarBarType">Типоразмер арматурного стержня</param>
        /// <returns>Список сменных данных арматурных стержней для создания</returns>
        public static List<RebarCreationData> CalculateDataForOpeningUShapedTransverseRebars(
            FloorOpening floorOpening,
            RebarBarType rebarBarType)
        {
            // Mirrors the longitudinal opening U-bar method for transverse bars, which close at
            // opening edges running longitudinally.
            var result = new List<RebarCreationData>();
            var reinforcementData = floorOpening.ReinforcementData;
            var slabRd = floorOpening.AdvancedFloor.ReinforcementData;
            var endCover = slabRd.RebarsEndCover.MmToFt();
            var rebarDiameter = reinforcementData.TransUShapedRebarBarType.ModelDiameterFt;
            var anchoring = reinforcementData.TransUShapedRebarAnchoring.MmToFt();
            var step = reinforcementData.TransUShapedRebarStep.MmToFt();
            // Leg length is the transverse anchoring minus half the transverse U-bar diameter.
            var length = anchoring - rebarDiameter / 2d;

            var createBackgroundUShapedTransverseRebars =
                Settings.Instance.CreateBackgroundReinforcement &&
                floorOpening.AdvancedFloor.ReinforcementData.CreateBackgroundReinforcement;

            var dataForUShapedRebarWithOpening =
                DataForUShapedRebar.Calculate(floorOpening.AdvancedFloor, rebarDiameter);

            var outerBoundary = floorOpening.GetBoundaryForReinforcementCreation();

            if (outerBoundary == null)
                return result;

            var targetPlane =
                Plane.CreateByNormalAndOrigin(
                    floorOpening.AdvancedFloor.TransverseDirection,
                    floorOpening.BoundingBox.GetCenterPoint());

            // Vertical drop of the base point: the top transverse centre offset plus half of
            // TransWidth.
            var offSetZ = dataForUShapedRebarWithOpening.TopTransCenterOffset +
                          dataForUShapedRebarWithOpening.TransWidth.GetHalf();
            var cutBySlabSolid = reinforcementData.TransUShapedCutBySlabSolid;
            if (reinforcementData.TransUShapedUseStepOfBackgroundReinforcement && createBackgroundUShapedTransverseRebars)
            {
                foreach (var curveInBoundaryData in outerBoundary.Curves)
                {
                    if (!(curveInBoundaryData.Curve is Line line))
                        continue;

                    // Transverse bars cross longitudinal edges, so only those edges are used here.
                    if (!GeometryUtils.IsParallelTo(line, floorOpening.AdvancedFloor.LongitudinalDirection))
                        continue;

                    XYZ normal;
                    if (outerBoundary.BoundaryType == BoundaryType.HoleBoundingBox)
                    {
                        var centerPoint = line.GetCenterPoint();
                        var projection = targetPlane.ProjectOnto(centerPoint);
                        normal = (centerPoint - projection).Normalize();
                    }
                    else
                    {
                        normal = GetOutwardDirectionForHoleBoundaryLine(line, floorOpening);
                    }

                    // Crossings of transverse help lines with this edge; edges without crossings
                    // are skipped.
                    var boundaryRebarIntersections = curveInBoundaryData.GetTransverseIntersectionPoints();
                    if (!boundaryRebarIntersections.Any())
                        continue;
                    
                    var firstCurvePoint = line.GetEndPoint(0);
                    boundaryRebarIntersections.Sort((p1, p2) =>
                        p1.Point.DistanceTo(firstCurvePoint).CompareTo(p2.Point.DistanceTo(firstCurvePoint)));
                    // From the first to the last sorted crossing, or the edge direction when there
                    // is one crossing or the ends coincide.
                    var longitudinalDirection =
                        boundaryRebarIntersections.Count > 1 && !boundaryRebarIntersections.IsSameFirstAndLast()
                            ? (boundaryRebarIntersections.Last().Point - boundaryRebarIntersections.First().Point).Normalize()
                            : line.Direction;

                    for (var i = 0; i < boundaryRebarIntersections.Count; i++)
                    {
                        var intersectionPoint = boundaryRebarIntersections[i];
                        intersectionPoint.BasePointForUShapedRebarOnSlabEnds =
                            intersectionPoint.Point + normal * endCover +
                            floorOpening.AdvancedFloor.Geometry.UpDirection.Negate() * offSetZ;
                    }

                    // One bar per crossing, shifted by half this bar plus half the top transverse
                    // mesh bar.
                    result.AddRange(
                        ReinforcementUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                            boundaryRebarIntersections,
                            1,
                            longitudinalDirection,
                            rebarDiameter / 2d + slabRd.BackgroundTopMeshTransverseWorkingRebarBarType.ModelDiameterFt / 2d,
                            floorOpening.AdvancedFloor.Floor,
                            (xyz, _) => ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                                xyz,
                                normal,
                                floorOpening.AdvancedFloor.Geometry.UpDirection,
                                floorOpening.AdvancedFloor.Geometry.Solid,
                                rebarBarType,
                                dataForUShapedRebarWithOpening.TransWidth,
                                length,
                                endCover,
                                cutBySlabSolid,
                                double.NaN)));
                }
            }
            else
            {
                foreach (var line in outerBoundary.Curves.Select(c => c.Curve))
                {
                    if (!(line is Line line1) ||
                        !GeometryUtils.IsParallelTo(line1, floorOpening.AdvancedFloor.LongitudinalDirection))
                        continue;

                    XYZ normal;
                    if (outerBoundary.BoundaryType == BoundaryType.HoleBoundingBox)
                    {
                        var centerPoint = line1.GetCenterPoint();
                        var projection = targetPlane.ProjectOnto(centerPoint);
                        normal = (centerPoint - projection).Normalize();
                    }
                    else
                    {
                        normal = GetOutwardDirectionForHoleBoundaryLine(line1, floorOpening);
                    }

                    var detailCount = 1;
                    var detailOffset = line1.Length / 2d;
                    // The raw millimetre step goes to the helper, which may replace the default
                    // single bar at mid-edge.
                    OpeningsHelper.GetCountAndAlongOffsetForDetail(
                        reinforcementData.TransUShapedRebarStep,
                        line1,
                        ref detailCount,
                        ref detailOffset);

                    var startPoint = line1.GetEndPoint(0) + normal * endCover;
                    var basePoint = startPoint + line1.Direction * detailOffset +
                                    floorOpening.AdvancedFloor.Geometry.UpDirection.Negate() * offSetZ;
                    var curves = ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                        basePoint,
                        normal,
                        floorOpening.AdvancedFloor.Geometry.UpDirection,
                        floorOpening.AdvancedFloor.Geometry.Solid,
                        rebarBarType,
                        dataForUShapedRebarWithOpening.TransWidth,
                        length,
                        endCover,
                        cutBySlabSolid,
                        double.NaN);

                    // detailCount bars along the edge direction, spaced by the converted step.
                    result.Add(new RebarCreationData(
                        curves, 
                        line1.Direction,
                        detailCount, 
                        floorOpening.AdvancedFloor.Floor, 
                        step));
                }
            }

            return result;
        }

        #endregion

        #region For diagonal rebars around opening

        /// <summary>
        /// Метод для создания данных арматурных стержней для создания диагональных стержней армирования вокруг отверстия
        /// </summary>
        /// <param name="floorOpening">Проем в перекрытии со всей требуемой информацией для его создания</param>
        /// <returns>Список сменных данных арматурных стержней для создания</returns>
        public static List<RebarCreationData> CalculateDataForOpeningDiagonalRebars(FloorOpening floorOpening)
        {
            // A tolerance in feet for deciding which end of an edge lies on the vertex.
            const double vertexPointEps = 0.01;

            var result = new List<RebarCreationData>();
            var reinforcementData = floorOpening.ReinforcementData;
            var slabRd = floorOpening.AdvancedFloor.ReinforcementData;
            var endCover = slabRd.RebarsEndCover.MmToFt();
            var rebarDiameter = reinforcementData.DiagonalRebarBarType.ModelDiameterFt;
            var rowCount = reinforcementData.DiagonalRowCount;
            var length = reinforcementData.DiagonalLength.MmToFt();
            var offSet = reinforcementData.DiagonalRebarOffset.MmToFt();
            var step = reinforcementData.DiagonalStep.MmToFt();
            var floorThickness = floorOpening.AdvancedFloor.Thickness.MmToFt();
            
            // The diagonal bar's centre sits below the top cover and both top mesh layers. For
            // example, a 20 mm cover with 12 mm and 10 mm mesh bars and a 12 mm diagonal gives 20
            // + 12 + 10 + 6 = 48 mm below the top.
            var offSetZTop = slabRd.GetTopCoverForBackgroundReinforcementFt() +
                             slabRd.BackgroundTopMeshLongitudinalWorkingRebarBarType.ModelDiameterFt +
                             slabRd.BackgroundTopMeshTransverseWorkingRebarBarType.ModelDiameterFt +
                             rebarDiameter / 2d;
            // The same stack is measured up from the bottom face, using the bottom cover and
            // bottom mesh diameters.
            var offSetZBot = slabRd.GetBottomCoverForBackgroundReinforcementFt() +
                             slabRd.BackgroundBottomMeshLongitudinalWorkingRebarBarType.ModelDiameterFt +
                             slabRd.BackgroundBottomMeshTransverseWorkingRebarBarType.ModelDiameterFt +
                             rebarDiameter / 2d;
            var vertexPoints = new List<XYZ>();

            var outerBoundary = floorOpening.GetBoundaryForReinforcementCreation();

            if (outerBoundary == null)
                return result;

            // Only straight boundary curves define corners; arcs are ignored.
            var straightRebarLines =
                outerBoundary.Curves
                    .Where(c => c.Curve is Line)
                    .Select(c => c.Curve as Line)
                    .ToList();

            foreach (var line in straightRebarLines)
            {
                // AddIfNotSimilar keeps one entry for end points shared by neighbouring edges.
                vertexPoints.AddIfNotSimilar(line.GetEndPoint(0));
                vertexPoints.AddIfNotSimilar(line.GetEndPoint(1));
            }

            foreach (var vertexPoint in vertexPoints)
            {
                Line l1 = null;
                Line l2 = null;

                // Takes the first two straight edges that end at this vertex. Each is swapped if
                // needed so that it starts at the vertex and its Direction points away from it.
                foreach (var lineFromOpening in straightRebarLines)
                {
                    if (l1 != null && l2 != null)
                        break;

                    if (!GeometryUtils.IsEndPoint(lineFromOpening, vertexPoint))
                        continue;

                    if (l1 == null)
                        l1 = Math.Abs(lineFromOpening.GetEndPoint(1).DistanceTo(vertexPoint)) < vertexPointEps
                            ? lineFromOpening.GetSwapped()
                            : lineFromOpening;
                    else
                        l2 = Math.Abs(lineFromOpening.GetEndPoint(1).DistanceTo(vertexPoint)) < vertexPointEps
                            ? lineFromOpening.GetSwapped()
                            : lineFromOpening;
                }

                // A vertex touched by fewer than two straight edges gets no diagonal bar.
                if (l1 is null || l2 is null)
                    continue;

                // The two edge directions leaving the corner are averaged and negated, giving a
                // bisector that points away from the opening. For edges along +X and +Y the result
                // is (-0.707, -0.707, 0). yVector is horizontal and perpendicular to it, so the
                // bar runs across the corner.
                var normal = ((l1.Direction + l2.Direction) / 2d).Normalize().Negate();
                var yVector = normal.CrossProduct(floorOpening.AdvancedFloor.Geometry.UpDirection);
                // The bar is centred offSet beyond the corner along the bisector, and extends half
                // its length plus the end cover each way.
                var rowBase = vertexPoint + normal * offSet;
                var startPoint = rowBase + yVector * (length / 2d + endCover);
                var endPoint = rowBase - yVector * (length / 2d + endCover);

                // The corner is skipped only when both ends lie outside the slab solid.
                if (!floorOpening.AdvancedFloor.Geometry.IsInSolid(startPoint) &&
                    !floorOpening.AdvancedFloor.Geometry.IsInSolid(endPoint))
                    continue;

                var mainLine = GeometryUtils.TryCreateLine(startPoint, endPoint);
                if (mainLine == null)
                    continue;

                // A copy is first moved down by the full slab thickness. The top line is then
                // lowered by offSetZTop and the bottom copy raised by offSetZBot.
                var upBot = (Line)mainLine.CreateTransformed(
                    Transform.CreateTranslation(floorOpening.AdvancedFloor.Geometry.UpDirection.Negate() * floorThickness));
                mainLine = (Line) mainLine.CreateTransformed(
                    Transform.CreateTranslation(floorOpening.AdvancedFloor.Geometry.UpDirection.Negate() * offSetZTop));
                upBot = (Line) upBot.CreateTransformed(
                    Transform.CreateTranslation(floorOpening.AdvancedFloor.Geometry.UpDirection * offSetZBot));

                var topLines = new List<Line>();
                var botLines = new List<Line>();

                // Each row is shifted step further along the bisector, trimmed to the solid and
                // shortened by the end cover. A row whose trim returns null is dropped.
                for (var i = 0; i < rowCount; i++)
                {
                    var rowBaseLine = (Line)mainLine.CreateTransformed(
                        Transform.CreateTranslation(normal * (i * step)));
                    rowBaseLine = TrimBySolid(rowBaseLine, floorOpening.AdvancedFloor.Geometry.Solid);
                    if (rowBaseLine != null)
                    {
                        rowBaseLine = rowBaseLine.GetReduced(endCover);
                        topLines.Add(rowBaseLine);
                    }

                    rowBaseLine = (Line)upBot.CreateTransformed(
                        Transform.CreateTranslation(normal * (i * step)));
                    rowBaseLine = TrimBySolid(rowBaseLine, floorOpening.AdvancedFloor.Geometry.Solid);
                    if (rowBaseLine != null)
                    {
                        rowBaseLine = rowBaseLine.GetReduced(endCover);
                        botLines.Add(rowBaseLine);
                    }
                }

                // Top and bottom rows are turned into separate creation data, laid out along the
                // bisector.
                result.AddRange(RebarSketchUtils.CreateReinforcementDataFromParallelLines(
                    topLines,
                    normal,
                    floorOpening.AdvancedFloor.Floor,
                    false));
                result.AddRange(RebarSketchUtils.CreateReinforcementDataFromParallelLines(
                    botLines,
                    normal,
                    floorOpening.AdvancedFloor.Floor,
                    false));
            }

            return result;
        }

        #endregion

        #region For tied stirrups around opening

        /// <summary>
        /// Метод для создания данных арматурных стержней для создания связанных хомутов вокруг проема
        /// </summary>
        /// <param name="floorOpening">Проем в перекрытии со всей требуемой информацией для его создания</param>
        /// <param name="longitudinal">Длины True - для создания продольных стержней, False - поперечных</param>
        /// <returns>Список сменных данных арматурных стержней для создания</returns>
        public static List<RebarCreationData> CalculateDataForOpeningTiedStirrups(
            FloorOpening floorOpening,
            bool longitudinal)
        {
            // Builds U-shaped stirrups that tie the top and bottom straight opening bars for one
            // direction, chosen by the longitudinal flag.
            var result = new List<RebarCreationData>();
            var reinforcementData = floorOpening.ReinforcementData;
            var slabRd = floorOpening.AdvancedFloor.ReinforcementData;
            
            var diameter = longitudinal
                ? reinforcementData.LongTiedStirrupsRebarBarType.ModelDiameterFt
                : reinforcementData.TransTiedStirrupsRebarBarType.ModelDiameterFt;
            // The stirrup step stays in millimetres; it is converted only where it is passed to
            // OpeningsHelper.
            var stirrupStep = longitudinal ? reinforcementData.LongTiedStirrupsStep : reinforcementData.TransTiedStirrupsStep;
            var layout = longitudinal ? reinforcementData.LongTiedStirrupsLayout : reinforcementData.TransTiedStirrupsLayout;

            var createBackgroundTiedReinforcement =
                Settings.Instance.CreateBackgroundReinforcement &&
                floorOpening.AdvancedFloor.ReinforcementData.CreateBackgroundReinforcement;

            var outerBoundary = floorOpening.GetBoundaryForReinforcementCreation();

            if (outerBoundary == null)
                return result;

            var rebarStep = longitudinal
                ? reinforcementData.LongitudinalStep.MmToFt()
                : reinforcementData.TransverseStep.MmToFt();
            var rebarCount = longitudinal
                ? reinforcementData.LongitudinalRowCount
                : reinforcementData.TransverseRowCount;
            var offSet = longitudinal
                ? reinforcementData.LongitudinalRebarsOffset.MmToFt()
                : reinforcementData.TransverseRebarsOffset.MmToFt();

            var rebarDiameter = 
                longitudinal
                ? reinforcementData.LongitudinalRebarBarType.ModelDiameterFt
                : reinforcementData.TransverseRebarBarType.ModelDiameterFt;

            var anchoring =
                longitudinal
                    ? reinforcementData.LongitudinalAnchoring.MmToFt()
                    : reinforcementData.TransverseAnchoring.MmToFt();

            // The stirrup's centreline is set back from the straight bars' offset by half of each
            // diameter. For example, an offset of 50 mm, a 12 mm bar and an 8 mm stirrup give 50 -
            // 6 - 4 = 40 mm.
            var stirrupOffset = offSet - rebarDiameter.GetHalf() - diameter.GetHalf();

            // The height spans all bar rows plus the two diameters. For example, 3 rows at a 100
            // mm step with a 12 mm bar and an 8 mm stirrup give 200 + 12 + 8 = 220 mm.
            var height = rebarStep * (rebarCount - 1) + rebarDiameter + diameter;

            var targetPlane =
                Plane.CreateByNormalAndOrigin(
                    longitudinal
                        ? floorOpening.AdvancedFloor.TransverseDirection
                        : floorOpening.AdvancedFloor.LongitudinalDirection,
                    floorOpening.BoundingBox.GetCenterPoint());

            var dataForUShapedRebarWithOpening =
                DataForUShapedRebar.Calculate(floorOpening.AdvancedFloor, rebarDiameter);

            // The U-shape width grows by one bar and one stirrup diameter so that the stirrup
            // encloses the top and bottom straight bars.
            var width = longitudinal
                ? dataForUShapedRebarWithOpening.LongWidth + rebarDiameter + diameter
                : dataForUShapedRebarWithOpening.TransWidth + rebarDiameter + diameter;

            // Vertical drop of the stirrup base point: the top centre offset plus half the stirrup
            // width, less half of each diameter.
            var offSetZ = longitudinal
                ? dataForUShapedRebarWithOpening.TopLongCenterOffset + width.GetHalf() - 
                  rebarDiameter.GetHalf() - diameter.GetHalf()
                : dataForUShapedRebarWithOpening.TopTransCenterOffset + width.GetHalf() -
                  rebarDiameter.GetHalf() - diameter.GetHalf();
            
            // && binds tighter than ||, so the direction-specific option is checked first, and the
            // background requirement applies to both branches.
            if ((longitudinal && reinforcementData.LongTiedStirrupsUseStepOfBackgroundReinforcement ||
                 !longitudinal && reinforcementData.TransTiedStirrupsUseStepOfBackgroundReinforcement) &&
                createBackgroundTiedReinforcement)
            {
                foreach (var curveInBoundaryData in outerBoundary.Curves)
                {
                    if (!(curveInBoundaryData.Curve is Line line))
                        continue;

                    // Stirrups run along edges parallel to their own bars, unlike the U-bars,
                    // which use the crossing edges.
                    if (longitudinal && !GeometryUtils.IsParallelTo(line, floorOpening.AdvancedFloor.LongitudinalDirection) ||
                        !longitudinal && !GeometryUtils.IsParallelTo(line, floorOpening.AdvancedFloor.TransverseDirection))
                        continue;

                    XYZ normal;
                    if (outerBoundary.BoundaryType == BoundaryType.HoleBoundingBox)
                    {
                        var centerPoint = line.GetCenterPoint();
                        var projection = targetPlane.ProjectOnto(centerPoint);
                        normal = (centerPoint - projection).Normalize();
                    }
                    else
                    {
                        normal = GetOutwardDirectionForHoleBoundaryLine(line, floorOpening);
                    }

                    // Stirrups for longitudinal bars are placed at transverse mesh crossings, and
                    // the other way round.
                    var boundaryRebarIntersections = longitudinal
                        ? curveInBoundaryData.GetTransverseIntersectionPoints()
                        : curveInBoundaryData.GetLongitudinalIntersectionPoints();
                    if (!boundaryRebarIntersections.Any())
                        continue;
                    
                    var firstCurvePoint = line.GetEndPoint(0);
                    boundaryRebarIntersections.Sort((p1, p2) =>
                        p1.Point.DistanceTo(firstCurvePoint).CompareTo(p2.Point.DistanceTo(firstCurvePoint)));
                    // The direction from the first to the last sorted crossing, or the edge
                    // direction when there is only one crossing.
                    var longitudinalDirection =
                        boundaryRebarIntersections.Count > 1
                            ? (boundaryRebarIntersections.Last().Point - boundaryRebarIntersections.First().Point).Normalize()
                            : line.Direction;

                    for (var i = 0; i < boundaryRebarIntersections.Count; i++)
                    {
                        var intersectionPoint = boundaryRebarIntersections[i];
                        // Here the base point uses each crossing's own InsideDirection with
                        // stirrupOffset, not the edge normal.
                        intersectionPoint.BasePointForUShapedRebarOnSlabEnds =
                            intersectionPoint.Point + intersectionPoint.InsideDirection * stirrupOffset +
                            floorOpening.AdvancedFloor.Geometry.UpDirection.Negate() * offSetZ;
                    }

                    // One stirrup per crossing, shifted by half the stirrup plus half the crossing
                    // top-mesh bar.
                    result.AddRange(
                        ReinforcementUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                            boundaryRebarIntersections,
                            1,
                            longitudinalDirection,
                            longitudinal
                                ? diameter.GetHalf() + slabRd.BackgroundTopMeshTransverseWorkingRebarBarType.ModelDiameterFt.GetHalf()
                                : diameter.GetHalf() + slabRd.BackgroundTopMeshLongitudinalWorkingRebarBarType.ModelDiameterFt.GetHalf(),
                            floorOpening.AdvancedFloor.Floor,
                            (xyz, _) => ReinforcementShapeCreator.GetCurvesForOpeningTopTiedStirrup(
                                    floorOpening.AdvancedFloor,
                                    xyz,
                                    width,
                                    height,
                                    diameter,
                                    normal)));
                }
            }
            else
            {
                foreach (var line in outerBoundary.Curves.Select(c => c.Curve))
                {
                    if (!(line is Line line1) ||
                        longitudinal && !GeometryUtils.IsParallelTo(line1, floorOpening.AdvancedFloor.LongitudinalDirection) ||
                        !longitudinal && !GeometryUtils.IsParallelTo(line1, floorOpening.AdvancedFloor.TransverseDirection))
                        continue;

                    XYZ normal;
                    if (outerBoundary.BoundaryType == BoundaryType.HoleBoundingBox)
                    {
                        var centerPoint = line1.GetCenterPoint();
                        var projection = targetPlane.ProjectOnto(centerPoint);
                        normal = (centerPoint - projection).Normalize();
                    }
                    else
                    {
                        normal = GetOutwardDirectionForHoleBoundaryLine(line1, floorOpening);
                    }

                    // The layout enum's zero value keeps the bare edge; any other value lengthens
                    // it by the straight bars' anchoring before stirrups are distributed.
                    var extLine = layout == default(OpeningTiedStirrupLayout)
                        ? line1
                        : line1.GetExtended(anchoring);

                    var detailCount = 1;
                    var detailOffset = extLine.Length.GetHalf();
                    // The raw millimetre stirrup step sets how many stirrups fit along the edge
                    // and where the first sits.
                    OpeningsHelper.GetCountAndAlongOffsetForDetail(
                        longitudinal ? reinforcementData.LongTiedStirrupsStep : reinforcementData.TransTiedStirrupsStep,
                        extLine,
                        ref detailCount,
                        ref detailOffset);

                    // The base point moves from the edge start by stirrupOffset away from the
                    // hole, then along the edge by detailOffset and down by offSetZ.
                    var startPoint = extLine.GetEndPoint(0) + normal * stirrupOffset;
                    var basePoint = startPoint + extLine.Direction * detailOffset +
                                    floorOpening.AdvancedFloor.Geometry.UpDirection.Negate() * offSetZ;
                    var curves = ReinforcementShapeCreator.GetCurvesForOpeningTopTiedStirrup(
                        floorOpening.AdvancedFloor,
                        basePoint,
                        width,
                        height,
                        diameter,
                        normal);
                    // The stirrup step is converted to feet here; the helper builds the creation
                    // data from the curves, count and direction.
                    result.AddRange(OpeningsHelper.GetRebarDataExceptSolid(
                        floorOpening,
                        curves,
                        detailCount,
                        stirrupStep.MmToFt(),
                        extLine.Direction,
                        true));
                }
            }

            return result;
        }

        #endregion

        #endregion

        #region Calculate background help lines

        /// <summary>
        /// Метод для расчета чертежных вспомогательных линий для фонового армирования
        /// </summary>
        public static void CalculateBackgroundHelpLines(AdvancedFloor advancedFloor)
        {
            // Clearing first means repeated calls replace the help lines rather than adding to
            // them.
            advancedFloor.HelpLines.Clear();

            var data = advancedFloor.ReinforcementData;

            // The top mesh is always computed; the final true selects top-mesh offsets and
            // boundaries.
            var meshData = CalculateBackgroundMeshHelpLines(
                advancedFloor,
                data.BackgroundTopMeshLongitudinalWorkingRebarBarType.ModelDiameterFt,
                data.BackgroundTopMeshLongitudinalWorkingRebarStep.MmToFt(),
                data.BackgroundTopMeshLongitudinalIndent.MmToFt(),
                data.BackgroundTopMeshTransverseWorkingRebarBarType.ModelDiameterFt,
                data.BackgroundTopMeshTransverseWorkingRebarStep.MmToFt(),
                data.BackgroundTopMeshTransverseIndent.MmToFt(),
                data.BackgroundTopMeshEdgeFillerRodIndent.MmToFt(),
                data.BackgroundTopMeshEdgeFillerRodAnchoring.MmToFt(),
                true);
            
            advancedFloor.HelpLines.BackgroundTopMeshLongitudinalLines.AddRange(meshData.Item1);
            advancedFloor.HelpLines.BackgroundTopMeshTransverseLines.AddRange(meshData.Item2);

            // A bottom mesh exists only when the mesh count is 2. It is either derived from the
            // top lines or computed from the bottom settings.
            if (data.BackgroundMeshCount == 2)
            {
                // Copying needs at least one line in each top list, because the first of each is
                // read below.
                if (data.BackgroundBottomMeshSameReinforcementAsTop && meshData.Item1.Any() && meshData.Item2.Any())
                {
                    var topPlane = advancedFloor.Geometry.TopOuterBoundaries.First().GetOriginCurveLoop().GetPlane();
                    var bottomPlane = advancedFloor.Geometry.BottomOuterBoundaries.First().GetOriginCurveLoop().GetPlane();
                    // The midpoint between the top plane origin and its projection on the bottom
                    // plane lies at half the slab thickness.
                    var targetPlaneMiddlePoint =
                        (topPlane.Origin + bottomPlane.ProjectOnto(topPlane.Origin)) / 2;

                    var coverTop = data.GetTopCoverForBackgroundReinforcementFt();
                    var coverBot = data.GetBottomCoverForBackgroundReinforcementFt();
                    // The mirror plane is moved by half the cover difference so that mirrored bars
                    // land at the bottom cover. For a 200 mm slab with a 20 mm top cover and a 30
                    // mm bottom cover, the plane moves up 5 mm to 105 mm, and a bar at 180 mm
                    // mirrors to 30 mm.
                    var dif = Math.Abs(coverTop - coverBot) / 2;
                    if (dif > 0.0001)
                    {
                        if (coverBot > coverTop)
                            targetPlaneMiddlePoint += advancedFloor.Geometry.UpDirection * dif;
                        else
                            targetPlaneMiddlePoint -= advancedFloor.Geometry.UpDirection * dif;
                    }

                    var targetPlane = 
                        Plane.CreateByNormalAndOrigin(topPlane.Normal, targetPlaneMiddlePoint);

                    Transform transform;
                    // Co-directed copies are translated rather than mirrored. The shift is the sum
                    // of the first longitudinal and first transverse lines' distances to the
                    // plane. With equal diameters d, longitudinal lines land at the bottom cover
                    // plus 1.5d and transverse lines at the cover plus 0.5d, so the transverse
                    // layer is outermost.
                    if (advancedFloor.ReinforcementData.BottomMeshOrientation == BottomMeshOrientation.CoDirected)
                    {
                        var topLine = meshData.Item1.First();
                        var topEdgeFrod = meshData.Item2.First();
                        var dist1 = targetPlane.ProjectOnto(topLine.Origin).DistanceTo(topLine.Origin);
                        var dist2 = targetPlane.ProjectOnto(topEdgeFrod.Origin).DistanceTo(topEdgeFrod.Origin);
                        transform = Transform.CreateTranslation(
                            advancedFloor.Geometry.UpDirection.Negate() *
                            (dist1 + dist2));
                    }
                    else
                    {
                        // Reflection keeps the layer order mirrored, so the longitudinal layer
                        // becomes outermost at the bottom.
                        transform = Transform.CreateReflection(targetPlane);
                    }

                    var bottomMeshDataLon = new List<HelpLine>();
                    var bottomMeshDataTrans = new List<HelpLine>();
                    foreach (var hl in meshData.Item1)
                    {
                        // Only the edge-rod flags and DirectionToEdge are copied; NearEdge is not
                        // carried over.
                        var newHl = new HelpLine((Line)hl.Line.CreateTransformed(transform))
                        {
                            IsEdgeFillerRod = hl.IsEdgeFillerRod,
                            IsEdgeRod = hl.IsEdgeRod,
                            DirectionToEdge = hl.DirectionToEdge
                        };
                        bottomMeshDataLon.Add(newHl);
                    }

                    foreach (var hl in meshData.Item2)
                    {
                        var newHl = new HelpLine((Line)hl.Line.CreateTransformed(transform))
                        {
                            IsEdgeFillerRod = hl.IsEdgeFillerRod,
                            IsEdgeRod = hl.IsEdgeRod,
                            DirectionToEdge = hl.DirectionToEdge
                        };
                        bottomMeshDataTrans.Add(newHl);
                    }

                    advancedFloor.HelpLines.BackgroundBottomMeshLongitudinalLines.AddRange(bottomMeshDataLon);
                    advancedFloor.HelpLines.BackgroundBottomMeshTransverseLines.AddRange(bottomMeshDataTrans);
                    
                    meshData.Item1.AddRange(bottomMeshDataLon);
                    meshData.Item2.AddRange(bottomMeshDataTrans);
                }
                else
                {
                    // Independent bottom mesh built from the bottom settings, with false selecting
                    // bottom boundaries and upward offsets.
                    meshData = CalculateBackgroundMeshHelpLines(
                        advancedFloor,
                        data.BackgroundBottomMeshLongitudinalWorkingRebarBarType.ModelDiameterFt,
                        data.BackgroundBottomMeshLongitudinalWorkingRebarStep.MmToFt(),
                        data.BackgroundBottomMeshLongitudinalIndent.MmToFt(),
                        data.BackgroundBottomMeshTransverseWorkingRebarBarType.ModelDiameterFt,
                        data.BackgroundBottomMeshTransverseWorkingRebarStep.MmToFt(),
                        data.BackgroundBottomMeshTransverseIndent.MmToFt(),
                        data.BackgroundBottomMeshEdgeFillerRodIndent.MmToFt(),
                        data.BackgroundBottomMeshEdgeFillerRodAnchoring.MmToFt(),
                        false);
                    
                    advancedFloor.HelpLines.BackgroundBottomMeshLongitudinalLines.AddRange(meshData.Item1);
                    advancedFloor.HelpLines.BackgroundBottomMeshTransverseLines.AddRange(meshData.Item2);
                }
            }
        }

        /// <summary>
        /// Метод для определения чертежных линий на основе зарактеристик областного армирования
        /// </summary>
        /// <param name="advancedFloor">Подготовленная модель перекрытия для продвинутого армирования</param>
        /// <param name="areaReinforcements">Список областей армирования для анализа</param>
        public static void DefineBackgroundHelpLinesByAreaReinforcement(
            AdvancedFloor advancedFloor,
            List<AreaReinforcement> areaReinforcements)
        {
            // Rebar positions are read from the active document's RebarInSystem elements.
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            var data = advancedFloor.ReinforcementData;
            var endCover = data.RebarsEndCover.MmToFt();
            // HelpLines is not cleared here; lines found below are appended to the existing lists.
            advancedFloor.ClearCachedData();
            foreach (var areaReinforcement in areaReinforcements)
            {
                foreach (var rebarInSystemId in areaReinforcement.GetRebarInSystemIds())
                {
                    var ris = (RebarInSystem)doc.GetElement(rebarInSystemId);
                    var pCont = ris.NumberOfBarPositions;
                    // Only the first centerline curve is used, cast to Line.
                    var line = (Line)ris
                        .GetCenterlineCurves(false, true, true)
                        .First();

                    var topFace = true;
                    var checkPoint = line.GetCenterPoint();

                    var calcDone = false;
                    // Up to three probe points, in order: the bar's centre, its start and its end.
                    // Face.Project returns null when a point does not project onto the face, and
                    // the resulting exception moves to the next probe. The face nearer to the
                    // probe decides top or bottom.
                    for (var attempt = 0; attempt < 3; attempt++)
                    {
                        try
                        {
                            if (calcDone)
                                break;
                            
                            if (attempt == 1)
                                checkPoint = line.GetEndPoint(0);
                            if (attempt == 2)
                                checkPoint = line.GetEndPoint(1);

                            topFace = advancedFloor.Geometry.TopFace.Project(checkPoint).Distance <
                                      advancedFloor.Geometry.BottomFace.Project(checkPoint).Distance;
                            calcDone = true;
                        }
                        catch
                        {
                            calcDone = false;
                        }
                    }

                    // Bars for which no probe projects onto both faces are skipped.
                    if (!calcDone)
                        continue;

                    // Any bar not parallel to the longitudinal direction is treated as transverse.
                    var longitudinal = GeometryUtils.IsParallelTo(
                        line.Direction, advancedFloor.LongitudinalDirection);

                    // Projects the last successful probe onto the chosen face. The line is moved
                    // onto that face so that boundary intersections are recorded at face level,
                    // and transformNeg undoes the move afterwards.
                    var targetPoint = 
                        topFace ? 
                            advancedFloor.Geometry.TopFace.Project(checkPoint).XYZPoint :
                            advancedFloor.Geometry.BottomFace.Project(checkPoint).XYZPoint;
                    var transform =
                        Transform.CreateTranslation(
                            targetPoint - checkPoint);
                    var transformNeg = 
                        Transform.CreateTranslation(checkPoint - targetPoint);
                    
                    line = (Line)line.CreateTransformed(transform);

                    var hl = new HelpLine(line);
                    // Lengthening by four end covers lets the line reach past the boundaries
                    // before trimming.
                    hl = hl.GetExtended(endCover * 4);

                    var helpLines = new List<HelpLine>{hl};

                    // With more than one bar position, copies are added at MaxSpacing along the
                    // system normal, each from the previous one. Five positions give the original
                    // line plus four copies.
                    if (pCont > 1)
                    {
                        var step = ris.MaxSpacing;
                        var n = ris.Normal;
                        var tf = Transform.CreateTranslation(n * step);

                        var lhl = hl;
                        for (var i = 1; i < pCont; i++)
                        {
                            var nhl = lhl.CreateTransformed(tf);
                            helpLines.Add(nhl);
                            lhl = nhl;
                        }
                    }

                    // Top bars record intersections on the top outer boundaries and on every
                    // opening's boundaries and bounding box; bottom bars record them only on the
                    // bottom outer boundaries.
                    if (topFace)
                    {
                        foreach (var boundary in advancedFloor.Geometry.TopOuterBoundaries)
                        {
                            boundary.SetIntersectionData(helpLines, longitudinal, topFace, advancedFloor);
                        }

                        foreach (var floorOpening in advancedFloor.Openings)
                        {
                            foreach (var boundary in floorOpening.Boundaries)
                            {
                                boundary.SetIntersectionData(helpLines, longitudinal, topFace, advancedFloor);
                            }
                            
                            floorOpening.BoundingBox.SetIntersectionData(helpLines, longitudinal, topFace, advancedFloor);
                        }
                    }
                    else
                    {
                        foreach (var boundary in advancedFloor.Geometry.BottomOuterBoundaries)
                        {
                            boundary.SetIntersectionData(helpLines, longitudinal, topFace, advancedFloor);
                        }
                    }

                    // Moves the lines back to the bar's own height.
                    foreach (var helpLine in helpLines)
                    {
                        helpLine.Transform(transformNeg);
                    }

                    // Splits the lines into the parts inside the slab, removes the end cover, and
                    // drops lines shorter than 25 mm before filing them by face and direction.
                    helpLines = TrimBySolid(helpLines, advancedFloor.Geometry.Solid).ToList();
                    
                    ReduceByEndCover(helpLines, endCover);
                    RemoveNotValidLines(helpLines);

                    if (topFace)
                    {
                        if (longitudinal)
                            advancedFloor.HelpLines.BackgroundTopMeshLongitudinalLines.AddRange(helpLines);
                        else
                            advancedFloor.HelpLines.BackgroundTopMeshTransverseLines.AddRange(helpLines);
                    }
                    else
                    {
                        if (longitudinal)
                            advancedFloor.HelpLines.BackgroundBottomMeshLongitudinalLines.AddRange(helpLines);
                        else
                            advancedFloor.HelpLines.BackgroundBottomMeshTransverseLines.AddRange(helpLines);
                    }
                }
            }
        }

        #endregion

        private static Tuple<List<HelpLine>, List<HelpLine>> CalculateBackgroundMeshHelpLines(
            AdvancedFloor advancedFloor,
            double longDiameter,
            double longStep,
            double longIndent,
            double transDiameter,
            double transStep,
            double transIndent,
            double edgeFillerRodIndent,
            double edgeFillerRodAnchoring,
            bool isTopMesh)
        {
            // Covers in feet, measured from the top or bottom face to the outer surface of the
            // mesh.
            var coverTopBase = advancedFloor.ReinforcementData.GetTopCoverForBackgroundReinforcementFt();
            var coverBottomBase = advancedFloor.ReinforcementData.GetBottomCoverForBackgroundReinforcementFt();

            double llOffSet;
            double ltOffSet;

            if (isTopMesh)
            {
                // In the top mesh the longitudinal layer is outermost. With a 25 mm cover, a 12 mm
                // longitudinal bar and a 10 mm transverse bar, the centres sit at 31 mm and 42 mm
                // below the top.
                llOffSet = coverTopBase + longDiameter / 2d;
                ltOffSet = coverTopBase + longDiameter + transDiameter / 2d;
            }
            else
            {
                // A co-directed bottom mesh has its transverse layer outermost. Otherwise the
                // longitudinal layer is outermost, so the layer order is mirrored.
                if (advancedFloor.ReinforcementData.BottomMeshOrientation == BottomMeshOrientation.CoDirected)
                {
                    // Same numbers, co-directed: the longitudinal centre at 25 + 10 + 6 = 41 mm
                    // and the transverse centre at 25 + 5 = 30 mm above the bottom.
                    llOffSet = coverBottomBase + transDiameter + longDiameter / 2d;
                    ltOffSet = coverBottomBase + transDiameter / 2d;
                }
                else
                {
                    ltOffSet = coverBottomBase + longDiameter + transDiameter / 2d;
                    llOffSet = coverBottomBase + longDiameter / 2d;
                }
            }

            // Longitudinal lines run along the longitudinal direction and are stepped across it
            // along the transverse direction.
            var helpLinesLongitudinal = CalculateHelpLinesForMeshZone(
                advancedFloor, 
                advancedFloor.LongitudinalDirection,
                advancedFloor.TransverseDirection,
                llOffSet, 
                longStep,
                longIndent,
                edgeFillerRodIndent,
                edgeFillerRodAnchoring,
                true, 
                isTopMesh);
            var helpLinesTransverse = CalculateHelpLinesForMeshZone(
                advancedFloor,
                advancedFloor.TransverseDirection,
                advancedFloor.LongitudinalDirection,
                ltOffSet,
                transStep,
                transIndent,
                edgeFillerRodIndent,
                edgeFillerRodAnchoring,
                false,
                isTopMesh);

            // Item1 holds the longitudinal lines and Item2 the transverse ones;
            // CalculateBackgroundHelpLines relies on this order.
            return new Tuple<List<HelpLine>, List<HelpLine>>(helpLinesLongitudinal, helpLinesTransverse);
        }

        private static List<HelpLine> CalculateHelpLinesForMeshZone(
            AdvancedFloor advancedFloor, 
            XYZ alongDirection, 
            XYZ perpendicularDirection,
            double verticalOffset,
            double step,
            double edgeIndent,
            double edgeFillerRodIndent,
            double edgeFillerRodAnchoring,
            bool isLongitudinalReinforcement,
            bool isTopMesh)
        {
            var endCover = advancedFloor.ReinforcementData.RebarsEndCover.MmToFt();
            // Top-mesh lines go down into the slab and bottom-mesh lines go up. The shift is
            // applied after intersections are recorded, so those stay at boundary-plane level.
            var zTransform = isTopMesh
                ? Transform.CreateTranslation(advancedFloor.Geometry.UpDirection.Negate() * verticalOffset)
                : Transform.CreateTranslation(advancedFloor.Geometry.UpDirection * verticalOffset);

            var helpLines = new List<HelpLine>();
            var outerBoundaries = isTopMesh
                ? advancedFloor.Geometry.TopOuterBoundaries
                : advancedFloor.Geometry.BottomOuterBoundaries;
            foreach (var outerBoundary in outerBoundaries)
            {
                // The middle option centres the leftover gap inside the slab; the other option
                // starts at the middle and leaves the remainder at the edges.
                var helpLinesBySlab = advancedFloor.ReinforcementData.AdditionalStepPosition == AdditionalStepPosition.Middle
                    ? GetHelpLinesForMiddleAdditionStep(
                        outerBoundary, advancedFloor, alongDirection, perpendicularDirection, step, edgeIndent)
                    : GetHelpLinesForEdgeAdditionalStep(
                        outerBoundary, advancedFloor, alongDirection, perpendicularDirection, step, edgeIndent);
                
                // A snapshot, because filler rods are added to the same list inside the loop.
                foreach (var edgeLine in helpLinesBySlab.Where(l => l.IsEdgeRod).ToList())
                {
                    var direction = edgeLine.DirectionToEdge.Negate();

                    // When an edge rod was snapped to a straight slab edge, the filler rod is
                    // built from that edge. It is lengthened by the anchoring plus the end cover
                    // and moved inward by the edge indent plus the filler indent.
                    if (edgeLine.NearEdge is Line line)
                    {
                        var transformedLine = line.GetExtended(edgeFillerRodAnchoring + endCover);
                        transformedLine = (Line)transformedLine.CreateTransformed(
                            Transform.CreateTranslation(direction * (edgeIndent + edgeFillerRodIndent)));
                        helpLinesBySlab.Add(new HelpLine(transformedLine) { IsEdgeFillerRod = true });
                    }
                    else
                    {
                        // Otherwise the edge rod itself is copied inward by the filler indent.
                        var transformedLine = edgeLine.CreateTransformed(Transform.CreateTranslation(direction * edgeFillerRodIndent));
                        transformedLine.IsEdgeFillerRod = true;
                        helpLinesBySlab.Add(transformedLine);
                    }
                }

                // Intersections, filler rods included, are recorded on the outer boundary and on
                // every opening boundary and bounding box. The U-bar and stirrup methods read
                // these later.
                outerBoundary.SetIntersectionData(
                    helpLinesBySlab, 
                    isLongitudinalReinforcement, 
                    isTopMesh, 
                    advancedFloor);

                foreach (var floorOpening in advancedFloor.Openings)
                {
                    foreach (var boundary in floorOpening.Boundaries)
                    {
                        boundary.SetIntersectionData(
                            helpLinesBySlab,
                            isLongitudinalReinforcement,
                            isTopMesh,
                            advancedFloor);
                    }

                    floorOpening.BoundingBox.SetIntersectionData(
                        helpLinesBySlab,
                        isLongitudinalReinforcement,
                        isTopMesh,
                        advancedFloor);
                }

                for (var i = 0; i < helpLinesBySlab.Count; i++)
                {
                    helpLinesBySlab[i] = helpLinesBySlab[i].CreateTransformed(zTransform);
                }

                // One help line may split into several segments inside the solid. Ends are then
                // shortened by the end cover, and lines under 25 mm are dropped.
                helpLinesBySlab = TrimBySolid(helpLinesBySlab, advancedFloor.Geometry.Solid).ToList();
                ReduceByEndCover(helpLinesBySlab, endCover);
                RemoveNotValidLines(helpLinesBySlab);
                
                helpLines.AddRange(helpLinesBySlab);
            }

            if (!helpLines.Any())
                return helpLines;

            // Any line whose direction is not within 0.01 of the first line's direction is
            // reversed, so parallel lines pointing the opposite way are flipped to match.
            var referenceDirection = helpLines.First().Direction;
            for (var i = 1; i < helpLines.Count; i++)
            {
                if (Math.Abs(helpLines[i].Direction.DotProduct(referenceDirection) - 1) > 0.01)
                    helpLines[i] = HelpLine.CreateReversed(helpLines[i]);
            }

            // Lines with both ends inside the bounding box of an opening that is not
            // IsSingleFormed are removed. The loop runs backwards so that RemoveAt does not skip
            // an item, and break stops further checks on a removed index.
            for (var i = helpLines.Count - 1; i >= 0; i--)
            {
                foreach (var floorOpening in advancedFloor.Openings.Where(o => !o.IsSingleFormed))
                {
                    if (floorOpening.BoundingBox.IsPointInside(
                            floorOpening.BoundingBox.GetOriginCurveLoop().GetPlane().ProjectOnto(helpLines[i].End0)) && 
                        floorOpening.BoundingBox.IsPointInside(
                            floorOpening.BoundingBox.GetOriginCurveLoop().GetPlane().ProjectOnto(helpLines[i].End1)))
                    {
                        helpLines.RemoveAt(i);
                        break;
                    }
                }
            }

            return helpLines;
        }

        private static List<HelpLine> GetHelpLinesForMiddleAdditionStep(
            ExtBoundary slabOuterBoundary,
            AdvancedFloor advancedFloor,
            XYZ alongDirection,
            XYZ perpendicularDirection,
            double step,
            double edgeIndent)
        {
            // Lines are laid from each far edge toward a middle plane, then the two halves are
            // joined.
            List<HelpLine> leftHelpLines = new List<HelpLine>();
            List<HelpLine> rightHelpLines = new List<HelpLine>();
            List<CurveInBoundaryData> processedBoundaryCurves = new List<CurveInBoundaryData>();

            // получаем среднюю точку образующего положения сетки
            var slabPoints = slabOuterBoundary.Curves.Select(c => c.Curve).SelectMany(c => c.Tessellate()).ToList();
            // The midpoint of the two furthest tessellated points, then recentred across the
            // layout direction by GetMiddlePointAcrossDirection.
            var furthestPoints = GeometryUtils.GetFurthestPoints(slabPoints);
            var middlePoint = (furthestPoints.Item1 + furthestPoints.Item2) / 2;
            var middleSlabPoint = GetMiddlePointAcrossDirection(slabPoints, middlePoint, perpendicularDirection);
            // With its normal pointing against perpendicularDirection, this plane makes
            // GetFarthestEdgePoint pick the boundary point farthest on that side. The edge indent
            // then moves that point back toward the middle.
            var firstPointPlane = Plane.CreateByNormalAndOrigin(perpendicularDirection.Negate(), middleSlabPoint);

            // получаем координаты линии в одном направлении
            var slabFarthestEdgePoint = GetFarthestEdgePoint(slabOuterBoundary, firstPointPlane) +
                                        perpendicularDirection * edgeIndent;
            // Extending by the perimeter both ways guarantees the line crosses the whole slab,
            // because no chord of a closed outline is longer than the perimeter.
            var slabFarthestEdgePointEnd = slabFarthestEdgePoint + alongDirection * advancedFloor.Perimeter;
            var slabFarthestEdgePointStart = slabFarthestEdgePoint - alongDirection * advancedFloor.Perimeter;
            var edgeRodData = HelpLine.CreateBound(slabFarthestEdgePointEnd, slabFarthestEdgePointStart);
            edgeRodData.IsEdgeRod = true;
            edgeRodData.DirectionToEdge = perpendicularDirection.Negate();
            leftHelpLines.Add(edgeRodData);

            // получаем трансформацию с учетом шага
            var leftRodTransform = Transform.CreateTranslation(perpendicularDirection * step);
            // Lines step toward the middle plane while the remaining distance is at least one
            // step. From 1000 mm with a 200 mm step, lines are added at 800, 600, 400, 200 and 0
            // mm, and the loop then stops.
            var currentDistToEdge = firstPointPlane.ProjectOnto(slabFarthestEdgePoint).DistanceTo(slabFarthestEdgePoint);

            var checkNum = 0;
            while (currentDistToEdge >= step)
            {
                edgeRodData = edgeRodData.CreateTransformed(leftRodTransform);
                leftHelpLines.Add(edgeRodData);
                // The newest line may snap to a parallel slab edge within one step, which can
                // change the remaining distance.
                MoveLastIfLiesNearEdge(
                    leftHelpLines, 
                    slabOuterBoundary, 
                    perpendicularDirection, 
                    edgeIndent,
                    advancedFloor.Geometry.UpDirection, 
                    step,
                    processedBoundaryCurves);
                var edgeRodDataCenterPoint = edgeRodData.Line.GetCenterPoint();
                currentDistToEdge = firstPointPlane.ProjectOnto(edgeRodDataCenterPoint).DistanceTo(edgeRodDataCenterPoint);
                checkNum++;
                // More than 2000 steps aborts with OverflowException.
                if (checkNum >= 2000)
                    throw new OverflowException("Overflow when collect left lines");
            }

            // The same procedure from the opposite side, stepping back toward the same middle
            // plane.
            var secondPointPlane = Plane.CreateByNormalAndOrigin(perpendicularDirection, middleSlabPoint);

            // получаем координаты линии в одном направлении
            slabFarthestEdgePoint = GetFarthestEdgePoint(slabOuterBoundary, secondPointPlane) +
                                    perpendicularDirection.Negate() * edgeIndent;
            slabFarthestEdgePointEnd = slabFarthestEdgePoint + alongDirection * advancedFloor.Perimeter;
            slabFarthestEdgePointStart = slabFarthestEdgePoint - alongDirection * advancedFloor.Perimeter;
            edgeRodData = HelpLine.CreateBound(slabFarthestEdgePointEnd, slabFarthestEdgePointStart);
            edgeRodData.IsEdgeRod = true;
            edgeRodData.DirectionToEdge = perpendicularDirection;
            rightHelpLines.Add(edgeRodData);

            // получаем трансформацию с учетом шага
            var rightRodTransform = Transform.CreateTranslation(perpendicularDirection.Negate() * step);
            currentDistToEdge = secondPointPlane.ProjectOnto(slabFarthestEdgePoint).DistanceTo(slabFarthestEdgePoint);

            checkNum = 0;
            while (currentDistToEdge >= step)
            {
                edgeRodData = edgeRodData.CreateTransformed(rightRodTransform);
                rightHelpLines.Add(edgeRodData);
                MoveLastIfLiesNearEdge(
                    rightHelpLines, 
                    slabOuterBoundary, 
                    perpendicularDirection.Negate(), 
                    edgeIndent, 
                    advancedFloor.Geometry.UpDirection, 
                    step,
                    processedBoundaryCurves);
                var co = edgeRodData.Line.GetCenterPoint();
                currentDistToEdge = secondPointPlane.ProjectOnto(co).DistanceTo(co);
                checkNum++;
                if (checkNum >= 2000)
                    throw new OverflowException("Overflow when collect right lines");
            }

            // Joins the two halves at the middle: coincident last lines lose the right one, and
            // gaps larger than a step or smaller than 50 mm are adjusted.
            if (leftHelpLines.Count > 0 && rightHelpLines.Count > 0)
            {
                var l = leftHelpLines.Last();
                var lP = l.Line.GetCenterPoint();
                var r = rightHelpLines.Last();
                var rP = r.Line.Project(lP).XYZPoint;
                var dif = lP.DistanceTo(rP);
                
                if (dif <= 0.01)
                {
                    rightHelpLines.Remove(r);
                }
                else if (dif > step)
                {
                    // For a gap over one step an extra line is added, leaving max(gap - step, 50
                    // mm) before the right line. With a 300 mm gap and a 200 mm step, it goes 200
                    // mm from the left line and 100 mm from the right.
                    var dif2 = dif - step;
                    if (dif2 < 50.MmToFt())
                        dif2 = 50.MmToFt();
                    var dif3 = dif - dif2;
                    var normal = (rP - lP).Normalize();
                    leftHelpLines.Add(l.CreateTransformed(Transform.CreateTranslation(normal * dif3)));
                }
                else if (dif < 50.MmToFt())
                {
                    // For a gap under 50 mm the left line moves away from the right so that the
                    // gap becomes exactly 50 mm; gaps between 50 mm and one step stay as they are.
                    var dif4 = 50.MmToFt() - dif;
                    var normal = (lP - rP).Normalize();
                    l.Transform(Transform.CreateTranslation(normal * dif4));
                }
            }

            var res = new List<HelpLine>();
            res.AddRange(leftHelpLines);
            res.AddRange(rightHelpLines);
            return res;
        }

        private static XYZ GetMiddlePointAcrossDirection(List<XYZ> points, XYZ basePoint, XYZ direction)
        {
            // Finds the extent of the points along direction, measured from basePoint, and returns
            // basePoint moved to the centre of that span. Projections of -3 and 5 give a shift of
            // +1.
            var min = double.MaxValue;
            var max = double.MinValue;
            foreach (var xyz in points)
            {
                var dist = (xyz - basePoint).DotProduct(direction);
                if (dist < min) min = dist;
                if (dist > max) max = dist;
            }

            return basePoint + direction * ((min + max) / 2);
        }

        private static XYZ GetFarthestEdgePoint(
            ExtBoundary slabOuterBoundary,
            Plane plane)
        {
            // Keeps tessellated points lying on the side the plane normal points to, within a 0.01
            // tolerance on the unit vector. The farthest one is returned, and an empty selection
            // makes Last throw.
            var lst = new List<Tuple<double, XYZ>>();
            foreach (var xyz in slabOuterBoundary.Curves.Select(c => c.Curve).SelectMany(c => c.Tessellate()))
            {
                var projection = plane.ProjectOnto(xyz);
                var normal = (xyz - projection).Normalize();
                if (Math.Abs(plane.Normal.DotProduct(normal) - 1) < 0.01)
                {
                    lst.Add(new Tuple<double, XYZ>(xyz.DistanceTo(projection), xyz));
                }
            }

            return lst.OrderBy(t => t.Item1).Last().Item2;
        }

        private static List<HelpLine> GetHelpLinesForEdgeAdditionalStep(
            ExtBoundary slabOuterBoundary,
            AdvancedFloor advancedFloor,
            XYZ alongDirection,
            XYZ perpendicularDirection,
            double step,
            double edgeIndent)
        {
            // Lines start at the middle of the slab and step outward both ways, so any remainder
            // smaller than a step falls at the edges.
            List<HelpLine> downHelpLines = new List<HelpLine>();
            List<HelpLine> upHelpLines = new List<HelpLine>();
            List<CurveInBoundaryData> processedBoundaryCurves = new List<CurveInBoundaryData>();
            var slabFurthestPoints =
                GeometryUtils.GetFurthestPoints(
                    slabOuterBoundary.Curves.Select(c => c.Curve).SelectMany(c => c.Tessellate()).ToList());

            // The first line passes through the midpoint of the two furthest boundary points and
            // extends a perimeter each way; the upward series starts one step away from it.
            var middlePoint = (slabFurthestPoints.Item1 + slabFurthestPoints.Item2) / 2;
            var onePointBeyond = middlePoint + alongDirection * advancedFloor.Perimeter;
            var twoPointBeyond = middlePoint - alongDirection * advancedFloor.Perimeter;
            var downTransform = Transform.CreateTranslation(perpendicularDirection * step);
            var upTransform = Transform.CreateTranslation(perpendicularDirection.Negate() * step);
            var currentHelpLine = HelpLine.CreateBound(onePointBeyond, twoPointBeyond);
            var upHelpLine = currentHelpLine.CreateTransformed(upTransform);
            
            var checkNum = 0;
            // Lines are added while they still cross the boundary, so the last line added is the
            // outermost one that does.
            while (slabOuterBoundary.IsIntersectWith(currentHelpLine))
            {
                downHelpLines.Add(currentHelpLine);
                MoveLastIfLiesNearEdge(
                    downHelpLines, 
                    slabOuterBoundary,
                    perpendicularDirection, 
                    edgeIndent, 
                    advancedFloor.Geometry.UpDirection, 
                    step,
                    processedBoundaryCurves);
                currentHelpLine = currentHelpLine.CreateTransformed(downTransform);
                checkNum++;
                if (checkNum >= 2000)
                    throw new OverflowException("Overflow when collect left lines");
            }

            // The outermost line is marked as an edge rod only when more than two lines were
            // collected.
            if (downHelpLines.Count > 2)
            {
                downHelpLines.Last().IsEdgeRod = true;
                downHelpLines.Last().DirectionToEdge = perpendicularDirection;
            }

            // Fills an end gap larger than one step with an extra line.
            AppendLineInEndIfNeed(downHelpLines, step);

            checkNum = 0;
            while (slabOuterBoundary.IsIntersectWith(upHelpLine))
            {
                upHelpLines.Add(upHelpLine);
                MoveLastIfLiesNearEdge(
                    upHelpLines, 
                    slabOuterBoundary, 
                    perpendicularDirection.Negate(), 
                    edgeIndent, 
                    advancedFloor.Geometry.UpDirection, 
                    step,
                    processedBoundaryCurves);
                upHelpLine = upHelpLine.CreateTransformed(upTransform);
                checkNum++;
                if (checkNum >= 2000)
                    throw new OverflowException("Overflow when collect right lines");
            }

            if (upHelpLines.Count > 2)
            {
                upHelpLines.Last().IsEdgeRod = true;
                upHelpLines.Last().DirectionToEdge = perpendicularDirection.Negate();
            }

            AppendLineInEndIfNeed(upHelpLines, step);

            var result = new List<HelpLine>();
            result.AddRange(downHelpLines);
            result.AddRange(upHelpLines);
            return result;
        }

        private static void MoveLastIfLiesNearEdge(
            List<HelpLine> helpLines,
            ExtBoundary slabBoundary,
            XYZ layoutDirection,
            double edgeIndent,
            XYZ upDirection,
            double step,
            List<CurveInBoundaryData> processedBoundaryCurves)
        {
            // Looks for an unused straight slab edge longer than 100 mm that is parallel to the
            // newest line and within one step of it. It marks the line as an edge rod and moves it
            // to exactly edgeIndent from that edge.
            if (helpLines.Count == 0)
                return;

            var helpLine = helpLines.Last();
            CurveInBoundaryData boundaryCurveData = null;
            XYZ moveDirection = null;
            foreach (var curveInBoundaryData in slabBoundary.Curves)
            {
                // Each edge is snapped to once; later lines in the series skip it.
                if (processedBoundaryCurves.Contains(curveInBoundaryData))
                    continue;
                
                if (!(curveInBoundaryData.Curve is Line line) ||
                    !GeometryUtils.IsParallelTo(line, helpLine.Line))
                    continue;

                if (line.Length <= 100.MmToFt())
                    continue;

                var pt = line.GetCenterPoint();
                var dir = line.Direction.CrossProduct(upDirection).Normalize();
                // A perpendicular through the edge centre, as long as the edge in each direction,
                // finds where the help line passes opposite that edge.
                var perpLine = Line.CreateBound(
                    pt + dir * line.Length,
                    pt - dir * line.Length);
                
                if (!GeometryUtils.IsIntersectCurve(perpLine, helpLine.Line, out var ips))
                    continue;

                var intersectionPoint = ips.First().Point;

                var distByCenterPoint = pt.DistanceTo(intersectionPoint);
                // Compared in whole millimetres, so a distance of 200.4 mm still counts for a 200
                // mm step.
                if (Math.Round(distByCenterPoint.FtToMm()) > Math.Round(step.FtToMm())) 
                    continue;

                // A help line lying on the edge itself, within 0.01 ft, is not snapped.
                if (distByCenterPoint <= 0.01)
                    continue;

                if (!slabBoundary.IsPointInside(intersectionPoint))
                    continue;

                helpLine.IsEdgeRod = true;
                helpLine.DirectionToEdge = (pt - intersectionPoint).Normalize();
                helpLine.NearEdge = curveInBoundaryData.Curve;
                
                // A line already at the edge indent is marked but not moved.
                if (Math.Abs(distByCenterPoint - edgeIndent) <= 0.01)
                    continue;

                boundaryCurveData = curveInBoundaryData;
                var distByZ = Math.Abs(distByCenterPoint - edgeIndent);
                moveDirection = helpLine.DirectionToEdge;
                if (distByCenterPoint < edgeIndent)
                    moveDirection = moveDirection.Negate();
                helpLine.Transform(
                    Transform.CreateTranslation(moveDirection * distByZ));
            }

            if (boundaryCurveData == null)
                return;

            processedBoundaryCurves.Add(boundaryCurveData);
            // Only a move in the layout direction can open a gap wider than one step behind the
            // line, and only then is an extra line considered.
            if (Math.Abs(moveDirection.DotProduct(layoutDirection) - 1) > 0.01)
                return;
            AppendLineInEndIfNeed(helpLines, step);
        }

        private static void AppendLineInEndIfNeed(List<HelpLine> helpLines, double step)
        {
            // Needs two lines to measure a gap.
            if (helpLines.Count < 2)
                return;

            var helpLine1 = helpLines[helpLines.Count - 1];
            var helpLine2 = helpLines[helpLines.Count - 2];
            var point1 = helpLine1.Line.GetCenterPoint();
            var point2 = helpLine2.Line.GetCenterPoint();
            var distanceBetweenPoints = point1.DistanceTo(point2);
            if (distanceBetweenPoints <= step)
                return;

            // The last gap keeps its excess over one step, rounded to whole millimetres with a
            // minimum of 50 mm. With a 260 mm gap and a 200 mm step, a line is inserted 200 mm
            // after the second-to-last line; with a 220 mm gap it goes 170 mm after it, leaving 50
            // mm.
            var extDistance = Math.Round((distanceBetweenPoints - step).FtToMm(), 0).MmToFt();
            if (extDistance < 50.MmToFt())
                extDistance = 50.MmToFt();

            var trimDistance = distanceBetweenPoints - extDistance;

            var normal = (point1 - point2).Normalize();
            // Inserted before the last line so the list stays in layout order.
            helpLines.Insert(
                helpLines.Count - 1,
                helpLine2.CreateTransformed(
                    Transform.CreateTranslation(normal * trimDistance)));
        }

        private static IEnumerable<HelpLine> TrimBySolid(IEnumerable<HelpLine> lines, Solid floorSolid)
        {
            // Lazy: the segments are produced as the caller enumerates. Edge flags and
            // DirectionToEdge are copied to every segment, but NearEdge is not.
            foreach (var line in lines)
            {
                foreach (var lineSegment in 
                    GetInsideIntersectionResult(line.Line, floorSolid))
                {
                    yield return new HelpLine(lineSegment)
                    {
                        IsEdgeFillerRod = line.IsEdgeFillerRod, 
                        IsEdgeRod = line.IsEdgeRod, 
                        DirectionToEdge = line.DirectionToEdge
                    };
                }
            }
        }

        private static IEnumerable<Line> GetInsideIntersectionResult(Curve line, Solid floorSolid)
        {
            var list = new List<Line>();
            try
            {
                // Only the parts of the curve inside the solid are returned. Non-line segments are
                // dropped, and any exception yields an empty result, so that line disappears from
                // the output.
                var intersectionWithSolid = floorSolid.IntersectWithCurve(
                    line,
                    new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside });

                for (var j = 0; j < intersectionWithSolid.SegmentCount; j++)
                {
                    if (intersectionWithSolid.GetCurveSegment(j) is Line lineSegment)
                        list.Add(lineSegment);
                }
            }
            catch
            {
                // ignore
            }

            return list;
        }

        private static Line TrimBySolid(Line line, Solid floorSolid)
        {
            Line resultLine;
            try
            {
                // If GetInsideLine throws, the line is returned untrimmed.
                resultLine = GeometryUtils.GetInsideLine(floorSolid, line);
            }
            catch
            {
                resultLine = line;
            }

            return resultLine;
        }

        private static void ReduceByEndCover(IList<HelpLine> lines, double endCover)
        {
            // Runs backwards so that RemoveAt does not shift items still to be visited. A line
            // that GetReduced returns as null is removed.
            for (var i = lines.Count - 1; i >= 0; i--)
            {
                var reducedLine = lines[i].GetReduced(endCover);
                if (reducedLine != null)
                    lines[i] = reducedLine;
                else
                    lines.RemoveAt(i);
            }
        }

        private static void RemoveNotValidLines(IList<HelpLine> lines)
        {
            // Removes null entries, entries without geometry and lines shorter than 25 mm.
            var minLength = 25.MmToFt();
            for (var i = lines.Count - 1; i >= 0; i--)
            {
                if (lines[i] != null && lines[i].Line != null && lines[i].Length >= minLength)
                    continue;
                
                lines.RemoveAt(i);
            }
        }

        private static Line GetCorrectedByHitWithBackground(
            Line line, 
            IEnumerable<HelpLine> backgroundLines, 
            XYZ layoutDirection,
            XYZ upDirection, 
            double minDistanceByCenterLines)
        {
            // A horizontal probe through the bar's centre, 1.1 times the minimum distance each
            // way, finds background lines that come too close.
            var centerPoint = line.GetCenterPoint();
            var verticalDirection = line.Direction.CrossProduct(upDirection);
            var verticalLine = Line.CreateBound(
                centerPoint + verticalDirection * (minDistanceByCenterLines * 1.1), 
                centerPoint - verticalDirection * (minDistanceByCenterLines * 1.1));

            foreach (var helpLine in backgroundLines)
            {
                // Only the first background line that comes too close is handled, and the
                // corrected line is not checked again.
                if (GeometryUtils.IsIntersectCurve(helpLine.Line, verticalLine, out var ips))
                {
                    var intersection = ips.First().Point;
                    var dist = intersection.DistanceTo(centerPoint);
                    if (dist < minDistanceByCenterLines)
                    {
                        // A background line through the centre pushes the bar a full minimum
                        // distance along the layout direction.
                        if (Math.Abs(dist) < 0.01)
                        {
                            return (Line)line.CreateTransformed(
                                Transform.CreateTranslation(layoutDirection * minDistanceByCenterLines));
                        }

                        var distDir = (intersection - centerPoint).Normalize();
                        if (Math.Abs(distDir.DotProduct(layoutDirection) - 1) < 0.01)
                        {
                            return (Line)line.CreateTransformed(
                                Transform.CreateTranslation(layoutDirection * (minDistanceByCenterLines + dist)));
                        }

                        // A background line on the other side is moved away from: with the same
                        // numbers the shift is 32 mm, leaving 42 mm between them.
                        return (Line)line.CreateTransformed(
                            Transform.CreateTranslation(layoutDirection * (minDistanceByCenterLines - dist)));
                    }
                }
            }

            return line;
        }

        private static XYZ GetOutwardDirectionForHoleBoundaryLine(Line bbLine, FloorOpening floorOpening)
        {
            var center = bbLine.GetCenterPoint();
            // Points 10 mm to each side of the edge centre are tested. If the first lies in the
            // slab solid its side is returned, otherwise the other side, giving the direction from
            // the hole into the slab.
            var verticalDir = bbLine.Direction.CrossProduct(floorOpening.AdvancedFloor.Geometry.UpDirection);
            var checkPoint1 = center - verticalDir * 10.MmToFt();
            var checkPoint2 = center + verticalDir * 10.MmToFt();

            return floorOpening.AdvancedFloor.Geometry.IsInSolid(checkPoint1)
                ? (center - checkPoint2).Normalize()
                : (center - checkPoint1).Normalize();
        }

        private static double GetHalf(this double d) => d / 2d;

        private static bool IsSameFirstAndLast(this List<BoundaryRebarIntersection> points)
        {
            // First and last points within 0.0001 ft count as the same; callers check for more
            // than one point first, because an empty list makes First throw.
            return points.First().Point.DistanceTo(points.Last().Point) <= 0.0001;
        }
    }
}
