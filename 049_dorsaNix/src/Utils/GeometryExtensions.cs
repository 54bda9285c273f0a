/*
 * Snaps curves in a list together at their ends. For each curve, any other line with an endpoint
 * within the tolerance of one of that curve's ends is rebuilt so that endpoint moves onto that
 * end. The list is changed in place, and only Line entries are rewritten; other curve types serve
 * only as sources.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using dorsaNix.Models;

namespace dorsaNix.Utils
{
    /// <summary>
    /// Extension methods with geometry operations
    /// </summary>
    public static class GeometryExtensions
    {
        /// <summary>
        /// Объединяет по концам строки елемента между собой, если расстояние между концами меньше tolerance
        /// </summary>
        /// <param name="curves">Исходные элементы</param>
        /// <param name="tolerance">Допуск</param>
        public static void PutTogetherCurveEnds(this List<Curve> curves, double tolerance)
        {
            for (var i = 0; i < curves.Count; i++)
            {
                // Read at the start of each outer pass, so a line rewritten in an earlier pass
                // takes part here with its snapped ends.
                var curve = curves[i];
                for (var j = 0; j < curves.Count; j++)
                {
                    if (i == j)
                        continue;

                    // Only lines are rebuilt, because Line.CreateBound makes a straight segment
                    // from the two chosen ends.
                    if (curves[j] is not Line line2)
                        continue;

                    // End pairs are tested in a fixed order, and at most one end of line2 moves
                    // per pair. Example: with tolerance 0.01, if line2 starts 0.005 from the
                    // curve's start, that start is replaced by the curve's start and the far end
                    // is kept.
                    if (curve.GetEndPoint(0).DistanceTo(line2.GetEndPoint(0)) <= tolerance)
                        curves[j] = Line.CreateBound(curve.GetEndPoint(0), line2.GetEndPoint(1));
                    else if (curve.GetEndPoint(0).DistanceTo(line2.GetEndPoint(1)) <= tolerance)
                        curves[j] = Line.CreateBound(line2.GetEndPoint(0), curve.GetEndPoint(0));
                    else if (curve.GetEndPoint(1).DistanceTo(line2.GetEndPoint(0)) <= tolerance)
                        curves[j] = Line.CreateBound(curve.GetEndPoint(1), line2.GetEndPoint(1));
                    else if (curve.GetEndPoint(1).DistanceTo(line2.GetEndPoint(1)) <= tolerance)
                        curves[j] = Line.CreateBound(line2.GetEndPoint(0), curve.GetEndPoint(1));
                }
            }
        }
    }
}
