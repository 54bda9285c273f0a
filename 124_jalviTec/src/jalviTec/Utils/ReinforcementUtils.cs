/*
 * Builds stirrup geometry and grouping data for wall reinforcement in Revit. All lengths are in
 * Revit's internal feet, and millimetre norms are converted with MmToFt and FtToMm.
 * GetCurvesForBackgroundReinforcementStirrup lays out one stirrup as a chain of lines and arcs,
 * and calls GetStirrupTailLength for hook tails drawn in the sketch.
 * GetRadiusForBackgroundReinforcementStirrupsInFt picks a stirrup bend radius.
 * GetRebarSortedDataForHorizontalTiedStirrups folds per-position stirrup curves into runs of
 * equal, evenly spaced bars. The other helpers drop help lines under 25 mm, test a rebar against
 * solids, and compute a corner offset from a normative bend radius.
 */
namespace jalviTec.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Enums;
    using RenbeRia.Enums;
    using RenbeRia.Utils;
    using Models;
    using Reinforcement.Common.Models;
    using Reinforcement.Common.Services;
    using Reinforcement.Common.Utils;
    using DataEntry = Models.ReinforcementAdvancedData.WallReinforcementData;

    /// <summary>
    /// Every member is static and no fields are shared, so the methods can be called in any order.
    /// </summary>
    public static class ReinforcementUtils
    {
        /// <summary>
        /// Получить линии контурного каркаса для основного (с фоновым армированием)
        /// </summary>
        /// <param name="advancedWall"></param>
        /// <param name="basePoint"></param>
        /// <param name="length"></param>
        /// <param name="bendRadius"></param>
        /// <returns></returns>
        public static List<Curve> GetCurvesForBackgroundReinforcementStirrup(
            AdvancedWall advancedWall,
            StirrupPoint basePoint,
            double length,
            double bendRadius,
            RebarBarType rebarBarType)
        {
            // Returns curves in drawing order, each starting where the previous one ends. The
            // shape is chosen by StirrupHookType and StirrupType. Any StirrupType other than
            // Cshaped or Sshaped leaves the list empty in both branches.
            var advancedWallReinforcementData = advancedWall.ReinforcementData;
            // Horizontal unit vector perpendicular to the wall's location line, across the wall
            // thickness; the straight body of the stirrup runs along it.
            var stirrupLinesDirection = advancedWall.LocationLine.Direction.CrossProduct(XYZ.BasisZ);
            // Girth direction is the side the bends turn toward: vertical by default, or against
            // the wall line when the stirrup is not rotated and girths vertical bars.
            var stirrupGirthDirection = XYZ.BasisZ;
            if (!advancedWallReinforcementData.StirrupRotate &&
                advancedWallReinforcementData.StirrupGirthType == StirrupGirthType.VerticalBars)
            {
                stirrupGirthDirection = advancedWall.LocationLine.Direction.Negate();
            }

            // The stirrup wraps the bar family it girths, so that family's model diameter sets the
            // clearance used below.
            var intervalsBetweenRebarsWithBuildingLayers = advancedWallReinforcementData.StirrupGirthType == StirrupGirthType.VerticalBars
                ? advancedWallReinforcementData.VerticalRebarBarType.ModelDiameterFt
                : advancedWallReinforcementData.HorizontalRebarBarType.ModelDiameterFt;
            var stirrupRebarBarDetailDiameter = advancedWallReinforcementData.StirrupRebarBarType.ModelDiameterFt;
            var result = new List<Curve>();

            // Radius of the bend centreline: the given bend radius plus half the base point's
            // detail diameter.
            var bondRadius = bendRadius + basePoint.DetailDiameter / 2.0;
            // Moves the body ends inward so the bend wraps the girthed bar. For example,
            // bondRadius 0.05, stirrup diameter 0.02, girthed bar 0.04 and detail diameter 0.02
            // give 0.05 - 0.01 - 0.02 - 0.01 = 0.01 ft inward on each side.
            var distanceToStirrupLineFromBasePoint = bondRadius -
                                                     stirrupRebarBarDetailDiameter / 2.0 -
                                                     intervalsBetweenRebarsWithBuildingLayers / 2.0 -
                                                     basePoint.DetailDiameter / 2.0;
            // Rotated stirrups keep the body ends at exactly half the length from the base point.
            if (advancedWallReinforcementData.StirrupRotate)
                distanceToStirrupLineFromBasePoint = 0;

            // In-sketch hooks: each end gets a 180° bend ending 2·bondRadius away along the
            // negative girth direction. The arc's third point lies bondRadius outward along the
            // body direction from the bend centre, so Arc.Create draws a semicircle.
            if (advancedWallReinforcementData.StirrupHookType == StirrupHookType.InSketch)
            {
                // Tail length depends on the bend centreline radius, so it is computed from
                // bondRadius rather than the raw bendRadius.
                double tailLength = GetStirrupTailLength(bondRadius, advancedWallReinforcementData);
                var firstPointOfFirstLine = basePoint.Point -
                                            stirrupLinesDirection *
                                            (length / 2 - distanceToStirrupLineFromBasePoint);
                var firstPointOfSecondLine = basePoint.Point +
                                             stirrupLinesDirection *
                                             (length / 2 - distanceToStirrupLineFromBasePoint);
                var firstCenterOfBondFirstLine = firstPointOfFirstLine - stirrupGirthDirection * bondRadius;
                var firstCenterOfBondSecondLine = firstPointOfSecondLine - stirrupGirthDirection * bondRadius;
                var secondPointOfFirstLine = firstPointOfFirstLine - stirrupGirthDirection * (2 * bondRadius);
                var secondPointOfSecondLine = firstPointOfSecondLine - stirrupGirthDirection * (2 * bondRadius);
                var middlePointOfFirstBond = firstCenterOfBondFirstLine - stirrupLinesDirection * bondRadius;
                var middlePointOfSecondBond = firstCenterOfBondSecondLine + stirrupLinesDirection * bondRadius;
                // The first tail starts where the first bend ends and runs back inward along the
                // body by tailLength.
                var endPointOfStirrup = secondPointOfFirstLine + stirrupLinesDirection * tailLength;

                // C shape: both bends turn to the same side, so the chain is tail, bend, body,
                // bend, tail, and the second tail also runs inward.
                if (advancedWallReinforcementData.StirrupType == StirrupType.Cshaped)
                {
                    var pointBeforeEndPointOfSecondLine = secondPointOfSecondLine - stirrupLinesDirection * tailLength;
                    result.Add(Line.CreateBound(endPointOfStirrup, secondPointOfFirstLine));
                    result.Add(Arc.Create(secondPointOfFirstLine, firstPointOfFirstLine, middlePointOfFirstBond));
                    result.Add(Line.CreateBound(firstPointOfFirstLine, firstPointOfSecondLine));
                    result.Add(Arc.Create(firstPointOfSecondLine, secondPointOfSecondLine, middlePointOfSecondBond));
                    result.Add(Line.CreateBound(secondPointOfSecondLine, pointBeforeEndPointOfSecondLine));
                }
                else if (advancedWallReinforcementData.StirrupType == StirrupType.Sshaped)
                {
                    // S shape: the body starts on the base level and ends 2·bondRadius lower along
                    // the girth direction. It uses a stirrup-diameter stub at each end and a
                    // diagonal between them, so the second bend turns back and its tail lies on
                    // the base level.
                    var firstPointOfSmallLine = firstPointOfFirstLine + stirrupLinesDirection * stirrupRebarBarDetailDiameter;
                    var secondPointOfSmallLine = secondPointOfSecondLine - stirrupLinesDirection * stirrupRebarBarDetailDiameter;
                    var pointBeforeEndPointOfSecondLine = firstPointOfSecondLine - stirrupLinesDirection * tailLength;
                    result.Add(Line.CreateBound(endPointOfStirrup, secondPointOfFirstLine));
                    result.Add(Arc.Create(secondPointOfFirstLine, firstPointOfFirstLine, middlePointOfFirstBond));
                    result.Add(Line.CreateBound(firstPointOfFirstLine, firstPointOfSmallLine));
                    result.Add(Line.CreateBound(firstPointOfSmallLine, secondPointOfSmallLine));
                    result.Add(Line.CreateBound(secondPointOfSmallLine, secondPointOfSecondLine));
                    // The arc endpoints are swapped compared with the C shape, so the chain
                    // continues from the body's lower end back up to the base level.
                    result.Add(Arc.Create(secondPointOfSecondLine, firstPointOfSecondLine, middlePointOfSecondBond));
                    result.Add(Line.CreateBound(firstPointOfSecondLine, pointBeforeEndPointOfSecondLine));
                }
            }
            else
            {
                // Without in-sketch hooks no bends are drawn. Each body end reaches past half the
                // length by half the girthed bar diameter plus one full stirrup diameter.
                var firstPointOfFirstLine = basePoint.Point -
                                            stirrupLinesDirection *
                                            (length / 2 +
                                             intervalsBetweenRebarsWithBuildingLayers / 2 +
                                             stirrupRebarBarDetailDiameter);
                var firstPointOfSecondLine = basePoint.Point +
                                             stirrupLinesDirection *
                                             (length / 2 +
                                              intervalsBetweenRebarsWithBuildingLayers / 2 +
                                              +stirrupRebarBarDetailDiameter);
                // The body length is the base for the S shape's end segments below.
                var lengthOfMainLine = firstPointOfFirstLine.DistanceTo(firstPointOfSecondLine);
                // C shape here is a single straight bar across the wall.
                if (advancedWallReinforcementData.StirrupType == StirrupType.Cshaped)
                {
                    result.Add(Line.CreateBound(firstPointOfFirstLine, firstPointOfSecondLine));
                }
                else if (advancedWallReinforcementData.StirrupType == StirrupType.Sshaped)
                {
                    // S shape: a fifth of the body, a diagonal dropping 2·bondRadius along the
                    // girth direction, then another fifth. For example, a 1 ft body gives 0.2 ft,
                    // a diagonal spanning 0.6 ft across, and 0.2 ft.
                    var secondPointOfSecondLine = firstPointOfSecondLine -
                                                  stirrupGirthDirection * (bondRadius * 2);
                    var middleOfSmallLine = firstPointOfFirstLine +
                                            stirrupLinesDirection * (lengthOfMainLine / 5);
                    var endPointOfSmallLine = secondPointOfSecondLine -
                                              stirrupLinesDirection * (lengthOfMainLine / 5);
                    result.Add(Line.CreateBound(firstPointOfFirstLine, middleOfSmallLine));
                    result.Add(Line.CreateBound(middleOfSmallLine, endPointOfSmallLine));
                    result.Add(Line.CreateBound(endPointOfSmallLine, secondPointOfSecondLine));
                }
            }

            return result;
        }

        /// <summary>
        /// Makes the semicircular bend (centreline π·radius) plus tail reach a fixed total. For
        /// nominal diameters up to 10 mm the totals are 75, 90 and 105 mm, for bend diameters up to
        /// 25 mm, exactly 28 or 32 mm, and exactly 36 or 40 mm. Thicker bars use 90, 105 and 120
        /// mm. Any other bend diameter keeps the default of three nominal diameters. For example,
        /// an 8 mm bar with a 10 mm radius has a 20 mm bend, a centre length of about 31.4 mm and a
        /// tail of about 43.6 mm, returned in feet.
        /// </summary>
        private static double GetStirrupTailLength(double radius, DataEntry rd)
        {
            double tailLength = rd.StirrupRebarBarType.NominalDiameterMm.MmToFt() * 3;
            double centerLength = Math.PI * radius;
            double bendDiameterMm = (radius * 2).FtToMm();
            if (rd.StirrupRebarBarType.NominalDiameterMm <= 10)
            {
                if (bendDiameterMm <= 25)
                    tailLength = 75.0.MmToFt() - centerLength;
                // Exact sizes are matched within 0.0001 mm, so an in-between bend diameter such as
                // 30 mm falls through to the default of three diameters.
                if (Math.Abs(bendDiameterMm - 28) < 0.0001 || Math.Abs(bendDiameterMm - 32) < 0.0001)
                    tailLength = 90.0.MmToFt() - centerLength;
                if (Math.Abs(bendDiameterMm - 36) < 0.0001 || Math.Abs(bendDiameterMm - 40) < 0.0001)
                    tailLength = 105.0.MmToFt() - centerLength;
            }
            else
            {
                if (bendDiameterMm <= 25)
                    tailLength = 90.0.MmToFt() - centerLength;
                if (Math.Abs(bendDiameterMm - 28) < 0.0001 || Math.Abs(bendDiameterMm - 32) < 0.0001)
                    tailLength = 105.0.MmToFt() - centerLength;
                if (Math.Abs(bendDiameterMm - 36) < 0.0001 || Math.Abs(bendDiameterMm - 40) < 0.0001)
                    tailLength = 120.0.MmToFt() - centerLength;
            }

            return tailLength;
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift items not yet visited; every line under 25 mm
        /// is dropped.
        /// </summary>
        public static void RemoveHelpLinesThatTooSmall(this List<Line> helpLines)
        {
            for (var i = helpLines.Count - 1; i >= 0; i--)
            {
                if (helpLines[i].Length < 25.0.MmToFt())
                    helpLines.RemoveAt(i);
            }
        }

        /// <summary>
        /// Keeps every pair in the list but clears any side shorter than 25 mm. A side that is
        /// already null compares false through the lifted comparison and stays null.
        /// </summary>
        public static void RemoveHelpLinesThatTooSmall(this List<VerticalLinePair> helpLines)
        {
            foreach (var verticalLinePair in helpLines)
            {
                if (verticalLinePair.FirstLine?.Length < 25.0.MmToFt())
                    verticalLinePair.FirstLine = null;

                if (verticalLinePair.SecondLine?.Length < 25.0.MmToFt())
                    verticalLinePair.SecondLine = null;
            }
        }

        /// <summary>
        /// Starts from the normative bend radius for rebarBarType. For unrotated stirrups, if that
        /// bend diameter is smaller than the girthed bar's nominal diameter, it switches to half
        /// the girthed bar's model diameter plus half the stirrup's. Rotated stirrups always use
        /// half the sum of both bar families plus half the stirrup. The result is then raised to
        /// the standard-bend centreline radius of rebarBarType when that is larger.
        /// </summary>
        public static double GetRadiusForBackgroundReinforcementStirrupsInFt(DataEntry rd, RebarBarType rebarBarType)
        {
            var bondRadiusInFt = RebarBendRuleService.Instance
                .GetNormativeBendRadiusInMm(rebarBarType)
                .MmToFt();
            var result = bondRadiusInFt;
            if (!rd.StirrupRotate)
            {
                if (rd.StirrupGirthType == StirrupGirthType.HorizontalBars)
                {
                    // For example, a 5 mm normative radius (10 mm bend) with a 16 mm horizontal
                    // bar switches to half the horizontal model diameter plus half the stirrup's.
                    if (result.FtToMm() * 2 < rd.HorizontalRebarBarType.NominalDiameterMm)
                        result = rd.HorizontalRebarBarType.ModelDiameterFt / 2.0 +
                                 rd.StirrupRebarBarType.ModelDiameterFt / 2.0;
                }
                else
                {
                    if (result.FtToMm() * 2 < rd.VerticalRebarBarType.NominalDiameterMm)
                        result = rd.VerticalRebarBarType.ModelDiameterFt / 2.0 +
                                 rd.StirrupRebarBarType.ModelDiameterFt / 2.0;
                }
            }
            else
            {
                result = (rd.VerticalRebarBarType.ModelDiameterFt + rd.HorizontalRebarBarType.ModelDiameterFt) / 2.0 +
                         rd.StirrupRebarBarType.ModelDiameterFt / 2.0;
            }

            // (standard bend diameter + model diameter) / 2 is the bend centreline radius of this
            // bar type, used as a lower bound.
            if ((rebarBarType.StandardBendDiameter + rebarBarType.GetDiameter(DiameterType.Model)) / 2.0 > result)
                result = (rebarBarType.StandardBendDiameter + rebarBarType.GetDiameter(DiameterType.Model)) / 2.0;

            return result;
        }

        /// <summary>
        /// Walks the entries in enumeration order and groups consecutive ones that have
        /// geometrically equal curves in the plane normal to layoutDirection and evenly spaced
        /// positions (Item1). Each group becomes one RebarCreationData holding its curves, bar
        /// count and spacing. Entries with null curves are skipped, and empty input or all-null
        /// curves give an empty list.
        /// </summary>
        public static List<RebarCreationData> GetRebarSortedDataForHorizontalTiedStirrups(
            Dictionary<Tuple<double, bool>, List<Curve>> pointsWithCurves,
            XYZ layoutDirection,
            HostObject hostObject)
        {
            // A spacing below this tolerance means the open group's spacing is still unknown. That
            // is the case after one bar, or after bars at equal positions. The same 0.01 bounds
            // the spacing match.
            var tolerance = 0.01;
            List<RebarCreationData> rebarSortedData = new List<RebarCreationData>();

            var stirrupPlane = Plane.CreateByNormalAndOrigin(layoutDirection, XYZ.Zero);

            List<Curve> previousCurves = null;
            // number of bars with same curves
            var iteration = 0;
            var spacingInFt = 0.0;
            // For example, positions 0, 100, 200 and 350 with equal curves give a group of 3 bars
            // at spacing 100, then a single bar with spacing 0.
            for (var i = 0; i < pointsWithCurves.Count; i++)
            {
                var point = pointsWithCurves.Keys.ElementAt(i).Item1;
                var curves = pointsWithCurves.Values.ElementAt(i);
                if (curves == null)
                    continue;
                // The first entry with curves only opens a group. Entries with null curves before it
                // are skipped.
                if (previousCurves == null)
                {
                    previousCurves = curves;
                    iteration++;
                    continue;
                }

                // The neighbour position comes from the preceding key, whatever that entry's
                // curves are.
                var previousPoint = pointsWithCurves.Keys.ElementAt(i - 1).Item1;
                // Second bar of a group: equal geometry fixes the spacing. Otherwise the
                // single-bar group is emitted with spacing 0 and the current entry opens a new
                // group.
                if (Math.Abs(spacingInFt) < tolerance)
                {
                    if (RebarSketchUtils.IsDetailGeometryEqual(previousCurves, curves, stirrupPlane))
                    {
                        spacingInFt = Math.Abs(point - previousPoint);
                        iteration++;
                    }
                    else
                    {
                        // The stored spacing is the raw difference of key values passed through
                        // MmToFt.
                        rebarSortedData.Add(new RebarCreationData(
                            previousCurves,
                            layoutDirection,
                            iteration,
                            hostObject,
                            spacingInFt.MmToFt()));
                        spacingInFt = 0.0;
                        iteration = 1;
                        previousCurves = curves;
                    }
                }
                else
                {
                    // Known spacing: a bar joins only if its gap matches within tolerance and its
                    // geometry is equal. Otherwise the group is flushed, and this entry opens a
                    // new group whose spacing is set by its next neighbour.
                    if (Math.Abs(Math.Abs(point - previousPoint) - spacingInFt) < tolerance)
                    {
                        if (RebarSketchUtils.IsDetailGeometryEqual(previousCurves, curves, stirrupPlane))
                        {
                            iteration++;
                        }
                        else
                        {
                            if (previousCurves != null)
                            {
                                rebarSortedData.Add(new RebarCreationData(
                                    previousCurves,
                                    layoutDirection,
                                    iteration,
                                    hostObject,
                                    spacingInFt.MmToFt()));
                            }

                            spacingInFt = 0.0;
                            iteration = 1;
                            previousCurves = curves;
                        }
                    }
                    else
                    {
                        if (previousCurves != null)
                        {
                            rebarSortedData.Add(new RebarCreationData(
                                previousCurves,
                                layoutDirection,
                                iteration,
                                hostObject,
                                spacingInFt.MmToFt()));
                        }

                        spacingInFt = 0.0;
                        iteration = 1;
                        previousCurves = pointsWithCurves.Values.ElementAt(i);
                    }
                }
            }
            
            // The loop never emits the group that is still open at its end, so it is flushed here.
            if (previousCurves != null)
            {
                rebarSortedData.Add(new RebarCreationData(
                    previousCurves,
                    layoutDirection,
                    iteration,
                    hostObject,
                    spacingInFt.MmToFt()));
            }

            return rebarSortedData;
        }

        /// <summary>
        /// Проверка пересечени стержня хомута с одним из солида стены или армирования
        /// </summary>
        /// <param name="solids"></param>
        /// <param name="rebar"></param>
        /// <returns></returns>
        public static bool RebarIntersectWithAnySolid(List<Solid> solids, Rebar rebar)
        {
            // Takes the centreline of the bar at position 0 only, with hooks and bend arcs kept
            // and planar curves only; in a rebar set only that bar is tested.
            var curves = rebar.GetCenterlineCurves(false, false, false, MultiplanarOption.IncludeOnlyPlanarCurves, 0);
            // CurveSegmentsInside returns the parts of a curve lying inside the solid, so any
            // segment means overlap.
            var options = new SolidCurveIntersectionOptions() { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside };
            foreach (var solid in solids)
            {
                foreach (var curve in curves)
                {
                    // A solid and curve pair whose intersection throws counts as no intersection,
                    // and the scan goes on.
                    try
                    {
                        var res = solid.IntersectWithCurve(curve, options);
                        if (res.SegmentCount > 0)
                            return true;
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }

            // No solids, no curves, or no inside segment gives false.
            return false;
        }

        /// <summary>
        /// Returns, in feet, (R − r)·(1/sin(θ/2) − 1). R is the normative bend radius for the
        /// detail type's model diameter and r is rebarDiameterInMm / 2. R/sin(θ/2) is the distance
        /// from the apex of angle θ to the centre of a circle of radius R touching both sides. The
        /// result is how much farther the R circle's nearest point lies from the corner than the r
        /// circle's. For example, R = 20 mm, 10 mm bar and θ = 90° give 15·0.414 ≈ 6.2 mm.
        /// </summary>
        public static double GetCorrectDistanceForRebarOnBendCorner(RebarBarTypeWrapper detailRebarBarTypeWrapper, double rebarDiameterInMm, double angleInRad)
        {
            var requiredRadius = RebarBendRuleService.Instance.GetNormativeBendRadiusInMm(detailRebarBarTypeWrapper.ModelDiameterMm, RebarDeformationType.Deformed);
            var angleDegree = angleInRad.RadianToDegree();
            // At 90° within 1e-4 degrees, √(2R²) equals R/sin 45°.
            if (Math.Abs(angleDegree - 90) < 0.0001)
            {
                var distanceRequiredBetweenStandardPoints = Math.Sqrt(requiredRadius * requiredRadius + requiredRadius * requiredRadius).MmToFt();
                var barDiameter = rebarDiameterInMm / 2.0;
                var distanceCurrentBetweenStandardPoints = Math.Sqrt(barDiameter * barDiameter + barDiameter * barDiameter).MmToFt();
                var differenceBetweenCenters = (requiredRadius - barDiameter).MmToFt();
                var gap = distanceRequiredBetweenStandardPoints - distanceCurrentBetweenStandardPoints;
                return gap - differenceBetweenCenters;
            }

            // For obtuse angles, cos((180° − θ)/2) equals sin(θ/2), so this branch gives the same
            // formula.
            if (angleDegree > 90)
            {
                var distanceRequiredBetweenStandardPoints = (requiredRadius / Math.Cos((180.DegreeToRadian() - angleInRad) / 2.0)).MmToFt();
                var barDiameter = rebarDiameterInMm / 2.0;
                var distanceCurrentBetweenStandardPoints = (barDiameter / Math.Cos((180.DegreeToRadian() - angleInRad) / 2.0)).MmToFt();
                var differenceBetweenCenters = (requiredRadius - barDiameter).MmToFt();
                var gap = distanceRequiredBetweenStandardPoints - distanceCurrentBetweenStandardPoints;
                return gap - differenceBetweenCenters;
            }

            {
                // Remaining, acute angles use sin(θ/2) directly; the factor 1/sin(θ/2) grows as θ
                // shrinks.
                var distanceRequiredBetweenStandardPoints = (requiredRadius / Math.Sin(angleInRad / 2.0)).MmToFt();
                var barDiameter = rebarDiameterInMm / 2.0;
                var distanceCurrentBetweenStandardPoints = (barDiameter / Math.Sin(angleInRad / 2.0)).MmToFt();
                var differenceBetweenCenters = (requiredRadius - barDiameter).MmToFt();
                var gap = distanceRequiredBetweenStandardPoints - distanceCurrentBetweenStandardPoints;
                return gap - differenceBetweenCenters;
            }
        }
    }
}
