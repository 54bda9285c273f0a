/*
 * Snaps the end points of straight segments in a curve list onto nearby end points of the other
 * curves. It edits the list in place, so segments whose ends nearly meet end up sharing exact
 * points.
 */
namespace lanvaZo.Extensions
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;

    public static class Extensions
    {
        /// <summary>
        /// Only Line entries are ever replaced; other curve types serve only as snap targets. Every
        /// ordered pair is visited, so a line moved earlier can later pull another line's end.
        /// </summary>
        public static void PutTogetherCurveEnds(this List<Curve> curves, double tolerance)
        {
            for (var curveOuter = 0; curveOuter < curves.Count; curveOuter++)
            {
                // Read once per outer pass; this pass only writes to other indexes, so the value
                // stays current.
                var curveOuterValue = curves[curveOuter];
                for (var curveInner = 0; curveInner < curves.Count; curveInner++)
                {
                    if (curveOuter == curveInner)
                    {
                        continue;
                    }

                    if (curves[curveInner] is not Line line)
                        continue;

                    // Only the first matching end pairing applies. Example with tolerance 0.01:
                    // outer start (0,0,0) and line (0.005,0,0)-(5,0,0) give (0,0,0)-(5,0,0).
                    if (curveOuterValue.GetEndPoint(0).DistanceTo(line.GetEndPoint(0)) <= tolerance)
                    {
                        curves[curveInner] = Line.CreateBound(curveOuterValue.GetEndPoint(0), line.GetEndPoint(1));
                    }
                    else if (curveOuterValue.GetEndPoint(0).DistanceTo(line.GetEndPoint(1)) <= tolerance)
                    {
                        curves[curveInner] = Line.CreateBound(line.GetEndPoint(0), curveOuterValue.GetEndPoint(0));
                    }
                    else if (curveOuterValue.GetEndPoint(1).DistanceTo(line.GetEndPoint(0)) <= tolerance)
                    {
                        curves[curveInner] = Line.CreateBound(curveOuterValue.GetEndPoint(1), line.GetEndPoint(1));
                    }
                    else if (curveOuterValue.GetEndPoint(1).DistanceTo(line.GetEndPoint(1)) <= tolerance)
                    {
                        curves[curveInner] = Line.CreateBound(line.GetEndPoint(0), curveOuterValue.GetEndPoint(1));
                    }
                }
            }
        }
    }
}
