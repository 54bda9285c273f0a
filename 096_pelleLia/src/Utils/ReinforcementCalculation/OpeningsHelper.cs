/*
 * Computes bar counts and offsets for rebar layouts at a floor opening.
 * GetCountAndAlongOffsetForDetail spreads bars along a layout line at a fixed millimetre step and
 * centres them, so the leftover length is split evenly between both ends. GetRebarDataExceptSolid
 * steps a sketch along a direction and keeps only the positions that lie fully inside the floor
 * solid. It turns each unbroken run of such positions into RebarCreationData, collecting each run
 * in a SketchWithStep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using pelleLia.Models;
using Reinforcement.Common.Models;

namespace pelleLia.Utils.ReinforcementCalculation
{
    /// <summary>
    /// Помощник для вычисления стержней, их количества и сдвигов стержней в раскладке на отверстии
    /// </summary>
    public static class OpeningsHelper
    {
        /// <summary>
        /// Расчет количества стержней и сдвига первого стержня по короткой стороне раскладки для обеспечения вывода отступов
        /// </summary>
        /// <param name="detailStepInMm">Шаг сетки ДО, мм</param>
        /// <param name="layoutLine">Линия раскладки</param>
        /// <param name="count">Ссылка на количество стержней на отверстии</param>
        /// <param name="alongOffset">Ссылка на смещение первого стержня вдоль линии раскладки</param>
        public static void GetCountAndAlongOffsetForDetail(int detailStepInMm, Line layoutLine, ref int count, ref double alongOffset)
        {
            double stepFt = detailStepInMm.MmToFt();
            // When the step is not shorter than the line, count and alongOffset keep the values
            // the caller passed in.
            if (stepFt < layoutLine.Length)
            {
                // An exact multiple would put bars on both ends of the line, so one step is
                // dropped and the bars sit half a step in. For example, 1000 mm at 200 mm gives
                // countOfStep 4, count 5, offset (1000−800)/2 = 100 and alongOffset 1000−800−100 =
                // 100 mm.
                if (((int)Math.Round(layoutLine.Length.FtToMm())) % detailStepInMm == 0)
                {
                    var countOfStep = (int)Math.Round(layoutLine.Length.FtToMm()) / detailStepInMm - 1;
                    count = countOfStep + 1;
                    var offset = (layoutLine.Length - stepFt * countOfStep) / 2;
                    alongOffset = layoutLine.Length - countOfStep * stepFt - offset;
                }
                else
                {
                    // Truncation keeps only the whole steps that fit, and the remainder is split
                    // between both ends. For example, 1050 mm at 200 mm gives 5 steps, 6 bars and
                    // an alongOffset of 25 mm.
                    int countOfStep = (int)(layoutLine.Length / stepFt);
                    count = countOfStep + 1;
                    alongOffset = (layoutLine.Length - countOfStep * stepFt) / 2;
                }
            }
        }

        /// <summary>
        /// Определяем, какие стержни можно удалять (фильтруем те, которые не попадают в геометрию плиты перекрытия)
        /// </summary>
        public static IEnumerable<RebarCreationData> GetRebarDataExceptSolid(
            FloorOpening floorOpening, List<Curve> initSketch, int initCount, double stepFt, XYZ layoutDirection, bool returnBiggest)
        {
            // As an iterator, this does nothing until the result is enumerated.
            var groups = new List<SketchWithStep>();
            var group = new SketchWithStep();

            for (int i = 0; i < initCount; i++)
            {
                var sketch = new List<Curve>();
                foreach (var curve in initSketch)
                {
                    // Position i is the initial sketch shifted by i steps along layoutDirection.
                    sketch.Add(curve.CreateTransformed(Transform.CreateTranslation(layoutDirection * stepFt * i)));
                }

                var isAllInside = GeometryUtils.IsAllInsideSolid(sketch, floorOpening.AdvancedFloor.Geometry.Solid);
                if (isAllInside)
                {
                    // A run keeps the sketch of its first inside position and counts how many
                    // consecutive positions fit.
                    if (group.Sketch == null)
                        group.Sketch = sketch;
                    group.Count++;
                }
                else
                {
                    // A position outside the solid closes the current run, and later inside
                    // positions start a new one.
                    if (group.Sketch != null)
                    {
                        groups.Add(group);
                        group = new SketchWithStep();
                    }
                }
            }

            // Adds the run that is still open when the last position is inside.
            if (group.Sketch != null && group.Count > 0)
                groups.Add(group);

            if (returnBiggest)
            {
                // OrderBy is stable, so among runs of equal size the later one ends up last and is
                // chosen.
                var biggestGroup = groups.OrderBy(g => g.Count).LastOrDefault();
                if (biggestGroup != null)
                {
                    yield return new RebarCreationData(
                        biggestGroup.Sketch,
                        layoutDirection,
                        biggestGroup.Count,
                        floorOpening.AdvancedFloor.Floor,
                        stepFt);
                }
            }
            else
            {
                foreach (var g in groups)
                {
                    yield return new RebarCreationData(
                        g.Sketch, layoutDirection, g.Count, floorOpening.AdvancedFloor.Floor, stepFt);
                }
            }
        }

        /// <summary>
        /// One unbroken run of positions: its first shifted sketch and the number of positions in
        /// it.
        /// </summary>
        internal class SketchWithStep
        {
            public List<Curve> Sketch { get; set; }

            public int Count { get; set; }
        }
    }
}
