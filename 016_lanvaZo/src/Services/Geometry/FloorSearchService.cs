/*
 * Finds the floor that a vertical ray from one end of a line meets first, going up or down. Only
 * floors with a solid are tested. Each solid is cut by the ray twice, once for the segments
 * outside it and once for those inside. The length of the outside stretch before the floor decides
 * which floor is closest.
 */
namespace lanvaZo.Services.Geometry;

using Autodesk.Revit.DB;
using RenbeRia.Utils;
using System.Collections.Generic;
using System.Linq;
using Wrappers;

public class FloorSearchService : IFloorSearchService
{
    public FloorWrapper? FindClosedFloor(List<FloorWrapper> floors, Line line, bool upDirection)
    {
        double minimalLength = double.MaxValue;
        IOrderedEnumerable<XYZ> orderedPoints = line.Tessellate().OrderBy(i => i.Z);
        // Points are sorted by Z, so an upward search starts from the line's highest point and a
        // downward search starts from its lowest.
        XYZ ptOnLine = upDirection ? orderedPoints.LastOrDefault() : orderedPoints.FirstOrDefault();

        XYZ dirPt = upDirection ? XYZ.BasisZ : -XYZ.BasisZ;

        // The ray begins 100 mm behind the point, so a floor that touches the point is still
        // crossed, and it runs 1e6 feet ahead.
        Line ray = Line.CreateBound(ptOnLine - (dirPt * 100.MmToFt()), ptOnLine + (dirPt * 1.0e+06));

        FloorWrapper? resFloorWrapper = null;
        foreach (FloorWrapper floor in floors.Where(f => f.Solid != null))
        {
            try
            {
                SolidCurveIntersection intersect = floor.Solid.IntersectWithCurve(
                    ray,
                    new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsOutside });
                SolidCurveIntersection floorInt = floor.Solid.IntersectWithCurve(
                    ray,
                    new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside });

                // A floor counts only if the ray passes through it in exactly one inside segment
                // and has at least one outside segment.
                if (intersect.SegmentCount < 1 || floorInt.SegmentCount != 1)
                {
                    continue;
                }

                Curve cur = intersect.GetCurveSegment(0);

                // If the first outside segment starts at the ray start, its length is the gap to
                // the floor and the shortest gap wins. Otherwise the ray starts inside this floor,
                // which is taken with a gap of 0.
                if (cur.GetEndPoint(0).IsAlmostEqualTo(ray.GetEndPoint(0)))
                {
                    if (!(cur.ApproximateLength < minimalLength))
                    {
                        continue;
                    }

                    minimalLength = cur.ApproximateLength;
                    resFloorWrapper = floor;
                }
                else
                {
                    minimalLength = 0;
                    resFloorWrapper = floor;
                }
            }
            catch
            {
                // ignore
            }
        }

        return resFloorWrapper;
    }
}
