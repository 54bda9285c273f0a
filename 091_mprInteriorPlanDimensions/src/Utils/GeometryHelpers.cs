/*
 * Extension helpers for Revit geometry used when placing plan dimensions: averaging points,
 * finding a plan view's absolute cut height, merging an element's solids into one, and building
 * long probe lines across wall curves. The intersection tests move the second curve onto the Z of
 * the first curve's midpoint, so curves at different heights are compared in plan. Only lines and
 * arcs can be moved; any other curve type makes those tests return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using mprInteriorPlanDimensions.Models.Wrappers;

namespace mprInteriorPlanDimensions.Utils
{
    public static class GeometryHelpers
    {
        /// <summary>
        /// Each coordinate is the arithmetic mean, e.g. (0,0,0) and (2,4,6) give (1,2,3); an empty
        /// list gives NaN coordinates, because each double sum 0 is divided by a length of 0.
        /// </summary>
        public static XYZ GetCenterPoint(this List<XYZ> points)
        {
            var arrX = points.Select(p => p.X).ToArray();
            var arrY = points.Select(p => p.Y).ToArray();
            var arrZ = points.Select(p => p.Z).ToArray();
            return new XYZ(arrX.Sum() / arrX.Length, arrY.Sum() / arrY.Length, arrZ.Sum() / arrZ.Length);
        }

        /// <summary>
        /// The cut plane offset is relative to the view's level, so adding the level elevation
        /// gives an absolute height, e.g. offset 4 on a level at 10 gives 14.
        /// </summary>
        public static double GetViewPlanCutPlaneElevation(this ViewPlan viewPlan)
        {
            PlanViewRange vr = viewPlan.GetViewRange();
            return vr.GetOffset(PlanViewPlane.CutPlane) + viewPlan.GenLevel.ProjectElevation;
        }

        /// <summary>
        /// Only top-level solids with positive volume are kept, so solids nested inside geometry
        /// instances are skipped; none gives null, one is returned as is, and several are unioned
        /// left to right into one solid.
        /// </summary>
        public static Solid GetSolid(this Element element)
        {
            Options opt = new Options
            {
                IncludeNonVisibleObjects = false,
                DetailLevel = ViewDetailLevel.Fine,
                ComputeReferences = true
            };
            var solids = new List<Solid>();
            GeometryElement geo = element.get_Geometry(opt);
            if (geo != null)
            {
                geo = geo.GetTransformed(Transform.Identity);
                foreach (GeometryObject geoObj in geo)
                    if (geoObj is Solid solid && solid.Volume > 0)
                        solids.Add(solid);
            }

            if (solids.Count == 0)
                return null;

            if (solids.Count == 1)
                return solids[0];

            Solid result = solids[0];
            for (int i = 1; i < solids.Count; i++)
                result = BooleanOperationsUtils.ExecuteBooleanOperation(result, solids[i], BooleanOperationsType.Union);

            return result;
        }

        public static XYZ GetWithZ(this XYZ pt, double z)
        {
            return new XYZ(pt.X, pt.Y, z);
        }

        /// <summary>
        /// The line starts at the curve's midpoint and runs 1000 units along the direction when
        /// leftRight is nonzero, or against it when leftRight is 0.
        /// </summary>
        public static Line GetPerpendicularLine(this Curve curve, Wall wall, int leftRight)
        {
            var direction = wall.Orientation;
            if (curve is Arc arc)
                direction = ((arc.GetEndPoint(0) + arc.GetEndPoint(1)) / 2 - GetCenterPoint(arc)).Normalize();

            return Line.CreateBound(
                GetCenterPoint(curve),
                leftRight == 0
                    ? GetCenterPoint(curve) - direction * 1000
                    : GetCenterPoint(curve) + direction * 1000);
        }

        public static XYZ GetCenterPoint(this Curve curve)
        {
            return curve.Evaluate(0.5, normalized: true);
        }

        public static bool HasWallById(this List<LinearWallWrapper> listOfWalls, ElementId wallId, out LinearWallWrapper advancedWall)
        {
            // The out value is null when no wrapper's wall has the id, which is what makes the
            // result false.
            advancedWall = listOfWalls.FirstOrDefault(w => w.Wall.Id == wallId);

            return advancedWall != null;
        }

        /// <summary>
        /// Есть ли пересечения с кривыми, не учитывая позицию по высоте (Z)
        /// </summary>
        /// <param name="line">Первая кривая</param>
        /// <param name="checkedCurve">Вторая кривая</param>
        public static bool IntersectToByMovingZ(this Line line, Curve checkedCurve)
        {
            // The Z of this line's midpoint is the height the other curve is moved to before
            // testing.
            var z = line.GetCenterPoint().Z;
            checkedCurve = GetCurveWithChangedZ(checkedCurve, z);
            if (checkedCurve == null)
                return false;
            return GeometryUtils.IsIntersectCurve(line, checkedCurve);
        }

        public static bool HasPoint(this Line line, XYZ pt)
        {
            // A point lies on the segment when its distances to both ends add up to the length
            // within 0.001, e.g. for a line from (0,0,0) to (10,0,0) the point (4,0,0) gives 4 + 6
            // = 10, true, while (4,1,0) gives about 10.206, false.
            return Math.Abs(line.GetEndPoint(0).DistanceTo(pt) + line.GetEndPoint(1).DistanceTo(pt) - line.Length) < 0.001;
        }

        /// <summary>
        /// On success, intersectPoint is the first point the intersection reports; otherwise it
        /// stays null.
        /// </summary>
        public static bool IntersectToByMovingZ(this Curve curve, Curve checkedCurve, out XYZ intersectPoint)
        {
            intersectPoint = null;
            var z = curve.GetCenterPoint().Z;
            checkedCurve = GetCurveWithChangedZ(checkedCurve, z);
            if (checkedCurve == null)
                return false;
            if (GeometryUtils.IsIntersectCurve(curve, checkedCurve, out var intersectPoints) && intersectPoints.Any())
            {
                intersectPoint = intersectPoints.First().Point;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps XY and replaces Z; a line whose ends share XY collapses to zero length, which
        /// Line.CreateBound rejects with an exception.
        /// </summary>
        private static Curve GetCurveWithChangedZ(Curve curve, double z)
        {
            if (curve is Line line)
            {
                return Line.CreateBound(
                    new XYZ(line.GetEndPoint(0).X, line.GetEndPoint(0).Y, z),
                    new XYZ(line.GetEndPoint(1).X, line.GetEndPoint(1).Y, z));
            }

            if (curve is Arc arc)
            {
                // The arc is rebuilt through its two moved ends and its moved midpoint as the
                // third point on the arc.
                return Arc.Create(
                    new XYZ(arc.GetEndPoint(0).X, arc.GetEndPoint(0).Y, z),
                    new XYZ(arc.GetEndPoint(1).X, arc.GetEndPoint(1).Y, z),
                    new XYZ(GetCenterPoint(arc).X, GetCenterPoint(arc).Y, z));
            }

            return null;
        }
    }
}
