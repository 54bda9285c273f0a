/*
 * Computes rebar creation data for two kinds of wall reinforcement: background stirrups and
 * U-shaped vertical bars at free wall ends. For stirrups, background horizontal and vertical bar
 * lines are projected onto the wall plane and intersected. Each crossing is shifted to a stirrup
 * centre and deduplicated, then adjusted near wall ends. The points are grouped into rows by
 * height and thinned by the ratio of stirrup steps to bar steps. They are then emitted as
 * equal-spaced sets along a 45° diagonal, along the wall, or up a column. For U-shaped bars, the
 * wall's own end point lists are sorted and pruned in place before sets are built from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using jalviTec.Enums;
using jalviTec.Models;
using jalviTec.Utils.ReinforcementCalculation;
using Reinforcement.Common.Models;
using Reinforcement.Common.Utils;
using static jalviTec.Utils.ReinforcementCalculation.BackgroundHelpers;
using static RenbeRia.Utils.NumericExtensions;
using static RenbeRia.Utils.GeometryUtils;
using static jalviTec.Utils.ReinforcementUtils;

namespace jalviTec.Utils
{
    /// <summary>
    /// Сервис расчета данных для армирования
    /// </summary>
    public static partial class ReinforcementCalculationService
    {
        /// <summary>
        /// Расчет данных фоновых хомутов
        /// </summary>
        /// <param name="advancedWall">Стена</param>
        /// <param name="rebarBarType">Тип арматурного стержня для хомутов</param>
        /// <param name="isCreatedIntersectionsReinforcement">Признак создания фонового армирования оболочек</param>
        /// <returns></returns>
        public static List<RebarCreationData> CalculateDataForBackgroundStirrupRebars(
            AdvancedWall advancedWall, 
            RebarBarType rebarBarType, 
            bool isCreatedIntersectionsReinforcement)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var res = new List<RebarCreationData>();
            var rd = advancedWall.ReinforcementData;
            var stirrupsPoints = new List<StirrupPoint>();

            var linesOfBackgroundVerticalRebars = advancedWall.LinesOfBackgroundVerticalRebars;
            var linesOfBackgroundHorizontalRebars = advancedWall.LinesOfBackgroundHorizontalRebars;

            // Model diameters in feet, used below for offsets that place the stirrup centre
            // against the bar it wraps.
            var hrbDia = rd.HorizontalRebarBarType.ModelDiameterFt;
            var sbtDia = rd.StirrupRebarBarType.ModelDiameterFt;
            var vrbDiam = rd.VerticalRebarBarType.ModelDiameterFt;
            // Hooks drawn in the sketch take the radius from the reinforcement data; otherwise half the
            // stirrup tie bend diameter is used.
            var hookRadiusForSbt = rd.StirrupHookType == StirrupHookType.InSketch
                ? ReinforcementUtils.GetRadiusForBackgroundReinforcementStirrupsInFt(rd, rebarBarType)
                : rebarBarType.StirrupTieBendDiameter.GetHalf();
            // Offset from a crossing to the stirrup centreline when the stirrup girths vertical
            // bars: the hook radius plus half the stirrup diameter; for example, 0.05 + 0.04 / 2 =
            // 0.07 ft.
            var dia = hookRadiusForSbt + sbtDia.GetHalf();

            // Расчет горизонтальным хомутов
            foreach (var hLine in linesOfBackgroundHorizontalRebars)
            {
                // Both lines are projected onto the wall location plane so that crossing
                // horizontal and vertical bars can actually intersect; when the projection gives
                // no line (null), the horizontal line is skipped.
                var hLineProj = RenbeRia.Utils.GeometryUtils.TryCreateLine(RenbeRia.Utils.GeometryUtils.ProjectOnto(advancedWall.LocationPlane, hLine.GetEndPoint(0)),
                    RenbeRia.Utils.GeometryUtils.ProjectOnto(advancedWall.LocationPlane, hLine.GetEndPoint(1)));
                if (hLineProj == null) continue;
                // Расчет вертикальным хомутов
                foreach (VerticalLinePair verticalLine in linesOfBackgroundVerticalRebars)
                {
                    // Either line of the pair may be null, and each present one is projected the
                    // same way as the horizontal line.
                    var vLineFirstProj = verticalLine.FirstLine == null ? null : RenbeRia.Utils.GeometryUtils.TryCreateLine(RenbeRia.Utils.GeometryUtils.ProjectOnto(advancedWall.LocationPlane, verticalLine.FirstLine.GetEndPoint(0)),
                        RenbeRia.Utils.GeometryUtils.ProjectOnto(advancedWall.LocationPlane, verticalLine.FirstLine.GetEndPoint(1)));
                    var vLineSecondProj = verticalLine.SecondLine == null ? null : RenbeRia.Utils.GeometryUtils.TryCreateLine(RenbeRia.Utils.GeometryUtils.ProjectOnto(advancedWall.LocationPlane, verticalLine.SecondLine.GetEndPoint(0)),
                        RenbeRia.Utils.GeometryUtils.ProjectOnto(advancedWall.LocationPlane, verticalLine.SecondLine.GetEndPoint(1)));
                    // Because && binds tighter than ||, the second line is tested only when the
                    // first is absent or misses, and intersections holds the result of whichever
                    // test succeeded.
                    if (vLineFirstProj != null && RenbeRia.Utils.GeometryUtils.IsIntersectCurve(vLineFirstProj, hLineProj, out var intersections) || vLineSecondProj != null && RenbeRia.Utils.GeometryUtils.IsIntersectCurve(vLineSecondProj, hLineProj, out intersections))
                    {
                        // Only the first intersection point is used.
                        var p = intersections.First().Point;

                        // For rotated stirrups the point moves back along the wall and up by the
                        // sum of the horizontal bar and stirrup radii; for example, with diameters
                        // 0.04 and 0.03 ft, it moves 0.035 ft in each direction.
                        if (rd.StirrupRotate)
                        {
                            p -= advancedWall.LocationLine.Direction * (hrbDia.GetHalf() + sbtDia.GetHalf());
                            p += XYZ.BasisZ * (hrbDia.GetHalf() + sbtDia.GetHalf());
                        }
                        else
                        {
                            // Girthing horizontal bars shifts back by the same radii sum but lifts
                            // by the hook radius; girthing vertical bars shifts back by dia and
                            // lifts by the vertical radius minus the stirrup radius, which is
                            // negative if the stirrup is thicker.
                            if (rd.StirrupGirthType == StirrupGirthType.HorizontalBars)
                            {
                                p -= advancedWall.LocationLine.Direction * (hrbDia.GetHalf() + sbtDia.GetHalf());
                                p += XYZ.BasisZ * hookRadiusForSbt; // радиус загиба хомута
                            }
                            else
                            {
                                p -= advancedWall.LocationLine.Direction * dia;
                                p += XYZ.BasisZ * (vrbDiam.GetHalf() - sbtDia.GetHalf());
                            }
                        }

                        // Both lines of a pair, or neighbouring lines, can yield the same
                        // crossing, so a point within 0.01 ft of an already stored one is
                        // discarded.
                        var exist = false;
                        foreach (var point in stirrupsPoints)
                        {
                            if (Math.Abs(point.Point.DistanceTo(p)) < 0.01)
                            {
                                exist = true;
                                break;
                            }
                        }

                        if (!exist)
                            stirrupsPoints.Add(new StirrupPoint(p));
                    }
                }
            }

            // Only MoveUpStirrupsPointsByWallEnds returns a value, so the tolerance stays NaN when
            // end details are considered and then falls back to 0.01 ft.
            var stirrupUpVal = double.NaN;
            if (rd.StirrupConsiderDetailsAtEndsAndIntersections)
                RemoveStirrupsPointsByWallEnds(advancedWall, stirrupsPoints, isCreatedIntersectionsReinforcement);
            else
                stirrupUpVal = MoveUpStirrupsPointsByWallEnds(advancedWall, stirrupsPoints, isCreatedIntersectionsReinforcement);

            if (double.IsNaN(stirrupUpVal)) stirrupUpVal = 0.01;
            // Rounded to 3 decimals before being used as the height tolerance for grouping points
            // into rows.
            stirrupUpVal = Math.Round(stirrupUpVal, 3);

            var wallStartPoint = advancedWall.LocationLine.GetEndPoint(0);

            var stirrupRows = new List<BackgroundReinforcementStirrupPointsRow>();

            foreach (var stirrupPoint in stirrupsPoints)
            {
                var added = false;
                foreach (var row in stirrupRows)
                {
                    // Each point joins the first existing row that accepts it within stirrupUpVal;
                    // otherwise it starts a new row anchored at the wall start point.
                    if (!row.IsPointBelongsToRow(stirrupPoint, stirrupUpVal)) continue;
                    added = true;
                    row.AddPoint(stirrupPoint);
                    break;
                }

                if (added) continue;
                var newRow = new BackgroundReinforcementStirrupPointsRow(wallStartPoint);
                newRow.AddPoint(stirrupPoint);
                stirrupRows.Add(newRow);
            }

            // Rows are built in point order, so they are sorted bottom to top by the Z of their
            // first point.
            stirrupRows.Sort((r1, r2) => r1.GetFirstPoint().Point.Z.CompareTo(r2.GetFirstPoint().Point.Z));

            // надо взять стартовый шаг и объединить ряды
            // стирапвый шаг надо разделить на горизонтальный

            var first = rd.StirrupVerticalStep / rd.HorizontalStep;
            // first is the number of rows to advance, computed by integer division of the steps:
            // 400 / 200 gives 2, and chess order halves it to 1; a ratio of 1 is not halved,
            // because integer halving would give 0.
            if (rd.StirrupLayoutType == StirrupLayoutType.ChessOrder && first != 1)
                first /= 2;

            // second is the number of points to advance within a row: the stirrup horizontal step
            // divided by the vertical bar step.
            var second = rd.StirrupHorizontalStep / rd.VerticalStep;
            var rows = new List<BackgroundReinforcementStirrupPointsRow>();
            var iter = 1;
            // Only every first-th row is taken; iter counts the rows taken, so in chess order
            // every second taken row starts at index first, which staggers the stirrups between
            // rows.
            for (int i = 0; i < stirrupRows.Count; i += first)
            {
                var stirrupRow = stirrupRows[i];
                var points = stirrupRow.GetAllSortedPoints();
                var startIndex = 0;
                if (rd.StirrupLayoutType == StirrupLayoutType.ChessOrder && iter % 2 == 0)
                    startIndex = first;
                BackgroundReinforcementStirrupPointsRow varRow = null;
                // The output row is created at startIndex and extended every second points; if
                // startIndex is beyond the row's end, no row is added.
                for (int j = startIndex; j < points.Count; j += second)
                {
                    if (j == startIndex)
                    {
                        varRow = new BackgroundReinforcementStirrupPointsRow(wallStartPoint);
                        varRow.AddPoint(points[j]);
                    }
                    else
                        varRow?.AddPoint(points[j]);
                }

                if (varRow != null)
                    rows.Add(varRow);
                iter++;
            }

            // For rotated stirrups the distance from horizontal bars to the stirrup depends on the
            // girth type, with the radius terms taking opposite signs; the curve builder receives
            // it doubled.
            if (rd.StirrupRotate)
            {
                var horizontalBarsToStirrupInFt = advancedWall.GetBackgroundHorizontalRebarOffset() + hrbDia / 2 - (vrbDiam + hrbDia) / 2;
                if (rd.StirrupGirthType == StirrupGirthType.VerticalBars)
                {
                    horizontalBarsToStirrupInFt = advancedWall.GetBackgroundHorizontalRebarOffset() - hrbDia / 2 + (vrbDiam + hrbDia) / 2;
                }

                foreach (var row in rows)
                {
                    foreach (var point in row.GetAllSortedPoints())
                    {
                        // Rotation of 45° about the wall orientation through the point; the sign
                        // depends on whether the wall is flipped.
                        var t = advancedWall.Wall.Flipped
                            ? Transform.CreateRotationAtPoint(advancedWall.Wall.Orientation,
                                45.0.DegreeToRadian(), point.Point)
                            : Transform.CreateRotationAtPoint(advancedWall.Wall.Orientation,
                                -45.0.DegreeToRadian(), point.Point);
                        // A 1000 ft line along the wall direction, rotated into a diagonal through
                        // the point, is used to collect aligned points from the other rows.
                        var l = Line.CreateBound(point.Point, point.Point + advancedWall.LocationLine.Direction * 1000);
                        l = (Line)l.CreateTransformed(t);
                        var sortedPoints = new List<StirrupPoint>();
                        foreach (var row1 in rows)
                        {
                            if (ReferenceEquals(row, row1)) continue;

                            foreach (var p in row1.GetAllSortedPoints())
                            {
                                // From each other row, at most one point lying on the diagonal is
                                // taken, and it is removed from that row.
                                if (GeomUtils.IsPointBelongs(l, p.Point, false))
                                {
                                    sortedPoints.Add(p);
                                    row1.RemovePoint(p);
                                    break;
                                }
                            }
                        }

                        var curves = GetCurvesForBackgroundReinforcementStirrup(advancedWall, point, horizontalBarsToStirrupInFt * 2,
                            hookRadiusForSbt, rebarBarType);
                        if (sortedPoints.Any())
                        {
                            // Collected points are ordered by distance from the start point and
                            // split into runs of equal spacing (0.01 ft tolerance). Points at 0.5,
                            // 1.0, 1.5 and 2.2 ft give one set of 4 at 0.5 ft from the start, then
                            // one single stirrup at 2.2 ft.
                            sortedPoints.Sort((p1, p2) => p1.DistanceTo(point).CompareTo(p2.DistanceTo(point)));
                            var prevPoint = point;
                            var cnt = 1;
                            var dist = 0.0;
                            for (var i = 0; i < sortedPoints.Count; i++)
                            {
                                // A zero dist marks a fresh run: the spacing is taken from the
                                // first gap, and cnt counts both the run's start and this point.
                                if (Math.Abs(dist) < 0.01)
                                {
                                    if (i == 0)
                                        dist = sortedPoints[i].DistanceTo(point);
                                    else
                                        dist = sortedPoints[i].DistanceTo(sortedPoints[i - 1]);
                                    cnt += 1;
                                }
                                else
                                {
                                    if (Math.Abs(sortedPoints[i].DistanceTo(sortedPoints[i - 1]) - dist) < 0.01)
                                    {
                                        cnt += 1;
                                    }
                                    else
                                    {
                                        // A gap that breaks the spacing closes the current set and
                                        // restarts the run at this point, with new curves for its
                                        // position.
                                        res.Add(new RebarCreationData(curves,
                                            advancedWall.LocationLine.Direction, cnt, advancedWall.Wall, dist, prevPoint.Point));
                                        dist = 0;
                                        prevPoint = sortedPoints[i];
                                        cnt = 1;
                                        curves = GetCurvesForBackgroundReinforcementStirrup(advancedWall, prevPoint, horizontalBarsToStirrupInFt * 2,
                                            hookRadiusForSbt, rebarBarType);
                                    }
                                }
                            }

                            // The last open run is always emitted after the loop.
                            res.Add(new RebarCreationData(curves, advancedWall.LocationLine.Direction,
                                cnt, advancedWall.Wall, dist, prevPoint.Point));
                        }
                        else
                        {
                            // A stirrup with no aligned points becomes a set of one with zero
                            // spacing.
                            res.Add(new RebarCreationData(curves, advancedWall.LocationLine.Direction, 1, advancedWall.Wall,
                                0, point.Point));
                        }
                    }
                }
            }
            else
            {
                // не поворачиваем хомут - он вертикален - нужна сортировка по Z
                if (rd.StirrupGirthType == StirrupGirthType.HorizontalBars)
                {
                    // Stirrups girthing horizontal bars are laid out row by row along the wall
                    // direction.
                    var hOffset = advancedWall.GetBackgroundHorizontalRebarOffset();
                    var direction = advancedWall.LocationLine.Direction;
                    // Здесь хомут изображает горизонталь
                    // Сформируем ряды точек
                    foreach (BackgroundReinforcementStirrupPointsRow row in rows)
                    {
                        var sortedPoints = row.GetAllSortedPoints();
                        res.AddRange(GetStirrupsSortedDataFromPoints(advancedWall, sortedPoints, hOffset,
                            hookRadiusForSbt, rebarBarType, direction));
                    }
                }
                else
                {
                    // Здесь хомут изображает вертикаль
                    var hOffset = advancedWall.Wall.Width / 2 - rd.VerticalBinding.MmToFt();
                    var direction = XYZ.BasisZ;
                    // Надо сгруппировать точки по столбцам и отсечь повторяющиеся пересечения (например, между хомутами по вертикали)
                    var sortedArms = new List<List<StirrupPoint>>();
                    foreach (BackgroundReinforcementStirrupPointsRow row in rows)
                    {
                        var sortedPointsInRow = row.GetAllSortedPoints();
                        foreach (var stirrupPoint in sortedPointsInRow)
                        {
                            var added = false;
                            foreach (var stirrupPointsInColumn in sortedArms)
                            {
                                if (Math.Abs(stirrupPointsInColumn.First().Point.X - stirrupPoint.Point.X) < 0.01 &&
                                    Math.Abs(stirrupPointsInColumn.First().Point.Y - stirrupPoint.Point.Y) < 0.01)
                                {
                                    added = true;
                                    stirrupPointsInColumn.Add(stirrupPoint);
                                    break;
                                }
                            }

                            if (!added)
                                sortedArms.Add(new List<StirrupPoint> { stirrupPoint });
                        }
                    }
                    // Колонки получились
                    foreach (var sortedPointsList in sortedArms)
                    {
                        // Each column is sorted upward so that sets are built along Z.
                        sortedPointsList.Sort((p1, p2) => p1.Point.Z.CompareTo(p2.Point.Z));
                        res.AddRange(GetStirrupsSortedDataFromPoints(advancedWall, sortedPointsList, hOffset, hookRadiusForSbt,
                            rebarBarType, direction));
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Расчет данных для П-образных стержней у торцов
        /// </summary>
        /// <param name="advancedWall">Стена</param>
        /// <param name="rebarBarType">Тип арматурного стержня для П-образного стержня</param>
        /// <returns></returns>
        public static List<RebarCreationData> CalculateDataForWallEndsUShapedRebars(AdvancedWall advancedWall, RebarBarType rebarBarType)
        {
            var res = new List<RebarCreationData>();
            var rd = advancedWall.ReinforcementData;

            // Добавим П-образные вертикальные стержни, если требуется
            if (rd.UshapedVerticalCreate)
            {
                // The U-bar width subtracts twice the cover adjusted by the vertical and U-bar
                // radii. With a 200 mm wall, 30 mm cover, 12 mm vertical and 10 mm U-bars, the
                // default gives 200 − 2·(30 − 6 − 5) = 162 mm, and Inside gives 200 − 2·(30 + 6 +
                // 5) = 118 mm.
                var endsCover = rd.HorizontalEndCover;
                var lowestPoint = advancedWall.GetVerticalDisplacementForDetails();
                var vbf = rd.VerticalRebarBarType.ModelDiameterFt;
                var hbf = rd.UshapedVerticalRebarBarType.ModelDiameterFt;
                var widthInFt = advancedWall.Wall.Width - (rd.VerticalBinding.MmToFt() - vbf / 2 -
                                hbf / 2) * 2;
                if (rd.HorizontalLocation == BackgroundHorizontalRebarsLocation.Inside)
                    widthInFt = advancedWall.Wall.Width - (rd.VerticalBinding.MmToFt() + vbf / 2 +
                                    hbf / 2) * 2;
                // The leg length is reduced by half the U-bar diameter.
                var lengthInFt = rd.UshapedVerticalLength.MmToFt() - hbf / 2;
                // ReSharper disable PossibleNullReferenceException
                if (advancedWall.AdvancedEnd0Intersection == null && advancedWall.PointsOfHorizontalRebarsForWall0End != null)
                {
                    // Sort by z
                    advancedWall.PointsOfHorizontalRebarsForWall0End.Sort((p1, p2) => p1.Z.CompareTo(p2.Z));

                    // Direction from end 0 toward end 1, so the legs point into the wall.
                    var endsDirection = (advancedWall.LocationLine.GetEndPoint(1) - advancedWall.LocationLine.GetEndPoint(0)).Normalize();
                    // The iteration runs backward so that RemoveAt does not shift indices still to
                    // be visited; the list on the wall is sorted and pruned in place.
                    for (int i = advancedWall.PointsOfHorizontalRebarsForWall0End.Count - 1; i >= 0; i--)
                    {
                        // Создаем линию и проверяем ее пересчение с оболочкой
                        var line = Line.CreateBound(advancedWall.PointsOfHorizontalRebarsForWall0End[i], advancedWall.PointsOfHorizontalRebarsForWall0End[i] + (endsDirection * lengthInFt));
                        // If the leg line has no segment inside the wall solid, the bar would not
                        // be embedded, so its point is dropped.
                        var res0 = advancedWall.Geometry.WallSolid.IntersectWithCurve(line, new SolidCurveIntersectionOptions() { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside });
                        if (res0.SegmentCount == 0)
                            advancedWall.PointsOfHorizontalRebarsForWall0End.RemoveAt(i);
                    }

                    // The remaining points become sets along Z from the lowest point, and each
                    // shape is built from the point, the inward direction, the width, the length
                    // and the end cover.
                    res.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(advancedWall.PointsOfHorizontalRebarsForWall0End, XYZ.BasisZ, lowestPoint, advancedWall.Wall, (xyz, _) =>
                        ReinforcementShapeCreator.GetCurvesForUShapedRebar(xyz, endsDirection, advancedWall, rebarBarType, widthInFt, lengthInFt, endsCover)));
                }

                // End 1 gets the same treatment as end 0, only when it has no intersection and has
                // a point list.
                if (advancedWall.AdvancedEnd1Intersection == null && advancedWall.PointsOfHorizontalRebarsForWall1End != null)
                {
                    advancedWall.PointsOfHorizontalRebarsForWall1End.Sort((p1, p2) => p1.Z.CompareTo(p2.Z));
                    // The direction is reversed relative to end 0 so that the legs again point
                    // into the wall.
                    var endsDirection = (advancedWall.LocationLine.GetEndPoint(0) - advancedWall.LocationLine.GetEndPoint(1)).Normalize();

                    // The backward removal is for the same reason as at end 0.
                    for (int i = advancedWall.PointsOfHorizontalRebarsForWall1End.Count - 1; i >= 0; i--)
                    {
                        // Создаем линию и проверяем ее пересчение с оболочкой
                        var line = Line.CreateBound(advancedWall.PointsOfHorizontalRebarsForWall1End[i], advancedWall.PointsOfHorizontalRebarsForWall1End[i] + (endsDirection * lengthInFt));
                        var res0 = advancedWall.Geometry.WallSolid.IntersectWithCurve(line, new SolidCurveIntersectionOptions() { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside });
                        if (res0.SegmentCount == 0)
                            advancedWall.PointsOfHorizontalRebarsForWall1End.RemoveAt(i);
                    }

                    res.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(advancedWall.PointsOfHorizontalRebarsForWall1End, XYZ.BasisZ, lowestPoint, advancedWall.Wall, (xyz, _) =>
                        ReinforcementShapeCreator.GetCurvesForUShapedRebar(xyz, endsDirection, advancedWall, rebarBarType, widthInFt, lengthInFt, endsCover)));
                }
                // ReSharper restore PossibleNullReferenceException
            }
            // The list is empty when U-shaped vertical bars are not requested or neither end
            // qualifies.
            return res;
        }
    }
}
