/*
 * Builds rebar creation data for stirrups that tie the outermost vertical bar pairs at both wall
 * ends, one stirrup per background horizontal rebar level. The vertical pairs are sorted by
 * distance from a point 100 ft before the location line start, so index 0 is the pair nearest that
 * start. For each end, every level becomes a horizontal plane, the shape creator returns the
 * stirrup curves in that plane, and the collected shapes become creation data.
 */
namespace jalviTec.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Models;
    using Reinforcement.Common.Models;
    using Reinforcement.Common.Models.ShapeHolders;
    using Reinforcement.Common.Utils;
    using RenbeRia.Utils;

    /// <summary>
    /// Сервис расчета данных для армирования
    /// </summary>
    public static partial class ReinforcementCalculationService
    {
        /// <summary>
        /// Вычисление данных для создания шпилек (хомутов) по свободным кромкам стены: на каждом уровне
        /// горизонтальных стержней у каждого торца хомут охватывает заданное количество крайних пар
        /// вертикальных стержней
        /// </summary>
        public static List<RebarCreationData> CalculateDataForHorizontalTiedStirrups(AdvancedWall advancedWall)
        {
            var data = advancedWall.ReinforcementData;
            var result = new List<RebarCreationData>();

            // Пары сортируются от начала стены, как для П-образных стержней
            var pairs = advancedWall.LinesOfBackgroundVerticalRebars.ToList();
            // With fewer than two pairs there are no two ends to tie, so an empty list is
            // returned.
            if (pairs.Count < 2)
                return result;
            var sortPt = advancedWall.LocationLine.GetEndPoint(0) - advancedWall.LocationLine.Direction * 100;
            pairs.Sort((p1, p2) => p1.MiddlePoint.DistanceTo(sortPt).CompareTo(p2.MiddlePoint.DistanceTo(sortPt)));

            // The requested count is raised to at least 2 and capped at the pair count. For
            // example, 5 requested with 3 pairs gives 3, so each end's stirrup spans all three
            // pairs; 0 requested gives 2.
            var coveredPairs = Math.Min(Math.Max(data.HorizontalTiedStirrupsNumberOfCoveredRodPairs, 2), pairs.Count);
            var stirrupDiameter = data.HorizontalTiedStirrupsRebarBarType.ModelDiameterFt;
            var verticalDiameter = data.VerticalRebarBarType.ModelDiameterFt;

            // Хомуты лежат на горизонтальных стержнях, если те создаются
            var zOffset = data.HorizontalTiedStirrupsNotCreateHorizontalRebars
                ? 0
                : data.HorizontalRebarBarType.ModelDiameterFt / 2 + stirrupDiameter / 2;
            // Heights are rounded to whole millimetres, so lines on both faces at one height give
            // one level, sorted bottom to top.
            var levels = new SortedSet<double>(
                advancedWall.LinesOfBackgroundHorizontalRebars.Select(l => Math.Round(l.Origin.Z.FtToMm())));

            // The first tuple ties the start end inward and the second ties the finish end inward.
            foreach (var (endPair, lastCoveredPair) in new[]
                     {
                         (pairs[0], pairs[coveredPairs - 1]),
                         (pairs[pairs.Count - 1], pairs[pairs.Count - coveredPairs])
                     })
            {
                var shapes = new List<BaseShapeHolder>();
                foreach (var z in levels)
                {
                    var plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, z.MmToFt() + zOffset));
                    var curves = ReinforcementShapeCreator.GetCurvesForTiedStirrup(
                        endPair, lastCoveredPair, verticalDiameter, stirrupDiameter, plane);
                    // A level with no curves is skipped, and the first curve's start becomes the
                    // shape origin.
                    if (curves != null)
                        shapes.Add(new ShapeHolder(curves, curves[0].GetEndPoint(0)));
                }

                result.AddRange(RebarSketchUtils.CreateReinforcementDataFromShapeLists(
                    shapes, advancedWall.UpDirection, advancedWall.Wall));
            }

            return result;
        }
    }
}
