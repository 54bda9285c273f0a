/*
 * Builds RebarCreationData lists (sketch curves, layout direction, host element and sometimes an
 * "IsBottleShape" tag) to reinforce an AdvancedColumn: longitudinal work bars with several joint
 * styles toward the column above, additional joint bars, starter bars in the floor or plate below,
 * and transverse bars with their vertical layout points. Settings in ReinforcementData are
 * millimetres and are turned into feet with MmToFt before any geometry is built, while bar
 * diameters arrive in feet from ModelDiameterFt. Longitudinal paths place each bar with
 * GetModelPosition from the profile centre and two horizontal side vectors, and take its start
 * from GetLongitudinalRebarBottomPoint. Bars of one side or one layout line are then merged into
 * sets through RebarSketchUtils, unless the settings or NeedCreateBySingleRebars ask for single
 * bars. Several helpers are lazy iterators, so their geometry is computed, and any exception
 * thrown, only when the caller enumerates the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Utils;
using elmeVio.Enums;
using elmeVio.Utils;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.ShapeHolders;
using Reinforcement.Common.Models.TransverseShapes;
using Reinforcement.Common.Models.WorkRebarsPosition;
using Reinforcement.Common.Utils;
using elmeVio.Models;
using elmeVio.Models.ReinforcementAdvancedData;
using elmeVio.Models.RelativeElements;
using elmeVio.Models.ShapeHolders;
using elmeVio.Models.TransverseShapes;
using ModPlusAPI;

namespace elmeVio.Services
{
    /// <summary>
    /// Has no fields, so every call works only from the column passed in, its related elements and
    /// their reinforcement settings.
    /// </summary>
    public static class ReinforcementCalculationService
    {
        /// <summary>
        /// Try get data for create longitudinal reinforcement without joints (for column by floor)
        /// </summary>
        /// <param name="advancedColumn"></param>
        /// <param name="columnRelationType"></param>
        /// <returns></returns>
        public static List<RebarCreationData> GetDataForCreateLongitudinalReinforcementWithoutJoints(AdvancedColumn advancedColumn, ColumnRelationType columnRelationType)
        {
            // Picks how far the bars stop short of the column top, builds straight bars from the
            // bottom point to that level, and lets TryBendLowerPartOfLongitudinalRebars crank
            // their lower part when the lower column calls for it.
            var result = new List<RebarCreationData>();
            var reinforcementData = advancedColumn.ReinforcementData;
            double endsCover;

            // Only the two middle relation types have their own setting; Top and every other
            // relation fall back to the top-joint end cover. For example, an end cover of 50 mm
            // becomes about 0.164 ft.
            if (columnRelationType == ColumnRelationType.MiddleSmallDifference)
                endsCover = reinforcementData.JointsMiddleSmallDifferenceEndsCover.MmToFt();
            else if (columnRelationType == ColumnRelationType.MiddleLargeDifference)
                endsCover = reinforcementData.JointsMiddleLargeDifferenceEndsCover.MmToFt();
            else
                endsCover = reinforcementData.JointsTopEndsCover.MmToFt();

            // The column's own top is the reference here, never the floor above, so the bars end
            // inside this column.
            var columnTopPlane = advancedColumn.Geometry.GetTopPlane();

            // Each bar's top point is its position projected onto the column top plane, then
            // lowered by the end cover. With the top at Z = 10 ft and a 0.164 ft cover, the bar
            // ends at Z = 9.836 ft.
            result.AddRange(TryBendLowerPartOfLongitudinalRebars(
                GetOneLineLongitudinalRebarsCreationData(advancedColumn, xyz => columnTopPlane.ProjectOnto(xyz) - XYZ.BasisZ * endsCover),
                advancedColumn));

            return result;
        }

        /// <summary>
        /// Try get data for create longitudinal reinforcement with straight joints
        /// </summary>
        /// <param name="advancedColumn"></param>
        /// <param name="columnRelationType"></param>
        /// <returns></returns>
        public static List<RebarCreationData> GetDataForCreateLongitudinalReinforcementWithStraightJoints(AdvancedColumn advancedColumn, ColumnRelationType columnRelationType)
        {
            // Follows the same flow as the method without joints, except that bars run past the
            // reference plane by the straight anchoring length so they lap with the bars of the
            // column above.
            var result = new List<RebarCreationData>();
            var reinforcementData = advancedColumn.ReinforcementData;
            double anchoring;

            if (columnRelationType == ColumnRelationType.MiddleSmallDifference)
                anchoring = reinforcementData.JointsMiddleSmallDifferenceStraightAnchoring.MmToFt();
            else if (columnRelationType == ColumnRelationType.MiddleLargeDifference)
                anchoring = reinforcementData.JointsMiddleLargeDifferenceStraightAnchoring.MmToFt();
            else
                anchoring = reinforcementData.JointsTopStraightAnchoring.MmToFt();

            Plane columnTopPlane;
            // Uses the upper floor's top plane when that floor has a top face. The column's own
            // top is used instead when there is no such face, or when this is a top column whose
            // settings say to ignore the floor above.
            if (advancedColumn.Relations.UpperFloor?.TopFace == null || (columnRelationType == ColumnRelationType.Top && reinforcementData.JointsTopStraightIgnoreUpperFloor))
            {
                columnTopPlane = advancedColumn.Geometry.GetTopPlane();
            }
            else
            {
                columnTopPlane = advancedColumn.Relations.UpperFloor.GetTopPlane();
            }

            // Raises the top point above the plane by the anchoring. For example, a floor top at Z
            // = 12 ft and 600 mm of anchoring (about 1.969 ft) end the bar at Z = 13.969 ft.
            result.AddRange(TryBendLowerPartOfLongitudinalRebars(
                GetOneLineLongitudinalRebarsCreationData(advancedColumn, xyz => columnTopPlane.ProjectOnto(xyz) + XYZ.BasisZ * anchoring),
                advancedColumn));

            return result;
        }

        /// <summary>
        /// Try get data for create longitudinal reinforcement with bottle joints
        /// </summary>
        /// <param name="advancedColumn"></param>
        /// <returns></returns>
        public static List<RebarCreationData> GetDataForCreateLongitudinalReinforcementWithBottleJoints(AdvancedColumn advancedColumn)
        {
            // Pairs each work bar of this column with the nearest upper-column bar in plan. If
            // that upper bar is still free, the lower bar is cranked (bottle shape) so its top leg
            // stands beside it. If it is already taken, the lower bar stays straight and stops
            // below the column top. Circular profiles emit each bar alone, while square and
            // rectangular profiles group bars into sets.
            var result = new List<RebarCreationData>();
            var reinforcementData = advancedColumn.ReinforcementData;
            var workingRebarDiameter = reinforcementData.WorkingRebarBarType.ModelDiameterFt;
            var columnInstanceTopPlane = advancedColumn.Geometry.GetTopPlane();
            // Takes the upper floor's top plane when the floor has a top face, otherwise the
            // bottom plane of the upper column. Relations.UpperColumn is read further down in
            // every case, so it must be set.
            var upperFloorTopPlane = advancedColumn.Relations.UpperFloor?.TopFace != null
                ? advancedColumn.Relations.UpperFloor.GetTopPlane()
                : advancedColumn.Relations.UpperColumn.Geometry.GetBottomPlane();
            // Throws with a localized message when there is no upper plane, or when the column top
            // origin lies within 0.001 ft of it. The crank needs a vertical gap between the column
            // top and the upper plane to run through.
            if (upperFloorTopPlane == null || Math.Abs(upperFloorTopPlane.ProjectOnto(columnInstanceTopPlane.Origin).DistanceTo(columnInstanceTopPlane.Origin)) < 0.001)
            {
                throw new ArgumentException(Language.GetItem("err1"));
            }

            // The bigger-side normal and its cross product with Z are the two horizontal axes in
            // which GetModelPosition places bars. The upper column gets its own pair below,
            // because its profile may be turned.
            var columnBiggerSideVector = advancedColumn.Geometry.GetProfileBiggerSideNormalVector();
            var columnSmallerSideVector = columnBiggerSideVector.CrossProduct(XYZ.BasisZ);
            var columnCenterPoint = advancedColumn.Geometry.ProfileCurveLoop.GetCenterPoint();
            var plateJointsInPlateAnchoring = reinforcementData.JointsMiddleSmallDifferenceBottleAnchoring.MmToFt();
            var plateJointsFromPlateTopOffset = reinforcementData.JointsMiddleSmallDifferenceEndsCover.MmToFt();
            // Both columns' bar positions are flattened onto this Z = 0 plane, so distances and
            // directions between lower and upper bars ignore their different elevations.
            var zeroPlane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);

            var upperColumn = advancedColumn.Relations.UpperColumn;
            var upperColumnCenterPoint = upperColumn.Geometry.ProfileCurveLoop.GetCenterPoint();
            var upperColumnWorkingRebarDiameter = upperColumn.ReinforcementData.WorkingRebarBarType.ModelDiameterFt;
            var upperColumnBiggerSideVector = upperColumn.Geometry.GetProfileBiggerSideNormalVector();
            var upperColumnSmallerSideVector = upperColumnBiggerSideVector.CrossProduct(XYZ.BasisZ);
            // When the lower section is larger, cranks run straight toward the matched upper bar;
            // otherwise the bend direction setting decides.
            var hasLargeDifference = advancedColumn.Geometry.CrossSectionArea > upperColumn.Geometry.CrossSectionArea;

            // Creates one holder per upper bar. Its IsProcessed flag is set once a lower bar has
            // been cranked to it, so each upper bar receives at most one bottle bar, and later
            // lower bars that find it nearest stay straight.
            var upperShapeHolders = upperColumn.ReinforcementData.WorkRebarsPosition.RebarsData.Select(r =>
                new WorkRebarBottleShapeHolder(zeroPlane.ProjectOnto(r.GetModelPosition(upperColumnCenterPoint, upperColumnBiggerSideVector, upperColumnSmallerSideVector)))).ToList();

            if (advancedColumn.Geometry.ProfileType == ColumnProfileType.Circle)
            {
                foreach (var workRebarData in reinforcementData.WorkRebarsPosition.RebarsData)
                {
                    var workRebarInZeroPlanePosition = zeroPlane.ProjectOnto(workRebarData
                        .GetModelPosition(columnCenterPoint, columnBiggerSideVector, columnSmallerSideVector));
                    var glpt = GetLongitudinalRebarBottomPoint(advancedColumn, workRebarInZeroPlanePosition);
                    // Finds the nearest upper bar by flat distance, whether or not it is already
                    // matched.
                    var upperColumnNearestRebarData = GetNearestRebarData(upperShapeHolders, workRebarInZeroPlanePosition);

                    // The nearest upper bar already has a partner, so this bar is straight and
                    // ends plateJointsFromPlateTopOffset below the column top.
                    if (upperColumnNearestRebarData.IsProcessed)
                    {
                        var plpt = columnInstanceTopPlane.ProjectOnto(workRebarInZeroPlanePosition) - XYZ.BasisZ * plateJointsFromPlateTopOffset;
                        var pl = Line.CreateBound(glpt, plpt);
                        result.Add(new RebarCreationData(new List<Line> { pl }, columnBiggerSideVector, 1, advancedColumn.Column));
                    }
                    else
                    {
                        // Horizontal unit direction from the matched upper bar toward the upper
                        // column centre.
                        var dir = (zeroPlane.ProjectOnto(upperColumnCenterPoint) - upperColumnNearestRebarData.ZeroPlanePosition).Normalize();
                        var sppt = columnInstanceTopPlane.ProjectOnto(workRebarInZeroPlanePosition);

                        // Places the top leg beside the upper bar, shifted toward the upper centre
                        // by the sum of both radii so the two bars touch. With 20 mm and 16 mm
                        // bars the shift is 18 mm. The point lies on the upper reference plane.
                        var tlpt = upperFloorTopPlane.ProjectOnto(
                            upperColumnNearestRebarData.ZeroPlanePosition + dir * ((workingRebarDiameter / 2) + (upperColumnWorkingRebarDiameter / 2)));
                        var eipt = tlpt + XYZ.BasisZ * plateJointsInPlateAnchoring;

                        // Builds three legs: vertical from the bottom up to the column top,
                        // inclined to the point beside the upper bar, then vertical again for the
                        // anchoring length. The layout direction is horizontal and perpendicular
                        // to the crank.
                        var pl1 = Line.CreateBound(glpt, sppt);
                        var pl2 = Line.CreateBound(sppt, tlpt);
                        var pl3 = Line.CreateBound(tlpt, eipt);

                        result.Add(new RebarCreationData(new List<Line> { pl1, pl2, pl3 }, dir.CrossProduct(XYZ.BasisZ), 1, advancedColumn.Column)
                        {
                            ExtData = "IsBottleShape"
                        });

                        // Marks the upper bar as taken. The order of RebarsData therefore decides
                        // which lower bar gets cranked when two lower bars share the same nearest
                        // upper bar.
                        upperColumnNearestRebarData.IsProcessed = true;
                    }
                }
            }
            else if (advancedColumn.Geometry.ProfileType == ColumnProfileType.Square || advancedColumn.Geometry.ProfileType == ColumnProfileType.Rectangle)
            {
                // Centre planes along each side axis, shifted 0.001 ft against their normals.
                // Projecting a bar that lies exactly on a centre line onto them still yields a
                // non-zero vector to normalize, pointing along the negative normal. Moving toward
                // longPlane shifts a bar along the smaller-side vector; moving toward transPlane
                // shifts it along the bigger-side normal.
                var longPlane = Plane.CreateByNormalAndOrigin(columnSmallerSideVector, columnCenterPoint - columnSmallerSideVector * 0.001);
                var transPlane = Plane.CreateByNormalAndOrigin(columnBiggerSideVector, columnCenterPoint - columnBiggerSideVector * 0.001);
                var straightBarLines = new List<Line>();
                // Cranked bars are keyed by an unbound line through the first bar's bottom point
                // along its layout direction. Later bars with a parallel layout whose bottom point
                // lies on that line join the same list and become one set.
                var groupedShapesDictionary = new Dictionary<Line, List<BaseShapeHolder>>();

                foreach (var workRebarData in reinforcementData.WorkRebarsPosition.RebarsData)
                {
                    var workRebarInZeroPlanePosition = zeroPlane.ProjectOnto(workRebarData
                        .GetModelPosition(columnCenterPoint, columnBiggerSideVector, columnSmallerSideVector));
                    var glpt = GetLongitudinalRebarBottomPoint(advancedColumn, workRebarInZeroPlanePosition);
                    var upperColumnNearestRebarData = GetNearestRebarData(upperShapeHolders, workRebarInZeroPlanePosition);
                    if (upperColumnNearestRebarData.IsProcessed)
                    {
                        var plpt = columnInstanceTopPlane.ProjectOnto(workRebarInZeroPlanePosition) - XYZ.BasisZ * plateJointsFromPlateTopOffset;
                        var pl = Line.CreateBound(glpt, plpt);
                        straightBarLines.Add(pl);
                    }
                    else
                    {
                        XYZ lastResult;
                        if (hasLargeDifference)
                        {
                            // Large difference: the crank points straight from this bar toward its
                            // matched upper bar in plan.
                            lastResult = (upperColumnNearestRebarData.ZeroPlanePosition - workRebarInZeroPlanePosition).Normalize();
                        }
                        else
                        {
                            // Small difference: the setting picks a horizontal direction toward
                            // one of the shifted centre planes. The chosen direction is always a
                            // unit vector from the bar toward a plane or a diagonal point.
                            switch (reinforcementData.JointsMiddleSmallDifferenceBottleBendDirectionType)
                            {
                                case BottleBendDirectionType.TypeA:
                                    lastResult = (longPlane.ProjectOnto(workRebarInZeroPlanePosition) - workRebarInZeroPlanePosition).Normalize();
                                    break;

                                case BottleBendDirectionType.TypeB:
                                    lastResult = (transPlane.ProjectOnto(workRebarInZeroPlanePosition) - workRebarInZeroPlanePosition).Normalize();
                                    break;

                                // TypeC sends corner bars diagonally through
                                // GetResultForTypeCRebars. Other bars go toward transPlane when
                                // their relative position name contains Top or Bottom, and toward
                                // longPlane otherwise. The test is a substring match on the enum's
                                // text.
                                case BottleBendDirectionType.TypeC:
                                    if (workRebarData.IsCornerRebar)
                                    {
                                        lastResult = GetResultForTypeCRebars(workRebarInZeroPlanePosition, ref longPlane, ref transPlane);
                                    }
                                    else
                                    {
                                        var relativeWorkRebarPositionStringValue = workRebarData.Number.RelativePosition.ToString();
                                        if (relativeWorkRebarPositionStringValue.Contains("Top") || relativeWorkRebarPositionStringValue.Contains("Bottom"))
                                        {
                                            lastResult = (transPlane.ProjectOnto(workRebarInZeroPlanePosition) - workRebarInZeroPlanePosition).Normalize();
                                        }
                                        else
                                        {
                                            lastResult = (longPlane.ProjectOnto(workRebarInZeroPlanePosition) - workRebarInZeroPlanePosition).Normalize();
                                        }
                                    }

                                    break;

                                // TypeD sends corner bars diagonally and every other bar toward
                                // transPlane.
                                case BottleBendDirectionType.TypeD:
                                    lastResult = workRebarData.IsCornerRebar ? GetResultForTypeCRebars(workRebarInZeroPlanePosition, ref longPlane, ref transPlane)
                                        : (transPlane.ProjectOnto(workRebarInZeroPlanePosition) - workRebarInZeroPlanePosition).Normalize();

                                    break;

                                // TypeE tests the name for Left or Right instead, with the plane
                                // choice reversed compared with TypeC, and treats corner bars like
                                // the rest.
                                case BottleBendDirectionType.TypeE:
                                    var relativePositionString = workRebarData.Number.RelativePosition.ToString();
                                    if (relativePositionString.Contains("Left") || relativePositionString.Contains("Right"))
                                        lastResult = (transPlane.ProjectOnto(workRebarInZeroPlanePosition) - workRebarInZeroPlanePosition).Normalize();
                                    else
                                        lastResult = (longPlane.ProjectOnto(workRebarInZeroPlanePosition) - workRebarInZeroPlanePosition).Normalize();
                                    break;

                                // TypeF sends corner bars toward longPlane and the other bars the
                                // same way as TypeC does.
                                case BottleBendDirectionType.TypeF:

                                    if (workRebarData.IsCornerRebar)
                                        lastResult = (longPlane.ProjectOnto(workRebarInZeroPlanePosition) - workRebarInZeroPlanePosition).Normalize();
                                    else
                                    {
                                        var rebarPositionString = workRebarData.Number.RelativePosition.ToString();
                                        if (rebarPositionString.Contains("Top") || rebarPositionString.Contains("Bottom"))
                                            lastResult = (transPlane.ProjectOnto(workRebarInZeroPlanePosition) - workRebarInZeroPlanePosition).Normalize();
                                        else
                                            lastResult = (longPlane.ProjectOnto(workRebarInZeroPlanePosition) - workRebarInZeroPlanePosition).Normalize();
                                    }

                                    break;

                                default:
                                    // Any other enum value is rejected.
                                    throw new ArgumentOutOfRangeException();
                            }
                        }

                        var sppt = columnInstanceTopPlane.ProjectOnto(workRebarInZeroPlanePosition);
                        // Places the top leg as in the circular case, but offset along the chosen
                        // direction instead of toward the upper centre.
                        var fpt = upperFloorTopPlane.ProjectOnto(
                            upperColumnNearestRebarData.ZeroPlanePosition + lastResult * (workingRebarDiameter / 2 + upperColumnWorkingRebarDiameter / 2));
                        var lpt = fpt + XYZ.BasisZ * plateJointsInPlateAnchoring;

                        var pl1 = Line.CreateBound(glpt, sppt);
                        var pl2 = Line.CreateBound(sppt, fpt);
                        var pl3 = Line.CreateBound(fpt, lpt);

                        // The layout direction is the crank's plan direction turned 90° about Z,
                        // so bars cranked the same way share a parallel layout.
                        var layoutDirection = (zeroPlane.ProjectOnto(fpt) - zeroPlane.ProjectOnto(sppt)).Normalize().CrossProduct(XYZ.BasisZ);

                        // Reuses a group whose key line is parallel and passes within 0.0001 ft of
                        // this bar's bottom point.
                        var group = groupedShapesDictionary
                            .FirstOrDefault(p => p.Key.Direction.IsParallelTo(layoutDirection) && p.Key.Project(glpt).XYZPoint.DistanceTo(glpt) <= 0.0001).Value;

                        if (@group == null)
                        {
                            @group = new List<BaseShapeHolder>();
                            // The key line is unbound, so the offset origin only fixes a point on
                            // it.
                            groupedShapesDictionary.Add(Line.CreateUnbound(glpt - layoutDirection * 1000, layoutDirection), @group);
                        }

                        @group.Add(new ShapeHolder(new List<Curve> { pl1, pl2, pl3 }, glpt));

                        upperColumnNearestRebarData.IsProcessed = true;
                    }
                }

                // Each cranked group becomes sets through RebarSketchUtils, with the bottle tag
                // applied by the callback, or single bars when combining is off.
                foreach (var pair in groupedShapesDictionary)
                {
                    if (reinforcementData.WorkingRebarCombineToSets)
                    {
                        result.AddRange(
                            RebarSketchUtils.CreateReinforcementDataFromShapeLists(pair.Value, pair.Key.Direction, advancedColumn.Column,
                                data => data.ExtData = "IsBottleShape"));
                    }
                    else
                    {
                        result.AddRange(
                            pair.Value.Select(shapeHolder => new RebarCreationData(shapeHolder.Shape, pair.Key.Direction, 1, advancedColumn.Element)
                            {
                                ExtData = "IsBottleShape"
                            }));
                    }
                }

                // Straight bars are laid out from the first to the last bottom point, or along the
                // bigger-side normal when there is only one bar.
                if (straightBarLines.Any())
                {
                    var direction = columnBiggerSideVector;
                    var fpt = straightBarLines.First().GetEndPoint(0);
                    if (straightBarLines.Count > 1)
                    {
                        var lpt = straightBarLines.Last().GetEndPoint(0);
                        direction = (lpt - fpt).Normalize();
                    }

                    if (reinforcementData.WorkingRebarCombineToSets)
                    {
                        result.AddRange(
                            RebarSketchUtils.CreateReinforcementDataFromParallelLines(straightBarLines, direction, advancedColumn.Column,
                                NeedCreateBySingleRebars(advancedColumn, false)));
                    }
                    else
                    {
                        result.AddRange(straightBarLines.Select(line => new RebarCreationData(new List<Line> { line }, direction, 1, advancedColumn.Element)));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a diagonal plan direction for a corner bar. It projects the bar onto longPlane,
        /// walks from there toward transPlane by the bar's distance from longPlane, and aims at the
        /// result. Ignoring the 0.001 ft shifts: a bar at (0.5, 0.3) from the centre, with
        /// longPlane moving along the second axis, projects to (0.5, 0), moves 0.3 to (0.2, 0), and
        /// gives direction (-0.707, -0.707). The ref parameters are only read.
        /// </summary>
        private static XYZ GetResultForTypeCRebars(XYZ workRebarInZeroPlanePosition, ref Plane longPlane, ref Plane transPlane)
        {
            var pnt = longPlane.ProjectOnto(workRebarInZeroPlanePosition);
            var dir = (transPlane.ProjectOnto(pnt) - pnt).Normalize();
            pnt = pnt + (pnt.DistanceTo(workRebarInZeroPlanePosition) * dir);
            return (pnt - workRebarInZeroPlanePosition).Normalize();
        }

        /// <summary>
        /// Try get data for create longitudinal reinforcement in floor thickness with bend (for column by floor).
        /// </summary>
        /// <param name="advancedColumn"></param>
        /// <param name="columnRelationType"></param> 
        /// <returns></returns>
        public static List<RebarCreationData> GetDataForCreateLongitudinalReinforcementWithBendInPlateJoints(AdvancedColumn advancedColumn, ColumnRelationType columnRelationType)
        {
            // Bends each bar into an upturned L inside the floor above: vertical from the bottom
            // point to an elbow at a set depth in the floor, then a horizontal leg. It first looks
            // for a bend direction that stays in the floor and clears other bars. It then moves
            // crossing bars onto two levels and finally groups the bars into sets.
            var rd = advancedColumn.ReinforcementData;
            var upperFloor = advancedColumn.Relations.UpperFloor;
            var noFloorAction = rd.JointsTopNoFloorAction;

            // if these conditions then others methods
            if (noFloorAction == BendInFloorTopJointsNoFloorAction.IgnoreJoints && upperFloor == null)
                return GetDataForCreateLongitudinalReinforcementWithoutJoints(advancedColumn, columnRelationType);
            // With no upper floor and any other no-floor action, the bend is still built, using
            // the floor thickness from the settings and the X and Y axes as floor directions.
            if (noFloorAction == BendInFloorTopJointsNoFloorAction.CreateStraightJoints && upperFloor == null)
                return GetDataForCreateLongitudinalReinforcementWithStraightJoints(advancedColumn, columnRelationType);

            var result = new List<RebarCreationData>();
            var columnBiggerSideVector = advancedColumn.Geometry.GetProfileBiggerSideNormalVector();
            var columnSmallerSideVector = columnBiggerSideVector.CrossProduct(XYZ.BasisZ);

            var columnCenterPoint = advancedColumn.Geometry.ProfileCurveLoop.GetCenterPoint();
            var cover = rd.WorkingRebarCover.MmToFt();
            var diameter = rd.WorkingRebarBarType.ModelDiameterFt;
            var anchoring = rd.JointsTopBendInFloorAnchoring.MmToFt();
            var floorThickness = upperFloor != null ? upperFloor.Thickness.MmToFt() : rd.JointsTopFloorThickness.MmToFt();
            // Height of a related upper beam, added to the floor thickness; zero when there is
            // none.
            var floorBeam = advancedColumn.Relations.UpperBeam?.Item2 ?? 0;
            // topOffset is always a distance below the floor top, either set directly or derived
            // from the bottom offset. For example, a 200 mm floor with a 50 mm bottom offset gives
            // a topOffset of 150 mm. bottomOffset is the mirrored height above the floor bottom.
            var topOffset = rd.JointsBindToFloorTop
                ? rd.JointsTopBendInFloorTopOffset.MmToFt()
                : floorThickness - rd.JointsTopBendInFloorBottomOffset.MmToFt();
            var bottomOffset = rd.JointsBindToFloorBottom
                ? rd.JointsTopBendInFloorBottomOffset.MmToFt()
                : floorThickness - rd.JointsTopBendInFloorTopOffset.MmToFt();
            // When both offsets are bound, a bar with no clear direction at either level is
            // skipped instead of being forced.
            var bindToFloorSides = rd.JointsBindToFloorTop && rd.JointsBindToFloorBottom;
            // Floor directions that are not parallel to a column side are replaced by the side
            // vectors, so horizontal legs always run along the profile sides.
            var longitudinalDirection = upperFloor == null ? XYZ.BasisX : upperFloor.LongitudinalDirection;
            if (!longitudinalDirection.IsParallelTo(columnBiggerSideVector) &&
                !longitudinalDirection.IsParallelTo(columnSmallerSideVector))
                longitudinalDirection = columnBiggerSideVector;
            var transverseDirection = upperFloor == null ? XYZ.BasisY : upperFloor.TransverseDirection;
            if (!transverseDirection.IsParallelTo(columnBiggerSideVector) &&
                !transverseDirection.IsParallelTo(columnSmallerSideVector))
                transverseDirection = columnSmallerSideVector;

            // For example, 30 mm cover, a 20 mm bar and 300 mm anchoring give a 340 mm horizontal
            // leg before conversion to feet.
            var horizontalLength = cover + diameter / 2 + anchoring;
            var shapeHolders = new List<UpLShapedHolder>();
            // floorTopPlane is actually the column's top plane, where the floor starts; every
            // elbow level is measured from it.
            var floorTopPlane = advancedColumn.Geometry.GetTopPlane();
            var floorTopPoints = new List<XYZ>();
            foreach (var workRebarData in rd.WorkRebarsPosition.RebarsData)
            {
                var modelPoint = workRebarData.GetModelPosition(columnCenterPoint, columnBiggerSideVector, columnSmallerSideVector);
                // Upper elbow candidate: column top + floor thickness + beam height − topOffset.
                // For example, a 0.656 ft floor, no beam and a 0.164 ft topOffset put the elbow
                // 0.492 ft above the column top.
                floorTopPoints.Add(floorTopPlane.ProjectOnto(modelPoint) + XYZ.BasisZ * (floorThickness + floorBeam - topOffset));
            }

            // Candidate bend directions, tried in this order.
            var directions = new[] { longitudinalDirection, longitudinalDirection.Negate(), transverseDirection, transverseDirection.Negate() };
            for (var i = 0; i < floorTopPoints.Count; i++)
            {
                var fpt = floorTopPoints[i];

                // test bend direction 
                Line longHelpLine = null;
                var firstTest = true;
                // A direction is accepted when a test line of length max(profile size, leg length)
                // passes through no other bar's elbow and the leg itself does not leave the floor
                // solid.
                for (var t = 0; t < directions.Length; t++)
                {
                    var longDir = directions[t];
                    longHelpLine = Line.CreateBound(fpt, fpt + longDir * horizontalLength);
                    // Profile size is the diameter for a circle, otherwise the longer rectangle
                    // side.
                    var sqH = advancedColumn.Geometry.ProfileType == ColumnProfileType.Circle
                        ? advancedColumn.Geometry.CircleProfileRadius * 2
                        : Math.Max(advancedColumn.Geometry.RectangularProfileFirstLength, advancedColumn.Geometry.RectangularProfileSecondLength);
                    var longHelpLineSq = Line.CreateBound(fpt, fpt + longDir * Math.Max(sqH, horizontalLength));
                    var needTest = true;
                    for (int j = 0; j < floorTopPoints.Count; j++)
                    {
                        // test for other bend direction 
                        if (i == j) continue;
                        if (GeomUtils.IsPointBelongs(longHelpLineSq, floorTopPoints[j], false))
                        {
                            needTest = false;
                            break;
                        }
                    }

                    if (needTest)
                    {
                        // Only checked when no other bar is in the way. A null floor never counts
                        // as beyond its edge.
                        if (IsBeyondFloorEdge(upperFloor, longHelpLine))
                            needTest = false;
                    }

                    if (needTest)
                    {
                        // if check ok
                        break;
                    }

                    // if last iteration by directions, need else direction for bend
                    if (t == directions.Length - 1)
                    {
                        // If all four directions fail at the upper level, t is reset to -1 so the
                        // loop restarts at 0 with the elbow moved down to bottomOffset above the
                        // column top. If they fail there too, the line is cleared.
                        if (firstTest)
                        {
                            firstTest = false;
                            t = -1;
                            fpt = floorTopPlane.ProjectOnto(fpt) + XYZ.BasisZ * bottomOffset;
                        }
                        else
                            longHelpLine = null;
                    }
                }

                // No clear direction at either level and both offsets bound: this bar gets no
                // rebar.
                if (longHelpLine == null && bindToFloorSides)
                    continue;
                if (longHelpLine == null && !bindToFloorSides)
                {
                    // Otherwise the elbow returns to the upper level and takes the first direction
                    // whose leg stays in the floor, ignoring other bars. If none does, the last
                    // candidate, the negated transverse direction, remains.
                    fpt = floorTopPoints[i];
                    // second test for bind to floor sides
                    for (var t = 0; t < directions.Length; t++)
                    {
                        var longDir = directions[t];
                        longHelpLine = Line.CreateBound(fpt, fpt + longDir * horizontalLength);
                        if (!IsBeyondFloorEdge(upperFloor, longHelpLine))
                            break;
                    }
                }

                if (longHelpLine == null)
                    continue;
                var direction = longHelpLine.Direction;
                // The bottom point comes from the column base or from above the coupler at the
                // lower column; fpt may sit at either elbow level.
                var glpt = GetLongitudinalRebarBottomPoint(advancedColumn, fpt);
                shapeHolders.Add(new UpLShapedHolder(glpt, fpt, direction, horizontalLength));
            }

            // check shape holders intersects and change bend direction
            foreach (var initHolder in shapeHolders)
            {
                // For every crossing pair, the holder with the higher elbow moves to the lower
                // level and the other to the upper level. With equal heights the outer loop's
                // holder goes up. Both orders of each pair are visited.
                foreach (var anotherHolder in shapeHolders)
                {
                    if (initHolder == anotherHolder) continue;
                    if (initHolder.Intersect(anotherHolder))
                    {
                        // change direction of bend of active rebar
                        if (initHolder.ElbowPoint.Z > anotherHolder.ElbowPoint.Z)
                        {
                            initHolder.SetElbowByFloorBottom(floorTopPlane, bottomOffset);
                            anotherHolder.SetElbowByFloorTop(floorTopPlane, floorThickness, floorBeam, topOffset);
                        }
                        else
                        {
                            anotherHolder.SetElbowByFloorBottom(floorTopPlane, bottomOffset);
                            initHolder.SetElbowByFloorTop(floorTopPlane, floorThickness, floorBeam, topOffset);
                        }
                    }
                }
            }

            // group by direction and layout direction
            var grouped = new List<List<UpLShapedHolder>>();
            // Groups holders that share a GroupingKey and whose SamePoint lies on the first
            // holder's perpendicular help line. Consumed entries are set to null in shapeHolders,
            // so each holder lands in exactly one group.
            for (var i = 0; i < shapeHolders.Count; i++)
            {
                if (shapeHolders[i] == null) continue;
                var initShapeHolder = shapeHolders[i];
                shapeHolders[i] = null;
                var list = new List<UpLShapedHolder> { initShapeHolder };
                for (var j = 0; j < shapeHolders.Count; j++)
                {
                    if (i == j || shapeHolders[j] == null) continue;
                    var shapeHolder = shapeHolders[j];
                    if (initShapeHolder.GroupingKey == shapeHolder.GroupingKey &&
                        GeomUtils.IsPointBelongs(initShapeHolder.HelpPerpendicularLine, shapeHolder.SamePoint, false))
                    {
                        list.Add(shapeHolder);
                        shapeHolders[j] = null;
                    }
                }

                grouped.Add(list);
            }

            foreach (var holders in grouped)
            {
                // Holders whose Shape is null are dropped before any rebar is built.
                var lholders = holders.ToList();
                for (var i = lholders.Count - 1; i >= 0; i--)
                {
                    if (lholders[i].Shape == null) lholders.RemoveAt(i);
                }

                if (!lholders.Any()) continue;
                // A lone bar or a circular column is laid out perpendicular to the holder's
                // EndsVector. Otherwise bars are sorted by distance from one end of the furthest
                // pair and laid out from the first to the last.
                var dir = lholders.First().EndsVector.CrossProduct(XYZ.BasisZ);
                if (advancedColumn.Geometry.ProfileType != ColumnProfileType.Circle && lholders.Count > 1)
                {
                    var sortPt = holders.Select(h => h.SamePoint).ToList().GetFurthestPoints().Item1;
                    lholders.Sort((h1, h2) => h1.SamePoint.DistanceTo(sortPt).CompareTo(h2.SamePoint.DistanceTo(sortPt)));
                    dir = (lholders.Last().SamePoint - lholders.First().SamePoint).Normalize();
                }

                // Uses single bars when combining is off or when NeedCreateBySingleRebars(false)
                // holds, which covers circular profiles and couplers at either end.
                if (!rd.WorkingRebarCombineToSets || NeedCreateBySingleRebars(advancedColumn, false))
                {
                    foreach (var item in lholders)
                    {
                        result.Add(new RebarCreationData(item.Shape, dir, 1, advancedColumn.Column));
                    }
                }
                else
                {
                    result.AddRange(RebarSketchUtils.CreateReinforcementDataFromShapeLists(lholders.Select(h => (BaseShapeHolder)h).ToList(), dir, advancedColumn.Column));
                }
            }

            return result;
        }

        /// <summary>
        /// Try get data for create longitudinal additional rebars when difference 
        /// </summary>
        public static List<RebarCreationData> GetDataForCreateLongitudinalAdditionalJointsRebars(AdvancedColumn advancedColumn)
        {
            // Builds extra straight bars for a large section change, one beside every work bar of
            // the upper column. Each runs from anchoring below this column's top to
            // overlyingAnchoring above the upper floor top, or above this column's top when the
            // floor has no top face. Relations.UpperColumn must be set.
            var result = new List<RebarCreationData>();
            var reinforcementData = advancedColumn.ReinforcementData;
            var diameter = reinforcementData.JointsMiddleLargeDifferenceAdditionalRebarBarType.ModelDiameterFt;
            var anchoring = reinforcementData.JointsMiddleLargeDifferenceAdditionalAnchoring.MmToFt();
            var overlyingAnchoring = reinforcementData.JointsMiddleLargeDifferenceAdditionalOverlyingAnchoring.MmToFt();
            var columnInstanceTopPlane = advancedColumn.Geometry.GetTopPlane();
            var upperFloorTopPlane = advancedColumn.Relations.UpperFloor?.TopFace != null
                ? advancedColumn.Relations.UpperFloor.GetTopPlane()
                : columnInstanceTopPlane;
            var upperColumn = advancedColumn.Relations.UpperColumn;
            var upperColumnBiggerSideVector = upperColumn.Geometry.GetProfileBiggerSideNormalVector();
            var upperColumnSmallerSideVector = upperColumnBiggerSideVector.CrossProduct(XYZ.BasisZ);
            var upperColumnCenterPoint = upperColumn.Geometry.ProfileCurveLoop.GetCenterPoint();

            if (advancedColumn.Geometry.ProfileType == ColumnProfileType.Circle)
            {
                foreach (var workRebarData in upperColumn.ReinforcementData.WorkRebarsPosition.RebarsData)
                {
                    var rebarModelPoint = workRebarData.GetModelPosition(upperColumnCenterPoint, upperColumnBiggerSideVector, upperColumnSmallerSideVector);
                    var vectorToCenter = (upperColumnCenterPoint - rebarModelPoint).Normalize();
                    // Shifts the bar toward the upper column centre by the sum of both radii, so
                    // it touches the upper work bar on its inner side. workRebarData.Diameter is
                    // in millimetres and is converted here. For example, 16 mm and 20 mm bars give
                    // an 18 mm shift.
                    rebarModelPoint += vectorToCenter * ((diameter / 2) + (workRebarData.Diameter.MmToFt() / 2));

                    // For example, a column top at Z = 10 ft, 1.5 ft anchoring, a floor top at Z =
                    // 10.7 ft and 1.5 ft overlying anchoring give a bar from Z = 8.5 ft to Z =
                    // 12.2 ft.
                    var bottomPoint = columnInstanceTopPlane.ProjectOnto(rebarModelPoint) - XYZ.BasisZ * anchoring;
                    var topPoint = upperFloorTopPlane.ProjectOnto(rebarModelPoint) + XYZ.BasisZ * overlyingAnchoring;
                    var line = Line.CreateBound(bottomPoint, topPoint);
                    result.Add(new RebarCreationData(new List<Line> { line }, upperColumnBiggerSideVector, 1, advancedColumn.Column));
                }
            }
            else if (advancedColumn.Geometry.ProfileType == ColumnProfileType.Square ||
                     advancedColumn.Geometry.ProfileType == ColumnProfileType.Rectangle)
            {
                // Uses the upper column's bars split by side; empty side groups are skipped.
                var additionalRebarsBySide = GroupWorkRebarsBySide(upperColumn.ReinforcementData.WorkRebarsPosition.RebarsData,
                    upperColumnBiggerSideVector, upperColumnSmallerSideVector);
                foreach (var tuple in additionalRebarsBySide.Where(l => l.WorkRebars.Any()))
                {
                    var lines = new List<Line>();
                    // All positions in the side group, used to steer corner bars.
                    var rebarsModelPositions = tuple.WorkRebars.Select(r => r.GetModelPosition(upperColumnCenterPoint, upperColumnBiggerSideVector, upperColumnSmallerSideVector)).ToList();
                    foreach (var workRebarData in tuple.WorkRebars)
                    {
                        var rebarModelPoint = workRebarData.GetModelPosition(upperColumnCenterPoint, upperColumnBiggerSideVector, upperColumnSmallerSideVector);
                        XYZ vectorToCenter;
                        if (workRebarData.IsCornerRebar)
                        {
                            // A corner bar is shifted toward the position in its side group that
                            // lies furthest from it.
                            vectorToCenter = (GeomUtils.GetFurthestPoint(rebarsModelPositions, rebarModelPoint) - rebarModelPoint).Normalize();
                        }
                        else
                        {
                            // Other bars are shifted perpendicular to their side, with the sign
                            // flipped when needed so the shift points toward the upper centre.
                            vectorToCenter = tuple.SideVector.CrossProduct(XYZ.BasisZ);
                            if (vectorToCenter.DotProduct((upperColumnCenterPoint - rebarModelPoint).Normalize()) < 0)
                                vectorToCenter = vectorToCenter.Negate();
                        }

                        rebarModelPoint += vectorToCenter * ((diameter / 2) + (workRebarData.Diameter.MmToFt() / 2));

                        var bottomPoint = columnInstanceTopPlane.ProjectOnto(rebarModelPoint) - XYZ.BasisZ * anchoring;
                        var topPoint = upperFloorTopPlane.ProjectOnto(rebarModelPoint) + XYZ.BasisZ * overlyingAnchoring;
                        var line = Line.CreateBound(bottomPoint, topPoint);
                        // Corner bars become single bars laid out along the side vector; the
                        // remaining bars of the side are combined below.
                        if (workRebarData.IsCornerRebar)
                        {
                            result.Add(new RebarCreationData(new List<Line> { line }, tuple.SideVector, 1, advancedColumn.Column));
                        }
                        else
                        {
                            lines.Add(line);
                        }
                    }

                    if (lines.Any())
                    {
                        var direction = tuple.SideVector;
                        var fpt = lines.First().GetEndPoint(0);
                        if (lines.Count > 1)
                        {
                            var lpt = lines.Last().GetEndPoint(0);
                            direction = (lpt - fpt).Normalize();
                        }

                        // Sets built here are never forced to single bars, because the last
                        // argument is false.
                        if (reinforcementData.WorkingRebarCombineToSets)
                        {
                            result.AddRange(
                                RebarSketchUtils.CreateReinforcementDataFromParallelLines(lines, direction, advancedColumn.Column, false));
                        }
                        else
                        {
                            result.AddRange(lines.Select(line => new RebarCreationData(new List<Line> { line }, direction, 1, advancedColumn.Element)));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Get data for create joints rebars in lower floor (plate) by joints type
        /// </summary>
        /// <param name="advancedColumn"></param>
        /// <param name="rebarBarType"></param>
        /// <returns></returns>
        public static List<RebarCreationData> CalculateDataForLowerFloorJoints(AdvancedColumn advancedColumn, RebarBarType rebarBarType)
        {
            // Dispatches on PlateJointsType. A, B, E and F give L-shaped starters; C and D give
            // U-shaped ones, but only for square and rectangular profiles; G gives straight bars.
            // Any other type, or C/D on a circle, returns an empty list. The bar type is passed
            // only to the L-shaped path.
            var result = new List<RebarCreationData>();
            var rd = advancedColumn.ReinforcementData;
            var jointsType = rd.PlateJointsType;

            if (jointsType == PlateJointsType.TypeA || jointsType == PlateJointsType.TypeB ||
                jointsType == PlateJointsType.TypeE || jointsType == PlateJointsType.TypeF)
            {
                result.AddRange(GetLShapedLowerFloorJointsCreationData(advancedColumn, rebarBarType));
            }
            else if (jointsType == PlateJointsType.TypeC || jointsType == PlateJointsType.TypeD)
            {
                if (advancedColumn.Geometry.ProfileType == ColumnProfileType.Square ||
                    advancedColumn.Geometry.ProfileType == ColumnProfileType.Rectangle)
                {
                    result.AddRange(GetUShapedLowerFloorJointsCreationData(advancedColumn));
                }
            }
            else if (jointsType == PlateJointsType.TypeG)
            {
                result.AddRange(GetStraightLowerFloorJointsCreationData(advancedColumn));
            }

            return result;
        }

        /// <summary>
        /// Get points for layout of transverse reinforcement by column height
        /// </summary>
        /// <param name="advancedColumn"></param>
        /// <returns></returns>
        public static List<XYZ> GetTransverseLayoutPoints(AdvancedColumn advancedColumn)
        {
            // Works out the indents, thickened zone lengths and steps in feet, then lets
            // DivideByHeightWithThickening report each stirrup elevation, which becomes a point on
            // the profile's centre axis.
            var points = new List<XYZ>();
            var rd = advancedColumn.ReinforcementData;
            var mainStep = rd.TransverseLayoutMainStep.MmToFt();
            var columnHeight = advancedColumn.Geometry.Height.MmToFt();
            var bottomPlane = advancedColumn.Geometry.GetBottomPlane();
            var bottomCenterPoint = bottomPlane.ProjectOnto(advancedColumn.Geometry.ProfileCurveLoop.GetCenterPoint());
            // NaN marks a zone length that no rule below has set. It stays NaN when thickening is
            // off or when no rule applies.
            var bottomZoneLength = double.NaN;
            var topZoneLength = double.NaN;

            if (rd.TransverseLayoutBottomZoneThickening)
            {
                var isDefined = false;
                var lowerColumn = advancedColumn.Relations.LowerColumn;
                // When set by joints, the bottom zone length copies the lower column's joint
                // anchoring, chosen by that column's relation type and joint kind. Other
                // combinations leave it undefined.
                if (rd.TransverseLayoutBottomZoneThickeningSetByJoints)
                {
                    if (lowerColumn != null)
                    {
                        var relationType = lowerColumn.GetColumnRelationType();
                        var lowerRd = lowerColumn.ReinforcementData;
                        if (relationType == ColumnRelationType.MiddleSmallDifference)
                        {
                            if (lowerRd.JointsMiddleSmallDifference == WorkRebarsJointsMiddleSmallDifference.Straight)
                            {
                                bottomZoneLength = lowerRd.JointsMiddleSmallDifferenceStraightAnchoring.MmToFt();
                                isDefined = true;
                            }
                            else if (lowerRd.JointsMiddleSmallDifference == WorkRebarsJointsMiddleSmallDifference.Bottle)
                            {
                                bottomZoneLength = lowerRd.JointsMiddleSmallDifferenceBottleAnchoring.MmToFt();
                                isDefined = true;
                            }
                        }
                        else if (relationType == ColumnRelationType.MiddleLargeDifference)
                        {
                            if (lowerRd.JointsMiddleLargeDifference == WorkRebarsJointsMiddleLargeDifference.Straight)
                            {
                                bottomZoneLength = lowerRd.JointsMiddleLargeDifferenceStraightAnchoring.MmToFt();
                                isDefined = true;
                            }
                            else if (lowerRd.JointsMiddleLargeDifference == WorkRebarsJointsMiddleLargeDifference.AdditionalRods)
                            {
                                bottomZoneLength = lowerRd.JointsMiddleLargeDifferenceAdditionalAnchoring.MmToFt();
                                isDefined = true;
                            }
                        }
                    }

                    // With no lower column but plate joints enabled, the zone matches the longer
                    // plate anchoring. The comparison uses the millimetre values before
                    // conversion; for example, 500 and 700 mm give 700 mm.
                    if (!isDefined && lowerColumn == null && rd.NeedPlateJoints)
                    {
                        var plateAnchoring = rd.PlateJointsFirstAnchoring;
                        if (rd.IsEnabledPlateJointsSecondAnchoring && rd.PlateJointsSecondAnchoring > plateAnchoring)
                            plateAnchoring = rd.PlateJointsSecondAnchoring;
                        bottomZoneLength = plateAnchoring.MmToFt();
                        isDefined = true;
                    }
                }

                // Fallback when joints did not set the length: a fixed millimetre value, or a
                // fraction of the column height. For example, a 3000 mm height and a fraction of
                // 1/4 give 750 mm, expressed in feet. If neither option is on, the length stays
                // NaN.
                if (!isDefined)
                {
                    if (rd.TransverseLayoutBottomZoneThickeningSetInMm)
                    {
                        bottomZoneLength = rd.TransverseLayoutBottomZoneThickeningMm.MmToFt();
                    }
                    else if (rd.TransverseLayoutBottomZoneThickeningSetInFraction)
                    {
                        bottomZoneLength = columnHeight * rd.TransverseLayoutBottomZoneThickeningFractionNumerator /
                                           rd.TransverseLayoutBottomZoneThickeningFractionDenominator;
                    }
                }
            }

            // Top zone length comes from millimetres or a fraction of the height; there is no
            // joint-based option for the top.
            if (rd.TransverseLayoutTopZoneThickening)
            {
                if (rd.TransverseLayoutTopZoneThickeningSetInMm)
                {
                    topZoneLength = rd.TransverseLayoutTopZoneThickeningMm.MmToFt();
                }
                else if (rd.TransverseLayoutTopZoneThickeningSetInFraction)
                {
                    topZoneLength = columnHeight * rd.TransverseLayoutTopZoneThickeningFractionNumerator /
                                    rd.TransverseLayoutTopZoneThickeningFractionDenominator;
                }
            }

            var topThickeningStep = rd.TransverseLayoutThickeningStep.MmToFt();
            var bottomThickeningStep = rd.TransverseLayoutBottomThickeningStep.MmToFt();
            // Each end's indent is the explicit value when enabled, else that end's thickening
            // step when the end is thickened, else the main step. For example, with no explicit
            // indent and bottom thickening at 100 mm, the bottom indent is 100 mm.
            var bottomIndent = rd.TransverseLayoutConsiderIndentFromColumnBottom
                ? rd.TransverseLayoutIndentFromColumnBottom.MmToFt()
                : rd.TransverseLayoutBottomZoneThickening ? bottomThickeningStep : mainStep;
            var topIndent = rd.TransverseLayoutConsiderIndentFromColumnTop
                ? rd.TransverseLayoutIndentFromColumnTop.MmToFt()
                : rd.TransverseLayoutTopZoneThickening ? topThickeningStep : mainStep;

            // The callback adds points in whatever order DivideByHeightWithThickening produces
            // elevations; the sort below sets the final order.
            RebarSketchUtils.DivideByHeightWithThickening(
                bottomCenterPoint.Z,
                columnHeight,
                bottomIndent,
                topIndent,
                rd.TransverseLayoutConsiderIndentFromColumnTop,
                mainStep,
                rd.TransverseLayoutBottomZoneThickening,
                bottomZoneLength,
                bottomThickeningStep,
                rd.TransverseLayoutTopZoneThickening,
                topZoneLength,
                topThickeningStep,
                z => points.Add(new XYZ(bottomCenterPoint.X, bottomCenterPoint.Y, z)));

            // Points are ordered by their distance from the bottom centre point.
            points.Sort((p1, p2) => p1.DistanceTo(bottomCenterPoint).CompareTo(p2.DistanceTo(bottomCenterPoint)));
            return points;
        }

        /// <summary>
        /// Group work rebars by column sides
        /// </summary>
        /// <param name="rebarsData">Work rebars data</param>
        /// <param name="biggerSideVector">Bigger side vector</param>
        /// <param name="smallerSideVector">Smaller side vector</param>
        /// <returns>Work rebars groups by sides</returns>
        private static List<WorkRebarBySideGroup> GroupWorkRebarsBySide(
            IEnumerable<WorkRebarData> rebarsData,
            XYZ biggerSideVector,
            XYZ smallerSideVector)
        {
            // Splits bars into profile sides by their offset from the centre, grouping by exact Y
            // offset. A Y value shared by exactly two bars is treated as a pair on the two smaller
            // sides: X < 0 goes to the first list, the rest to the second. Any other count forms a
            // bigger-side row ordered by X. For example, a four-bar column has two bars at each Y,
            // so all four fall into the smaller-side lists, two each, ordered by Y.
            var result = new List<WorkRebarBySideGroup>();
            var workRebarsSmallerVector1 = new List<WorkRebarData>();
            var workRebarsSmallerVector2 = new List<WorkRebarData>();
            foreach (var group in rebarsData.GroupBy(r => r.FromColumnCenterOffset.Y))
            {
                if (group.Count() == 2)
                {
                    foreach (var w in group)
                    {
                        if (w.FromColumnCenterOffset.X < 0)
                            workRebarsSmallerVector1.Add(w);
                        else
                            workRebarsSmallerVector2.Add(w);
                    }
                }
                else
                {
                    result.Add(new WorkRebarBySideGroup(biggerSideVector, true, group.OrderBy(w => w.FromColumnCenterOffset.X)));
                }
            }

            // Both smaller-side groups are always added, even when empty; callers filter out
            // groups without bars.
            result.Add(new WorkRebarBySideGroup(smallerSideVector, false, workRebarsSmallerVector1.OrderBy(w => w.FromColumnCenterOffset.Y)));
            result.Add(new WorkRebarBySideGroup(smallerSideVector, false, workRebarsSmallerVector2.OrderBy(w => w.FromColumnCenterOffset.Y)));
            return result;
        }

        /// <summary>
        /// Get from one line rebars where elbow type LowerPart
        /// </summary>
        /// <param name="rebarsData">Rebars data'</param>
        /// <param name="advancedColumn">Advanced column</param>
        /// <returns>Edited rebars data</returns>
        private static IEnumerable<RebarCreationData> TryBendLowerPartOfLongitudinalRebars(IEnumerable<RebarCreationData> rebarsData, AdvancedColumn advancedColumn)
        {
            // Applies only when the setting is on, the lower column is an AdvancedColumn whose
            // cross-section area differs by less than 0.1, and that column uses straight joints;
            // otherwise the input passes through unchanged. In that case each bar starts offset by
            // one lower-bar diameter, rises past the lower anchoring plus an offset, then slopes
            // back to its own axis over the bend length.
            if (advancedColumn.ReinforcementData.JointsMiddleSmallDifferenceBendLowerPartOfWorkRebars
                && advancedColumn.Relations.LowerColumn is AdvancedColumn lowerColumn
                && Math.Abs(lowerColumn.Geometry.CrossSectionArea - advancedColumn.Geometry.CrossSectionArea) < 0.1
                && lowerColumn.ReinforcementData.JointsMiddleSmallDifference == WorkRebarsJointsMiddleSmallDifference.Straight)
            {
                var lowerColumnStraightAnchoring = advancedColumn.Relations.LowerColumn.ReinforcementData.JointsMiddleSmallDifferenceStraightAnchoring.MmToFt();
                var lowerColumnDiameter = lowerColumn.ReinforcementData.WorkingRebarBarType.ModelDiameterFt;
                foreach (var data in rebarsData)
                {
                    // Only data whose first sketch curve is a Line are rewritten; the rest are not
                    // yielded at all on this path.
                    var line = data.Sketch?.FirstOrDefault() as Line;
                    if (line == null)
                        continue;
                    var layoutDirection = data.LayoutDirection;
                    var newSketch = new List<Curve>();
                    var bPt = line.GetEndPoint(0);
                    // For a circle, the start moves toward the column location point by one
                    // lower-bar diameter, and the layout becomes perpendicular to that radial
                    // direction.
                    if (advancedColumn.Geometry.ProfileType == ColumnProfileType.Circle)
                    {
                        var lPt = new XYZ(advancedColumn.Geometry.LocationPoint.Point.X, advancedColumn.Geometry.LocationPoint.Point.Y, bPt.Z);
                        bPt = bPt + ((lPt - bPt).Normalize() * lowerColumnDiameter);
                        layoutDirection = (lPt - bPt).Normalize().CrossProduct(XYZ.BasisZ);
                    }
                    else
                    {
                        // For rectangles, the start moves one lower-bar diameter toward a centre
                        // plane. It goes toward the longitudinal plane when the layout runs along
                        // the transverse plane's normal, and toward the transverse plane
                        // otherwise.
                        if (advancedColumn.Geometry.TransverseCenterPlane.Normal.IsParallelTo(data.LayoutDirection))
                            bPt = bPt + ((advancedColumn.Geometry.LongitudinalCenterPlane.ProjectOnto(bPt) - bPt).Normalize() * lowerColumnDiameter);
                        else
                            bPt = bPt + ((advancedColumn.Geometry.TransverseCenterPlane.ProjectOnto(bPt) - bPt).Normalize() * lowerColumnDiameter);
                    }

                    // The first elbow lies anchoring + offset above the moved start. The second
                    // lies anchoring + offset + bend length above the original start, on the
                    // original axis, because the original length is subtracted from the top point.
                    // For example, 500 mm anchoring, a 50 mm offset and a 100 mm bend put the
                    // elbows 550 mm and 650 mm up.
                    var firstElbowPoint = bPt + (XYZ.BasisZ * (lowerColumnStraightAnchoring + advancedColumn.ReinforcementData.JointsMiddleSmallDifferenceBendLowerPartOfWorkRebarsOffset.MmToFt()));
                    var secondElbowPoint = line.GetEndPoint(1) - (XYZ.BasisZ
                                                                  * (line.Length - lowerColumnStraightAnchoring - advancedColumn.ReinforcementData.JointsMiddleSmallDifferenceBendLowerPartOfWorkRebarsOffset.MmToFt()
                                                                     - advancedColumn.ReinforcementData.JointsMiddleSmallDifferenceBendLowerPartOfWorkRebarsLength.MmToFt()));

                    newSketch.Add(Line.CreateBound(bPt, firstElbowPoint));
                    newSketch.Add(Line.CreateBound(firstElbowPoint, secondElbowPoint));
                    newSketch.Add(Line.CreateBound(secondElbowPoint, line.GetEndPoint(1)));

                    // Each result is a single bar tagged as a bottle shape and hosted like the
                    // input. GetOneLineLongitudinalRebarsCreationData passes
                    // NeedCreateBySingleRebars(…, true), which is true under this same condition.
                    var newData = new RebarCreationData(newSketch, layoutDirection, 1, data.HostElement)
                    {
                        ExtData = "IsBottleShape"
                    };

                    yield return newData;
                }
            }
            else
            {
                foreach (var data in rebarsData)
                {
                    yield return data;
                }
            }
        }

        /// <summary>
        /// Get line rebars
        /// </summary>
        private static IEnumerable<RebarCreationData> GetOneLineLongitudinalRebarsCreationData(
            AdvancedColumn advancedColumn,
            Func<XYZ, XYZ> getLineTopPointFunction)
        {
            // Lazily yields one straight bar per work bar, from GetLongitudinalRebarBottomPoint up
            // to the point returned by the callback. Circular profiles yield single bars laid out
            // along the bigger-side normal; rectangular profiles handle each non-empty side group
            // together.
            var rd = advancedColumn.ReinforcementData;

            var columnBiggerSideVector = advancedColumn.Geometry.GetProfileBiggerSideNormalVector();
            var columnSmallerSideVector = columnBiggerSideVector.CrossProduct(XYZ.BasisZ);
            var columnCenterPoint = advancedColumn.Geometry.ProfileCurveLoop.GetCenterPoint();
            if (advancedColumn.Geometry.ProfileType == ColumnProfileType.Circle)
            {
                foreach (var workRebarData in rd.WorkRebarsPosition.RebarsData)
                {
                    var pt = workRebarData.GetModelPosition(columnCenterPoint, columnBiggerSideVector, columnSmallerSideVector);
                    var bPt = GetLongitudinalRebarBottomPoint(advancedColumn, pt);
                    var tPt = getLineTopPointFunction.Invoke(pt);
                    var line = Line.CreateBound(bPt, tPt);

                    yield return new RebarCreationData(new List<Line> { line }, columnBiggerSideVector, 1, advancedColumn.Column);
                }
            }
            else if (advancedColumn.Geometry.ProfileType == ColumnProfileType.Square || advancedColumn.Geometry.ProfileType == ColumnProfileType.Rectangle)
            {
                var rebarsDataBySide = GroupWorkRebarsBySide(rd.WorkRebarsPosition.RebarsData, columnBiggerSideVector, columnSmallerSideVector);
                foreach (var tuple in rebarsDataBySide.Where(l => l.WorkRebars.Any()))
                {
                    var lines = new List<Line>();
                    foreach (var workRebarData in tuple.WorkRebars)
                    {
                        var pt = workRebarData.GetModelPosition(columnCenterPoint, columnBiggerSideVector, columnSmallerSideVector);
                        var bPt = GetLongitudinalRebarBottomPoint(advancedColumn, pt);
                        var tPt = getLineTopPointFunction.Invoke(pt);
                        var line = Line.CreateBound(bPt, tPt);
                        lines.Add(line);
                    }

                    // The layout runs from the first to the last bottom point in the group's
                    // order, or along the side vector for a lone bar.
                    var direction = tuple.SideVector;
                    var fpt = lines.First().GetEndPoint(0);
                    if (lines.Count > 1)
                    {
                        var lpt = lines.Last().GetEndPoint(0);
                        direction = (lpt - fpt).Normalize();
                    }

                    if (rd.WorkingRebarCombineToSets)
                    {
                        foreach (var reinforcementDataFromHelpVerticalLine in RebarSketchUtils.CreateReinforcementDataFromParallelLines(lines, direction,
                            advancedColumn.Column, NeedCreateBySingleRebars(advancedColumn, true)))
                        {
                            yield return reinforcementDataFromHelpVerticalLine;
                        }
                    }
                    else
                    {
                        foreach (var line in lines)
                        {
                            yield return new RebarCreationData(new List<Line> { line }, direction, 1, advancedColumn.Element);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Create list of reinforcement data from sketch data by picked properties
        /// </summary>
        /// <param name="advancedColumn"></param>
        /// <param name="points"></param>
        /// <param name="transverseShape"></param>
        /// <returns></returns>
        public static List<RebarCreationData> GetDataForCreateTransverseReinforcement(AdvancedColumn advancedColumn, List<XYZ> points, TransverseShape transverseShape)
        {
            // Converts the shape's drawing into model curves once per layout point and hands all
            // copies to RebarSketchUtils with a vertical layout direction, so identical stirrups
            // can be combined.
            var biggerSideVector = advancedColumn.Geometry.GetProfileBiggerSideNormalVector();
            var smallerSideVector = biggerSideVector.CrossProduct(XYZ.BasisZ);
            // The image name and hook type pick the named rebar shape whose curves are drawn.
            var rebarNamedShape = transverseShape.Definition.ImageName.ToNamedShape(transverseShape.HookType);
            var drawingItems = transverseShape.DrawingData.GetCurvesForRevit(rebarNamedShape);
            var shapes = new List<BaseShapeHolder>();
            shapes.AddRange(points.Select(p =>
                new ShapeHolder(ConvertToRevitCurves(drawingItems, p, biggerSideVector, smallerSideVector).ToList(), p)));
            return RebarSketchUtils.CreateReinforcementDataFromShapeLists(shapes, XYZ.BasisZ, advancedColumn.Column);
        }

        /// <summary>
        /// Get bool result for test shapes intersect
        /// </summary>
        /// <param name="firstShape"></param>
        /// <param name="secondShape"></param>
        /// <param name="advancedColumn"></param>
        /// <returns></returns>
        public static bool IsIntersectShapeGeometry(
            TransverseShape firstShape,
            TransverseShape secondShape,
            AdvancedColumn advancedColumn)
        {
            // Places both shapes' preview curves at the column's bottom centre in the same axes,
            // and returns true on the first pair of intersecting curves.
            var bottomPlane = advancedColumn.Geometry.GetBottomPlane();
            var columnCenterPointByBottomPlane = bottomPlane.ProjectOnto(advancedColumn.Geometry.ProfileCurveLoop.GetCenterPoint());
            var biggerSideVector = advancedColumn.Geometry.GetProfileBiggerSideNormalVector();
            var smallerSideVector = biggerSideVector.CrossProduct(XYZ.BasisZ);
            var revitCurves1 = ConvertToRevitCurves(firstShape.DrawingData.PreviewCurves, columnCenterPointByBottomPlane, biggerSideVector, smallerSideVector);
            // Materialized because it is walked once for every curve of the first shape; the first
            // sequence is enumerated only once.
            var revitCurves2 = ConvertToRevitCurves(secondShape.DrawingData.PreviewCurves, columnCenterPointByBottomPlane, biggerSideVector, smallerSideVector)
                .ToList();
            foreach (var rc1 in revitCurves1)
            {
                foreach (var rc2 in revitCurves2)
                {
                    if (rc1.IsIntersectCurve(rc2))
                        return true;
                }
            }

            return false;
        }

        public static Curve ConvertToRevitCurve(this ShapeDrawingItem shapeDrawingItem, XYZ ptByColumnCenter, XYZ biggerSideVector, XYZ smallerSideVector)
        {
            // A Line uses Points[0] and Points[1]. An Arc uses Points[0] and Points[2] as its ends
            // and Points[1] as a point on the arc. Other curve types give null.
            if (shapeDrawingItem.Type == ShapeDrawingCurveType.Line)
            {
                return GeometryUtils.TryCreateLine(ConvertToModel(shapeDrawingItem.Points[0], ptByColumnCenter, biggerSideVector, smallerSideVector),
                    ConvertToModel(shapeDrawingItem.Points[1], ptByColumnCenter, biggerSideVector, smallerSideVector));
            }

            if (shapeDrawingItem.Type == ShapeDrawingCurveType.Arc)
            {
                return Arc.Create(
                    ConvertToModel(shapeDrawingItem.Points[0], ptByColumnCenter, biggerSideVector, smallerSideVector),
                    ConvertToModel(shapeDrawingItem.Points[2], ptByColumnCenter, biggerSideVector, smallerSideVector),
                    ConvertToModel(shapeDrawingItem.Points[1], ptByColumnCenter, biggerSideVector, smallerSideVector));
            }

            return null;
        }

        /// <summary>
        /// Lazy, so each enumeration rebuilds the curves.
        /// </summary>
        private static IEnumerable<Curve> ConvertToRevitCurves(IEnumerable<ShapeDrawingItem> drawingItems, XYZ ptByColumnCenter, XYZ biggerSideVector, XYZ smallerSideVector)
        {
            return drawingItems.Select(shapeDrawingItem => ConvertToRevitCurve(shapeDrawingItem, ptByColumnCenter, biggerSideVector, smallerSideVector));
        }

        private static XYZ ConvertToModel(this System.Windows.Point point, XYZ ptByColumnCenter, XYZ biggerSideVector, XYZ smallerSideVector)
        {
            // Drawing X runs along the bigger-side normal and Y along the smaller-side vector,
            // both in millimetres. For example, (100, -50) gives the centre plus 0.328 ft along
            // the first axis and −0.164 ft along the second.
            return ptByColumnCenter + biggerSideVector * point.X.MmToFt() + smallerSideVector * point.Y.MmToFt();
        }

        private static XYZ GetCenterPoint(this CurveLoop curveLoop)
        {
            // The centre is computed from the points of every tessellated curve in the loop, not
            // from the curve ends alone.
            return GeomUtils.GetCenterPoint(curveLoop.SelectMany(c => c.Tessellate()).ToList());
        }

        private static WorkRebarBottleShapeHolder GetNearestRebarData(IEnumerable<WorkRebarBottleShapeHolder> coll, XYZ pt)
        {
            // Linear scan that uses NaN to mean nothing found yet. Ties keep the first holder
            // found because the comparison is strict, and an empty collection gives null.
            WorkRebarBottleShapeHolder result = null;
            var minDistToPt = double.NaN;
            foreach (var rebar in coll)
            {
                var dist = pt.DistanceTo(rebar.ZeroPlanePosition);
                if (double.IsNaN(minDistToPt) || dist < minDistToPt)
                {
                    result = rebar;
                    minDistToPt = dist;
                }
            }

            return result;
        }

        /// <summary>
        /// Get bottom point for current column by column relation 
        /// </summary>
        /// <param name="advancedColumn"></param>
        /// <param name="pt"></param>
        private static XYZ GetLongitudinalRebarBottomPoint(AdvancedColumn advancedColumn, XYZ pt)
        {
            // With a coupler to the lower column, the bar starts above the lower column's
            // reference plane (its upper floor top, else its own top) by the lower straight
            // anchoring plus the coupler gap. Otherwise it starts on this column's bottom plane.
            // For example, a reference at Z = 10 ft, 1.5 ft of anchoring and a 0.05 ft gap give Z
            // = 11.55 ft.
            var couplerToLowerColumn = advancedColumn.GetCouplerTypeToConnectWithLowerColumn();
            if (couplerToLowerColumn != null)
            {
                var lowerColumn = advancedColumn.Relations.LowerColumn;
                var lowerColumnStraightAnchoring = lowerColumn.ReinforcementData.JointsMiddleSmallDifferenceStraightAnchoring.MmToFt();
                var lowerColumnTopPlane = lowerColumn.Relations.UpperFloor?.TopFace != null
                    ? lowerColumn.Relations.UpperFloor.GetTopPlane()
                    : lowerColumn.Geometry.GetTopPlane();
                pt = lowerColumnTopPlane.ProjectOnto(pt);
                pt = pt + (XYZ.BasisZ * (lowerColumnStraightAnchoring + Utils.Utils.GetCouplerGapLength(couplerToLowerColumn)));
                return pt;
            }

            return advancedColumn.Geometry.GetBottomPlane().ProjectOnto(pt);
        }

        private static bool NeedCreateBySingleRebars(AdvancedColumn advancedColumn, bool forBendLowerPartInBottle)
        {
            // Single bars are needed for every circular profile, and for the bend-lower-part case
            // when asked, using the same test as TryBendLowerPartOfLongitudinalRebars. They are
            // also needed when this column has a coupler to its lower column, or when the upper
            // column has one to its own lower column.
            if (advancedColumn.Geometry.ProfileType == ColumnProfileType.Circle)
                return true;
            
            if (forBendLowerPartInBottle 
                && advancedColumn.ReinforcementData.JointsMiddleSmallDifferenceBendLowerPartOfWorkRebars
                && advancedColumn.Relations.LowerColumn is AdvancedColumn lowerColumn
                && Math.Abs(lowerColumn.Geometry.CrossSectionArea - advancedColumn.Geometry.CrossSectionArea) < 0.1
                && lowerColumn.ReinforcementData.JointsMiddleSmallDifference == WorkRebarsJointsMiddleSmallDifference.Straight)
                return true;

            return advancedColumn.GetCouplerTypeToConnectWithLowerColumn() != null
                   || (advancedColumn.Relations.UpperColumn is AdvancedColumn upperColumn
                       && upperColumn.GetCouplerTypeToConnectWithLowerColumn() != null);
        }

        /// <summary>
        /// Flat position of an upper-column bar, plus a flag set once a lower bar has been cranked
        /// to it; used for one-to-one matching in the bottle method.
        /// </summary>
        private class WorkRebarBottleShapeHolder
        {
            public WorkRebarBottleShapeHolder(XYZ zeroPlanePosition)
            {
                ZeroPlanePosition = zeroPlanePosition;
            }

            public XYZ ZeroPlanePosition { get; }

            public bool IsProcessed { get; set; }
        }

        private static IEnumerable<RebarCreationData> GetLShapedLowerFloorJointsCreationData(
            AdvancedColumn advancedColumn,
            RebarBarType rebarBarType)
        {
            // Builds downward L starters in the lower floor or plate. Each starts anchoring above
            // the column bottom, runs down to inPlateLength below it, then turns horizontally by
            // half the bar diameter plus the in-plate anchoring, away from the column centre.
            // Holders are grouped into sets hosted by the floor.
            var rd = advancedColumn.ReinforcementData;
            var columnBiggerSideVector = advancedColumn.Geometry.GetProfileBiggerSideNormalVector();
            var columnSmallerSideVector = columnBiggerSideVector.CrossProduct(XYZ.BasisZ);
            var bottomPlane = advancedColumn.Geometry.GetBottomPlane();
            var columnCenterPoint = advancedColumn.Geometry.ProfileCurveLoop.GetCenterPoint();
            var workingRebarDiameter = advancedColumn.ReinforcementData.WorkingRebarBarType.ModelDiameterFt;
            var diameter = rd.PlateJointsRebarBarType.ModelDiameterFt;
            var fromPlateBottomOffset = rd.PlateJointsFromPlateBottomOffset.MmToFt();
            var jointsType = rd.PlateJointsType;
            var firstAnchoring = rd.PlateJointsFirstAnchoring.MmToFt();
            var secondAnchoring = rd.PlateJointsSecondAnchoring.MmToFt();
            // Types A, C, E and G use one anchoring length for all bars; the others alternate
            // between first and second.
            if (jointsType == PlateJointsType.TypeA || jointsType == PlateJointsType.TypeC ||
                jointsType == PlateJointsType.TypeE || jointsType == PlateJointsType.TypeG)
                secondAnchoring = firstAnchoring;

            var inPlateAnchoring = rd.PlateJointsInPlateAnchoring.MmToFt();

            var lowerFloor = advancedColumn.Relations.GetLowerFloorOrPlate();
            // Vertical depth in the plate; for example, a 300 mm plate with a 50 mm bottom offset
            // gives 250 mm.
            var inPlateLength = lowerFloor.Thickness.MmToFt() - fromPlateBottomOffset;
            var shapeHorizontalLength = (diameter / 2) + inPlateAnchoring;
            // Types E and F use the small bend; every other type reaching here uses the big one.
            var isBigBend = !(jointsType == PlateJointsType.TypeE || jointsType == PlateJointsType.TypeF);
            var shapeHolders = new List<DownLShapedHolder>();
            if (advancedColumn.Geometry.ProfileType == ColumnProfileType.Circle)
            {
                for (var i = 0; i < rd.WorkRebarsPosition.RebarsData.Count; i++)
                {
                    var workRebarData = rd.WorkRebarsPosition.RebarsData[i];
                    var modelPoint = workRebarData.GetModelPosition(columnCenterPoint, columnBiggerSideVector, columnSmallerSideVector);
                    // Circle: Top and Bottom bars move toward the longitudinal centre plane and
                    // all others toward the transverse one, by the sum of both radii, so the
                    // starter touches the work bar.
                    var vectorToCenter = workRebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Top ||
                                         workRebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Bottom
                        ? (advancedColumn.Geometry.LongitudinalCenterPlane.ProjectOnto(modelPoint) - modelPoint).Normalize()
                        : (advancedColumn.Geometry.TransverseCenterPlane.ProjectOnto(modelPoint) - modelPoint).Normalize();
                    var movedPoint = Transform.CreateTranslation(vectorToCenter * (workingRebarDiameter / 2 + diameter / 2)).OfPoint(modelPoint);
                    var endPoint = bottomPlane.ProjectOnto(movedPoint);
                    // Even indices get the second anchoring and odd ones the first, staggering the
                    // laps; for single-anchoring types both values are equal.
                    var anchoring = i % 2 == 0 ? secondAnchoring : firstAnchoring;
                    var sideXyz = endPoint + XYZ.BasisZ * anchoring;
                    var elbowPoint = endPoint - XYZ.BasisZ * inPlateLength;
                    shapeHolders.Add(new DownLShapedHolder(sideXyz, elbowPoint, vectorToCenter.Negate(), shapeHorizontalLength, isBigBend, advancedColumn, rebarBarType, anchoring));
                }
            }
            else
            {
                foreach (var workRebarData in rd.WorkRebarsPosition.RebarsData.Where(r => r.IsCornerRebar))
                {
                    var modelPoint = workRebarData.GetModelPosition(columnCenterPoint, columnBiggerSideVector, columnSmallerSideVector);
                    // Corner starters first move toward the transverse centre plane by the sum of
                    // radii. They then move by half the diameter difference: toward the
                    // longitudinal centre plane when the starter is thicker, away from it when
                    // thinner. For example, a 20 mm starter on a 16 mm bar moves 2 mm inward.
                    var vectorToCenter = (advancedColumn.Geometry.TransverseCenterPlane.ProjectOnto(modelPoint) - modelPoint).Normalize();
                    var movedPoint = Transform.CreateTranslation(vectorToCenter * ((workingRebarDiameter / 2) + (diameter / 2))).OfPoint(modelPoint);
                    movedPoint = bottomPlane.ProjectOnto(movedPoint);
                    if (diameter > workingRebarDiameter)
                    {
                        vectorToCenter = (advancedColumn.Geometry.LongitudinalCenterPlane.ProjectOnto(modelPoint) - modelPoint)
                            .Normalize();
                        movedPoint = Transform.CreateTranslation(vectorToCenter * ((diameter - workingRebarDiameter) / 2)).OfPoint(movedPoint);
                    }
                    else if (diameter < workingRebarDiameter)
                    {
                        vectorToCenter = (advancedColumn.Geometry.LongitudinalCenterPlane.ProjectOnto(modelPoint) - modelPoint).Normalize().Negate();
                        movedPoint = Transform.CreateTranslation(vectorToCenter * ((workingRebarDiameter - diameter) / 2)).OfPoint(movedPoint);
                        vectorToCenter = vectorToCenter.Negate();
                    }

                    var sideXyz = movedPoint + XYZ.BasisZ * firstAnchoring;
                    var elbowPoint = movedPoint - XYZ.BasisZ * inPlateLength;
                    // The horizontal leg points along the negated vectorToCenter. After a diameter
                    // correction that is away from the longitudinal centre plane; with equal
                    // diameters it is still away from the transverse centre plane. Corner starters
                    // always use the first anchoring.
                    shapeHolders.Add(new DownLShapedHolder(sideXyz, elbowPoint, vectorToCenter.Negate(), shapeHorizontalLength, isBigBend, advancedColumn, rebarBarType, firstAnchoring));
                }

                // Non-corner starters are handled per side position, so the anchoring alternation
                // restarts on each side.
                foreach (var group in rd.WorkRebarsPosition.RebarsData.Where(r => !r.IsCornerRebar).GroupBy(r => r.RelativeWorkRebarPosition))
                {
                    var workRebars = group.ToList();
                    for (var i = 0; i < workRebars.Count; i++)
                    {
                        var workRebarData = workRebars[i];
                        var modelPoint = workRebarData.GetModelPosition(columnCenterPoint, columnBiggerSideVector, columnSmallerSideVector);
                        var vectorToCenter = workRebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Top ||
                                             workRebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Bottom
                            ? (advancedColumn.Geometry.LongitudinalCenterPlane.ProjectOnto(modelPoint) - modelPoint).Normalize()
                            : (advancedColumn.Geometry.TransverseCenterPlane.ProjectOnto(modelPoint) - modelPoint).Normalize();
                        var movedPoint = Transform.CreateTranslation(vectorToCenter * ((workingRebarDiameter / 2) + (diameter / 2))).OfPoint(modelPoint);
                        var endPoint = bottomPlane.ProjectOnto(movedPoint);
                        var anchoring = i % 2 == 0 ? secondAnchoring : firstAnchoring;
                        var sideXyz = endPoint + XYZ.BasisZ * anchoring;
                        var elbowPoint = endPoint - XYZ.BasisZ * inPlateLength;
                        shapeHolders.Add(new DownLShapedHolder(sideXyz, elbowPoint, vectorToCenter.Negate(), shapeHorizontalLength, isBigBend, advancedColumn, rebarBarType, anchoring));
                    }
                }
            }

            var grouped = new List<List<BaseShapeHolder>>();
            // Same grouping as in the bend-in-plate method: matching GroupingKey and SamePoint on
            // the first holder's perpendicular help line, with consumed entries set to null.
            for (var i = 0; i < shapeHolders.Count; i++)
            {
                if (shapeHolders[i] == null) continue;
                var initShapeHolder = shapeHolders[i];
                shapeHolders[i] = null;
                var list = new List<BaseShapeHolder> { initShapeHolder };
                for (var j = 0; j < shapeHolders.Count; j++)
                {
                    if (i == j || shapeHolders[j] == null) continue;
                    var shapeHolder = shapeHolders[j];
                    if (initShapeHolder.GroupingKey == shapeHolder.GroupingKey &&
                        GeomUtils.IsPointBelongs(initShapeHolder.HelpPerpendicularLine, shapeHolder.SamePoint, false))
                    {
                        list.Add(shapeHolder);
                        shapeHolders[j] = null;
                    }
                }

                grouped.Add(list);
            }

            foreach (var list in grouped)
            {
                var holders = list.ToList();
                for (var i = holders.Count - 1; i >= 0; i--)
                {
                    if (holders[i].Shape == null) holders.RemoveAt(i);
                }

                if (!holders.Any()) continue;
                // The cast holds because every holder here is a DownLShapedHolder. Multiple
                // holders are sorted from one end of their furthest pair and laid out from the
                // first to the last.
                var layoutDirection = ((DownLShapedHolder)holders.First()).EndsVector.CrossProduct(XYZ.BasisZ);
                if (holders.Count > 1)
                {
                    var sortPt = list.Select(h => h.SamePoint).ToList().GetFurthestPoints().Item1;
                    holders.Sort((h1, h2) => h1.SamePoint.DistanceTo(sortPt).CompareTo(h2.SamePoint.DistanceTo(sortPt)));
                    layoutDirection = (holders.Last().SamePoint - holders.First().SamePoint).Normalize();
                }

                // Starters are hosted by the lower floor or plate, not by the column.
                var reinforcementListFromHelpVerticalLine = RebarSketchUtils.CreateReinforcementDataFromShapeLists(holders, layoutDirection, lowerFloor.Floor);
                foreach (var rebarCreationData in reinforcementListFromHelpVerticalLine)
                {
                    yield return rebarCreationData;
                }
            }
        }

        private static IEnumerable<RebarCreationData> GetUShapedLowerFloorJointsCreationData(AdvancedColumn advancedColumn)
        {
            // Builds U-shaped starters for square and rectangular columns, one per TopLeft, Top or
            // TopRight bar. Each U spans the shorter profile dimension, with two vertical legs
            // joined by a horizontal leg in the plate under the column.
            var rd = advancedColumn.ReinforcementData;
            var columnBiggerSideVector = advancedColumn.Geometry.GetProfileBiggerSideNormalVector();
            var columnSmallerSideVector = columnBiggerSideVector.CrossProduct(XYZ.BasisZ);
            var bottomPlane = advancedColumn.Geometry.GetBottomPlane();
            var columnCenterPoint = advancedColumn.Geometry.ProfileCurveLoop.GetCenterPoint();
            var workingRebarDiameter = advancedColumn.ReinforcementData.WorkingRebarBarType.ModelDiameterFt;
            var diameter = rd.PlateJointsRebarBarType.ModelDiameterFt;
            var fromPlateBottomOffset = rd.PlateJointsFromPlateBottomOffset.MmToFt();
            var jointsType = rd.PlateJointsType;
            var firstAnchoring = rd.PlateJointsFirstAnchoring.MmToFt();
            var secondAnchoring = rd.PlateJointsSecondAnchoring.MmToFt();
            if (jointsType == PlateJointsType.TypeA || jointsType == PlateJointsType.TypeC ||
                jointsType == PlateJointsType.TypeE || jointsType == PlateJointsType.TypeG)
                secondAnchoring = firstAnchoring;

            var lowerFloor = advancedColumn.Relations.GetLowerFloorOrPlate();
            var inPlateLength = lowerFloor.Thickness.MmToFt() - fromPlateBottomOffset;
            var columnProfileHeight = Math.Min(advancedColumn.Geometry.RectangularProfileFirstLength, advancedColumn.Geometry.RectangularProfileSecondLength);
            // Centre-to-centre width of the U: shorter side minus both covers minus one work-bar
            // diameter, corrected by the diameter difference. For example, a 400 mm side, 30 mm
            // cover, 20 mm work bar and 16 mm starter give 400 − 60 − 20 = 320, then + 4 = 324 mm.
            var detailWidthByCenter = columnProfileHeight - (rd.WorkingRebarCover.MmToFt() * 2) - workingRebarDiameter;
            if (diameter > workingRebarDiameter)
                detailWidthByCenter -= diameter - workingRebarDiameter;
            else if (diameter < workingRebarDiameter)
                detailWidthByCenter += workingRebarDiameter - diameter;
            var shapes = new List<BaseShapeHolder>();
            // Requires a TopLeft bar, since First throws InvalidOperationException when there is
            // none. The direction from that bar toward the transverse centre plane is the layout
            // direction for the whole set.
            var topLeftRebar = rd.WorkRebarsPosition.RebarsData.First(r => r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.TopLeft);
            var modelPoint = topLeftRebar.GetModelPosition(columnCenterPoint, columnBiggerSideVector, columnSmallerSideVector);
            var layoutDirection = (advancedColumn.Geometry.TransverseCenterPlane.ProjectOnto(modelPoint) - modelPoint).Normalize();

            foreach (var workRebarData in rd.WorkRebarsPosition.RebarsData.Where(r =>
                r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.TopLeft ||
                r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.TopRight ||
                r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Top))
            {
                modelPoint = workRebarData.GetModelPosition(columnCenterPoint, columnBiggerSideVector, columnSmallerSideVector);
                // Top bars are shifted along the layout direction by the sum of radii, and
                // TopRight the opposite way, so each leg sits beside its work bar on the inner
                // side of the row.
                var movedPoint = workRebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.TopRight
                    ? Transform.CreateTranslation(layoutDirection.Negate() * ((workingRebarDiameter / 2) + (diameter / 2))).OfPoint(modelPoint)
                    : Transform.CreateTranslation(layoutDirection * ((workingRebarDiameter / 2) + (diameter / 2))).OfPoint(modelPoint);
                movedPoint = bottomPlane.ProjectOnto(movedPoint);
                var vectorToCenter = (advancedColumn.Geometry.LongitudinalCenterPlane.ProjectOnto(modelPoint) - modelPoint).Normalize();
                if (diameter > workingRebarDiameter)
                {
                    movedPoint = Transform.CreateTranslation(vectorToCenter * ((diameter - workingRebarDiameter) / 2)).OfPoint(movedPoint);
                }
                else if (diameter < workingRebarDiameter)
                {
                    movedPoint = Transform.CreateTranslation(vectorToCenter.Negate() * ((workingRebarDiameter - diameter) / 2)).OfPoint(movedPoint);
                }

                // movedPoint becomes the middle of the bottom leg, inPlateLength below the column
                // bottom. The first leg rises from half a width back by inPlateLength +
                // firstAnchoring, and the last from half a width forward by inPlateLength +
                // secondAnchoring.
                movedPoint = Transform.CreateTranslation(vectorToCenter * (detailWidthByCenter / 2)).OfPoint(movedPoint);
                movedPoint = movedPoint - (XYZ.BasisZ * inPlateLength);
                var secondXyz = movedPoint - (vectorToCenter * (detailWidthByCenter / 2));
                var firstXyz = secondXyz + (XYZ.BasisZ * (inPlateLength + firstAnchoring));
                var thirdXyz = movedPoint + (vectorToCenter * (detailWidthByCenter / 2));
                var fourthXyz = thirdXyz + (XYZ.BasisZ * (inPlateLength + secondAnchoring));
                shapes.Add(new ShapeHolder(new List<Curve>
                {
                    Line.CreateBound(firstXyz, secondXyz),
                    Line.CreateBound(secondXyz, thirdXyz),
                    Line.CreateBound(thirdXyz, fourthXyz)
                }, movedPoint));
            }

            var reinforcementListFromHelpVerticalLine = RebarSketchUtils.CreateReinforcementDataFromShapeLists(shapes, layoutDirection, lowerFloor.Floor);
            foreach (var rebarCreationData in reinforcementListFromHelpVerticalLine)
            {
                yield return rebarCreationData;
            }
        }

        /// <summary>
        /// Get creation data for one line rebars 
        /// </summary>
        /// <param name="advancedColumn"></param>
        private static IEnumerable<RebarCreationData> GetStraightLowerFloorJointsCreationData(AdvancedColumn advancedColumn)
        {
            // Builds straight starters from inPlateLength below the column bottom to an anchoring
            // above it, positioned like the L-shaped starters, then groups them into sets hosted
            // by the floor. Each line is paired with a layout vector perpendicular to its shift
            // direction.
            var rd = advancedColumn.ReinforcementData;
            var columnBiggerSideVector = advancedColumn.Geometry.GetProfileBiggerSideNormalVector();
            var columnSmallerSideVector = columnBiggerSideVector.CrossProduct(XYZ.BasisZ);
            var bottomPlane = advancedColumn.Geometry.GetBottomPlane();
            var columnCenterPoint = advancedColumn.Geometry.ProfileCurveLoop.GetCenterPoint();
            var workingRebarDiameter = advancedColumn.ReinforcementData.WorkingRebarBarType.ModelDiameterFt;
            var diameter = rd.PlateJointsRebarBarType.ModelDiameterFt;
            var fromPlateBottomOffset = rd.PlateJointsFromPlateBottomOffset.MmToFt();
            var jointsType = rd.PlateJointsType;
            var firstAnchoring = rd.PlateJointsFirstAnchoring.MmToFt();
            var secondAnchoring = rd.PlateJointsSecondAnchoring.MmToFt();
            if (jointsType == PlateJointsType.TypeA || jointsType == PlateJointsType.TypeC ||
                jointsType == PlateJointsType.TypeE || jointsType == PlateJointsType.TypeG)
                secondAnchoring = firstAnchoring;
            var lowerFloor = advancedColumn.Relations.GetLowerFloorOrPlate();
            var inPlateLength = lowerFloor.Thickness.MmToFt() - fromPlateBottomOffset;
            var straightBarLines = new List<Tuple<XYZ, Line>>();
            if (advancedColumn.Geometry.ProfileType == ColumnProfileType.Circle)
            {
                foreach (var workRebarData in rd.WorkRebarsPosition.RebarsData)
                {
                    var modelPoint = workRebarData.GetModelPosition(columnCenterPoint, columnBiggerSideVector, columnSmallerSideVector);
                    var vectorToCenter = workRebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Top ||
                                         workRebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Bottom
                        ? (advancedColumn.Geometry.LongitudinalCenterPlane.ProjectOnto(modelPoint) - modelPoint).Normalize()
                        : (advancedColumn.Geometry.TransverseCenterPlane.ProjectOnto(modelPoint) - modelPoint).Normalize();
                    var movedPoint = Transform.CreateTranslation(vectorToCenter * (workingRebarDiameter / 2 + diameter / 2)).OfPoint(modelPoint);
                    var endPoint = bottomPlane.ProjectOnto(movedPoint);
                    // Circular profiles use the first anchoring for every bar.
                    var topPoint = endPoint + XYZ.BasisZ * firstAnchoring;
                    var bottomPoint = endPoint - XYZ.BasisZ * inPlateLength;
                    straightBarLines.Add(new Tuple<XYZ, Line>(vectorToCenter.CrossProduct(XYZ.BasisZ), GeometryUtils.TryCreateLine(bottomPoint, topPoint)));
                }
            }
            else
            {
                foreach (var workRebarData in rd.WorkRebarsPosition.RebarsData.Where(r => r.IsCornerRebar))
                {
                    var modelPoint = workRebarData.GetModelPosition(columnCenterPoint, columnBiggerSideVector, columnSmallerSideVector);
                    var vectorToCenter = (advancedColumn.Geometry.TransverseCenterPlane.ProjectOnto(modelPoint) - modelPoint).Normalize();
                    var movedPoint = Transform.CreateTranslation(vectorToCenter * ((workingRebarDiameter / 2) + (diameter / 2))).OfPoint(modelPoint);
                    movedPoint = bottomPlane.ProjectOnto(movedPoint);
                    if (diameter > workingRebarDiameter)
                    {
                        vectorToCenter = (advancedColumn.Geometry.LongitudinalCenterPlane.ProjectOnto(modelPoint) - modelPoint)
                            .Normalize();
                        movedPoint = Transform.CreateTranslation(vectorToCenter * ((diameter - workingRebarDiameter) / 2)).OfPoint(movedPoint);
                    }
                    else if (diameter < workingRebarDiameter)
                    {
                        vectorToCenter = (advancedColumn.Geometry.LongitudinalCenterPlane.ProjectOnto(modelPoint) - modelPoint).Normalize().Negate();
                        movedPoint = Transform.CreateTranslation(vectorToCenter * ((workingRebarDiameter - diameter) / 2)).OfPoint(movedPoint);
                    }

                    var topPoint = movedPoint + XYZ.BasisZ * firstAnchoring;
                    var bottomPoint = movedPoint - XYZ.BasisZ * inPlateLength;
                    straightBarLines.Add(new Tuple<XYZ, Line>(vectorToCenter.CrossProduct(XYZ.BasisZ), GeometryUtils.TryCreateLine(bottomPoint, topPoint)));
                }

                foreach (var group in rd.WorkRebarsPosition.RebarsData.Where(r => !r.IsCornerRebar).GroupBy(r => r.RelativeWorkRebarPosition))
                {
                    var workRebars = group.ToList();
                    for (var i = 0; i < workRebars.Count; i++)
                    {
                        var workRebarData = workRebars[i];
                        var modelPoint = workRebarData.GetModelPosition(columnCenterPoint, columnBiggerSideVector, columnSmallerSideVector);
                        var vectorToCenter = workRebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Top ||
                                             workRebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Bottom
                            ? (advancedColumn.Geometry.LongitudinalCenterPlane.ProjectOnto(modelPoint) - modelPoint).Normalize()
                            : (advancedColumn.Geometry.TransverseCenterPlane.ProjectOnto(modelPoint) - modelPoint).Normalize();
                        var movedPoint = Transform.CreateTranslation(vectorToCenter * ((workingRebarDiameter / 2) + (diameter / 2))).OfPoint(modelPoint);
                        var endPoint = bottomPlane.ProjectOnto(movedPoint);
                        // Non-corner bars alternate anchoring within each side position; corner
                        // bars above always use the first anchoring.
                        var anchoring = i % 2 == 0 ? secondAnchoring : firstAnchoring;
                        var topPoint = endPoint + XYZ.BasisZ * anchoring;
                        var bottomPoint = endPoint - XYZ.BasisZ * inPlateLength;
                        straightBarLines.Add(new Tuple<XYZ, Line>(vectorToCenter.CrossProduct(XYZ.BasisZ), GeometryUtils.TryCreateLine(bottomPoint, topPoint)));
                    }
                }
            }

            var grouped = new List<List<Tuple<XYZ, Line>>>();
            for (var i = 0; i < straightBarLines.Count; i++)
            {
                if (straightBarLines[i] == null) continue;
                var initVector = straightBarLines[i].Item1;
                var initBarLine = straightBarLines[i].Item2;
                // Draws a 2000 ft help line through the top end along the layout vector. A bar
                // joins the group only with the same length (within 0.001 ft), a parallel vector
                // and a top end on that line, so bars with staggered anchoring form separate sets.
                var helpLine = Line.CreateBound(initBarLine.GetEndPoint(1) - initVector * 1000, initBarLine.GetEndPoint(1) + initVector * 1000);
                var list = new List<Tuple<XYZ, Line>> { new Tuple<XYZ, Line>(initVector, initBarLine) };
                straightBarLines[i] = null;
                for (var j = 0; j < straightBarLines.Count; j++)
                {
                    if (i == j || straightBarLines[j] == null) continue;
                    var checkedBarLine = straightBarLines[j].Item2;
                    if (Math.Abs(initBarLine.Length - checkedBarLine.Length) < 0.001 && initVector.IsParallelTo(straightBarLines[j].Item1) &&
                        GeomUtils.IsPointBelongs(helpLine, checkedBarLine.GetEndPoint(1), false))
                    {
                        list.Add(new Tuple<XYZ, Line>(initVector, straightBarLines[j].Item2));
                        straightBarLines[j] = null;
                    }
                }

                grouped.Add(list);
            }

            foreach (var list in grouped)
            {
                var barLines = list.ToList();
                if (!barLines.Any()) continue;
                var layoutDirection = barLines.First().Item1;
                if (barLines.Count > 1)
                {
                    // Bars are sorted by the distance of their top ends from the first bar's top
                    // end, and the layout runs from the first to the last after sorting.
                    var sortPt = barLines.First().Item2.GetEndPoint(1);
                    barLines.Sort((h1, h2) => h1.Item2.GetEndPoint(1).DistanceTo(sortPt).CompareTo(h2.Item2.GetEndPoint(1).DistanceTo(sortPt)));
                    layoutDirection = (barLines.Last().Item2.GetEndPoint(1) - barLines.First().Item2.GetEndPoint(1)).Normalize();
                }

                var shapes = barLines.Select(h => (BaseShapeHolder)new ShapeHolder(new List<Curve> { h.Item2 }, h.Item2.GetEndPoint(1)));
                var reinforcementListFromHelpVerticalLine = RebarSketchUtils.CreateReinforcementDataFromShapeLists(shapes.ToList(), layoutDirection, lowerFloor.Floor);
                foreach (var rebarCreationData in reinforcementListFromHelpVerticalLine)
                {
                    yield return rebarCreationData;
                }
            }
        }

        private static bool IsBeyondFloorEdge(RelativeFloor relativeFloor, Curve line)
        {
            // Returns true when any part of the curve lies outside the floor solid, using Revit's
            // solid-curve intersection in outside-segments mode. A null floor, a Revit argument or
            // internal error during the intersection, or any other exception yields false, so such
            // cases count as inside the floor.
            if (relativeFloor == null) return false;
            try
            {
                SolidCurveIntersection curveIntersection = null;
                try
                {
                    curveIntersection = relativeFloor.Solid.IntersectWithCurve(
                    line,
                    new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsOutside });
                }
                catch (Autodesk.Revit.Exceptions.ArgumentException)
                {
                }
                catch (Autodesk.Revit.Exceptions.InternalException)
                {
                }

                return curveIntersection is not null && curveIntersection.SegmentCount > 0;
            }
            catch
            {
                return false;
            }
        }
    }
}
