/*
 * Keeps a list of VerticalLinePair free of matching entries and orders it. Each
 * TryAddVerticalLinePair overload builds a candidate from a wall and point or from two given
 * lines. It adds the candidate only if it has a line and no stored pair IsMatch it, and reports
 * the outcome through its bool and optional out value. Sort orders pairs by plan distance of their
 * middle points from a base point.
 */
namespace jalviTec.Utils
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using Enums;
    using RenbeRia.Utils;
    using Models;

    public static class VerticalLinePairExtensions
    {
        /// <summary>
        /// Создание пары линии по точке
        /// </summary>
        /// <param name="linePairs"></param>
        /// <param name="advancedWall"></param>
        /// <param name="pt">Точка. Будет измерена по Z</param>
        /// <param name="modelRebarDiameter"></param>
        /// <param name="verticalLinePair"></param>
        /// <returns></returns>
        public static bool TryAddVerticalLinePair(
            this List<VerticalLinePair> linePairs, 
            AdvancedWall advancedWall, 
            XYZ pt, 
            double modelRebarDiameter, 
            out VerticalLinePair verticalLinePair)
        {
            verticalLinePair = new VerticalLinePair(pt, advancedWall, modelRebarDiameter, true, true);
            // A pair without any line is never added, and the out value is null whenever false is
            // returned.
            if (verticalLinePair.HasAnyLine)
            {
                // Linear scan: each insert calls IsMatch on every stored pair with the candidate,
                // so a match on any one rejects it.
                foreach (var pair in linePairs)
                {
                    if (pair.IsMatch(verticalLinePair))
                    {
                        verticalLinePair = null;
                        return false;
                    }
                }
                linePairs.Add(verticalLinePair);
                return true;
            }

            verticalLinePair = null;
            return false;
        }

        public static bool TryAddVerticalLinePair(
            this List<VerticalLinePair> linePairs, 
            AdvancedWall advancedWall, 
            XYZ pt, 
            double modelRebarDiameter)
        {
            // Same add rule as the out overload, with the created pair discarded.
            return linePairs.TryAddVerticalLinePair(advancedWall, pt, modelRebarDiameter, out _);
        }

        public static bool TryAddVerticalLinePair(
            this List<VerticalLinePair> linePairs, 
            XYZ pt, 
            Line firstLine,
            Line secondLine,
            VerticalLinePairType linePairType,
            double modelRebarDiameter,
            out VerticalLinePair verticalLinePair)
        {
            // Same add rule as the wall-based overload, for a pair built from explicit lines and a
            // pair type.
            verticalLinePair = new VerticalLinePair(pt, firstLine, secondLine, linePairType, modelRebarDiameter, true, true);
            if (verticalLinePair.HasAnyLine)
            {
                foreach (var pair in linePairs)
                {
                    if (pair.IsMatch(verticalLinePair))
                    {
                        verticalLinePair = null;
                        return false;
                    }
                }
                linePairs.Add(verticalLinePair);
                return true;
            }

            verticalLinePair = null;
            return false;
        }

        public static void Sort(this List<VerticalLinePair> linePairs, XYZ basePoint)
        {
            // Projecting onto the horizontal plane through basePoint drops height, so pairs
            // compare by plan distance only. List.Sort is unstable, so pairs at equal distance
            // keep no set order.
            var sortPlane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, basePoint);
            linePairs.Sort((p1, p2) => sortPlane.ProjectOnto(p1.MiddlePoint).DistanceTo(basePoint).CompareTo(sortPlane.ProjectOnto(p2.MiddlePoint).DistanceTo(basePoint)));
        }
    }
}
