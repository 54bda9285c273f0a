/*
 * Computes plate-joint rebar sets for one wall that rests on one plate.
 * CalculateDataForPlateJoints picks the middle-wall or outer-wall settings, gathers candidate
 * points along the wall bottom where it sits on the plate, and sorts them along the wall. For each
 * point a geometry method drops a vertical probe through the plate solid, finds the plate's
 * vertical extent there, and builds an L-shaped, U-shaped or straight bar sketch offset across the
 * wall. ProcessCurvesInPoint passes the sorted points, one at a time, through a delegate to such a
 * method. It merges runs of neighbouring bars that have equal sketches and equal spacing into
 * single RebarCreationData entries. The points must be ordered along the wall before grouping,
 * because spacing is measured only between neighbours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Utils;
using ModPlusAPI;
using jalviTec.Enums;
using jalviTec.Models;
using jalviTec.Models.ReinforcementAdvancedData;
using jalviTec.Utils.ReinforcementCalculation;
using WallsIntersection = jalviTec.Models.WallsIntersection;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.Intersections;
using Reinforcement.Common.Utils;

namespace jalviTec.Utils
{
    /// <summary>
    /// Provides reinforcement calculation logic of walls for plates
    /// </summary>
    public static partial class ReinforcementCalculationService
    {
        /// <summary>
        /// Processes the curves in the points
        /// </summary>
        /// <param name="points">Points</param>
        /// <param name="checkCurvesHelpPlane">Help plane for check detail in points</param>
        /// <param name="host">Host</param>
        /// <param name="wallVector">Vector for detail</param>
        /// <param name="getCurvesOfCurrentPoint">Get curvs of point</param>
        /// <returns>An enumerable of rebar creation data</returns>
        private static IEnumerable<RebarCreationData> ProcessCurvesInPoint(
            IReadOnlyList<AdvancedPointForJoints> points,
            Plane checkCurvesHelpPlane,
            Element host,
            XYZ wallVector,
            Func<AdvancedPointForJoints, Tuple<XYZ, List<Curve>>> getCurvesOfCurrentPoint)
        {
            // Tolerance for both the spacing comparison and the zero-spacing test, in the same
            // internal units as the XYZ distances.
            const double tolerance = 0.01;
            // Sketch of the set being gathered; it stays null until the first point that yields
            // curves, and a null here at the end means nothing is emitted.
            List<Curve> curvesForRebar = null;
            // Number of bars in the open set; it is zero only before the first usable point.
            var count = 0;
            // Spacing of the open set; 0 means the set has one bar so far and no fixed spacing
            // yet, so the next matching bar defines it.
            var dist = 0d;
            // Displacement point of the last point that produced curves. Points with null curves
            // never update it, so the next gap is measured across them.
            XYZ previousDisplacementPoint = null;
            // Trace with all sketches equal and displacement gaps 0.5, 0.5, 0.7: A opens a set
            // (count 1); B sets dist 0.5, count 2; C matches 0.5, count 3. D's gap of 0.7 differs,
            // so (sketch, 3, 0.5) is yielded, and D opens a new set that the tail emits as
            // (sketch, 1, 0).
            for (var i = 0; i < points.Count; i++)
            {
                var centerPoint = points[i];
                // The delegate returns the bar's displacement base point and its sketch. A null
                // sketch means the point gets no bar, for example when the vertical probe misses
                // the plate solid.
                var tuple = getCurvesOfCurrentPoint.Invoke(centerPoint);
                var curvesOfCurrentPoint = tuple.Item2;
                var currentDisplacementPoint = tuple.Item1;
                // A point without a sketch is dropped without closing the open set.
                if (curvesOfCurrentPoint is null)
                    continue;

                // The first usable point only opens the set; there is nothing to compare it with
                // yet.
                if (count == 0)
                {
                    curvesForRebar = curvesOfCurrentPoint;
                    count++;
                }
                else
                {
                    // Second bar of a set: only its sketch is compared, and on a match the gap to
                    // the previous point becomes the set's fixed spacing.
                    if (Math.Abs(dist) < tolerance)
                    {
                        // отрезок уже построен, проверяем макет на точках брать точки можно уже с пересечением, т.к. новый макет можно задать только 2-мя парами линий
                        if (RebarSketchUtils.IsDetailGeometryEqual(curvesForRebar, curvesOfCurrentPoint, checkCurvesHelpPlane))
                        {
                            // E.g. points 0.5 apart give dist 0.5, after which every later bar
                            // must lie strictly between 0.49 and 0.51 from its predecessor to
                            // join.
                            dist = currentDisplacementPoint.DistanceTo(previousDisplacementPoint);
                            count++;
                        }
                        else
                        {
                            // The single-bar set is closed with dist 0, and this point's sketch
                            // starts a new set.
                            yield return new RebarCreationData(curvesForRebar, wallVector, count, host, dist);
                            dist = 0d;
                            count = 1;
                            curvesForRebar = curvesOfCurrentPoint;
                        }
                    }
                    else
                    {
                        // Set with a fixed spacing: the new gap must match it within tolerance
                        // before the sketch is compared at all.
                        if (Math.Abs(currentDisplacementPoint.DistanceTo(previousDisplacementPoint) - dist) < tolerance)
                        {
                            // если макет совпадает, увеличиваем количество
                            if (RebarSketchUtils.IsDetailGeometryEqual(curvesForRebar, curvesOfCurrentPoint, checkCurvesHelpPlane))
                            {
                                // Both spacing and sketch match, so the bar joins the open set.
                                count++;
                            }
                            else
                            {
                                // если новый макет отличается, то сохраняем предыдущий,
                                // начинаем новую 
                                yield return new RebarCreationData(curvesForRebar, wallVector, count, host, dist);
                                // Resetting dist to 0 returns the new set to its single-bar state,
                                // so its spacing comes from the next gap.
                                dist = 0d;
                                count = 1;
                                curvesForRebar = curvesOfCurrentPoint;
                            }
                        }
                        else
                        {
                            // The spacing changed, so the open set goes out and the current bar
                            // starts a new one.
                            if (curvesForRebar != null)
                                yield return new RebarCreationData(curvesForRebar, wallVector, count, host, dist);
                            // The current bar may still share the old sketch, yet it starts a
                            // separate set, because one RebarCreationData carries a single
                            // spacing.
                            dist = 0d;
                            count = 1;
                            curvesForRebar = curvesOfCurrentPoint;
                        }
                    }
                }

                // Updated only for points with curves and after every branch, so the next gap is
                // always measured from the last bar that was counted or that opened a set.
                previousDisplacementPoint = currentDisplacementPoint;
            }

            // Flushes the last open set; with no usable point nothing is yielded. As an iterator,
            // this method does no work until the caller enumerates it, which AddRange does at
            // once.
            if (curvesForRebar != null)
                yield return new RebarCreationData(curvesForRebar, wallVector, count, host, dist);
        }

        /// <summary>
        /// Gets curves for U shaped joint by point
        /// </summary>
        /// <param name="advancedPlate">Advanced plate</param>
        /// <param name="advancedWall">Advanced wall</param>
        /// <param name="rebarBarType">Rebar bar type</param>
        /// <param name="centerPoint">Point to place the detail</param>
        /// <param name="fromPlateBottomOffset">Offset from plate bottom point</param>
        /// <param name="diameter">Diameter of plate joint rebar</param>
        /// <param name="backgroundVerticalDiameter">Background vertical rebar diameter</param>
        /// <param name="firstAnchoring">First anchoring</param>
        /// <param name="secondAnchoring">Second anchoring</param>
        /// <param name="widthInFt">Width of rebar for detail</param>
        /// <param name="trimByWallSolid">=ByMiddleWallsTrimJointsByWallSolid</param>
        /// <param name="endsCover">End cover in mm</param>
        /// <param name="displacementBasePoint">Base point of the detail</param>
        /// <returns>Curves for U shaped joint by point</returns>
        private static List<Curve> GetCurvesForUShapedJointInPoint(
            AdvancedPlate advancedPlate,
            AdvancedWall advancedWall,
            RebarBarType rebarBarType,
            AdvancedPointForJoints centerPoint,
            double fromPlateBottomOffset,
            double diameter,
            double backgroundVerticalDiameter,
            double firstAnchoring,
            double secondAnchoring,
            double widthInFt,
            bool trimByWallSolid,
            int endsCover,
            out XYZ displacementBasePoint)
        {
            // Default direction for the small shift that places the joint bar beside the
            // background vertical bar.
            var wallVector = advancedWall.LocationLine.Direction;
            // A 2000-unit vertical probe centred on the point; only its parts inside the plate
            // solid are kept.
            var line = Line.CreateBound(
                new XYZ(centerPoint.Point.X, centerPoint.Point.Y, centerPoint.Point.Z + 1000),
                new XYZ(centerPoint.Point.X, centerPoint.Point.Y, centerPoint.Point.Z - 1000));
            var solidCurveIntersection = advancedPlate.Solid.IntersectWithCurve(
                line,
                new SolidCurveIntersectionOptions() { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside });
            // With no inside segment the probe does not pass through the plate, and both outputs
            // are returned as null at the end of the method.
            if (solidCurveIntersection.SegmentCount > 0)
            {
                // Points that carry an intersection shift by
                // GetNormalizedVectorToIntersectionPoint; points added with a null intersection
                // shift along the wall direction.
                var normalizedVectorOfIntersection = wallVector;
                if (centerPoint.Intersection != null)
                    normalizedVectorOfIntersection = centerPoint.GetNormalizedVectorToIntersectionPoint();

                // Only the first inside segment is used; any further segments along the probe are
                // ignored.
                var curve = solidCurveIntersection.GetCurveSegment(0);
                var p0 = curve.GetEndPoint(0);
                var p1 = curve.GetEndPoint(1);
                // In this method bottomPoint is the endpoint with the larger Z and topPoint the
                // one with the smaller Z.
                var bottomPoint = p0.Z > p1.Z ? p0 : p1;
                var topPoint = p0.Z < p1.Z ? p0 : p1;
                // Base point: the lower end of the segment, raised by the offset and moved
                // sideways by half the joint diameter plus half the background vertical diameter.
                // E.g. two diameters of 0.04 give a sideways shift of 0.04.
                displacementBasePoint = topPoint
                                        + XYZ.BasisZ * fromPlateBottomOffset
                                        + normalizedVectorOfIntersection * ((diameter / 2) + (backgroundVerticalDiameter / 2));

                // Leg height runs from the base point to the upper segment end plus the anchoring,
                // less half the bar diameter. DistanceTo is a straight-line distance, so the
                // sideways shift adds a little: a vertical 0.6 with a 0.03 shift gives about
                // 0.6007, and with anchoring 1.0 and diameter 0.04 the leg is about 1.5807.
                var leftHeight = displacementBasePoint.DistanceTo(bottomPoint) + firstAnchoring - (diameter / 2);
                // The second leg differs from the first only in using the second anchoring.
                var rightHeight = displacementBasePoint.DistanceTo(bottomPoint) + secondAnchoring - (diameter / 2);

                // Stays null when trimming is off, and the null is passed on to the shape creator.
                Solid trimSolid = null;
                if (trimByWallSolid)
                {
                    // The union of the plate and wall solids is the body the U-shaped curves are
                    // trimmed against.
                    trimSolid = BooleanOperationsUtils.ExecuteBooleanOperation(
                        advancedPlate.Solid, advancedWall.Geometry.WallSolid, BooleanOperationsType.Union);
                }

                // The U sketch stands vertically along BasisZ from the base point, with the
                // bar-axis width across the wall and the two leg heights computed above.
                return ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                    displacementBasePoint,
                    XYZ.BasisZ,
                    advancedWall.Wall,
                    rebarBarType,
                    widthInFt,
                    leftHeight,
                    rightHeight,
                    endsCover,
                    trimSolid);
            }

            // The out parameter must be assigned on every path; this null, together with the null
            // sketch, makes the caller skip the point.
            displacementBasePoint = null;
            return null;
        }

        /// <summary>
        /// Gets the straight detail by the point
        /// </summary>
        /// <param name="isLeft">=true if detail left otherwise false</param>
        /// <param name="advancedPlate">Advanced plate</param>
        /// <param name="advancedWall">Advanced wall</param>
        /// <param name="centerPoint">Point to place the detail</param>
        /// <param name="fromPlateBottomOffset">Offset from plate bottom point</param>
        /// <param name="diameter">Diameter of plate joint rebar</param>
        /// <param name="backgroundVerticalDiameter">Background vertical rebar diameter</param>
        /// <param name="anchoring">Anchoring</param>
        /// <param name="widthInFt">Width of rebar for detail</param>
        /// <param name="trimByWallSolid">=ByMiddleWallsTrimJointsByWallSolid</param>
        /// <param name="endCoverInMm">End cover in mm</param>
        /// <param name="displacementBasePoint">Base point of the detail</param>
        /// <returns>Straight line of the joint by the point</returns>
        private static Line GetStraightPlateJointInPoint(
            bool isLeft,
            AdvancedPlate advancedPlate,
            AdvancedWall advancedWall,
            AdvancedPointForJoints centerPoint,
            double fromPlateBottomOffset,
            double diameter,
            double backgroundVerticalDiameter,
            double anchoring,
            double widthInFt,
            bool trimByWallSolid,
            int endCoverInMm,
            out XYZ displacementBasePoint)
        {
            var wallVector = advancedWall.LocationLine.Direction;
            // Same vertical probe and base-point derivation as in the U-shaped method.
            var line = Line.CreateBound(
                new XYZ(centerPoint.Point.X, centerPoint.Point.Y, centerPoint.Point.Z + 1000),
                new XYZ(centerPoint.Point.X, centerPoint.Point.Y, centerPoint.Point.Z - 1000));
            var solidCurveIntersection = advancedPlate.Solid.IntersectWithCurve(
                line,
                new SolidCurveIntersectionOptions() { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside });

            if (solidCurveIntersection.SegmentCount > 0)
            {
                var normalizedVectorOfIntersection = wallVector;
                if (centerPoint.Intersection != null)
                    normalizedVectorOfIntersection = centerPoint.GetNormalizedVectorToIntersectionPoint();

                var curve = solidCurveIntersection.GetCurveSegment(0);
                var p0 = curve.GetEndPoint(0);
                var p1 = curve.GetEndPoint(1);
                // As in the U-shaped method, bottomPoint is the higher endpoint and topPoint the
                // lower one.
                var bottomPoint = p0.Z > p1.Z ? p0 : p1;
                var topPoint = p0.Z < p1.Z ? p0 : p1;
                var displacementPoint = topPoint
                                        + XYZ.BasisZ * fromPlateBottomOffset
                                        + normalizedVectorOfIntersection * ((diameter / 2) + (backgroundVerticalDiameter / 2));
                // Assigned before the line is built, so the base point is returned even when
                // TryCreateLine gives null.
                displacementBasePoint = displacementPoint;

                // Bar length is the plate thickness at this point plus the anchoring, less the
                // offset already climbed from the lower face. E.g. thickness 0.7, anchoring 1.0
                // and offset 0.1 give 1.6.
                var height = topPoint.DistanceTo(bottomPoint) + anchoring - fromPlateBottomOffset;

                // The bar sits half the width from the base point across the wall: on the negative
                // Orientation side for the left bar and on the positive side for the right one.
                p0 = isLeft
                    ? displacementPoint - advancedWall.Wall.Orientation * widthInFt.GetHalf()
                    : displacementPoint + advancedWall.Wall.Orientation * widthInFt.GetHalf();
                // The bar rises straight from p0, so it starts at the offset level inside the
                // plate and ends one anchoring length above the plate's upper face.
                p1 = p0 + XYZ.BasisZ * height;
                // This can return null; the caller then skips the point.
                Line resultLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(p0, p1);
                if (resultLine != null)
                {
                    // The plate and wall solids are united into one body for the trimming step.
                    var trimSolid = BooleanOperationsUtils.ExecuteBooleanOperation(
                        advancedPlate.Solid, advancedWall.Geometry.WallSolid, BooleanOperationsType.Union);
                    // With trimming on, GetLineIntersectedWithSolid receives the line, p0 and the
                    // end cover in mm, and its result replaces the line; otherwise the full-length
                    // line is kept.
                    resultLine = trimByWallSolid
                        ? RebarSketchUtils.GetLineIntersectedWithSolid(resultLine, p0, trimSolid, endCoverInMm)
                        : resultLine;
                }

                return resultLine;
            }

            // The probe missed the plate solid, so both the line and the base point are null.
            displacementBasePoint = null;
            return null;
        }

        /// <summary>
        /// Gets curves for L shaped joint rebar by the point
        /// </summary>
        /// <param name="inLeft">=true if in left, otherwise false</param>
        /// <param name="isBigBend">=true if the joint uses a big bend</param>
        /// <param name="advancedPlate">Plate</param>
        /// <param name="advancedWall">Wall</param>
        /// <param name="rebarBarType">Rebar bar type</param>
        /// <param name="centerPoint">Point</param>
        /// <param name="fromPlateBottomOffset">Offset from plate bottom point</param>
        /// <param name="diameter">Diameter of plate joint rebar</param>
        /// <param name="backgroundVerticalDiameter">Background vertical rebar diameter</param>
        /// <param name="firstAnchoring">First anchoring</param>
        /// <param name="secondAnchoring">Second anchoring</param>
        /// <param name="inPlateAnchoring">In plate anchoring</param>
        /// <param name="widthInFt">Width for L rebar calculation</param>
        /// <param name="trimByWallSolid">=ByMiddleWallsTrimJointsByWallSolid</param>
        /// <param name="endsCover">End cover in mm</param>
        /// <param name="displacementBasePoint">Base point of the detail</param>
        /// <returns>L-shaped curves for one detail</returns>
        private static List<Curve> GetCurvesForLShapedJointInPoint(
            bool inLeft,
            bool isBigBend,
            AdvancedPlate advancedPlate,
            AdvancedWall advancedWall,
            RebarBarType rebarBarType,
            AdvancedPointForJoints centerPoint,
            double fromPlateBottomOffset,
            double diameter,
            double backgroundVerticalDiameter,
            double firstAnchoring,
            double secondAnchoring,
            double inPlateAnchoring,
            double widthInFt,
            bool trimByWallSolid,
            int endsCover,
            out XYZ displacementBasePoint)
        {
            var wallVector = advancedWall.LocationLine.Direction;
            // Same 2000-unit vertical probe through the plate solid as in the other two methods.
            var line = Line.CreateBound(
                new XYZ(centerPoint.Point.X, centerPoint.Point.Y, centerPoint.Point.Z + 1000),
                new XYZ(centerPoint.Point.X, centerPoint.Point.Y, centerPoint.Point.Z - 1000));
            var solidCurveIntersection =
                advancedPlate.Solid.IntersectWithCurve(
                    line,
                    new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside });
            if (solidCurveIntersection.SegmentCount > 0)
            {
                var normalizedVectorOfIntersection = wallVector;
                if (centerPoint.Intersection != null)
                    normalizedVectorOfIntersection = centerPoint.GetNormalizedVectorToIntersectionPoint();

                var curve = solidCurveIntersection.GetCurveSegment(0);
                var p0 = curve.GetEndPoint(0);
                var p1 = curve.GetEndPoint(1);
                // Here bottomPoint is the endpoint with the smaller Z, that is, the plate's
                // underside along the probe.
                var bottomPoint = p0.Z < p1.Z ? p0 : p1;
                // Base point: the underside raised by the offset and shifted sideways by half of
                // each diameter, the same placement the other two methods reach from their lower
                // endpoint.
                var displacementPoint = bottomPoint
                                        + XYZ.BasisZ * fromPlateBottomOffset
                                        + normalizedVectorOfIntersection * ((diameter / 2) + (backgroundVerticalDiameter / 2));
                displacementBasePoint = displacementPoint;

                // The left bar goes to the negative Orientation side and the right bar to the
                // positive side, each half the width from the base point.
                var point = inLeft
                    ? displacementPoint - advancedWall.Wall.Orientation * (widthInFt / 2)
                    : displacementPoint + advancedWall.Wall.Orientation * (widthInFt / 2);

                // Types A and B request the big bend. The creator receives this side's own
                // anchoring, the in-plate anchoring and the offset, and no height is computed
                // here.
                if (isBigBend)
                {
                    // The direction argument is the negated Orientation for the left bar and
                    // Orientation for the right bar, the same side each bar was shifted to.
                    return ReinforcementShapeCreator.GetCurvesForLShapedJointRebarWithBigBend(
                        point,
                        inLeft ? firstAnchoring : secondAnchoring,
                        inPlateAnchoring,
                        fromPlateBottomOffset,
                        inLeft ? advancedWall.Wall.Orientation.Negate() : advancedWall.Wall.Orientation,
                        advancedPlate,
                        advancedWall,
                        rebarBarType,
                        endsCover,
                        trimByWallSolid);
                }

                // Standard-bend height is the plate thickness above the offset level plus this
                // side's anchoring, less half the diameter. E.g. length 0.7, offset 0.1, anchoring
                // 1.2 and diameter 0.04 give 0.6 + 1.2 − 0.02 = 1.78.
                var newHeight = inLeft
                    ? (curve.Length - fromPlateBottomOffset) + firstAnchoring - (diameter / 2)
                    : (curve.Length - fromPlateBottomOffset) + secondAnchoring - (diameter / 2);
                return ReinforcementShapeCreator.GetCurvesForLShapedJointRebarWithStandardBend(
                    point,
                    newHeight,
                    inPlateAnchoring,
                    inLeft ? advancedWall.Wall.Orientation.Negate() : advancedWall.Wall.Orientation,
                    advancedPlate,
                    advancedWall,
                    rebarBarType,
                    endsCover,
                    trimByWallSolid);
            }

            // The probe missed the plate solid, so no sketch and no base point are produced for
            // this point.
            displacementBasePoint = null;
            return null;
        }

        /// <summary>
        /// Calculated data for plate joints
        /// </summary>
        /// <param name="isMiddleWalls">TRUE - for middle wall, FALSE - for outside wall</param>
        /// <param name="advancedPlate">Advanced plate</param>
        /// <param name="advancedWall">Advanced wall</param>
        /// <param name="rebarBarType">Rebar bar type</param>
        /// <returns>Calculated data for plate joints</returns>
        public static PlateJointsRebarsData CalculateDataForPlateJoints(
            bool isMiddleWalls,
            AdvancedPlate advancedPlate,
            AdvancedWall advancedWall,
            RebarBarType rebarBarType)
        {
            // The first list collects the left-side or single sets and the second the right-side
            // sets. Both stay empty when the wall has no background vertical lines or the joint
            // type matches no branch below.
            var firstDetailRebarData = new List<RebarCreationData>();
            var secondDetailRebarData = new List<RebarCreationData>();
            var endVerticalAdditionalFirstDetailRebarData = new List<RebarCreationData>();
            var endVerticalAdditionalSecondDetailRebarData = new List<RebarCreationData>();
            // Each setting below comes from the middle-wall group when isMiddleWalls is true or
            // UseMiddleForOuter is set, and from the outer-wall group otherwise.
            PlateJointsReinforcementData reinforcementData = advancedPlate.ReinforcementData;

            // Подготовка
            var backgroundVerticalDiameter = advancedWall.ReinforcementData.VerticalRebarBarType.ModelDiameterFt;
            // Binding of the background vertical bars, converted from mm; it feeds the joint width
            // further down.
            var bindingVerticalToBackground = advancedWall.ReinforcementData.VerticalBinding.MmToFt();
            var wallVector = advancedWall.LocationLine.Direction;
            // Joint bar diameter, already in feet from the bar type's model diameter. It drives
            // the sideways shift, the leg heights and the value given to AddIfNotSimilar.
            var diameter = isMiddleWalls
                ? reinforcementData.ByMiddleWallsRebarBarType.ModelDiameterFt
                : reinforcementData.UseMiddleForOuter
                    ? reinforcementData.ByMiddleWallsRebarBarType.ModelDiameterFt
                    : reinforcementData.ByOuterWallsRebarBarType.ModelDiameterFt;
            double fromPlateBottomOffset = isMiddleWalls
                ? reinforcementData.ByMiddleWallsFromPlateBottomOffset
                : reinforcementData.UseMiddleForOuter
                    ? reinforcementData.ByMiddleWallsFromPlateBottomOffset
                    : reinforcementData.ByOuterWallsFromPlateBottomOffset;
            // Offset and anchorings are stored in mm and converted to feet; the end cover stays in
            // mm for the geometry methods.
            fromPlateBottomOffset = fromPlateBottomOffset.MmToFt();
            // The joint type selects the bar shape: L-shaped for A, B, E and F, U-shaped for C and
            // D, straight for G.
            PlateJointsType rebarsView = isMiddleWalls
                ? reinforcementData.ByMiddleWallsJointsType
                : reinforcementData.UseMiddleForOuter
                    ? reinforcementData.ByMiddleWallsJointsType
                    : reinforcementData.ByOuterWallsJointsType;

            // второе закрепление не может быть не задано, поэтому при отключенном втором используем первое
            if (!reinforcementData.IsEnabledByMiddleWallsSecondAnchoring)
            {
                // Both groups are patched regardless of isMiddleWalls, and before the anchoring
                // values are read below, so a disabled second anchoring is read as the first.
                reinforcementData.ByMiddleWallsSecondAnchoring = reinforcementData.ByMiddleWallsFirstAnchoring;
            }

            if (!reinforcementData.IsEnabledByOuterWallsSecondAnchoring)
            {
                reinforcementData.ByOuterWallsSecondAnchoring = reinforcementData.ByOuterWallsFirstAnchoring;
            }

            double firstAnchoring = isMiddleWalls
                ? reinforcementData.ByMiddleWallsFirstAnchoring
                : reinforcementData.UseMiddleForOuter
                    ? reinforcementData.ByMiddleWallsFirstAnchoring
                    : reinforcementData.ByOuterWallsFirstAnchoring;
            firstAnchoring = firstAnchoring.MmToFt();

            double secondAnchoring = isMiddleWalls
                ? reinforcementData.ByMiddleWallsSecondAnchoring
                : reinforcementData.UseMiddleForOuter
                    ? reinforcementData.ByMiddleWallsSecondAnchoring
                    : reinforcementData.ByOuterWallsSecondAnchoring;
            secondAnchoring = secondAnchoring.MmToFt();

            double inPlateAnchoring = isMiddleWalls
                ? reinforcementData.ByMiddleWallsInPlateAnchoring
                : reinforcementData.UseMiddleForOuter
                    ? reinforcementData.ByMiddleWallsInPlateAnchoring
                    : reinforcementData.ByOuterWallsInPlateAnchoring;
            inPlateAnchoring = inPlateAnchoring.MmToFt();

            // The end cover stays in mm; the geometry methods take it as an int in mm.
            var endsCoverInMm = isMiddleWalls
                ? reinforcementData.ByMiddleWallsEndsCover
                : reinforcementData.UseMiddleForOuter
                    ? reinforcementData.ByMiddleWallsEndsCover
                    : reinforcementData.ByOuterWallsEndsCover;

            // Passed to every geometry method as its trimming switch.
            var trimByWallSolid = isMiddleWalls
                ? reinforcementData.ByMiddleWallsTrimJointsByWallSolid
                : reinforcementData.UseMiddleForOuter
                    ? reinforcementData.ByMiddleWallsTrimJointsByWallSolid
                    : reinforcementData.ByOuterWallsTrimJointsByWallSolid;

            // When set, joints are also placed at the additional vertical bar lines, not only at
            // background ones.
            var includeByAdditionalJoints = isMiddleWalls
                ? reinforcementData.ByMiddleWallsJointsForAdditionalVerticalRebars
                : reinforcementData.UseMiddleForOuter
                    ? reinforcementData.ByMiddleWallsJointsForAdditionalVerticalRebars
                    : reinforcementData.ByOuterWallsJointsForAdditionalVerticalRebars;

            // Точки для этажек по линиям
            var linesOfBackgroundVerticalRebars = advancedWall.LinesOfBackgroundVerticalRebars;
            // Without background vertical lines no points are gathered, and the returned first and
            // second lists are empty.
            if (linesOfBackgroundVerticalRebars != null)
            {
                var advancedPoints = new List<AdvancedPointForJoints>();
                // Base points: the middle point of every background-type line pair.
                var points = linesOfBackgroundVerticalRebars
                    .Where(p => p.Type == VerticalLinePairType.Background)
                    .Select(p => p.MiddlePoint).ToList();
                if (includeByAdditionalJoints)
                {
                    // Additional points are laid from each additional line's middle point along
                    // its layout direction. E.g. 3 pairs at a 100 mm step give offsets of 0, 100
                    // and 200 mm, and the first coincides with the middle point.
                    var endAddStep = advancedWall.ReinforcementData.EndVerticalAdditionalBarStep.MmToFt();
                    var endAddNumber = advancedWall.ReinforcementData.EndVerticalAdditionalBarPairNumber;
                    double interAddStep = advancedWall.ReinforcementData.NearIntersectionsAdditionalBarStep.MmToFt();
                    var interAddNumber = advancedWall.ReinforcementData.NearIntersectionsAdditionalBarPairNumber;
                    foreach (var vl in linesOfBackgroundVerticalRebars)
                    {
                        if (vl.Type == VerticalLinePairType.EndAdditional)
                        {
                            for (var n = 0; n < endAddNumber; n++)
                            {
                                points.Add(vl.MiddlePoint + vl.LayoutDirection * endAddStep * n);
                            }
                        }
                        else if (vl.Type == VerticalLinePairType.NearIntersectionAdditional)
                        {
                            for (var n = 0; n < interAddNumber; n++)
                            {
                                points.Add(vl.MiddlePoint + vl.LayoutDirection * interAddStep * n);
                            }
                        }
                    }
                }

                // A point is kept only if it lies on one of the wall's bottom faces and belongs to
                // the plate, so places where the wall does not rest on this plate get no joint.
                foreach (var p in points)
                {
                    var isInSideBottomFace = false;
                    // The scan stops at the first face that contains the point.
                    foreach (var planarFace in advancedWall.Geometry.BottomFaces)
                    {
                        if (GeometryUtils.IsPointBelongs(planarFace, p))
                        {
                            isInSideBottomFace = true;
                            break;
                        }
                    }

                    if (isInSideBottomFace && advancedPlate.IsPointBelong(p))
                        // в данном случае не указываем пересечение, т.к. по факту является концом стены
                        advancedPoints.Add(new AdvancedPointForJoints(p, null));
                }

                // пересечения
                List<BaseIntersection> allIntersections = new List<BaseIntersection>();
                // The wall's end intersections, when present, and every cross intersection supply
                // a second group of points.
                if (advancedWall.AdvancedEnd0Intersection != null)
                {
                    allIntersections.Add(advancedWall.AdvancedEnd0Intersection);
                }

                if (advancedWall.AdvancedEnd1Intersection != null)
                {
                    allIntersections.Add(advancedWall.AdvancedEnd1Intersection);
                }

                advancedWall.CrossIntersectionsWithThisWall.ForEach(allIntersections.Add);

                var fullHeight = advancedWall.GetFullHeightOfWall();
                var linesByPoints =
                    new List<Tuple<List<Line>, WallsIntersection>>();
                // Every intersection is cast to WallsIntersection, so each entry here must be of
                // that type or the cast throws.
                foreach (BaseIntersection intersection in allIntersections)
                {
                    // BackgroundHelpers supplies the help lines for each intersection, built with
                    // the wall's full height. Each set of lines is kept paired with its
                    // intersection so the points it yields can carry it.
                    linesByPoints.Add(new Tuple<List<Line>, WallsIntersection>(
                        BackgroundHelpers.GetVerticalRebarsHelpLinesFromIntersection(
                            advancedWall, (WallsIntersection)intersection, fullHeight).ToList(),
                        (WallsIntersection)intersection));
                }

                foreach (var linesInIntersection in linesByPoints)
                {
                    // центральные точки на одном пересечении
                    var pointsData = new List<XYZ>();
                    foreach (Line line in linesInIntersection.Item1)
                    {
                        // Both ends are projected onto the wall's location plane, so the point
                        // lies in the wall's plane even when the help line does not.
                        var pLine = advancedWall.LocationPlane.ProjectOnto(line.GetEndPoint(0));
                        var pLine1 = advancedWall.LocationPlane.ProjectOnto(line.GetEndPoint(1));
                        // The projected end with the smaller Z is taken.
                        var bottomPoint = pLine.Z > pLine1.Z ? pLine1 : pLine;
                        // AddIfNotSimilar receives the joint diameter with each point; the list it
                        // builds is what is checked against the plate below.
                        pointsData.AddIfNotSimilar(bottomPoint, diameter);
                    }

                    foreach (var bottomPoint in pointsData)
                    {
                        // Only points that belong to the plate are kept. Each is tagged with its
                        // intersection, so the geometry methods shift it by
                        // GetNormalizedVectorToIntersectionPoint instead of along the wall
                        // direction.
                        if (advancedPlate.IsPointBelong(bottomPoint))
                            advancedPoints.Add(new AdvancedPointForJoints(bottomPoint, linesInIntersection.Item2));
                    }
                }

                // Reference point 100 units behind the wall start, along the wall direction.
                // Sorting by distance to it orders points near the wall line along the wall, even
                // points up to 100 units behind the start. ProcessCurvesInPoint relies on this
                // order.
                var baseSortPoint = advancedWall.LocationLine.GetEndPoint(0) - wallVector * 100d;
                advancedPoints.Sort((p1, p2) => p1.Point.DistanceTo(baseSortPoint).CompareTo(p2.Point.DistanceTo(baseSortPoint)));

                // Подготовка геометрии
                var widthInFt = advancedWall.Wall.Width - ((bindingVerticalToBackground - (backgroundVerticalDiameter.GetHalf()) + (diameter.GetHalf())) * 2);
                // Spacing across the wall between the left and right bar positions. With width 200
                // mm, binding 30 mm, background diameter 12 mm and joint diameter 10 mm, the
                // default gives 200 − 2·(30 − 6 + 5) = 142 mm, and with inside horizontal bars 200
                // − 2·(30 + 6 − 5) = 138 mm.
                if (advancedWall.ReinforcementData.HorizontalLocation ==
                    BackgroundHorizontalRebarsLocation.Inside)
                    widthInFt = advancedWall.Wall.Width - ((bindingVerticalToBackground + (backgroundVerticalDiameter.GetHalf()) - (diameter.GetHalf())) * 2);
                // Plane normal to the wall direction through the wall start, passed to every
                // sketch comparison.
                var checkCurvesHelpPlane = Plane.CreateByNormalAndOrigin(wallVector, advancedWall.LocationLine.GetEndPoint(0));

                // расчет
                if (rebarsView == PlateJointsType.TypeA
                    || rebarsView == PlateJointsType.TypeB
                    || rebarsView == PlateJointsType.TypeE
                    || rebarsView == PlateJointsType.TypeF)
                {
                    // для "Г" типов
                    var isBigBend = !(rebarsView == PlateJointsType.TypeE
                        || rebarsView == PlateJointsType.TypeF);

                    // Types A and B use the big bend, E and F the standard one. Each side runs its
                    // own pass over the same sorted points, so the left and right sides group
                    // their sets independently. The host is the wall element for a linked plate
                    // and the floor otherwise.
                    firstDetailRebarData.AddRange(ProcessCurvesInPoint(
                        advancedPoints,
                        checkCurvesHelpPlane,
                        advancedPlate.IsFromLink ? advancedWall.Element : advancedPlate.Floor,
                        wallVector,
                        point =>
                        {
                            // Passing true builds the left bar, which takes the first anchoring.
                            var curves = GetCurvesForLShapedJointInPoint(
                                true,
                                isBigBend,
                                advancedPlate,
                                advancedWall,
                                rebarBarType,
                                point,
                                fromPlateBottomOffset,
                                diameter,
                                backgroundVerticalDiameter,
                                firstAnchoring,
                                secondAnchoring,
                                inPlateAnchoring,
                                widthInFt,
                                trimByWallSolid,
                                endsCoverInMm,
                                out XYZ p1);
                            // The out base point is paired with the sketch; both are null when the
                            // probe missed the plate.
                            return new Tuple<XYZ, List<Curve>>(p1, curves);
                        }));
                    secondDetailRebarData.AddRange(ProcessCurvesInPoint(
                        advancedPoints,
                        checkCurvesHelpPlane,
                        advancedPlate.IsFromLink ? advancedWall.Element : advancedPlate.Floor,
                        wallVector,
                        point =>
                        {
                            // Passing false builds the right bar, which takes the second
                            // anchoring.
                            var curves = GetCurvesForLShapedJointInPoint(
                                false,
                                isBigBend,
                                advancedPlate,
                                advancedWall,
                                rebarBarType,
                                point,
                                fromPlateBottomOffset,
                                diameter,
                                backgroundVerticalDiameter,
                                firstAnchoring,
                                secondAnchoring,
                                inPlateAnchoring,
                                widthInFt,
                                trimByWallSolid,
                                endsCoverInMm,
                                out XYZ p1);
                            return new Tuple<XYZ, List<Curve>>(p1, curves);
                        }));
                }
                else if (rebarsView == PlateJointsType.TypeC
                         || rebarsView == PlateJointsType.TypeD)
                {
                    // для П-типов
                    firstDetailRebarData.AddRange(ProcessCurvesInPoint(
                        advancedPoints,
                        checkCurvesHelpPlane,
                        advancedPlate.IsFromLink ? advancedWall.Element : advancedPlate.Floor,
                        wallVector,
                        point =>
                        {
                            // One pass is enough here, because a single U bar has one leg per
                            // anchoring; the second list stays empty.
                            var curves = GetCurvesForUShapedJointInPoint(
                                advancedPlate,
                                advancedWall,
                                rebarBarType,
                                point,
                                fromPlateBottomOffset,
                                diameter,
                                backgroundVerticalDiameter,
                                firstAnchoring,
                                secondAnchoring,
                                widthInFt,
                                trimByWallSolid,
                                endsCoverInMm,
                                out XYZ p1);
                            return new Tuple<XYZ, List<Curve>>(p1, curves);
                        }));
                }
                else if (rebarsView == PlateJointsType.TypeG)
                {
                    // стержень в плоскости - чисто прямолинейный
                    firstDetailRebarData.AddRange(ProcessCurvesInPoint(
                        advancedPoints,
                        checkCurvesHelpPlane,
                        advancedPlate.IsFromLink ? advancedWall.Element : advancedPlate.Floor,
                        wallVector,
                        point =>
                        {
                            // Straight left bar, given the first anchoring as its only anchoring.
                            var line = GetStraightPlateJointInPoint(
                                true,
                                advancedPlate,
                                advancedWall,
                                point,
                                fromPlateBottomOffset,
                                diameter,
                                backgroundVerticalDiameter,
                                firstAnchoring,
                                widthInFt,
                                trimByWallSolid,
                                endsCoverInMm,
                                out XYZ p1);
                            // A null line becomes a null sketch, so ProcessCurvesInPoint skips the
                            // point instead of receiving a list that holds null.
                            return new Tuple<XYZ, List<Curve>>(p1, line == null ? null : new List<Curve>() { line });
                        }));
                    secondDetailRebarData.AddRange(ProcessCurvesInPoint(
                        advancedPoints,
                        checkCurvesHelpPlane,
                        advancedPlate.IsFromLink ? advancedWall.Element : advancedPlate.Floor,
                        wallVector,
                        point =>
                        {
                            // Straight right bar, given the second anchoring.
                            var line = GetStraightPlateJointInPoint(
                                false,
                                advancedPlate,
                                advancedWall,
                                point,
                                fromPlateBottomOffset,
                                diameter,
                                backgroundVerticalDiameter,
                                secondAnchoring,
                                widthInFt,
                                trimByWallSolid,
                                endsCoverInMm,
                                out XYZ p1);
                            return new Tuple<XYZ, List<Curve>>(p1, line == null ? null : new List<Curve>() { line });
                        }));
                }
            }

            // The lists are complete here, because AddRange has already enumerated every
            // ProcessCurvesInPoint iterator.
            return new PlateJointsRebarsData(firstDetailRebarData, secondDetailRebarData)
            {
                EndVerticalAdditionalFirstDetailRebarData = endVerticalAdditionalFirstDetailRebarData,
                EndVerticalAdditionalSecondDetailRebarData = endVerticalAdditionalSecondDetailRebarData
            };
        }
    }
}
