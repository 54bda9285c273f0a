/*
 * Moves nearby curve endpoints together in place, so that curves in a list meet at exactly shared
 * points. Each curve i acts as a source against every other curve j. Only curves that are Line are
 * rebuilt; arcs and other curves can serve as sources but are never changed. Lines are replaced as
 * the loops run, so a later source sees lines that were already moved.
 */
namespace dorsaNix.Utils
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Расширения для работы с геометрией
    /// </summary>
    public static class GeometryExtensions
    {
        /// <summary>
        /// Наведение состыковки послендей точки и начала кривой
        /// </summary>
        /// <param name="curves">Список кривыз для обработки</param>
        /// <param name="tolerance">Допуск</param>
        public static void PutTogetherCurveEnds(this List<Curve> curves, double tolerance)
        {
            for (var i = 0; i < curves.Count; i++)
            {
                var curve1 = curves[i];
                for (var j = 0; j < curves.Count; j++)
                {
                    if (i == j)
                        continue;
                    var curve2 = curves[j];

                    // Non-line targets are skipped because only a Line can be rebuilt from two
                    // points here.
                    if (curve2 is not Line curveLine2)
                        continue;

                    // Of the four checks, only the first that matches applies for each pair, and
                    // curve1's start is checked before its end. Example: curve1 runs from (0,0) to
                    // (1,0), the line runs from (1.0005,0) to (2,0), and the tolerance is 0.001.
                    // The first two checks fail. The third finds a distance of 0.0005, so the line
                    // becomes (1,0) to (2,0).
                    if (curve1.GetEndPoint(0).DistanceTo(curveLine2.GetEndPoint(0)) <= tolerance)
                    {
                        // The line's far end is kept, so only the endpoint near curve1 moves and
                        // the line's direction is preserved.
                        curves[j] = Line.CreateBound(curve1.GetEndPoint(0), curveLine2.GetEndPoint(1));
                    }
                    else if (curve1.GetEndPoint(0).DistanceTo(curveLine2.GetEndPoint(1)) <= tolerance)
                    {
                        curves[j] = Line.CreateBound(curveLine2.GetEndPoint(0), curve1.GetEndPoint(0));
                    }
                    else if (curve1.GetEndPoint(1).DistanceTo(curveLine2.GetEndPoint(0)) <= tolerance)
                    {
                        curves[j] = Line.CreateBound(curve1.GetEndPoint(1), curveLine2.GetEndPoint(1));
                    }
                    else if (curve1.GetEndPoint(1).DistanceTo(curveLine2.GetEndPoint(1)) <= tolerance)
                    {
                        curves[j] = Line.CreateBound(curveLine2.GetEndPoint(0), curve1.GetEndPoint(1));
                    }
                }
            }
        }
    }
}
