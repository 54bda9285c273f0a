/*
 * Wraps a Revit floor, either from the host model or from a linked model, with its solid geometry
 * and its thickness, and answers questions about how a line meets that solid. The constructor sets
 * the floor, the link transform and the solid before reading parameters. The link's total
 * transform is passed to GeomUtils.GetSolid together with the floor. IsAboveLine and
 * GetBottomElevationAboveLine stretch the line by 1000 internal units each way before
 * intersecting. The other two intersection methods use the line exactly as given.
 */
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;
using RenbeRia.Utils;
using Reinforcement.Common.Utils;

namespace jalviTec.Models
{
    public class AdvancedFloor : ObservableObject
    {
        public AdvancedFloor(Floor floor, RevitLinkInstance revitLinkInstance = null)
        {
            Floor = floor;
            // Stays null for a host-model floor, and that null is what GetSolid receives.
            LinkTransform = revitLinkInstance?.GetTotalTransform();
            Solid = GeomUtils.GetSolid(floor, LinkTransform);
            IsFromLink = revitLinkInstance != null;
            GetDataFromParameters();
        }

        public Floor Floor { get; }
        public bool ElementExists => Floor.ElementExists();

        public double Thickness { get; private set; }

        public Solid Solid { get; }
        public bool IsFromLink { get; }
        public Transform LinkTransform { get; }

        /// <summary>
        /// Returns true when any part of the stretched line lies inside the solid, whatever its
        /// height relative to the floor; it returns false when the stretched line cannot be created
        /// or misses the solid.
        /// </summary>
        public bool IsAboveLine(Line line)
        {
            var lineSolidIntersect = RenbeRia.Utils.GeometryUtils.TryCreateLine(
                line.GetEndPoint(0) - (line.Direction * 1000),
                line.GetEndPoint(1) + (line.Direction * 1000));
            if (lineSolidIntersect != null)
            {
                var curveSolidResult = Solid.IntersectWithCurve(
                    lineSolidIntersect,
                    new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside });
                if (curveSolidResult.SegmentCount > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the lowest Z among the inside segments that rise above the line's lower end, or
        /// NaN if there are none. For a vertical line from Z 0 to 3 through a solid spanning Z 10
        /// to 11, the segment 10..11 has its top at 11, which is above 0.01, so the result is 10.
        /// </summary>
        public double GetBottomElevationAboveLine(Line line)
        {
            var lineSolidIntersect = RenbeRia.Utils.GeometryUtils.TryCreateLine(
                line.GetEndPoint(0) - (line.Direction * 1000),
                line.GetEndPoint(1) + (line.Direction * 1000));
            if (lineSolidIntersect == null) return double.NaN;

            var lineBottomZ = System.Math.Min(line.GetEndPoint(0).Z, line.GetEndPoint(1).Z);

            var curveSolidResult = Solid.IntersectWithCurve(
                lineSolidIntersect,
                new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside });

            var result = double.NaN;
            for (int i = 0; i < curveSolidResult.SegmentCount; i++)
            {
                var segment = curveSolidResult.GetCurveSegment(i);
                var z1 = segment.GetEndPoint(0).Z;
                var z2 = segment.GetEndPoint(1).Z;
                // Skips segments lying wholly at or below the line's lowest point, within a 0.01
                // tolerance, so a solid the line starts under or inside does not count as above
                // it.
                if (System.Math.Max(z1, z2) <= lineBottomZ + 0.01) continue;
                var zMin = System.Math.Min(z1, z2);
                if (double.IsNaN(result) || zMin < result)
                    result = zMin;
            }

            return result;
        }

        /// <summary>
        /// Takes only segment 0, in the order the intersection API returns them, and returns null
        /// when the line misses the solid.
        /// </summary>
        public Line GetFirstInnerIntersectSegment(Line line)
        {
            var curveSolidResult = Solid.IntersectWithCurve(
                line,
                new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside });
            if (curveSolidResult.SegmentCount > 0)
                return (Line)curveSolidResult.GetCurveSegment(0);
            return null;
        }

        /// <summary>
        /// This is a lazy iterator, so the intersection runs only when a caller starts enumerating.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Line> GetInnerIntersectSegments(Line line)
        {
            var curveSolidResult = Solid.IntersectWithCurve(
                line,
                new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside });
            for (var i = 0; i < curveSolidResult.SegmentCount; i++)
                yield return (Line)curveSolidResult.GetCurveSegment(i);
        }

        private void GetDataFromParameters()
        {
            var p = Floor.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM);
            // Becomes NaN when the floor has no thickness parameter.
            Thickness = p?.AsDouble().FtToMm() ?? double.NaN;
        }
    }
}
