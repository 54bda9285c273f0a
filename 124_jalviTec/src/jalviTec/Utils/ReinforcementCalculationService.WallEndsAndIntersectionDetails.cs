/*
 * Computes rebar creation data for U-shaped bars at the top and bottom ends of a wall, for detail
 * bars at corner, T-shaped and cross wall intersections, and for vertical bars along the sides of
 * an opening. The U-bar methods take the wall's background vertical rebar lines and cast a
 * vertical line from each line's middle point against the wall solid to find the end face. They
 * move that hit point inward by the end cover, sort the points along the location line, and hand
 * them to shape builders that return curves. The intersection methods collect horizontal rebar
 * heights ordered by Z and derive a clearance from the wall center from bar and stirrup diameters.
 * They then let IntersectionUtils fill an IntersectionsDetailData whose two detail results are
 * returned. The opening method offsets the vertical edges of the opening's projected box into up
 * to three straight bar lines per edge, and it may append corrections to the opening's
 * VerticalRebarsCorrectedDistances list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Enums;
using RenbeRia.Utils;
using jalviTec.Enums;
using jalviTec.Models;
using jalviTec.Models.ReinforcementAdvancedData;
using jalviTec.Utils.ReinforcementCalculation;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.Intersections;
using Reinforcement.Common.Utils;

using WallData = jalviTec.Models.ReinforcementAdvancedData.WallReinforcementData;

namespace jalviTec.Utils
{
    public static partial class ReinforcementCalculationService
    {
        /// <summary>
        /// Returns an empty list when TopEndUshapedRebarsCreate is off or the wall has no vertical
        /// rebar lines; otherwise one entry per accepted top point, built downward from the wall's
        /// top face.
        /// </summary>
        public static List<RebarCreationData> CalculateDataForWallTopEndUshapedRebars(AdvancedWall advancedWall, RebarBarType rebarBarType)
        {
            XYZ wallNearestEndPoint;
            double widthInFt;
            double lengthInFt;
            int endsCoverInMm;
            List<RebarCreationData> result = new List<RebarCreationData>();
            WallData data = advancedWall.ReinforcementData;
            if (data.TopEndUshapedRebarsCreate)
            {
                // Runs before the loop, where GetAboveFloor and GetAboveWall are queried for each
                // line, so positions covered by a floor or wall above are skipped only in
                // free-ends mode.
                if (data.TopEndUShapedByFreeEnds)
                    advancedWall.FindUpperElements();
                var lines = advancedWall.LinesOfBackgroundVerticalRebars;
                if (lines == null || !lines.Any())
                    return result;
                endsCoverInMm = data.VerticalEndCover;
                double endsCover = endsCoverInMm.MmToFt();
                double uh = data.TopEndUshapedRebarBarType.ModelDiameterFt;
                // Length is cut by half the U-bar diameter, e.g. 500 mm with a 10 mm bar gives 495
                // mm, converted to feet.
                lengthInFt = data.TopEndUshapedRebarLength.MmToFt() - uh / 2;
                double d = data.VerticalRebarBarType.ModelDiameterFt;
                double dh = data.EndVerticalAdditionalBarRebarBarType.ModelDiameterFt;
                // Clear width of the U is the wall width minus twice the side offset; with a 300
                // mm wall, 40 mm binding, 12 mm vertical bar and 10 mm U-bar this is 300 - 2 * (40
                // - 6 + 5) = 222 mm, and in the Inside case 300 - 2 * (40 + 6 - 5) = 218 mm.
                widthInFt = advancedWall.Wall.Width - (data.VerticalBinding.MmToFt() - d / 2 + uh / 2) * 2;
                if (data.HorizontalLocation == BackgroundHorizontalRebarsLocation.Inside)
                    widthInFt = advancedWall.Wall.Width - (data.VerticalBinding.MmToFt() + d / 2 - uh / 2) * 2;

                var points = new List<XYZ>();
                var pointsEnd = new List<XYZ>();
                // CurveSegmentsInside makes the intersection return only the parts of the probe
                // line that lie within the wall solid.
                var m = new SolidCurveIntersectionOptions
                {
                    ResultType = SolidCurveIntersectionMode.CurveSegmentsInside
                };
                foreach (var verticalLinePair in lines.Where(p => p.Type == VerticalLinePairType.Background))
                {
                    // The probe starts at the line pair's middle point and runs 1000 ft straight
                    // up, so any top face within that height is reached.
                    var intersectionLine = Line.CreateBound(verticalLinePair.MiddlePoint, verticalLinePair.MiddlePoint + XYZ.BasisZ * 1000);
                    if (data.TopEndUShapedByFreeEnds)
                    {
                        if (advancedWall.GetAboveFloor(intersectionLine) != null)
                            continue;
                        if (advancedWall.GetAboveWall(intersectionLine) != null)
                            continue;
                    }

                    // A zero segment count means the probe misses the solid, and that position
                    // gets no U-bar.
                    var si = advancedWall.Geometry.WallSolid.IntersectWithCurve(intersectionLine, m);
                    if (si.SegmentCount <= 0)
                        continue;

                    var cln = new List<XYZ>();
                    for (int i = 0; i < si.SegmentCount; i++)
                    {
                        var c = si.GetCurveSegment(i);
                        cln.Add(c.GetEndPoint(0));
                        cln.Add(c.GetEndPoint(1));
                    }

                    // After sorting endpoints by Z, the last one is the highest exit point of the
                    // probe from the solid, i.e. the top face along this vertical.
                    cln.Sort((p1, p2) => p1.Z.CompareTo(p2.Z));
                    if (!cln.Any())
                        continue;

                    // The top point is lowered by the end cover, e.g. a face at Z = 3.0 ft with 30
                    // mm cover gives about 3.0 - 0.098 = 2.902 ft.
                    if (verticalLinePair.Type == VerticalLinePairType.Background)
                        points.AddIfNotSimilar(cln.Last() - XYZ.BasisZ * endsCover);
                    else if (verticalLinePair.Type == VerticalLinePairType.EndAdditional)
                        pointsEnd.AddIfNotSimilar(cln.Last() - XYZ.BasisZ * endsCover);
                }

                // Sorting by distance from the location line's start point orders the bars from
                // that end of the wall to the other.
                wallNearestEndPoint = advancedWall.LocationLine.GetEndPoint(0);
                points.Sort((p1, p2) => p1.DistanceTo(wallNearestEndPoint)
                                               .CompareTo(p2.DistanceTo(wallNearestEndPoint)));

                // The offset d / 2 + uh / 2 is the centre distance of a vertical bar and a U-bar
                // in contact, e.g. 6 + 5 = 11 mm, and the shape is built with -Z so it is oriented
                // downward from the top points.
                result.AddRange(
                    RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                        points, advancedWall.LocationLine.Direction, d / 2 + uh / 2, advancedWall.Wall,
                        (xyz, _) =>
                            ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                                xyz, XYZ.BasisZ.Negate(), advancedWall, rebarBarType, widthInFt, lengthInFt, endsCoverInMm)));

                if (pointsEnd.Any())
                {
                    foreach (var endXyz in pointsEnd)
                    {
                        // Each end point is shifted along the wall by half the end additional bar
                        // diameter plus half the U-bar diameter before its curves are built.
                        var curvesEnd = ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                            endXyz + advancedWall.LocationLine.Direction * (dh / 2 + uh / 2),
                            XYZ.BasisZ.Negate(), advancedWall, rebarBarType, widthInFt, lengthInFt, endsCoverInMm);
                        // A null result from the shape creator means no valid shape for that
                        // point, so nothing is added.
                        if (curvesEnd != null)
                        {
                            result.Add(new RebarCreationData(
                                curvesEnd,
                                advancedWall.LocationLine.Direction,
                                advancedWall.Wall));
                        }
                    }

                    result.AddRange(
                        RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                            points, advancedWall.LocationLine.Direction, d / 2 + uh / 2, advancedWall.Wall,
                            (xyz, _) =>
                                ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                                    xyz, XYZ.BasisZ.Negate(), advancedWall, rebarBarType, widthInFt, lengthInFt, endsCoverInMm)));
                }
            }

            return result;
        }

        /// <summary>
        /// Mirrors the top-end method for the wall base: only pairs flagged IsBottom are used,
        /// there is no check for elements above, points are raised by the end cover and shapes are
        /// built with +Z.
        /// </summary>
        public static List<RebarCreationData> CalculateDataForWallBottomEndUshapedRebars(AdvancedWall advancedWall, RebarBarType rebarBarType)
        {
            XYZ wallNearestEndPoint;
            double widthInFt;
            double lengthInFt;
            int endsCoverInMm;
            List<RebarCreationData> result = new List<RebarCreationData>();
            WallData data = advancedWall.ReinforcementData;
            if (data.BottomEndUshapedRebarsCreate)
            {
                var lines = advancedWall.LinesOfBackgroundVerticalRebars;
                if (lines == null || !lines.Any())
                    return result;
                endsCoverInMm = data.VerticalEndCover;
                double endsCover = endsCoverInMm.MmToFt();
                double uh = data.BottomEndUshapedRebarBarType.ModelDiameterFt;
                lengthInFt = data.BottomEndUshapedRebarLength.MmToFt() - uh / 2;
                double d = data.VerticalRebarBarType.ModelDiameterFt;
                double dh = data.EndVerticalAdditionalBarRebarBarType.ModelDiameterFt;
                widthInFt = advancedWall.Wall.Width - (data.VerticalBinding.MmToFt() - d / 2 + uh / 2) * 2;
                if (data.HorizontalLocation == BackgroundHorizontalRebarsLocation.Inside)
                    widthInFt = advancedWall.Wall.Width - (data.VerticalBinding.MmToFt() + d / 2 - uh / 2) * 2;

                var points = new List<XYZ>();
                var pointsEnd = new List<XYZ>();
                foreach (var verticalLinePair in lines.Where(p => p.Type == VerticalLinePairType.Background && p.IsBottom))
                {
                    var intersectionLine = Line.CreateBound(verticalLinePair.MiddlePoint, verticalLinePair.MiddlePoint + XYZ.BasisZ * 1000);
                    // A null inside line means the probe does not run through the wall solid, and
                    // the pair is skipped; otherwise its first endpoint is taken as the base
                    // point.
                    var insideWallLine = advancedWall.Geometry.WallSolid.GetInsideLine(intersectionLine);

                    if (insideWallLine != null)
                    {
                        var endPoint = insideWallLine.GetEndPoint(0);
                        if (verticalLinePair.Type == VerticalLinePairType.Background)
                            points.AddIfNotSimilar(endPoint + XYZ.BasisZ * endsCover);
                        else if (verticalLinePair.Type == VerticalLinePairType.EndAdditional)
                            pointsEnd.AddIfNotSimilar(endPoint + XYZ.BasisZ * endsCover);
                    }
                }

                // Sorting from the location line start gives the same along-wall order as the
                // top-end bars.
                wallNearestEndPoint = advancedWall.LocationLine.GetEndPoint(0);
                points.Sort((p1, p2) => p1.DistanceTo(wallNearestEndPoint)
                                               .CompareTo(p2.DistanceTo(wallNearestEndPoint)));

                result.AddRange(
                    RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                        points, advancedWall.LocationLine.Direction, d / 2 + uh / 2, advancedWall.Wall,
                        (xyz, _) =>
                            ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                                xyz, XYZ.BasisZ, advancedWall, rebarBarType, widthInFt, lengthInFt, endsCoverInMm)));

                if (pointsEnd.Any())
                {
                    foreach (var endXyz in pointsEnd)
                    {
                        var curvesEnd = ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                            endXyz + advancedWall.LocationLine.Direction * (dh / 2 + uh / 2),
                            XYZ.BasisZ, advancedWall, rebarBarType, widthInFt, lengthInFt, endsCoverInMm);
                        if (curvesEnd != null)
                        {
                            result.Add(new RebarCreationData(
                                curvesEnd,
                                advancedWall.LocationLine.Direction,
                                advancedWall.Wall));
                        }
                    }

                    result.AddRange(
                        RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                            points, advancedWall.LocationLine.Direction, d / 2 + uh / 2, advancedWall.Wall,
                            (xyz, _) =>
                                ReinforcementShapeCreator.GetCurvesForUShapedRebar(
                                    xyz, XYZ.BasisZ, advancedWall, rebarBarType, widthInFt, lengthInFt, endsCoverInMm)));
                }
            }

            return result;
        }

        /// <summary>
        /// Both points are projected onto the Z = 0 plane so the result is a horizontal unit vector
        /// from the line's start toward the intersection point, whatever their elevations.
        /// </summary>
        private static XYZ GetDisplacementVectorForBendJointInIntersection(WallsIntersection intersection, Line line)
        {
            var plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
            var projectedIntersectionPoint = plane.ProjectOnto(intersection.IntersectionPoint);
            var projectedLineEndPoint = plane.ProjectOnto(line.GetEndPoint(0));
            return (projectedIntersectionPoint - projectedLineEndPoint).Normalize();
        }

        /// <summary>
        /// Returns null unless the intersection joins exactly two elements and has CornerData.
        /// </summary>
        public static IntersectionDetailsRebarsData CalculateDataForCornerIntersectionDetails(
            WallsIntersection intersection, RebarBarType firstRebarBarType, RebarBarType secondRebarBarType)
        {
            if (intersection.Elements.Count != 2)
                return null;

            if (intersection.CornerData == null)
                return null;

            // ReinforcementData must be a WallsIntersectionReinforcementData, otherwise this
            // direct cast throws InvalidCastException.
            WallsIntersectionReinforcementData data = (WallsIntersectionReinforcementData)intersection.ReinforcementData;
            // Heights are collected at the CornerStepBy step and ordered bottom to top; the out
            // wall supplies the horizontal bar type used next.
            var points = intersection
                .GetHorizontalRebarPoints(data.CornerStepBy, out var advancedWall)
                .OrderBy(p => p.Z)
                .ToList();
            var hd = advancedWall.ReinforcementData.HorizontalRebarBarType.ModelDiameterFt;
            // Clearance is half the horizontal bar plus half the first detail bar, e.g. 5 + 6 = 11
            // mm; a NaN stirrup diameter means no stirrup is added, while an 8 mm stirrup makes it
            // 19 mm.
            var distFromWallCenter = hd / 2 + firstRebarBarType.GetDiameter(DiameterType.Model) / 2;
            var biggestStirrupDiameter = intersection.GetBiggestStirrupDiameterInFtIfRotatedAndHorizontalInside();
            if (!double.IsNaN(biggestStirrupDiameter))
            {
                distFromWallCenter += biggestStirrupDiameter;
            }

            // Corner details use a single clearance, so the second distance is 0, and the bars are
            // laid out along Z.
            var detailsData = new IntersectionsDetailData(intersection, firstRebarBarType, secondRebarBarType, distFromWallCenter, 0)
            {
                Points = points,
                LayoutDirection = XYZ.BasisZ
            };
            // The call fills DataForFirstDetail and DataForSecondDetail on detailsData, which are
            // read only after it returns.
            IntersectionUtils.CreateDetailsDataForCornerIntersection(detailsData);
            return new IntersectionDetailsRebarsData(detailsData.DataForFirstDetail, detailsData.DataForSecondDetail);
        }

        /// <summary>
        /// Requires only TShapedData, returning null without it; unlike the corner case, each
        /// detail bar type gets its own clearance.
        /// </summary>
        public static IntersectionDetailsRebarsData CalculationDataForTShapedIntersectionDetails(
            WallsIntersection intersection, Autodesk.Revit.DB.Structure.RebarBarType firstRebarBarType, Autodesk.Revit.DB.Structure.RebarBarType secondRebarBarType)
        {
            var tShapedData = intersection.TShapedData;
            if (tShapedData == null)
                return null;

            WallsIntersectionReinforcementData data = (WallsIntersectionReinforcementData)intersection.ReinforcementData;
            var points = intersection
                .GetHorizontalRebarPoints(data.CornerStepBy, out var advancedWall)
                .OrderBy(p => p.Z)
                .ToList();
            var hd = advancedWall.ReinforcementData.HorizontalRebarBarType.ModelDiameterFt;
            var distFromWallCenter1 = hd / 2 + firstRebarBarType.GetDiameter(DiameterType.Model) / 2;
            // With a 10 mm horizontal bar and 12 and 16 mm detail bars the clearances are 11 and
            // 13 mm; a stirrup diameter, when present, is added to both.
            var distFromWallCenter2 = hd / 2 + secondRebarBarType.GetDiameter(DiameterType.Model) / 2;
            var biggestStirrupDiameter = intersection.GetBiggestStirrupDiameterInFtIfRotatedAndHorizontalInside();
            if (!double.IsNaN(biggestStirrupDiameter))
            {
                distFromWallCenter1 += biggestStirrupDiameter;
                distFromWallCenter2 += biggestStirrupDiameter;
            }

            var detailsData = new IntersectionsDetailData(
                intersection,
                firstRebarBarType,
                secondRebarBarType,
                distFromWallCenter1,
                distFromWallCenter2)
            {
                Points = points,
                LayoutDirection = XYZ.BasisZ
            };
            IntersectionUtils.CreateDetailsDataForTShapedIntersection(detailsData);
            return new IntersectionDetailsRebarsData(detailsData.DataForFirstDetail, detailsData.DataForSecondDetail);
        }

        /// <summary>
        /// Returns null without CrossData; the clearance and point handling match the corner case
        /// and only the layout routine differs.
        /// </summary>
        public static IntersectionDetailsRebarsData CalculationDataForCrossIntersectionDetails(
            WallsIntersection intersection, Autodesk.Revit.DB.Structure.RebarBarType firstRebarBarType, Autodesk.Revit.DB.Structure.RebarBarType secondRebarBarType)
        {
            var crossData = intersection.CrossData;
            if (crossData == null)
                return null;

            WallsIntersectionReinforcementData data = (WallsIntersectionReinforcementData)intersection.ReinforcementData;
            var points = intersection
                .GetHorizontalRebarPoints(data.CornerStepBy, out var advancedWall)
                .OrderBy(p => p.Z)
                .ToList();
            var hd = advancedWall.ReinforcementData.HorizontalRebarBarType.ModelDiameterFt;
            var distFromWallCenter = hd / 2 + firstRebarBarType.GetDiameter(DiameterType.Model) / 2;
            var biggestStirrupDiameter = intersection.GetBiggestStirrupDiameterInFtIfRotatedAndHorizontalInside();
            if (!double.IsNaN(biggestStirrupDiameter))
            {
                distFromWallCenter += biggestStirrupDiameter;
            }

            var detailsData = new IntersectionsDetailData(intersection, firstRebarBarType, secondRebarBarType, distFromWallCenter, 0)
            {
                Points = points,
                LayoutDirection = XYZ.BasisZ
            };
            IntersectionUtils.CreateDetailsDataForCrossIntersection(detailsData);
            return new IntersectionDetailsRebarsData(detailsData.DataForFirstDetail, detailsData.DataForSecondDetail);
        }

        /// <summary>
        /// Builds straight vertical bars beside the opening from its projected bounding box;
        /// returns an empty list when that projection is null.
        /// </summary>
        public static List<RebarCreationData> CalculationDataForOpeningVerticalRebars(AdvancedOpening advancedOpening)
        {
            List<RebarCreationData> result = new List<RebarCreationData>();
            var openingReinforcementData = advancedOpening.ReinforcementData;
            var d = advancedOpening.AdvancedWall.ReinforcementData.VerticalRebarBarType.ModelDiameterFt;
            var d1 = advancedOpening.AdvancedWall.ReinforcementData.HorizontalRebarBarType.ModelDiameterFt;
            var bd = advancedOpening.AdvancedWall.ReinforcementData.VerticalBinding.MmToFt();
            var backgroundHorizontalRebarsInside = advancedOpening.AdvancedWall.ReinforcementData.HorizontalLocation == BackgroundHorizontalRebarsLocation.Inside;
            var verticalEndCover = advancedOpening.AdvancedWall.ReinforcementData.VerticalEndCover;
            var offset = openingReinforcementData.VerticalStep.MmToFt();
            var count = openingReinforcementData.VerticalRowCount;
            var vd = openingReinforcementData.VerticalRebarBarType.ModelDiameterFt;

            var projectedBottomFaceCurves = advancedOpening.BoundingBoxProjectedOnWallPlane;
            if (projectedBottomFaceCurves != null)
            {
                var wallPlane = Plane.CreateByNormalAndOrigin(advancedOpening.AdvancedWall.LocationLine.Direction, advancedOpening.GeometricCenter);
                // Shift from the wall face to the bar centre, e.g. 40 mm binding, 12 mm background
                // bar and 16 mm opening bar give 40 - 6 + 8 = 42 mm, and with horizontal bars
                // inside plus 10 mm horizontal bars 40 + 6 + 10 + 8 = 64 mm.
                var shiftFromMarginToCenter = bd - d / 2 + vd / 2;
                if (backgroundHorizontalRebarsInside)
                    shiftFromMarginToCenter = bd + d / 2 + d1 + vd / 2;
                foreach (var curve in projectedBottomFaceCurves)
                {
                    // Only curves whose direction is within 0.0001 of parallel to Z pass, so just
                    // the vertical edges of the projected box are used.
                    if (Math.Abs(Math.Abs(curve.Direction.DotProduct(XYZ.BasisZ)) - 1) > 0.0001)
                        continue;

                    Plane horizPlane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, advancedOpening.GeometricCenter);
                    var pp = horizPlane.ProjectOnto(curve.GetEndPoint(0));
                    // Horizontal unit vector from the opening's centre toward this edge, used as
                    // the direction in which bar rows are stepped away from the opening.
                    var moveVector = (pp - advancedOpening.GeometricCenter).Normalize();

                    // The wall plane has the location direction as normal, so this unit vector
                    // points along the wall from the centre plane to the edge, and the edge is
                    // pushed outward by VerticalRebarsOffset.
                    var pointVector = (curve.Origin - wallPlane.ProjectOnto(curve.Origin)).Normalize();
                    var start =
                        curve.GetEndPoint(0) + pointVector * openingReinforcementData.VerticalRebarsOffset.MmToFt();
                    var end =
                        curve.GetEndPoint(1) + pointVector * openingReinforcementData.VerticalRebarsOffset.MmToFt();

                    // Both ends are extended by the anchoring length before the helper returns the
                    // adjusted pair of points used as Item1 and Item2.
                    var b = OpeningsHelper.CheckPointOnIntersectionWithBottomFace(
                        advancedOpening,
                        start + (start - end).Normalize() * openingReinforcementData.VerticalAnchoring.MmToFt(),
                        end + (end - start).Normalize() * openingReinforcementData.VerticalAnchoring.MmToFt());

                    var wallVector = advancedOpening.AdvancedWall.Wall.Orientation;

                    // l1 and l2 sit on either side across the wall, each at Width / 2 minus the
                    // face-to-centre shift, e.g. 150 - 42 = 108 mm from the edge line.
                    var l1 = Line.CreateBound(
                        b.Item1 + wallVector * ((advancedOpening.Width / 2) - shiftFromMarginToCenter),
                        b.Item2 + wallVector * ((advancedOpening.Width / 2) - shiftFromMarginToCenter));

                    var l2 = Line.CreateBound(
                        b.Item1 - wallVector * ((advancedOpening.Width / 2) - shiftFromMarginToCenter),
                        b.Item2 - wallVector * ((advancedOpening.Width / 2) - shiftFromMarginToCenter));

                    // A third offset equal to the larger of the two horizontal bar diameters
                    // applies only when a top or bottom row has three rods; otherwise it is 0.
                    var externalD =
                        openingReinforcementData.TopHorizontalRodsCountInRow == 3
                            || openingReinforcementData.BottomHorizontalRodsCountInRow == 3
                            ? Math.Max(
                                openingReinforcementData.TopUShapedHorizontalRebarBarType.ModelDiameterFt,
                                openingReinforcementData.BottomHorizontalRebarBarType.ModelDiameterFt)
                            : 0;

                    // With two rods per vertical row there is no middle bar line, so l3 stays
                    // null.
                    var l3 = openingReinforcementData.VerticalRodsCountInRow == 2
                        ? null
                        : Line.CreateBound(
                            b.Item1 + wallVector * externalD,
                            b.Item2 + wallVector * externalD);

                    // When enabled, the distance computed from l1 is stored with its direction on
                    // the opening and every bar line is shifted along that edge direction by it;
                    // each call appends one entry per vertical edge.
                    if (openingReinforcementData.CorrectIfHitByBackgroundVerticalRebars)
                    {
                        var correctDistByBackRebars =
                            OpeningsHelper.GetCorrectDistanceIfHitByBackgroundVerticalRebars(advancedOpening, l1, moveVector);
                        advancedOpening.VerticalRebarsCorrectedDistances.Add(
                            new Tuple<XYZ, double>(pointVector, correctDistByBackRebars));
                        var offsetTransform = Transform.CreateTranslation(pointVector * correctDistByBackRebars);
                        l1 = (Line)l1.CreateTransformed(offsetTransform);
                        l2 = (Line)l2.CreateTransformed(offsetTransform);
                        if (l3 != null)
                            l3 = (Line)l3.CreateTransformed(offsetTransform);
                    }


                    // Each line yields count bars stepped by the vertical step along moveVector,
                    // trimmed by the wall's vertical end cover.
                    result.AddRange(OpeningsHelper.GetStraightRebarData(l1, advancedOpening, moveVector, count, offset, verticalEndCover));

                    result.AddRange(OpeningsHelper.GetStraightRebarData(l2, advancedOpening, moveVector, count, offset, verticalEndCover));

                    result.AddRange(OpeningsHelper.GetStraightRebarData(l3, advancedOpening, moveVector, count, offset, verticalEndCover));
                }
            }

            return result;
        }
    }
}
