/*
 * Turns candidate rebar lines and sketches near a wall opening into RebarCreationData batches.
 * Straight bars are clipped to the wall solid with end cover and grouped into runs of equal length
 * stepped along a layout direction. Sketch shapes are copied step by step and grouped into
 * consecutive runs lying wholly inside the solid. Further helpers trim a segment at the wall's
 * bottom faces, fit a count and offset to a detail step, shift bars clear of background vertical
 * rebars, and test contact with horizontal wall faces. Several Revit geometry errors are caught
 * and answered with the input pair or false.
 */
namespace jalviTec.Utils.ReinforcementCalculation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using RenbeRia.Utils;
    using Models;
    using Reinforcement.Common.Models;

    internal static class OpeningsHelper
    {
        /// <summary>
        /// Intersects the segment pt1–pt2 with each bottom face of the wall. On the first
        /// single-point overlap it returns the hit paired with pt1 if the hit lies above pt2,
        /// otherwise paired with pt2. With no hit, or if any call throws, the input pair is
        /// returned.
        /// </summary>
        public static Tuple<XYZ, XYZ> CheckPointOnIntersectionWithBottomFace(
            AdvancedOpening advancedOpening,
            XYZ pt1,
            XYZ pt2)
        {
            try
            {
                var line = Line.CreateBound(pt1, pt2);
                var wall = advancedOpening.AdvancedWall;
                foreach (var face in wall.Geometry.BottomFaces)
                {
                    if (face.Intersect(line, out var arr) == SetComparisonResult.Overlap
                        && arr != null && arr.Size == 1)
                    {
                        var intersectionPt = arr[0].XYZPoint;
                        if ((intersectionPt.Z > pt2.Z))
                            return new Tuple<XYZ, XYZ>(intersectionPt, pt1);
                        return new Tuple<XYZ, XYZ>(intersectionPt, pt2);
                    }
                }
            }
            catch
            {
                // ignore
                return new Tuple<XYZ, XYZ>(pt1, pt2);
            }

            return new Tuple<XYZ, XYZ>(pt1, pt2);
        }

        /// <summary>
        /// Clips the line to the wall solid, then repeatedly shifts the current run's clipped line
        /// by step·count along layoutDirection, up to rowCount − 1 times. A copy within 0.01 ft of
        /// the run's length extends the run. A different length emits the run and starts a new one
        /// from that copy. A copy that cannot be clipped ends the scan. Lengths 2, 2, 2, 1.5, 1.5
        /// give a run of 3, then a run of 2.
        /// </summary>
        public static IEnumerable<RebarCreationData> GetStraightRebarData(
            Line line, AdvancedOpening advancedOpening, XYZ layoutDirection, int rowCount, double step, int endCoverInMm)
        {
            if (line == null)
                yield break;

            var firstLine = GetLineIntersectedWithWallSolid(advancedOpening, line, endCoverInMm);
            if (firstLine == null)
                yield break;

            var initLine = firstLine;

            var count = 1;
            for (int i = 1; i < rowCount; i++)
            {
                var nextLine = GetLineIntersectedWithWallSolid(
                    advancedOpening,
                    (Line)initLine.CreateTransformed(
                        Transform.CreateTranslation((layoutDirection * step) * count)),
                    endCoverInMm);

                if (nextLine != null)
                {
                    if (Math.Abs(initLine.Length - nextLine.Length) < 0.01)
                    {
                        count++;
                    }
                    else
                    {
                        yield return new RebarCreationData(
                            new List<Curve> { initLine },
                            layoutDirection,
                            count,
                            advancedOpening.AdvancedWall.Wall,
                            step);

                        initLine = nextLine;
                        count = 1;
                    }
                }
                else
                {
                    break;
                }
            }

            // The run still open when the loop ends is always emitted, including when the loop
            // stopped on a failed clip.
            yield return new RebarCreationData(
                new List<Curve> { initLine },
                layoutDirection,
                count,
                advancedOpening.AdvancedWall.Wall,
                step);
        }

        /// <summary>
        /// Makes initCount copies of the sketch, shifted i·step along layoutDirection. Copies
        /// wholly inside the wall solid are grouped into consecutive runs, and any copy outside
        /// closes the current run. For a pattern of in, in, out, in, in, in, this gives runs of 2
        /// and 3. Each run keeps its first sketch and its count.
        /// </summary>
        public static IEnumerable<RebarCreationData> GetRebarDataExceptSolid(
            AdvancedOpening advancedOpening,
            List<Curve> initSketch,
            int initCount,
            double step,
            XYZ layoutDirection,
            bool returnBiggest)
        {
            var groups = new List<SketchWithStep>();
            var group = new SketchWithStep();

            for (int i = 0; i < initCount; i++)
            {
                var sketch = new List<Curve>();
                foreach (var curve in initSketch)
                {
                    sketch.Add(
                        curve.CreateTransformed(
                            Transform.CreateTranslation(
                                layoutDirection * step * i)));
                }

                if (Utils.GeometryUtils.IsAllInsideSolid(sketch, advancedOpening.AdvancedWall.Geometry.WallSolid))
                {
                    if (group.Sketch == null)
                        group.Sketch = sketch;
                    group.Count++;
                }
                else if (group.Sketch != null)
                {
                    groups.Add(group);
                    group = new SketchWithStep();
                }
            }

            // Adds the run still open after the last copy; Count is positive whenever Sketch is
            // set.
            if (group.Sketch != null && group.Count > 0)
                groups.Add(group);

            if (returnBiggest)
            {
                // OrderBy is stable, so when counts are equal LastOrDefault picks the later group.
                var biggestGroup = groups.OrderBy(g => g.Count).LastOrDefault();
                if (biggestGroup != null)
                {
                    yield return new RebarCreationData(
                        biggestGroup.Sketch,
                        layoutDirection,
                        biggestGroup.Count,
                        advancedOpening.AdvancedWall.Wall,
                        step);
                }
            }
            else
            {
                foreach (var g in groups)
                {
                    yield return new RebarCreationData(
                        g.Sketch,
                        layoutDirection,
                        g.Count,
                        advancedOpening.AdvancedWall.Wall,
                        step);
                }
            }
        }

        /// <summary>
        /// Returns the longest part of the line inside the wall solid, or null when none is longer
        /// than 25 mm. On a piece shorter than the line, each end lying more than 0.01 ft from both
        /// line ends is pulled inward by endCoverInMm. Cover is therefore added only where the
        /// solid cut the bar.
        /// </summary>
        private static Line GetLineIntersectedWithWallSolid(
            AdvancedOpening advancedOpening, Line line, int endCoverInMm)
        {
            Line firstCurve = null;
            try
            {
                var curveArray = advancedOpening.AdvancedWall.Geometry.WallSolid.IntersectWithCurve(
                    line,
                    new SolidCurveIntersectionOptions
                    {
                        ResultType = SolidCurveIntersectionMode.CurveSegmentsInside
                    });
                foreach (var element in curveArray)
                {
                    if (element is Line curve)
                    {
                        if (curve.Length < line.Length)
                        {
                            var p1 = curve.GetEndPoint(0);
                            var p2 = curve.GetEndPoint(1);
                            if ((line.GetEndPoint(0).DistanceTo(p1) > 0.01)
                                && (line.GetEndPoint(1).DistanceTo(p1) > 0.01))
                                p1 = p1 + (curve.Direction * endCoverInMm.MmToFt());
                            if ((line.GetEndPoint(0).DistanceTo(p2) > 0.01)
                                && (line.GetEndPoint(1).DistanceTo(p2) > 0.01))
                                p2 = p2 + (curve.Direction.Negate() * endCoverInMm.MmToFt());

                            var newCurve = Line.CreateBound(
                                p1,
                                p2);

                            if (firstCurve == null || newCurve.Length > firstCurve.Length)
                                firstCurve = newCurve;
                        }
                        else
                        {
                            if (firstCurve == null || curve.Length > firstCurve.Length)
                                firstCurve = curve;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // This one Revit cutting error falls back to the unclipped line; any other
                // exception propagates.
                if (exception.Message == "Error from cutGCurveWithGeometry")
                {
                    firstCurve = line;
                }
                else
                {
                    throw;
                }
            }

            return firstCurve?.Length > 25.MmToFt() ? firstCurve : null;
        }

        /// <summary>
        /// Changes count and alongOffset only when the step is shorter than layoutLine; otherwise
        /// the caller's values stay. If the length in whole mm divides evenly by the step, 1000
        /// with step 200 gives c = 4, count 5, and offset (1000 − 800)/2 = 100. Otherwise the
        /// remainder is split: 1050 gives count 6 and offset (1050 − 1000)/2 = 25.
        /// </summary>
        public static void GetCountAndAlongOffsetForDetail(int detailStepInMm, Line layoutLine, ref int count, ref double alongOffset)
        {
            var detailStepInFt = detailStepInMm.MmToFt();
            if (detailStepInFt < layoutLine.Length)
            {
                if ((int)Math.Round(layoutLine.Length.FtToMm()) % detailStepInMm == 0)
                {
                    var c = (int)Math.Round(layoutLine.Length.FtToMm()) / detailStepInMm - 1;
                    count = c + 1;
                    double offsetBottom = (layoutLine.Length - (detailStepInFt * c)) / 2;
                    alongOffset = layoutLine.Length - (c * detailStepInFt) - offsetBottom;
                }
                else
                {
                    var i1 = (int)(layoutLine.Length / detailStepInFt);
                    count = i1 + 1;
                    alongOffset = (layoutLine.Length - (i1 * detailStepInFt)) / 2;
                }
            }
        }

        /// <summary>
        /// Returns how far the bar must move along layoutDirection to clear a background vertical
        /// rebar. Both start points are projected onto a horizontal plane through the origin and
        /// then onto the wall's location plane. The first vertical bar closer than the sum of the
        /// two radii decides the result. With radii of 6 and 5 mm and a gap of 4 mm, it returns 7
        /// if that bar lies against layoutDirection from the bar's point, and 15 otherwise. It
        /// returns 0 when nothing is that close.
        /// </summary>
        public static double GetCorrectDistanceIfHitByBackgroundVerticalRebars(
            AdvancedOpening advancedOpening,
            Line line,
            XYZ layoutDirection)
        {
            var bendDiameter = advancedOpening.ReinforcementData.VerticalRebarBarType.ModelDiameterFt;
            var anotherBendDiameter = advancedOpening.AdvancedWall.ReinforcementData.VerticalRebarBarType.ModelDiameterFt;
            var bendsDistance = bendDiameter / 2 + anotherBendDiameter / 2;

            /* Координаты первой точки текущей линии, спроецированные на вертикальный (не обязательно)
             * и горизонтальные (обязательно) корректные планы координат */
            var hPlane = Plane.CreateByNormalAndOrigin(advancedOpening.AdvancedWall.UpDirection, XYZ.Zero);
            var lp = advancedOpening.AdvancedWall.LocationPlane;
            var erPt = RenbeRia.Utils.GeometryUtils.ProjectOnto(
                lp, RenbeRia.Utils.GeometryUtils.ProjectOnto(hPlane, line.GetEndPoint(0)));
            var backgroundVerticalRebarsLines = advancedOpening.AdvancedWall.LinesOfBackgroundVerticalRebars;
            if (backgroundVerticalRebarsLines != null)
            {
                foreach (var pair in backgroundVerticalRebarsLines)
                {
                    foreach (var verticalLine in pair.GetLines())
                    {
                        // Координаты первой точки линии вертикального фонового армирования проецируем на планы координат
                        var existedUbarEndPt = RenbeRia.Utils.GeometryUtils.ProjectOnto(
                            lp, RenbeRia.Utils.GeometryUtils.ProjectOnto(hPlane, verticalLine.GetEndPoint(0)));
                        if (existedUbarEndPt.DistanceTo(erPt) < bendsDistance)
                        {
                            var isBiggerDirection = Math.Abs((erPt - existedUbarEndPt).Normalize().DotProduct(layoutDirection) - 1) < 0.01;

                            return isBiggerDirection
                                ? bendsDistance - existedUbarEndPt.DistanceTo(erPt)
                                : bendsDistance + existedUbarEndPt.DistanceTo(erPt);
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// True when the line overlaps, lies within or contains a horizontal wall face not
        /// generated by an insert. False when every element of the opening is null, when no face
        /// matches, or when a call throws.
        /// </summary>
        public static bool IsOnWallBottomOrTopFace(AdvancedOpening advancedOpening, Line line)
        {
            try
            {
                if (advancedOpening.Elements.All(e => e == null))
                    return false;

                var faces = GetHorizontalPlanarFaces(advancedOpening);
                foreach (var face in faces)
                {
                    switch (face.Intersect(line))
                    {
                        case SetComparisonResult.Overlap:
                        case SetComparisonResult.Subset:
                        case SetComparisonResult.Superset:
                            return true;
                    }
                }
            }
            catch
            {
                // ignore
                return false;
            }

            return false;
        }

        /// <summary>
        /// Keeps wall-solid faces whose normal points straight up or down (a dot product with Z
        /// within 0.01 of ±1). It then drops any face generated by an insert that FindInserts
        /// returns.
        /// </summary>
        private static List<PlanarFace> GetHorizontalPlanarFaces(AdvancedOpening advancedOpening)
        {
            // Нижняя грань есть у всех стен
            var faces = new List<PlanarFace>();

            foreach (Face geomObj in advancedOpening.AdvancedWall.Geometry.WallSolid.Faces)
            {
                if (geomObj is PlanarFace planarFace
                    && (Math.Abs(planarFace.FaceNormal.DotProduct(XYZ.BasisZ) - (-1)) < 0.01
                        || Math.Abs(planarFace.FaceNormal.DotProduct(XYZ.BasisZ) - 1) < 0.01))
                    faces.Add(planarFace);
            }

            // Удаляем все нижние PlanarFace которые относятся к вставкам (напр. окна)
            var inserts = advancedOpening.AdvancedWall.Wall.FindInserts(
                true, true, true, true);

            var indicesToBeDeleted = new List<int>();
            for (var i = 0; i < faces.Count; i++)
            {
                var face = faces[i];

                foreach (var insertId in inserts)
                {
                    if (advancedOpening.AdvancedWall.Wall.GetGeneratingElementIds(face).Any(x => x == insertId))
                    {
                        if (!indicesToBeDeleted.Contains(i))
                            indicesToBeDeleted.Add(i);
                    }
                }
            }

            // Removing indices from highest to lowest keeps the positions still to be removed
            // valid.
            if (indicesToBeDeleted.Any())
            {
                indicesToBeDeleted.Sort();
                indicesToBeDeleted.Reverse();
                indicesToBeDeleted.ForEach(faces.RemoveAt);
            }

            return faces;
        }

        /// <summary>
        /// A run of sketch copies: the first copy inside the solid and how many consecutive copies
        /// it covers.
        /// </summary>
        internal class SketchWithStep
        {
            public List<Curve> Sketch { get; set; }

            public int Count { get; set; }
        }
    }
}
