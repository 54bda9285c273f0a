/*
 * Computes rebar creation data for reinforcement around a wall opening: straight horizontal bars
 * above or below it, tied stirrups and U-shaped vertical and horizontal bars. Each calculation
 * reads diameters, bindings, covers, steps and anchorings from the opening's and host wall's
 * reinforcement settings, converting millimetre settings to feet with MmToFt. It then walks the
 * edges of the opening's bounding box projected onto the wall plane and keeps only edges of the
 * wanted orientation and side. For each kept edge it offsets the edge away from the opening and
 * passes the geometry to OpeningsHelper, ReinforcementShapeCreator or RebarSketchUtils, whose
 * RebarCreationData items are gathered into the returned list. A null projected bounding box gives
 * an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Models;
using RenbeRia.Utils;
using jalviTec.Enums;
using jalviTec.Models;
using jalviTec.Utils.ReinforcementCalculation;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.ShapeHolders;
using Reinforcement.Common.Utils;

namespace jalviTec.Utils
{
    /// <summary>
    /// Сервис по расчетам арматуры
    /// </summary>
    public static partial class ReinforcementCalculationService
    {
        /// <summary>
        /// Расчет данных для горизонтальной арматуры проема
        /// </summary>
        /// <param name="advancedOpening">Проем</param>
        /// <param name="isTop">Признак расчета для верхней горизонтальной арматуры</param>
        /// <returns></returns>
        public static List<RebarCreationData> CalculationDataForOpeningHorizontalRebars(AdvancedOpening advancedOpening, bool isTop)
        {
            // Collects data from every edge that passes the filters below; it is returned empty
            // when the projected bounding box is null or no edge qualifies.
            var result = new List<RebarCreationData>();
            var openingData = advancedOpening.ReinforcementData;
            // Wall vertical bar diameter and binding locate the opening bars relative to the
            // wall's own vertical layer in offsetFromCenter below.
            double diameterWallVertical = advancedOpening.AdvancedWall.ReinforcementData.VerticalRebarBarType.ModelDiameterFt;
            double bindingWallVertical = advancedOpening.AdvancedWall.ReinforcementData.VerticalBinding.MmToFt();
            // Kept as the integer millimetre setting because it is passed unconverted to
            // GetStraightRebarData.
            int endsCoverWall = advancedOpening.AdvancedWall.ReinforcementData.HorizontalEndCover;
            double diameterOpeningVertical = openingData.VerticalRebarBarType.ModelDiameterFt;
            // From here on isTop selects between the top and bottom settings for the step, offset,
            // anchoring, bar diameter and row counts.
            double stepOpeningHorizontal = isTop
                ? openingData.TopHorizontalStep.MmToFt()
                : openingData.BottomHorizontalStep.MmToFt();
            double offsetFromOpening = isTop
                ? openingData.TopHorizontalRebarsOffset.MmToFt()
                : openingData.BottomHorizontalRebarsOffset.MmToFt();
            double anchoringFromOpeningSide = isTop
                ? openingData.TopHorizontalAnchoring.MmToFt()
                : openingData.BottomHorizontalAnchoring.MmToFt();
            double diameterOpeningHorizontal = isTop
                ? openingData.TopHorizontalRebarBarType.ModelDiameterFt
                : openingData.BottomHorizontalRebarBarType.ModelDiameterFt;
            int countOfRebarInStep = isTop ? openingData.TopHorizontalRowCount : openingData.BottomHorizontalRowCount;
            // A core rod is added only when the rods-per-row setting is exactly 3; any other value
            // yields just the two face lines line2 and line3.
            bool needCoreRodInStep = isTop ? openingData.TopHorizontalRodsCountInRow == 3 : openingData.BottomHorizontalRodsCountInRow == 3;

            var projectedBoundingBox = advancedOpening.BoundingBoxProjectedOnWallPlane;
            if (projectedBoundingBox != null)
            {
                // Horizontal plane through the opening centre; projecting an edge point onto it
                // gives the vertical vector from centre level to that edge, used to tell top edges
                // from bottom ones.
                var planeForProject = Plane.CreateByNormalAndOrigin(
                    new XYZ(0, 0, 1), advancedOpening.GeometricCenter);
                // Inset of each face bar from the opening's outer boundary across the wall.
                // Example with binding 50 mm, wall vertical 12 mm, opening vertical 10 mm and
                // horizontal 12 mm: 50 - 6 + 10 + 6 = 60 mm.
                double offsetFromCenter = bindingWallVertical
                                          - diameterWallVertical / 2
                                          + diameterOpeningVertical
                                          + diameterOpeningHorizontal / 2;
                // With no opening vertical bars the opening vertical diameter is left out and half
                // the wall vertical diameter is added instead; the same example gives 50 + 6 + 6 =
                // 62 mm.
                if (!openingData.NeedVerticalRebars)
                {
                    offsetFromCenter = bindingWallVertical
                                       + diameterWallVertical / 2
                                       + diameterOpeningHorizontal / 2;
                }

                foreach (var line in projectedBoundingBox)
                {
                    // Keeps only edges parallel to the wall location line in either direction
                    // (|dot| within 0.01 of 1); edges across that direction are skipped.
                    if (Math.Abs(Math.Abs(line.Direction.DotProduct(advancedOpening.AdvancedWall.LocationLine.Direction)) - 1) > 0.01)
                        continue;

                    // Edges for which OpeningsHelper.IsOnWallBottomOrTopFace reports true get no
                    // horizontal bars.
                    if (OpeningsHelper.IsOnWallBottomOrTopFace(advancedOpening, line))
                        continue;

                    // normal points vertically from centre level to the edge, so its Z sign tells
                    // whether the edge lies above or below the centre; bottom edges are dropped
                    // for top bars and top edges for bottom bars.
                    var point = planeForProject.ProjectOnto(line.GetEndPoint(0));
                    var normal = (line.GetEndPoint(0) - point).Normalize();
                    if ((normal.Z > 0 & isTop == false) || (normal.Z < 0 & isTop))
                        continue;

                    // The vector from the edge toward the centre plane, negated, points away from
                    // the opening, so the bar line is pushed offsetFromOpening outward from the
                    // opening edge.
                    var dir = (planeForProject.ProjectOnto(line.Origin) - line.Origin).Normalize().Negate();
                    var line1Start = line.GetEndPoint(0) + dir * offsetFromOpening;
                    var line1End = line.GetEndPoint(1) + dir * offsetFromOpening;
                    // Both ends are extended by the anchoring length along the edge; a 1000 mm
                    // edge with 500 mm anchoring becomes a 2000 mm line.
                    var line1StartExtend = line1Start + (line1Start - line1End).Normalize() * anchoringFromOpeningSide;
                    var line1EndExtend = line1End + (line1End - line1Start).Normalize() * anchoringFromOpeningSide;
                    // The wall orientation is the direction across the wall, along which the bars
                    // are split between its two faces.
                    var openingWidthDirection = advancedOpening.AdvancedWall.Wall.Orientation;
                    // line2 and line3 are the extended centre line shifted by plus and minus
                    // (Width / 2 - offsetFromCenter); with Width 200 mm and offset 60 mm they sit
                    // 40 mm to either side of it.
                    var line2 = Line.CreateBound(
                        line1StartExtend + openingWidthDirection * (advancedOpening.Width / 2 - offsetFromCenter),
                        line1EndExtend + openingWidthDirection * (advancedOpening.Width / 2 - offsetFromCenter));

                    var line3 = Line.CreateBound(
                        line1StartExtend - openingWidthDirection * (advancedOpening.Width / 2 - offsetFromCenter),
                        line1EndExtend - openingWidthDirection * (advancedOpening.Width / 2 - offsetFromCenter));

                    // line4, the core rod, stays on the opening centre line itself.
                    var line4 = needCoreRodInStep
                        ? Line.CreateBound(line1StartExtend, line1EndExtend)
                        : null;

                    // All three lines use the same normal, row count, step and wall end cover, so
                    // the rows are built identically for every line.
                    result.AddRange(OpeningsHelper.GetStraightRebarData(
                        line2, advancedOpening, normal, countOfRebarInStep, stepOpeningHorizontal, endsCoverWall));

                    result.AddRange(OpeningsHelper.GetStraightRebarData(
                        line3, advancedOpening, normal, countOfRebarInStep, stepOpeningHorizontal, endsCoverWall));

                    result.AddRange(OpeningsHelper.GetStraightRebarData(
                        line4, advancedOpening, normal, countOfRebarInStep, stepOpeningHorizontal, endsCoverWall));
                }
            }

            // Contains the data for all qualifying edges, in the order they were enumerated.
            return result;
        }

        /// <summary>
        /// Расчет данных для хомутов проема
        /// </summary>
        /// <param name="advancedOpening">Проем</param>
        /// <param name="position">Положение хомутов</param>
        /// <returns></returns>
        public static List<RebarCreationData> CalculateDataForOpeningTiedStirrups(AdvancedOpening advancedOpening, OpeningTiedStirrupPosition position)
        {
            // Only Top and Bottom go to the horizontal stirrup calculation; every other position
            // value goes to the vertical one.
            return position == OpeningTiedStirrupPosition.Top || position == OpeningTiedStirrupPosition.Bottom
                ? CalculateDataForOpeningHorizontalTiedStirrups(advancedOpening, position)
                : CalculateDataForOpeningVerticalTiedStirrups(advancedOpening, position);
        }

        /// <summary>
        /// Расчет данных для П-образной вертикальной арматуры проема
        /// </summary>
        /// <param name="advancedOpening">Проем</param>
        /// <param name="rebarBarType">Типоразмер арматуры</param>
        /// <returns></returns>
        public static List<RebarCreationData> CalculationDataForOpeningUShapedVerticalRebars(AdvancedOpening advancedOpening, RebarBarType rebarBarType)
        {
            var result = new List<RebarCreationData>();
            var openingSettings = advancedOpening.ReinforcementData;
            double verticalDiameter = advancedOpening.AdvancedWall.ReinforcementData.VerticalRebarBarType.ModelDiameterFt;
            double horizontalDiameter = advancedOpening.AdvancedWall.ReinforcementData.HorizontalRebarBarType.ModelDiameterFt;
            double bindingWallVertical = advancedOpening.AdvancedWall.ReinforcementData.VerticalBinding.MmToFt();
            // True when the wall's background horizontal bars are located Inside; this switches
            // the formula for the U-bar height below.
            bool isTopHorizontalReinforcementInside = advancedOpening.AdvancedWall.ReinforcementData.HorizontalLocation == BackgroundHorizontalRebarsLocation.Inside;
            bool useStepOfBackgroundReinforcement = openingSettings.UShapedVerticalUseStepOfBackgroundReinforcement;
            var lines = new List<Line>();
            // In background-step mode the wall's background horizontal bar lines are projected
            // onto the wall location plane and extended by the horizontal end cover, so their
            // crossings with the opening edges set the U-bar positions.
            if (useStepOfBackgroundReinforcement)
            {
                double endsCover = advancedOpening.AdvancedWall.ReinforcementData.HorizontalEndCover.MmToFt();
                lines.AddRange(advancedOpening.AdvancedWall.LinesOfBackgroundHorizontalRebars
                    .Select(line => line.GetProjected(advancedOpening.AdvancedWall.LocationPlane).GetExtended(endsCover)));
            }

            var projectedBoundingBox = advancedOpening.BoundingBoxProjectedOnWallPlane;
            if (projectedBoundingBox != null)
            {
                double diameter = openingSettings.PshapedVerticalRebarBarType.ModelDiameterFt;
                double offsetFromOpening = openingSettings.PshapedVerticalFromOpeningCover.MmToFt();
                // Distance handed to the shape creator as the U-bar height. Example with Width 200
                // mm, binding 50 mm, wall vertical 12 mm and bar 10 mm: 200 - (50 - 6 - 5) * 2 =
                // 122 mm; in the Inside case 200 - (50 + 6 + 5) * 2 = 78 mm.
                double height = advancedOpening.Width - ((bindingWallVertical - verticalDiameter / 2 - diameter / 2) * 2);
                if (isTopHorizontalReinforcementInside)
                    height = advancedOpening.Width - ((bindingWallVertical + verticalDiameter / 2 + diameter / 2) * 2);

                // Anchoring is reduced by half the bar diameter, so 400 mm with a 10 mm bar
                // becomes 395 mm.
                double anchoring = openingSettings.PshapedVerticalRebarAnchoring.MmToFt() - (diameter / 2);
                // The plane normal runs along the wall, so projecting onto it yields a horizontal
                // vector along the wall toward the centre, and dir points sideways away from the
                // opening.
                var planeForProject = Plane.CreateByNormalAndOrigin(advancedOpening.AdvancedWall.LocationLine.Direction, advancedOpening.GeometricCenter);
                foreach (var line in projectedBoundingBox)
                {
                    // Only vertical edges qualify (|dot with Z| within 0.0001 of 1), so these are
                    // the opening's side edges.
                    if (Math.Abs(Math.Abs(line.Direction.DotProduct(XYZ.BasisZ)) - 1) > 0.0001)
                        continue;

                    var edge = line;
                    // Orients the edge along the wall's UpDirection, swapping it when it points
                    // the other way, so its start point is its lower end.
                    if (Math.Abs(edge.Direction.DotProduct(advancedOpening.AdvancedWall.UpDirection) - 1) > 0.01)
                        edge = edge.GetSwapped();

                    // The edge is replaced by its part within the wall's union solid, computed
                    // with the horizontal end cover, before bars are placed on it.
                    edge = Reinforcement.Common.Utils.RebarSketchUtils.GetLineIntersectedWithSolid(edge, advancedOpening.AdvancedWall.GetUnionSolid(), advancedOpening.AdvancedWall.ReinforcementData.HorizontalEndCover);
                    var dir = (planeForProject.ProjectOnto(edge.Origin) - edge.Origin).Normalize().Negate();
                    if (useStepOfBackgroundReinforcement)
                    {
                        var pointsData = new List<BaseShapeHolder>();
                        var points = new List<XYZ>();
                        foreach (var line1 in lines)
                        {
                            // Each intersection is shifted away from the opening by the cover and
                            // along the edge by half the wall vertical diameter plus half the bar
                            // diameter.
                            if (line1.IsIntersectCurve(edge, out var intersectionPoints))
                            {
                                var intersectionPoint = intersectionPoints.First().Point + dir * offsetFromOpening
                                                                                         + edge.Direction *
                                                                                         (NumericExtensions.GetHalf(verticalDiameter) + NumericExtensions.GetHalf(diameter));
                                // Points similar to one already collected are dropped, so
                                // background lines crossing the edge at the same spot produce one
                                // bar.
                                if (!GeometryUtils.HasSimilarPoint(points, intersectionPoint))
                                    points.Add(intersectionPoint);
                            }
                        }

                        // Sorting by distance from the edge start orders the bars from the lower
                        // end upward.
                        var sortPoint = edge.GetEndPoint(0);
                        points = points.OrderBy(p => p.DistanceTo(sortPoint)).ToList();
                        foreach (var point in points)
                        {
                            var curvesTerm = ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                                point, dir, advancedOpening.AdvancedWall, rebarBarType, height, anchoring, openingSettings.PshapedVerticalFromOpeningCover);
                            // Positions for which the shape creator returns null curves are
                            // skipped.
                            if (curvesTerm != null)
                                pointsData.Add(new ShapeHolder(curvesTerm, point));
                        }

                        // All shape holders of this edge become creation data together, laid out
                        // along the edge direction and hosted by the wall element.
                        result.AddRange(Reinforcement.Common.Utils.RebarSketchUtils.CreateReinforcementDataFromShapeLists(
                            pointsData, edge.Direction, advancedOpening.AdvancedWall.Element, null));
                    }
                    else
                    {
                        // Defaults are one bar at mid-edge; GetCountAndAlongOffsetForDetail
                        // receives them by ref together with the step setting and the edge.
                        int count = 1;
                        double alongOffset = edge.Length / 2;
                        OpeningsHelper.GetCountAndAlongOffsetForDetail(
                            openingSettings.PshapedVerticalRebarStep,
                            edge, ref count, ref alongOffset);

                        var pointOnLine = edge.GetEndPoint(0) + dir * offsetFromOpening;
                        // The base point is also raised by half the wall horizontal diameter plus
                        // half the bar diameter.
                        var point = pointOnLine + edge.Direction * alongOffset
                                                + XYZ.BasisZ * (NumericExtensions.GetHalf(horizontalDiameter) + NumericExtensions.GetHalf(diameter));
                        var curves = ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                            point, dir, advancedOpening.AdvancedWall, rebarBarType, height, anchoring, openingSettings.PshapedVerticalFromOpeningCover);

                        if (curves != null)
                        {
                            // The shape is repeated count times at the step, converted to feet,
                            // along the edge direction through GetRebarDataExceptSolid.
                            result.AddRange(OpeningsHelper.GetRebarDataExceptSolid(
                                advancedOpening,
                                curves,
                                count,
                                openingSettings.PshapedVerticalRebarStep.MmToFt(),
                                edge.Direction,
                                true));
                        }
                    }
                }
            }

            // Empty when the bounding box is null or no vertical edge produced curves.
            return result;
        }

        /// <summary>
        /// Расчет данных для П-образной горизонтальной арматуры проема
        /// </summary>
        /// <param name="advancedOpening">Проем</param>
        /// <param name="rebarBarType">Типоразмер арматуры</param>
        /// <param name="isTop">Для верхней арматуры</param>
        /// <returns></returns>
        public static List<RebarCreationData> CalculationDataForOpeningUShapedHorizontalRebars(
            AdvancedOpening advancedOpening, RebarBarType rebarBarType, bool isTop)
        {
            var result = new List<RebarCreationData>();
            var openingSettings = advancedOpening.ReinforcementData;
            double verticalDiameter = advancedOpening.AdvancedWall.ReinforcementData.VerticalRebarBarType.ModelDiameterFt;
            double bindingWallVertical = advancedOpening.AdvancedWall.ReinforcementData.VerticalBinding.MmToFt();

            var projectedBoundingBox = advancedOpening.BoundingBoxProjectedOnWallPlane;
            if (projectedBoundingBox != null)
            {
                // isTop selects the top or bottom U-bar settings for the diameter, cover,
                // anchoring, step and background-step switch.
                double diameter = isTop
                    ? openingSettings.TopUShapedHorizontalRebarBarType.ModelDiameterFt
                    : openingSettings.BottomUShapedHorizontalRebarBarType.ModelDiameterFt;
                double offsetFromOpening = isTop
                    ? openingSettings.TopUShapedHorizontalFromOpeningCover.MmToFt()
                    : openingSettings.BottomUShapedHorizontalFromOpeningCover.MmToFt();
                double anchoring = isTop
                    ? openingSettings.TopUShapedHorizontalRebarAnchoring.MmToFt()
                    : openingSettings.BottomUShapedHorizontalRebarAnchoring.MmToFt();
                int step = isTop
                    ? openingSettings.TopUShapedHorizontalRebarStep
                    : openingSettings.BottomUShapedHorizontalRebarStep;
                bool useStepOfBackgroundReinforcement = isTop
                    ? openingSettings.TopUShapedUseStepOfBackgroundReinforcement
                    : openingSettings.BottomUShapedUseStepOfBackgroundReinforcement;

                // Все линии
                var lines = new List<Line>();
                // In background-step mode only the FirstLine of each background vertical bar pair
                // is used, projected onto the location plane and extended by the vertical end
                // cover.
                if (useStepOfBackgroundReinforcement)
                {
                    double endsCover = advancedOpening.AdvancedWall.ReinforcementData.VerticalEndCover.MmToFt();
                    lines.AddRange(advancedOpening.AdvancedWall.LinesOfBackgroundVerticalRebars
                        .Select(pair => pair.FirstLine.GetProjected(advancedOpening.AdvancedWall.LocationPlane).GetExtended(endsCover)));
                }

                // Width of the U between its legs. Example with Width 200 mm, binding 50 mm, wall
                // vertical 12 mm and bar 10 mm: 200 - (50 + 6 - 5) * 2 = 98 mm.
                double width = advancedOpening.Width - ((bindingWallVertical + verticalDiameter / 2 - diameter / 2) * 2);
                // Leg length is the anchoring less half the bar diameter, so 400 mm with a 10 mm
                // bar gives 395 mm.
                double height = anchoring - diameter / 2;

                // Horizontal plane through the centre, so dir below is vertical and points away
                // from the opening.
                var planeForProject = Plane.CreateByNormalAndOrigin(new XYZ(0, 0, 1), advancedOpening.GeometricCenter);
                foreach (var line in projectedBoundingBox)
                {
                    // Only edges parallel to the wall location line qualify, here with a tighter
                    // 0.0001 tolerance than the straight bars use.
                    if (Math.Abs(Math.Abs(line.Direction.DotProduct(advancedOpening.AdvancedWall.LocationLine.Direction)) - 1) > 0.0001)
                        continue;

                    var edge = line;
                    // Orients the edge along the location line direction so the sorting and
                    // stepping below run the same way on every edge.
                    if (Math.Abs(edge.Direction.DotProduct(advancedOpening.AdvancedWall.LocationLine.Direction) - 1) > 0.01)
                        edge = edge.GetSwapped();

                    if (OpeningsHelper.IsOnWallBottomOrTopFace(advancedOpening, edge))
                    {
                        continue;
                    }

                    edge = Reinforcement.Common.Utils.RebarSketchUtils.GetLineIntersectedWithSolid(edge, advancedOpening.AdvancedWall.GetUnionSolid(), advancedOpening.AdvancedWall.ReinforcementData.HorizontalEndCover);
                    var dir = (planeForProject.ProjectOnto(edge.Origin) - edge.Origin).Normalize().Negate();
                    // Top bars keep edges whose outward direction points up; bottom bars keep
                    // those pointing down.
                    if (isTop && dir.Z < 0)
                        continue;
                    if (!isTop && dir.Z > 0)
                        continue;

                    if (useStepOfBackgroundReinforcement)
                    {
                        var pointsData = new List<BaseShapeHolder>();
                        var points = new List<XYZ>();
                        foreach (var line1 in lines)
                        {
                            // Each crossing with a background vertical line gives a bar point
                            // shifted outward by the cover and along the edge by half of each
                            // diameter; unlike the vertical case, no similarity check is made.
                            if (line1.IsIntersectCurve(edge, out var intersectionPoints))
                            {
                                points.Add(intersectionPoints.First().Point + dir * offsetFromOpening
                                                                            + edge.Direction *
                                                                            (NumericExtensions.GetHalf(verticalDiameter) + NumericExtensions.GetHalf(diameter)));
                            }
                        }

                        var sortPoint = edge.GetEndPoint(0);
                        // Ordering by distance from the edge start lays the bars out along the
                        // location line direction.
                        points = points.OrderBy(p => p.DistanceTo(sortPoint)).ToList();
                        foreach (var point in points)
                        {
                            var curvesTerm = ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                                point, dir, advancedOpening.AdvancedWall, rebarBarType, width, height,
                                isTop
                                    ? openingSettings.TopUShapedHorizontalFromOpeningCover
                                    : openingSettings.BottomUShapedHorizontalFromOpeningCover);
                            // Positions for which the shape creator returns null curves are
                            // skipped.
                            if (curvesTerm != null)
                                pointsData.Add(new ShapeHolder(curvesTerm, point));
                        }

                        result.AddRange(Reinforcement.Common.Utils.RebarSketchUtils.CreateReinforcementDataFromShapeLists(
                            pointsData, edge.Direction, advancedOpening.AdvancedWall.Element, null));
                    }
                    else
                    {
                        int count = 1;
                        double alongOffset = edge.Length / 2;
                        // The count and offset start at one bar at mid-edge and are updated by
                        // reference from the step and the edge.
                        OpeningsHelper.GetCountAndAlongOffsetForDetail(step, edge, ref count, ref alongOffset);
                        // These NeedTopHorizontalRebars and NeedBottomHorizontalRebars checks are
                        // made only in the step-based branch; the background-step branch does not
                        // consult them.
                        if (dir.Z > 0 && !openingSettings.NeedTopHorizontalRebars)
                            continue;
                        if (dir.Z < 0 && !openingSettings.NeedBottomHorizontalRebars)
                            continue;

                        var pointOnLine = edge.GetEndPoint(0) + dir * offsetFromOpening;
                        // Unlike the vertical U-bars, no extra offset for the wall's horizontal
                        // bars is added to this point.
                        var point = pointOnLine + edge.Direction * alongOffset;
                        var curves = ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                            point, dir, advancedOpening.AdvancedWall, rebarBarType, width, height,
                            isTop
                                ? openingSettings.TopUShapedHorizontalFromOpeningCover
                                : openingSettings.BottomUShapedHorizontalFromOpeningCover);

                        if (curves != null)
                        {
                            // Repeats the shape count times at the step, converted from
                            // millimetres to feet, along the edge.
                            result.AddRange(OpeningsHelper.GetRebarDataExceptSolid(
                                advancedOpening,
                                curves,
                                count,
                                step.MmToFt(),
                                edge.Direction,
                                true));
                        }
                    }
                }
            }

            // Holds the data from every qualifying top or bottom edge, in enumeration order.
            return result;
        }
    }
}
