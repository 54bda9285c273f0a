/*
 * Builds rebar creation data for reinforcement around a wall opening: straight diagonal bars at
 * the two top or two bottom corners, and closed tied stirrups along the top and bottom edges or
 * the left and right edges. Each method reads the host wall's background reinforcement settings
 * and the opening's own reinforcement settings. It takes the opening's bounding box lines
 * projected onto the wall plane, keeps only the edges it needs, and offsets points from them by
 * bindings and bar diameters. It then hands those points or curves to OpeningsHelper,
 * ReinforcementShapeCreator and RebarSketchUtils, which turn them into RebarCreationData. The
 * stirrup methods either place one stirrup at each crossing with background bars or spread
 * stirrups by a step along the edge. No state is kept between calls, and each method returns its
 * own new list.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Utils;
using jalviTec.Enums;
using jalviTec.Models;
using jalviTec.Models.ReinforcementAdvancedData;
using jalviTec.Utils.ReinforcementCalculation;
using Reinforcement.Common.Models;
using Reinforcement.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using RenbeRia.Models;
using ModPlusAPI;
using Reinforcement.Common.Models.ShapeHolders;

namespace jalviTec.Utils
{
    /// <summary>
    /// Расчет создания арматуры
    /// </summary>
    public static partial class ReinforcementCalculationService
    {
        /// <summary>
        /// Расчет параметров диагональной арматуры проема
        /// </summary>
        /// <param name="advancedOpening">Проем</param>
        /// <param name="isTop">Верхняя?</param>
        /// <returns>Список параметров для создания арматурных элементов стены</returns>
        public static List<RebarCreationData> CalculateDataForOpeningDiagonalRebars(
            AdvancedOpening advancedOpening,
            bool isTop)
        {
            // Stays empty, and is returned as is, when the projected bounding box is not a
            // List<Line> or yields fewer than three distinct points.
            List<RebarCreationData> result = new List<RebarCreationData>();

            WallOpeningReinforcementData reinforcementData = advancedOpening.ReinforcementData;
            // The Background values come from the host wall's settings; the names ending in R hold
            // bar diameters.
            double backVerticalR = advancedOpening.AdvancedWall.ReinforcementData.VerticalRebarBarType.ModelDiameterFt;
            double backHorizontalR = advancedOpening.AdvancedWall.ReinforcementData.HorizontalRebarBarType.ModelDiameterFt;
            double backVerticalBinding
                = advancedOpening.AdvancedWall.ReinforcementData.VerticalBinding.MmToFt();
            bool backHorizontalInside = advancedOpening.AdvancedWall.ReinforcementData.HorizontalLocation ==
                                        BackgroundHorizontalRebarsLocation.Inside;
            // Kept as the raw integer and passed unconverted to GetStraightRebarData, unlike the
            // other lengths here, which go through MmToFt.
            int backVerticalCover = advancedOpening.AdvancedWall.ReinforcementData.VerticalEndCover;
            // The isTop flag picks every diagonal parameter from either the top set or the bottom
            // set of the opening settings.
            double rebarD = isTop
                ? reinforcementData.TopDiagonalRebarBarType.ModelDiameterFt
                : reinforcementData.BottomDiagonalRebarBarType.ModelDiameterFt;
            double rebarStep = isTop
                ? reinforcementData.TopDiagonalRebarOffset.MmToFt()
                : reinforcementData.BottomDiagonalRebarOffset.MmToFt();
            double rebarLength = isTop
                ? reinforcementData.TopDiagonalLength.MmToFt()
                : reinforcementData.BottomDiagonalLength.MmToFt();
            int count = isTop
                ? reinforcementData.TopDiagonalRowCount
                : reinforcementData.BottomDiagonalRowCount;
            double diagonalStep = isTop
                ? reinforcementData.TopDiagonalStep.MmToFt()
                : reinforcementData.BottomDiagonalStep.MmToFt();

            // When the projection is not a List<Line>, no diagonals are produced and the empty
            // list is returned.
            if (advancedOpening.BoundingBoxProjectedOnWallPlane is List<Line> bbProjected)
            {
                List<XYZ> bbPoints = new List<XYZ>();
                bbProjected.ForEach(line =>
                {
                    // Neighbouring bounding box lines share endpoints, so near-equal points are
                    // merged; a rectangle of four lines gives four corner points.
                    bbPoints.AddIfNotSimilar(line.GetEndPoint(0));
                    bbPoints.AddIfNotSimilar(line.GetEndPoint(1));
                });
                // At least three distinct corners are needed before the two extreme corners can be
                // chosen below.
                if (bbPoints.Count > 2)
                {
                    // The top horizontal bar diameter is used here for both the top and the bottom
                    // diagonals.
                    double bhOffset = reinforcementData.TopHorizontalRebarBarType.ModelDiameterFt;
                    // The two bar layers are placed at ±(Width/2 − alongOffset) along the wall
                    // Orientation, so this is the depth each layer sits inside that boundary.
                    // Example: binding 0.1, background vertical 0.04, opening vertical 0.04,
                    // bhOffset 0.04, rebarD 0.04 gives 0.1 − 0.02 + 0.04 + 0.04 + 0.02 = 0.18.
                    double alongOffset = backVerticalBinding
                                         - backVerticalR / 2
                                         + reinforcementData.VerticalRebarBarType.ModelDiameterFt
                                         + bhOffset + rebarD / 2;
                    // Without opening vertical bars, that diameter drops out and the half
                    // background diameter is added instead of subtracted.
                    if (!reinforcementData.NeedVerticalRebars)
                        alongOffset = backVerticalBinding + backVerticalR / 2 + bhOffset + rebarD / 2;
                    // Background horizontal bars lying inside push the diagonals deeper by one
                    // background horizontal diameter, and this overrides both values above.
                    if (backHorizontalInside)
                    {
                        if (reinforcementData.NeedVerticalRebars)
                            alongOffset = backVerticalBinding
                                          + backVerticalR / 2
                                          + backHorizontalR
                                          + reinforcementData.VerticalRebarBarType.ModelDiameterFt
                                          + bhOffset + rebarD / 2;
                        else
                            alongOffset = backVerticalBinding
                                          + backVerticalR / 2
                                          + backHorizontalR
                                          + bhOffset + rebarD / 2;
                    }

                    var points = new List<XYZ>();
                    // After the ascending sort by Z, the first two points are the lowest corners;
                    // reversing makes them the highest for the top case, so points holds the two
                    // corners of the chosen edge.
                    bbPoints.Sort((p1, p2) => p1.Z.CompareTo(p2.Z));
                    if (isTop)
                        bbPoints.Reverse();
                    points.Add(bbPoints[0]);
                    points.Add(bbPoints[1]);

                    List<XYZ> rect = new List<XYZ>();
                    rect.AddRange(points);
                    // Each edge corner is shifted by the edge length toward the opening, which
                    // forms a square. Its center lies half an edge length in from the edge, so
                    // (point − center) points outward at 45° from each corner.
                    double add = points.Last().DistanceTo(points.First());
                    rect.Add(new XYZ(
                        points.First().X, points.First().Y,
                        isTop ? points.First().Z - add : points.First().Z + add));
                    rect.Add(new XYZ(
                        points.Last().X, points.Last().Y,
                        isTop ? points.Last().Z - add : points.Last().Z + add));
                    // Example: top edge from (0,0,3) to (2,0,3) gives add = 2 and extra corners
                    // (0,0,1) and (2,0,1), with center (1,0,2). For corner (0,0,3), point − center
                    // = (−1,0,1), a 45° up-left diagonal.
                    var center = rect.GetCenterPoint();

                    // Each of the two corners gets two layers of bars, one on each side of the
                    // wall centre plane.
                    foreach (XYZ point in points)
                    {
                        // Точки максимального отступа берем из проекции опорного контура
                        // на основной контур арматуры без учета диагональной арматуры 
                        XYZ upMaxOffsetPoint = point + (point - center).Normalize() * rebarStep
                                                     + advancedOpening.AdvancedWall.Wall.Orientation * ((advancedOpening.Width / 2) - alongOffset);
                        // Crossing the diagonal direction with the wall Orientation gives a
                        // direction perpendicular to the diagonal. The bar runs along it, centered
                        // on upMaxOffsetPoint, with total length rebarLength.
                        XYZ rightMaxOffsetPoint = upMaxOffsetPoint +
                                                  (point - center).Normalize().CrossProduct(advancedOpening.AdvancedWall.Wall.Orientation)
                                                  * (rebarLength / 2);
                        XYZ leftMaxOffsetPoint = upMaxOffsetPoint -
                                                 (point - center).Normalize().CrossProduct(advancedOpening.AdvancedWall.Wall.Orientation)
                                                 * (rebarLength / 2);

                        // A null line is skipped, so that layer contributes no data.
                        Line line = RenbeRia.Utils.GeometryUtils.TryCreateLine(rightMaxOffsetPoint, leftMaxOffsetPoint);
                        if (line != null)
                        {
                            // The outward diagonal direction, the row count and diagonalStep go
                            // with the line so the helper can build the rows for this corner and
                            // layer.
                            result.AddRange(OpeningsHelper.GetStraightRebarData(
                                    line, advancedOpening, (point - center).Normalize(), count, diagonalStep,
                                    backVerticalCover));
                        }

                        // Второй ряд арматуры
                        upMaxOffsetPoint = point + (point - center).Normalize() * rebarStep
                                                 - advancedOpening.AdvancedWall.Wall.Orientation * ((advancedOpening.Width / 2) - alongOffset);
                        rightMaxOffsetPoint = upMaxOffsetPoint +
                                              (point - center).Normalize().CrossProduct(advancedOpening.AdvancedWall.Wall.Orientation)
                                             * (rebarLength / 2);
                        leftMaxOffsetPoint = upMaxOffsetPoint -
                                             (point - center).Normalize().CrossProduct(advancedOpening.AdvancedWall.Wall.Orientation)
                                             * (rebarLength / 2);

                        line = RenbeRia.Utils.GeometryUtils.TryCreateLine(rightMaxOffsetPoint, leftMaxOffsetPoint);
                        if (line != null)
                        {
                            result.AddRange(OpeningsHelper.GetStraightRebarData(
                                    line, advancedOpening, (point - center).Normalize(), count, diagonalStep,
                                    backVerticalCover));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds stirrups for the top or bottom edge of the opening; Left and Right are rejected
        /// with ArgumentException before anything is computed.
        /// </summary>
        private static List<RebarCreationData> CalculateDataForOpeningHorizontalTiedStirrups(
            AdvancedOpening advancedOpening,
            OpeningTiedStirrupPosition position)
        {
            if (position == OpeningTiedStirrupPosition.Left || position == OpeningTiedStirrupPosition.Right)
                throw new ArgumentException("Not valid position", nameof(position));

            List<RebarCreationData> result = new List<RebarCreationData>();

            WallOpeningReinforcementData reinforcementData = advancedOpening.ReinforcementData;
            double backVerticalR = advancedOpening.AdvancedWall.ReinforcementData.VerticalRebarBarType.ModelDiameterFt;
            double backVerticalBinding = advancedOpening.AdvancedWall.ReinforcementData.VerticalBinding.MmToFt();
            // Unlike the diagonal method, the horizontal diameter here comes from the opening's
            // own top or bottom bars, not from the wall.
            double backHorizontalR = position == OpeningTiedStirrupPosition.Top
                ? reinforcementData.TopHorizontalRebarBarType.ModelDiameterFt
                : reinforcementData.BottomHorizontalRebarBarType.ModelDiameterFt;
            // The integer step is kept for comparison with the U-shaped bar step and for
            // GetCountAndAlongOffsetForDetail; stepFt is used for spacing the stirrups.
            int step = position == OpeningTiedStirrupPosition.Top
                ? reinforcementData.TopTiedStirrupsStep
                : reinforcementData.BottomTiedStirrupsStep;
            double stepFt = step.MmToFt();
            double rebarD = position == OpeningTiedStirrupPosition.Top
                ? reinforcementData.TopTiedStirrupsRebarBarType.ModelDiameterFt
                : reinforcementData.BottomTiedStirrupsRebarBarType.ModelDiameterFt;
            double offset = position == OpeningTiedStirrupPosition.Top
                ? reinforcementData.TopHorizontalRebarsOffset.MmToFt()
                : reinforcementData.BottomHorizontalRebarsOffset.MmToFt();
            double backStep = position == OpeningTiedStirrupPosition.Top
                ? reinforcementData.TopHorizontalStep.MmToFt()
                : reinforcementData.BottomHorizontalStep.MmToFt();
            int rowCount = position == OpeningTiedStirrupPosition.Top
                ? reinforcementData.TopHorizontalRowCount
                : reinforcementData.BottomHorizontalRowCount;
            OpeningTiedStirrupLayout layout = position == OpeningTiedStirrupPosition.Top
                ? reinforcementData.TopTiedStirrupsLayout
                : reinforcementData.BottomTiedStirrupsLayout;
            double anchoring = position == OpeningTiedStirrupPosition.Top
                ? reinforcementData.TopHorizontalAnchoring.MmToFt()
                : reinforcementData.BottomHorizontalAnchoring.MmToFt();
            bool useStepOfBackgroundReinforcement = position == OpeningTiedStirrupPosition.Top
                ? reinforcementData.TopTiedStirrupsUseStepOfBackgroundReinforcement
                : reinforcementData.BottomTiedStirrupsUseStepOfBackgroundReinforcement;

            // Заранее вычислим вырезанные фоновые линии
            List<Line> backLines = new List<Line>();
            // Background lines are only needed when stirrups follow background bar positions;
            // otherwise backLines stays empty.
            if (useStepOfBackgroundReinforcement)
            {
                double endsCover = advancedOpening.AdvancedWall.ReinforcementData.VerticalEndCover.MmToFt();
                // Only FirstLine of each vertical background pair is used. It is projected onto
                // the wall location plane and lengthened by the end cover so crossings near its
                // ends still register.
                backLines.AddRange(
                    advancedOpening.AdvancedWall.LinesOfBackgroundVerticalRebars.Select(
                        pair =>
                            pair.FirstLine.GetProjected(advancedOpening.AdvancedWall.LocationPlane).GetExtended(endsCover)));
            }

            // Сначала вычислим шаг П-образной арматуры для выбора корректного шага хомутов
            // Сделаем это переопределенно для верхней и нижней хомутовой арматуры
            double backURebarD = 0;
            // The condition reads as (step equal to the U-shaped step and layout Parallel) or
            // (both U-shaped bars and stirrups use the background step). When it holds, stirrup
            // centers are shifted along the edge by one U-shaped bar diameter; otherwise
            // backURebarD stays 0.
            if (position == OpeningTiedStirrupPosition.Top
                && reinforcementData.NeedTopUShapedHorizontalRebars
                && (!(step != reinforcementData.TopUShapedHorizontalRebarStep
                     || layout != OpeningTiedStirrupLayout.Parallel)
                    || (reinforcementData.TopUShapedUseStepOfBackgroundReinforcement && useStepOfBackgroundReinforcement)))
            {
                backURebarD = reinforcementData.TopUShapedHorizontalRebarBarType.ModelDiameterFt;
            }
            else if (position == OpeningTiedStirrupPosition.Bottom
                     && reinforcementData.NeedBottomUShapedHorizontalRebars
                     && (!(step != reinforcementData.BottomUShapedHorizontalRebarStep
                          || layout != OpeningTiedStirrupLayout.Parallel)
                         || (reinforcementData.BottomUShapedUseStepOfBackgroundReinforcement && useStepOfBackgroundReinforcement)))
            {
                backURebarD = reinforcementData.BottomUShapedHorizontalRebarBarType.ModelDiameterFt;
            }

            // Продлим линии, установленные на граниы проемов, чтобы получить точки центров арматурных стержней
            var vector = advancedOpening.AdvancedWall.LocationLine.Direction;
            if (advancedOpening.BoundingBoxProjectedOnWallPlane is List<Line> bbProjected)
            {
                // Получим размеры балки для хомутов
                // Отступ по высоте
                double alongHOffset = offset - (backHorizontalR / 2) - (rebarD / 2);
                // Длина
                double rLength = advancedOpening.Width - ((backVerticalBinding + (backVerticalR / 2) - rebarD / 2) * 2);
                // Высота
                double rHeight = (backStep * (rowCount - 1)) + backHorizontalR + rebarD;

                // The horizontal plane through the opening center lets the edge origin be
                // projected vertically, so lineDir becomes a unit vector pointing up for the top
                // edge and down for the bottom edge.
                Plane plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, advancedOpening.GeometricCenter);
                foreach (Line line in bbProjected)
                {
                    // Only edges parallel or antiparallel to the wall direction, within 0.01 of
                    // the dot product, are kept.
                    if (Math.Abs(Math.Abs(line.Direction.DotProduct(vector)) - 1) > 0.01)
                        continue;

                    XYZ lineDir = (line.Origin - plane.ProjectOnto(line.Origin)).Normalize();

                    // Edges on the wrong side of the center are skipped: a downward lineDir for
                    // Top, an upward one for Bottom.
                    switch (position)
                    {
                        case OpeningTiedStirrupPosition.Top
                            when lineDir.Z < 0:
                        case OpeningTiedStirrupPosition.Bottom
                            when lineDir.Z > 0:
                            continue;
                    }

                    // The Parallel layout uses the edge as is; any other layout lengthens it by
                    // the anchoring length.
                    Line l = layout == OpeningTiedStirrupLayout.Parallel
                        ? line
                        : line.GetExtended(anchoring);
                    // The line is flipped when it points against the wall direction, so its start
                    // point and Direction are consistent for sorting and placement.
                    if (Math.Abs(l.Direction.DotProduct(advancedOpening.AdvancedWall.LocationLine.Direction) - 1) >
                        0.01)
                        l = l.GetSwapped();
                    // Trims the line to the wall's union solid, keeping the horizontal end cover.
                    l = RebarSketchUtils.GetLineIntersectedWithSolid(
                            l, advancedOpening.AdvancedWall.GetUnionSolid(),
                            advancedOpening.AdvancedWall.ReinforcementData.HorizontalEndCover);

                    // Если перекрыто вырезанной арматурой, то размеры для всех одинаковые
                    if (useStepOfBackgroundReinforcement)
                    {
                        // In this mode every stirrup shares the same size and is placed at a
                        // background bar crossing.
                        List<BaseShapeHolder> shapes = new List<BaseShapeHolder>();
                        List<XYZ> centers = new List<XYZ>();
                        foreach (Line backLine in backLines)
                        {
                            if (RenbeRia.Utils.GeometryUtils.IsIntersectCurve(backLine, l, out var list))
                            {
                                // The center is moved from the crossing toward the edge side by
                                // alongHOffset, then along the edge by half a background vertical
                                // bar, half a stirrup and backURebarD.
                                centers.Add(
                                    list.First().Point + (lineDir * alongHOffset)
                                    + l.Direction * (NumericExtensions.GetHalf(backVerticalR) + NumericExtensions.GetHalf(rebarD) + backURebarD));
                            }
                        }

                        // Сортируем по дистанции от начала нижней линии
                        // т.к., GetIntersect возвращает в результат в произвольном порядке
                        var sortPoint = l.GetEndPoint(0);
                        // Ordering by distance from the start of l gives the shapes in a stable
                        // order along the edge.
                        centers = centers.OrderBy(p => p.DistanceTo(sortPoint)).ToList();

                        foreach (XYZ point in centers)
                        {
                            var curves = ReinforcementShapeCreator.GetCurvesForOpeningTiedStirrup(
                                point, rLength, rHeight, rebarD, lineDir, advancedOpening.AdvancedWall);
                            // Stirrups whose curves could not be built are dropped.
                            if (curves != null)
                                shapes.Add(new ShapeHolder(curves, point));
                        }

                        // All the shapes for this edge become rebar data laid out along
                        // l.Direction on the wall element.
                        result.AddRange(RebarSketchUtils.CreateReinforcementDataFromShapeLists(
                            shapes, l.Direction, advancedOpening.AdvancedWall.Element, null));
                    }
                    else
                    {
                        // Defaults to a single stirrup in the middle of l; the helper updates
                        // count and useLength through ref from the integer step and the line.
                        int count = 1;
                        double useLength = l.Length / 2;
                        OpeningsHelper.GetCountAndAlongOffsetForDetail(step, l, ref count, ref useLength);

                        // Размеры хомутов будут отличаться
                        var centerPoint = l.GetEndPoint(0) + lineDir * alongHOffset - l.Direction * backURebarD;
                        var p1 = centerPoint + (l.Direction * useLength);

                        var curves = ReinforcementShapeCreator.GetCurvesForOpeningTiedStirrup(
                            p1, rLength, rHeight, rebarD, lineDir, advancedOpening.AdvancedWall);
                        if (curves != null)
                        {
                            // The first stirrup's curves are repeated count times at stepFt along
                            // l.Direction.
                            result.AddRange(OpeningsHelper.GetRebarDataExceptSolid(
                                advancedOpening, curves, count, stepFt, l.Direction, true));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Vertical counterpart for the left and right edges; Top and Bottom are rejected with
        /// ArgumentException.
        /// </summary>
        private static List<RebarCreationData> CalculateDataForOpeningVerticalTiedStirrups(
            AdvancedOpening advancedOpening, OpeningTiedStirrupPosition position)
        {
            if (position == OpeningTiedStirrupPosition.Top || position == OpeningTiedStirrupPosition.Bottom)
                throw new ArgumentException("Not valid position", nameof(position));

            List<RebarCreationData> result = new List<RebarCreationData>();

            WallOpeningReinforcementData reinforcementData = advancedOpening.ReinforcementData;
            double backVerticalR = advancedOpening.AdvancedWall.ReinforcementData.VerticalRebarBarType.ModelDiameterFt;
            double backVerticalBinding = advancedOpening.AdvancedWall.ReinforcementData.VerticalBinding.MmToFt();
            double backHorizontalR = advancedOpening.AdvancedWall.ReinforcementData.HorizontalRebarBarType.ModelDiameterFt;
            // rebarD is the opening's vertical bar diameter, and rebarV is the stirrup bar
            // diameter.
            double rebarD = reinforcementData.VerticalRebarBarType.ModelDiameterFt;
            double step = reinforcementData.VerticalTiedStirrupsStep.MmToFt();
            double rebarV = reinforcementData.VerticalTiedStirrupsRebarBarType.ModelDiameterFt;
            XYZ vector = advancedOpening.AdvancedWall.LocationLine.Direction;
            bool backHorizontalInside = advancedOpening.AdvancedWall.ReinforcementData.HorizontalLocation ==
                                        BackgroundHorizontalRebarsLocation.Inside;
            bool useStepOfBackgroundReinforcement =
                reinforcementData.VerticalTiedStirrupsUseStepOfBackgroundReinforcement;

            // Заранее вычислим вырезанные фоновые линии
            List<Line> backLines = new List<Line>();
            // Horizontal background bars give the crossings here, each projected onto the location
            // plane and lengthened by the horizontal end cover.
            if (useStepOfBackgroundReinforcement)
            {
                double endsCover = advancedOpening.AdvancedWall.ReinforcementData.HorizontalEndCover.MmToFt();
                backLines.AddRange(
                    advancedOpening.AdvancedWall.LinesOfBackgroundHorizontalRebars.Select(
                        line => line.GetProjected(advancedOpening.AdvancedWall.LocationPlane).GetExtended(endsCover)));
            }

            // Сначала вычислим шаг П-образной арматуры для выбора корректного шага хомутов
            double backURebarD = 0;
            if (reinforcementData.NeedPshapedVerticalRebars)
            {
                // Same rule as for the horizontal stirrups, comparing the integer stirrup step
                // with the P-shaped bar step before conversion.
                if (!(reinforcementData.VerticalTiedStirrupsStep != reinforcementData.PshapedVerticalRebarStep
                     || reinforcementData.VerticalTiedStirrupsLayout != OpeningTiedStirrupLayout.Parallel)
                    || (reinforcementData.UShapedVerticalUseStepOfBackgroundReinforcement && useStepOfBackgroundReinforcement))
                {
                    backURebarD = reinforcementData.PshapedVerticalRebarBarType.ModelDiameterFt;
                }
            }

            if (advancedOpening.BoundingBoxProjectedOnWallPlane is List<Line> bbProjected)
            {
                // Example: binding 0.1, background vertical 0.04, rebarD 0.04 gives 0.1 − 0.02 +
                // 0.02 = 0.1. Inside background horizontal bars replace this with binding + half
                // vertical + horizontal diameter + half rebarD.
                double rebarsOffset = backVerticalBinding - backVerticalR / 2 + rebarD / 2;
                if (backHorizontalInside)
                    rebarsOffset = backVerticalBinding + backVerticalR / 2 + backHorizontalR + rebarD / 2;

                double alongVOffset = reinforcementData.VerticalRebarsOffset.MmToFt() - (rebarD / 2) - (rebarV / 2);
                // Example: with rebarsOffset 0.1, rebarD 0.04, rebarV 0.02 and Width 1.0, the
                // inset is 0.1 − 0.02 − 0.01 = 0.07, so rWidth = 0.86.
                double rWidth = advancedOpening.Width - ((rebarsOffset - (rebarD / 2) - (rebarV / 2)) * 2);
                // Высота
                double rHeight = (reinforcementData.VerticalStep.MmToFt() * (reinforcementData.VerticalRowCount - 1))
                                 + rebarD + rebarV;

                // This plane has the wall direction as its normal, so lineDir points along the
                // wall, left or right of the center.
                Plane plane = Plane.CreateByNormalAndOrigin(vector, advancedOpening.GeometricCenter);
                foreach (Line line in bbProjected)
                {
                    // Only edges running vertically, within 0.01 of the dot product, are kept.
                    if (Math.Abs(Math.Abs(line.Direction.DotProduct(XYZ.BasisZ)) - 1) > 0.01)
                        continue;

                    XYZ lineDir = (line.Origin - plane.ProjectOnto(line.Origin)).Normalize();

                    // Left keeps edges whose lineDir is about −vector, and Right keeps those at
                    // about +vector.
                    switch (position)
                    {
                        case OpeningTiedStirrupPosition.Left
                            when Math.Abs(lineDir.DotProduct(vector) - -1) > 0.01:
                        case OpeningTiedStirrupPosition.Right
                            when Math.Abs(lineDir.DotProduct(vector) - 1) > 0.01:
                            continue;
                    }

                    Line l = reinforcementData.VerticalTiedStirrupsLayout == OpeningTiedStirrupLayout.Parallel
                        ? line
                        : line.GetExtended(reinforcementData.VerticalAnchoring.MmToFt());
                    // The line is flipped to point along the wall's UpDirection, so start point
                    // and Direction are consistent.
                    if (Math.Abs(l.Direction.DotProduct(advancedOpening.AdvancedWall.UpDirection) - 1) > 0.01)
                        l = l.GetSwapped();
                    // Trimming uses the horizontal end cover here as well.
                    l = RebarSketchUtils.GetLineIntersectedWithSolid(
                            l, advancedOpening.AdvancedWall.GetUnionSolid(),
                            advancedOpening.AdvancedWall.ReinforcementData.HorizontalEndCover);

                    // Если перекрыто вырезанной арматурой, то размеры для всех одинаковые
                    if (useStepOfBackgroundReinforcement)
                    {
                        List<BaseShapeHolder> shapes = new List<BaseShapeHolder>();
                        List<XYZ> centers = new List<XYZ>();
                        foreach (Line backLine in backLines)
                        {
                            if (RenbeRia.Utils.GeometryUtils.IsIntersectCurve(backLine, l, out var list))
                            {
                                XYZ point = list.First().Point + (lineDir * alongVOffset)
                                                               + l.Direction * (NumericExtensions.GetHalf(backVerticalR) +
                                                                                NumericExtensions.GetHalf(rebarV) +
                                                                                backURebarD);
                                // Crossings that land on an already collected center are skipped,
                                // so each position yields one stirrup.
                                if (!GeometryUtils.HasSimilarPoint(centers, point))
                                    centers.Add(point);
                            }
                        }

                        // Сортируем по дистанции от начала нижней линии
                        // т.к., GetIntersect возвращает в результат в произвольном порядке
                        var sortPoint = l.GetEndPoint(0);
                        centers = centers.OrderBy(p => p.DistanceTo(sortPoint)).ToList();

                        foreach (XYZ point in centers)
                        {
                            var curves = ReinforcementShapeCreator.GetCurvesForOpeningTiedStirrup(
                                point, rWidth, rHeight, rebarV, lineDir, advancedOpening.AdvancedWall);
                            if (curves != null)
                            {
                                shapes.Add(new ShapeHolder(curves, point));
                            }
                        }

                        result.AddRange(RebarSketchUtils.CreateReinforcementDataFromShapeLists(
                            shapes, l.Direction, advancedOpening.AdvancedWall.Element, null));
                    }
                    else
                    {
                        int count = 1;
                        double useLength = l.Length / 2;
                        OpeningsHelper.GetCountAndAlongOffsetForDetail(
                            reinforcementData.VerticalTiedStirrupsStep, l, ref count, ref useLength);

                        // Gets an extra outward shift for this side: the first corrected distance
                        // whose vector matches lineDir, or 0 when none matches.
                        double wInterfd = 0;
                        var foundD = advancedOpening.VerticalRebarsCorrectedDistances
                            .FirstOrDefault(t =>
                                Math.Abs(t.Item1.DotProduct(lineDir) - 1) < 0.01);
                        if (foundD is Tuple<XYZ, double> tuple)
                            wInterfd = tuple.Item2;

                        // Base point at the start of l, moved outward by alongVOffset plus the
                        // correction and back by backURebarD; p1 then moves along l by useLength.
                        var centerPoint = l.GetEndPoint(0) + lineDir * (alongVOffset + wInterfd) -
                                          l.Direction * backURebarD;
                        var p1 = centerPoint + (l.Direction * useLength);

                        var curves = ReinforcementShapeCreator.GetCurvesForOpeningTiedStirrup(
                            p1, rWidth, rHeight, rebarV, lineDir, advancedOpening.AdvancedWall);
                        if (curves != null)
                        {
                            // Repeats the stirrup count times at the converted step along
                            // l.Direction.
                            result.AddRange(OpeningsHelper.GetRebarDataExceptSolid(
                                advancedOpening, curves, count, step, l.Direction, true));
                        }
                    }
                }
            }

            // Empty when the projection is not a List<Line> or no edge matched the requested side.
            return result;
        }
    }
}
