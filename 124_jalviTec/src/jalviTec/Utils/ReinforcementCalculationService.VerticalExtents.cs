/*
 * Adjusts vertical wall bars at the wall's floor joints. The first helper extends the first
 * vertical line of a shape down past the wall boundary by a floor thickness, then re-trims its
 * bottom against the wall solid and end cover. The second helper adds a bent bar at the top
 * through CreateBendedRebar. The two context structs carry each helper's inputs by ref. A small
 * holder pairs a point with a wall intersection and gives the horizontal direction between them.
 */
namespace jalviTec.Utils
{
    using Autodesk.Revit.DB;
    using Enums;
    using Models;
    using RenbeRia.Utils;
    using Reinforcement.Common.Models.ShapeHolders;

    /// <summary>
    /// A service for calculating wall reinforcement
    /// </summary>
    public static partial class ReinforcementCalculationService
    {
        /// <summary>
        /// Carries the wall and the reinforcement data (for its vertical end cover) into
        /// UpdateVerticalCurvesForBottomExtentToFloor.
        /// </summary>
        private struct VerticalCurvesExtentContext
        {
            public AdvancedWall advancedWall;
            public Models.ReinforcementAdvancedData.WallReinforcementData rd;
        }

        /// <summary>
        /// Carries every argument AddUpperExtensionRebar needs;
        /// curvesPointListsForCreationBendedRebars is the list handed on to CreateBendedRebar.
        /// </summary>
        private struct UpperExtensionRebarContext
        {
            public AdvancedFloor upperFloor;
            public Models.ReinforcementAdvancedData.WallReinforcementData rd;
            public double considerFloorThickness;
            public System.Collections.Generic.List<BaseShapeHolder> curvesPointListsForCreationBendedRebars;
            public Line verticalLine;
            public AdvancedWall advancedWall;
            public double modelRebarDiameter;
        }

        private static void UpdateVerticalCurvesForBottomExtentToFloor(
          BaseShapeHolder curvesWithSortPoint,
          double considerFloorThickness,
          ref VerticalCurvesExtentContext context)
        {
            for (int index = 0; index < curvesWithSortPoint.Shape.Count; ++index)
            {
              // Only lines parallel to the wall's up direction within 1e-09 count; the first such
              // line is handled and the loop then stops.
              if (curvesWithSortPoint.Shape[index] is Line line && RenbeRia.Utils.GeometryUtils.IsParallelTo(line, context.advancedWall.UpDirection, 1e-09))
              {
                Line segment = context.advancedWall.GetFirstInnerIntersectSegment(line, false);
                if (segment != null)
                {
                  // Picks the intersection segment end nearer to the bottom of the bar, so the
                  // extension is measured from the wall boundary closest to the bar start.
                  XYZ xyz = line.GetEndPoint(0).DistanceTo(segment.GetEndPoint(0)) < line.GetEndPoint(0).DistanceTo(segment.GetEndPoint(1)) ? segment.GetEndPoint(0) : segment.GetEndPoint(1);
                    // Moves the start below the wall boundary by the floor thickness; e.g.
                    // boundary at z = 10 ft, thickness 0.5 ft, up = +Z gives a start at z = 9.5
                    // ft.
                    XYZ xyz2 = xyz - context.advancedWall.UpDirection * considerFloorThickness;
                    XYZ endPoint = line.GetEndPoint(1);

                    Line line2 = RenbeRia.Utils.GeometryUtils.TryCreateLine(xyz2, endPoint);

                    if (line2 != null)
                    {
                        // The lowered line is passed to GetBottomPointBySolid with the wall solid
                        // and vertical end cover, and the bar is rebuilt from the returned bottom
                        // point.
                        XYZ bottomPointBySolid = ReinforcementCalculationService.GetBottomPointBySolid(line2, context.advancedWall.Solid, context.rd.VerticalEndCover);
                        line2 = RenbeRia.Utils.GeometryUtils.TryCreateLine(bottomPointBySolid, line2.GetEndPoint(1));
                        if (line2 != null)
                        {
                          // Replaces the shape entry in place and resets SamePoint to the new
                          // start. If either line fails to build, the shape is left unchanged.
                          curvesWithSortPoint.Shape[index] = line2;
                          curvesWithSortPoint.SamePoint = line2.GetEndPoint(0);
                        }
                    }
                }
                // Breaks even when no intersection segment was found, so later parallel lines are
                // never examined.
                break;
              }
            }
        }

        private static void AddUpperExtensionRebar(ref UpperExtensionRebarContext context)
        {
            // With no upper floor and any other no-plate action, nothing is added.
            if (context.upperFloor != null || context.rd.BackgroundVerticalJointsNoPlateAction == BackgroundVerticalJointsNoPlateAction.ConsiderFloorConventionallyExistent)
            {
                AdvancedFloor upperFloor = context.upperFloor;
                  double mmToFt;
                  // A real floor gives its thickness converted from mm to feet; otherwise the
                  // context thickness is passed on unconverted.
                  if (upperFloor == null)
                  {
                    mmToFt = context.considerFloorThickness;
                  }
                  else
                    mmToFt = upperFloor.Thickness.MmToFt();
                  double considerFloorThickness = mmToFt;
                  CreateBendedRebar(context.curvesPointListsForCreationBendedRebars, context.verticalLine, considerFloorThickness, context.advancedWall, context.modelRebarDiameter);
            }
        }

        internal class AdvancedPointForJoints
        {
            public AdvancedPointForJoints(XYZ point, WallsIntersection intersection)
            {
                this.Point = point;
                this.Intersection = intersection;
            }

            /// <summary>Gets the point itself</summary>
            public XYZ Point { get; }

            /// <summary>Gets intersection</summary>
            public WallsIntersection Intersection { get; }

            /// <summary>
            /// Gets the normalized vector to the intersection point
            /// </summary>
            public XYZ GetNormalizedVectorToIntersectionPoint()
            {
                // Projecting both points onto the horizontal plane through the origin drops their
                // height difference, so the returned vector lies in that plane.
                Plane planarFace = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
                var pointProjectedOntoPlane = RenbeRia.Utils.GeometryUtils.ProjectOnto(planarFace, this.Point);
                var intersectionPointProjectedOntoPlane = RenbeRia.Utils.GeometryUtils.ProjectOnto(planarFace, this.Intersection?.IntersectionPoint);
                return (intersectionPointProjectedOntoPlane - pointProjectedOntoPlane).Normalize();
            }
        }
    }
}
