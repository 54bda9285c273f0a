/*
 * Computes where beam reinforcement goes in the Revit model: the longitudinal working bars, the
 * points and shapes of the transverse bars, and detailing data where beams meet. The longitudinal
 * builders start from each work rebar's offset in the beam profile. They run a line through the
 * beam solid along the axis and then shorten or extend its ends for cover, perpendicular beams,
 * columns or walls. Straight lines and bent shapes then go to RebarSketchUtils. The transverse
 * layout first splits the axis into spans at the faces of related elements (GetSpans), then steps
 * along each span to place points, and GetDataForCreateTransverseReinforcement draws a shape at
 * each point. Lengths in the settings are in millimetres and are converted with MmToFt; all
 * geometry is in Revit's internal feet.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Utils;
using elraBex.Enums;
using elraBex.Models;
using elraBex.Models.ReinforcementAdvancedData;
using elraBex.Models.RelativeElements;
using elraBex.Models.TransverseShapes;
using Reinforcement.Common.Enums;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.Intersections;
using Reinforcement.Common.Models.ShapeHolders;
using Reinforcement.Common.Models.TransverseShapes;
using Reinforcement.Common.Models.WorkRebarsPosition;
using Reinforcement.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UtilsGeomUtils = Reinforcement.Common.Utils.GeomUtils;

namespace elraBex.Utils;

/// <summary> Методы расчета размещения арматуры </summary>
public static class ReinforcementCalculationService
{
    #region Work rebars

    #region Longitudinal rebars

    // продольная рабочая арматура без внахлестов

    /// <summary> Данные для создания продольной рабочей арматуры без внахлестов </summary>
    public static List<RebarCreationData> GetDataForCreateLongitudinalReinforcementWithoutJoints(AdvancedBeam advancedColumn)
    {
        // Delegates to the shared one-line builder and only adds the last step: each finished bar
        // line is passed to GetReduced with the end cover. The builder is a lazy iterator, so
        // AddRange is what runs it. It yields only for Diameter or Elliptical profiles, so any
        // other profile gives an empty list here.
        List<RebarCreationData> result = [];
        double endsCover = advancedColumn.ReinforcementData.EndsWorkingRebarCover.MmToFt();
        result.AddRange(GetOneLineLongitudinalRebarsCreationData(
            advancedColumn,
            line => line.GetReduced(endsCover)));
        return result;
    }
    #endregion

    #region Longitudinal rebars
    // продольная рабочая арматура с внахлестом типа прямой а анкеровкой

    /// <summary> Данные для создания продольной рабочей арматуры с внахлестом типа прямой и анкеровкой </summary>
    public static List<RebarCreationData> GetDataForCreateLongitudinalReinforcementWithStraightJoints(
        AdvancedBeam advancedBeam)
    {
        List<RebarCreationData> result = [];

        AdvancedBeamRelations relations = advancedBeam.Relations;
        BeamReinforcementData rd = advancedBeam.ReinforcementData;
        // Straight anchorage length wanted inside a supporting column or wall. When the support is
        // shallower than this, the bar is either extended as far as the support allows or, for top
        // rows with the bend option, turned down by the remaining length.
        double anchorLength = rd.WorkRebarJointsStraightAnchoring.MmToFt();
        double endsCover = rd.EndsWorkingRebarCover.MmToFt();

        Line profileHorizontalLine = advancedBeam.Geometry.RectangularProfile.HorizontalLine;
        XYZ profileHorizontalVector = profileHorizontalLine.Direction;
        XYZ profileVerticalVector = advancedBeam.Geometry.RectangularProfile.VerticalLine.Direction;
        // Profile centre is the origin for every work rebar offset; the horizontal and vertical
        // profile directions are the offset axes.
        XYZ centerPoint = advancedBeam.Geometry.ProfileCurveLoop.GetCenterPoint();
        Line centroidLine = advancedBeam.Geometry.LongitudinalCentroidLine;
        // Everything below sits inside this check, so for profile types other than Diameter and
        // Elliptical the method returns an empty list.
        bool isRound = advancedBeam.Geometry.ProfileType
            is BeamProfileType.Diameter
            or BeamProfileType.Elliptical;

        if (isRound)
        {
            // Rows of bars that share one vertical offset, each ordered by horizontal offset;
            // empty rows are filtered out, so every processed row yields at least one line.
            IEnumerable<List<WorkRebarData>> rebarsDataBySide = GroupWorkRebarsByHorizontal(rd.WorkRebarsPosition.RebarsData);
            foreach (List<WorkRebarData> workRebars in
                     rebarsDataBySide.Where(l => l.Any()))
            {
                // isTop only decides the "Top" ExtData tag on the output. The bend decisions below
                // instead test the text of the first bar's RelativeWorkRebarPosition.
                bool isTop = workRebars.Any(r => r.IsTopRebar);
                List<Line> lines = [];
                foreach (WorkRebarData workRebarData in workRebars)
                {
                    XYZ pt = workRebarData.GetModelPosition(centerPoint, profileHorizontalVector, profileVerticalVector);
                    // The line runs one axis length to each side of the bar point, so it reaches
                    // past both beam ends; GetInsideLine then keeps the part inside the beam
                    // solid.
                    Line line = Line.CreateBound(
                        pt - centroidLine.Direction * centroidLine.Length,
                        pt + centroidLine.Direction * centroidLine.Length);
                    line = UtilsGeomUtils.GetInsideLine(advancedBeam.Geometry.Solid, line, true);
                    lines.Add(line);
                }

                if (!lines.Any())
                    continue;

                // Sort reference is a point one profile width back along the horizontal from the
                // first line's start. Distances from it grow along the horizontal direction, so
                // the row is ordered from one side to the other.
                XYZ ptForSort = lines.First().GetEndPoint(0) - profileHorizontalVector * profileHorizontalLine.Length;
                lines.Sort((l1, l2) => l1.GetEndPoint(0).DistanceTo(ptForSort).CompareTo(l2.GetEndPoint(0).DistanceTo(ptForSort)));

                // хак для предотвращения ошибки вылета при создании арматуры по контуру соединения при
                // наличии плит или других перекрещивающихся балок на концах, рассчитанных ранее
                List<BaseShapeHolder> allStraightShapes = [];
                List<BaseShapeHolder> allLShapes = [];
                // Runs backwards because bars that get a bent leg are removed with RemoveAt(i),
                // which leaves lower indices valid. It also means shapes are collected in reverse
                // order, which Reverse() undoes further down.
                for (int i = lines.Count - 1; i >= 0; i--)
                {
                    // shape collects the vertical anchor legs of this bar. The two flags record
                    // which end got a leg, which decides how the main line is joined to them.
                    List<Curve> shape = [];
                    bool isStartPointTop = false;
                    bool isEndPointTop = false;

                    #region Концы

                    // Start end with interlacing. The probe runs from one axis length before the
                    // bar start up to its end; its part inside the perpendicular beam says how far
                    // the bar can pass into it. The bar is extended by that length minus the
                    // cover. With no overlap it is only shortened by the cover.
                    if (relations.StartPerpendicularBeam != null && rd.InterlacingWithPerpendicularBeams)
                    {
                        Line helpLine = Line.CreateBound(
                            lines[i].GetEndPoint(0) - lines[i].Direction * centroidLine.Length, lines[i].GetEndPoint(1));
                        helpLine = GeometryUtils.GetInsideLine(relations.StartPerpendicularBeam.Geometry.Solid, helpLine);
                        if (helpLine != null)
                        {
                            lines[i] = Line.CreateBound(
                                lines[i].GetEndPoint(0) - lines[i].Direction * helpLine.Length + lines[i].Direction * endsCover,
                                lines[i].GetEndPoint(1));
                        }
                        else
                        {
                            lines[i] = Line.CreateBound(
                                lines[i].GetEndPoint(0) + lines[i].Direction * endsCover,
                                lines[i].GetEndPoint(1));
                        }
                    }
                    else
                    {
                        // No column or wall at the start, so the bar only keeps the end cover.
                        if (relations.StartColumn == null && relations.StartWall == null)
                        {
                            lines[i] = Line.CreateBound(
                                lines[i].GetEndPoint(0) + lines[i].Direction * endsCover,
                                lines[i].GetEndPoint(1));
                        }
                        else
                        {
                            // Probe at the beam's lower Z, running one axis length back from the
                            // bar start. Clipped to the column solid (or the wall solid when there
                            // is no column), its length is the support depth along the beam.
                            Line helpLine = Line.CreateBound(lines[i].GetEndPoint(0).GetWithZ(advancedBeam.Geometry.LowerZ) - lines[i].Direction * centroidLine.Length, lines[i].GetEndPoint(0).GetWithZ(advancedBeam.Geometry.LowerZ));
                            if (relations.StartColumn != null)
                                helpLine = GeometryUtils.GetInsideLine(relations.StartColumn.Solid, helpLine);
                            else if (relations.StartWall != null)
                                helpLine = GeometryUtils.GetInsideLine(relations.StartWall.Solid, helpLine);

                            // Support depth smaller than the anchorage. If the probe found nothing
                            // (helpLine null), the else branch below runs instead.
                            if (helpLine != null && anchorLength > helpLine.Length)
                            {
                                if (workRebars.First().RelativeWorkRebarPosition.ToString().Contains("Top") && rd.WorkRebarJointsBendTopBarsIfNoSpace)
                                {
                                    // Example: support 300 mm deep, cover 30 mm, bar diameter 20
                                    // mm gives first = 300 − 30 − 10 = 260 mm of horizontal
                                    // extension. With a 500 mm anchorage, second = 240 mm is
                                    // turned down as a vertical leg. The leg is drawn from its
                                    // lower point up to the bend point, so the chain reads leg
                                    // then main line.
                                    double first = helpLine.Length - endsCover - (rd.WorkingRebarBarType.ModelDiameterFt / 2d);
                                    double second = anchorLength - first;
                                    XYZ tmpEndPoint = lines[i].GetEndPoint(0) - lines[i].Direction * first;
                                    lines[i] = Line.CreateBound(tmpEndPoint, lines[i].GetEndPoint(1));
                                    shape.Add(Line.CreateBound(tmpEndPoint - XYZ.BasisZ * second, tmpEndPoint));
                                    isStartPointTop = true;
                                }
                                else
                                {
                                    // Non-top rows, or the bend option off. With the option on,
                                    // the extension is depth − 2·cover − diameter; with it off,
                                    // depth − cover. For 300 mm depth, 30 mm cover and 20 mm bar
                                    // that is 220 mm versus 270 mm.
                                    if (rd.WorkRebarJointsBendTopBarsIfNoSpace)
                                    {
                                        lines[i] = Line.CreateBound(
                                            lines[i].GetEndPoint(0) - lines[i].Direction * (helpLine.Length - endsCover * 2 - rd.WorkingRebarBarType.ModelDiameterFt),
                                            lines[i].GetEndPoint(1));
                                    }
                                    else
                                    {
                                        lines[i] = Line.CreateBound(
                                            lines[i].GetEndPoint(0) - lines[i].Direction * (helpLine.Length - endsCover),
                                            lines[i].GetEndPoint(1));
                                    }
                                }
                            }
                            else
                            {
                                // Reached when the probe missed the support or the anchorage fits.
                                // Top rows with the bend option are shortened by the cover and get
                                // a downward leg of the full anchorage length. All other bars are
                                // extended straight by the full anchorage, even when the probe
                                // found no overlap.
                                if (workRebars.First().RelativeWorkRebarPosition.ToString().Contains("Top") && rd.WorkRebarJointsBendTopBarsIfNoSpace)
                                {
                                    XYZ tmpEndPoint = lines[i].GetEndPoint(0) + lines[i].Direction * endsCover;
                                    lines[i] = Line.CreateBound(tmpEndPoint, lines[i].GetEndPoint(1));
                                    shape.Add(Line.CreateBound(tmpEndPoint - XYZ.BasisZ * anchorLength, tmpEndPoint));
                                    isStartPointTop = true;
                                }
                                else
                                {
                                    lines[i] = Line.CreateBound(
                                        lines[i].GetEndPoint(0) - lines[i].Direction * anchorLength,
                                        lines[i].GetEndPoint(1));
                                }
                            }
                        }
                    }

                    // End side mirrors the start: same cases, with the probe running forward from
                    // the bar end. Here the legs are drawn from the bend point downward, so the
                    // chain continues main line then leg.
                    if (relations.EndPerpendicularBeam != null && rd.InterlacingWithPerpendicularBeams)
                    {
                        Line helpLine = Line.CreateBound(
                            lines[i].GetEndPoint(1), lines[i].GetEndPoint(1) + lines[i].Direction * centroidLine.Length);
                        helpLine = GeometryUtils.GetInsideLine(relations.EndPerpendicularBeam.Geometry.Solid, helpLine);
                        if (helpLine != null)
                        {
                            lines[i] = Line.CreateBound(
                                lines[i].GetEndPoint(0), lines[i].GetEndPoint(1) + lines[i].Direction * helpLine.Length - lines[i].Direction * endsCover);
                        }
                        else
                        {
                            lines[i] = Line.CreateBound(
                                lines[i].GetEndPoint(0), lines[i].GetEndPoint(1) - lines[i].Direction * endsCover);
                        }
                    }
                    else
                    {
                        if (relations.EndColumn == null && relations.EndWall == null)
                        {
                            lines[i] = Line.CreateBound(
                                lines[i].GetEndPoint(0), lines[i].GetEndPoint(1) - lines[i].Direction * endsCover);
                        }
                        else
                        {
                            // Forward probe at lower Z from the bar end, clipped to the end column
                            // or, failing that, the end wall.
                            Line helpLine = Line.CreateBound(lines[i].GetEndPoint(1).GetWithZ(advancedBeam.Geometry.LowerZ),
                                lines[i].GetEndPoint(1).GetWithZ(advancedBeam.Geometry.LowerZ) + lines[i].Direction * centroidLine.Length);
                            if (relations.EndColumn != null)
                                helpLine = GeometryUtils.GetInsideLine(relations.EndColumn.Solid, helpLine);
                            else if (relations.EndWall != null)
                                helpLine = GeometryUtils.GetInsideLine(relations.EndWall.Solid, helpLine);

                            if (helpLine != null && anchorLength > helpLine.Length)
                            {
                                if (workRebars.First().RelativeWorkRebarPosition.ToString().Contains("Top") && rd.WorkRebarJointsBendTopBarsIfNoSpace)
                                {
                                    // Same split as at the start: the horizontal part goes cover
                                    // plus half a diameter short of the probe length and the rest
                                    // of the anchorage becomes the downward leg.
                                    double first = helpLine.Length - endsCover - (rd.WorkingRebarBarType.ModelDiameterFt / 2d);
                                    double second = anchorLength - first;
                                    XYZ tmpEndPoint = lines[i].GetEndPoint(1) + lines[i].Direction * first;
                                    lines[i] = Line.CreateBound(lines[i].GetEndPoint(0), tmpEndPoint);
                                    shape.Add(Line.CreateBound(tmpEndPoint, tmpEndPoint - XYZ.BasisZ * second));
                                    isEndPointTop = true;
                                }
                                else
                                {
                                    if (rd.WorkRebarJointsBendTopBarsIfNoSpace)
                                    {
                                        lines[i] = Line.CreateBound(
                                            lines[i].GetEndPoint(0),
                                            lines[i].GetEndPoint(1) + lines[i].Direction * (helpLine.Length - endsCover * 2 - rd.WorkingRebarBarType.ModelDiameterFt));
                                    }
                                    else
                                    {
                                        lines[i] = Line.CreateBound(
                                            lines[i].GetEndPoint(0),
                                            lines[i].GetEndPoint(1) + lines[i].Direction * (helpLine.Length - endsCover));
                                    }
                                }
                            }
                            else
                            {
                                if (workRebars.First().RelativeWorkRebarPosition.ToString().Contains("Top") && rd.WorkRebarJointsBendTopBarsIfNoSpace)
                                {
                                    XYZ tmpEndPoint = lines[i].GetEndPoint(1) - lines[i].Direction * endsCover;
                                    lines[i] = Line.CreateBound(lines[i].GetEndPoint(0), tmpEndPoint);
                                    shape.Add(Line.CreateBound(tmpEndPoint, tmpEndPoint - XYZ.BasisZ * anchorLength));
                                    isEndPointTop = true;
                                }
                                else
                                {
                                    lines[i] = Line.CreateBound(
                                        lines[i].GetEndPoint(0),
                                        lines[i].GetEndPoint(1) + lines[i].Direction * anchorLength);
                                }
                            }
                        }
                    }

                    #endregion

                    // добавление оставшегося куска линии в арматурный контур

                    if (shape.Any())
                    {
                        // With legs at both ends the main line goes between them, giving [start
                        // leg, main, end leg] in allLShapes. With one leg the main line is
                        // appended after a start leg or put before an end leg, so the curves stay
                        // joined in order. Each ShapeHolder's origin is the start of its first
                        // curve.
                        if (isStartPointTop && isEndPointTop)
                        {
                            shape.Insert(1, lines[i]);
                            allLShapes.Add(new ShapeHolder(shape, shape.First().GetEndPoint(0)));
                        }
                        else
                        {
                            if (isStartPointTop)
                                shape.Add(lines[i]);
                            else
                                shape.Insert(0, lines[i]);

                            allStraightShapes.Add(new ShapeHolder(shape, shape.First().GetEndPoint(0)));
                        }

                        // Bent bars leave the list, so only fully straight bars remain for the
                        // parallel-line pass below.
                        lines.RemoveAt(i);
                    }
                }

                if (allStraightShapes.Any())
                {
                    // Restores the row's sorted order, since the backward loop added these shapes
                    // last to first.
                    allStraightShapes.Reverse();
                    List<RebarCreationData> data1 = RebarSketchUtils.CreateReinforcementDataFromShapeLists(allStraightShapes, profileHorizontalVector, advancedBeam.Beam);
                    if (isTop)
                        data1.ForEach(d => d.ExtData = "Top");

                    result.AddRange(data1);
                }

                if (allLShapes.Any())
                {
                    // Bars with legs at both ends are sent as a separate group from the one-leg
                    // bars.
                    allLShapes.Reverse();
                    List<RebarCreationData> data2 = RebarSketchUtils.CreateReinforcementDataFromShapeLists(allLShapes, profileHorizontalVector, advancedBeam.Beam);
                    if (isTop)
                        data2.ForEach(d => d.ExtData = "Top");

                    result.AddRange(data2);
                }

                // общие параллельный линии
                if (lines.Any())
                {
                    // Remaining straight bars are sent as parallel lines, with the profile
                    // horizontal as the layout direction.
                    List<RebarCreationData> data3 = RebarSketchUtils.CreateReinforcementDataFromParallelLines(lines, profileHorizontalVector, advancedBeam.Beam, oneLinePerRebar: false);
                    if (isTop)
                        data3.ForEach(d => d.ExtData = "Top");

                    result.AddRange(data3);
                }
            }
        }

        return result;
    }

    #region Shared

    /// <summary>
    /// Builds straight bars only. Each row's bars are clipped to the beam solid and, with
    /// interlacing on, extended through the related perpendicular beams by their full inside
    /// length, with no cover taken off. modifyLineAction runs last, so the caller's adjustment sees
    /// the final extent. Output is produced lazily, one item at a time.
    /// </summary>
    private static IEnumerable<RebarCreationData> GetOneLineLongitudinalRebarsCreationData(
        AdvancedBeam advancedBeam,
        Func<Line, Line> modifyLineAction)
    {
        BeamReinforcementData rd = advancedBeam.ReinforcementData;
        XYZ profileHorizontalVector = advancedBeam.Geometry.RectangularProfile.HorizontalLine.Direction;
        XYZ profileVerticalVector = advancedBeam.Geometry.RectangularProfile.VerticalLine.Direction;
        XYZ centerPoint = advancedBeam.Geometry.ProfileCurveLoop.GetCenterPoint();
        Line centroidLine = advancedBeam.Geometry.LongitudinalCentroidLine;
        bool isRound = advancedBeam.Geometry.ProfileType
            is BeamProfileType.Diameter
            or BeamProfileType.Elliptical;
        // Only Diameter and Elliptical profiles produce data; any other profile yields nothing.
        if (isRound)
        {
            IEnumerable<List<WorkRebarData>> rebarsDataBySide = GroupWorkRebarsByHorizontal(rd.WorkRebarsPosition.RebarsData);
            foreach (List<WorkRebarData> workRebars in
                     rebarsDataBySide.Where(l => l.Any()))
            {
                bool isTop = workRebars.Any(r => r.IsTopRebar);
                List<Line> lines = [];
                foreach (WorkRebarData workRebarData in workRebars)
                {
                    XYZ pt = workRebarData.GetModelPosition(centerPoint, profileHorizontalVector, profileVerticalVector);
                    Line line = Line.CreateBound(pt - centroidLine.Direction * centroidLine.Length, pt + centroidLine.Direction * centroidLine.Length);
                    line = UtilsGeomUtils.GetInsideLine(advancedBeam.Geometry.Solid, line, true);

                    // The start is extended first, then the end probe runs forward from the
                    // current end point, so the two extensions do not affect each other.
                    if (rd.InterlacingWithPerpendicularBeams)
                    {
                        if (advancedBeam.Relations.StartPerpendicularBeam != null)
                        {
                            Line helpLine = Line.CreateBound(
                                line.GetEndPoint(0) - line.Direction * centroidLine.Length, line.GetEndPoint(1));
                            helpLine = GeometryUtils.GetInsideLine(advancedBeam.Relations.StartPerpendicularBeam.Geometry.Solid, helpLine);
                            if (helpLine != null)
                            {
                                line = Line.CreateBound(
                                    line.GetEndPoint(0) - line.Direction * helpLine.Length, line.GetEndPoint(1));
                            }
                        }

                        if (advancedBeam.Relations.EndPerpendicularBeam != null)
                        {
                            Line helpLine = Line.CreateBound(
                                line.GetEndPoint(1), line.GetEndPoint(1) + line.Direction * centroidLine.Length);
                            helpLine = GeometryUtils.GetInsideLine(advancedBeam.Relations.EndPerpendicularBeam.Geometry.Solid, helpLine);
                            if (helpLine != null)
                            {
                                line = Line.CreateBound(
                                    line.GetEndPoint(0), line.GetEndPoint(1) + line.Direction * helpLine.Length);
                            }
                        }
                    }

                    // Caller's line adjustment; for the no-joints case this is where the end cover
                    // is applied.
                    line = modifyLineAction(line);

                    lines.Add(line);
                }

                // Layout direction runs from the first bar's start to the last bar's start. For
                // example, bars at −100, 0 and 100 mm give the profile horizontal; a row with one
                // bar keeps the profile horizontal.
                XYZ direction = profileHorizontalVector;
                // Safe to take First: the row filter above guarantees each row has at least one
                // bar, so lines is not empty.
                XYZ fpt = lines.First().GetEndPoint(0);

                if (lines.Count > 1)
                {
                    XYZ lpt = lines.Last().GetEndPoint(0);
                    direction = (lpt - fpt).Normalize();
                }

                foreach (RebarCreationData data in RebarSketchUtils.CreateReinforcementDataFromParallelLines(lines, direction, advancedBeam.Beam, oneLinePerRebar: false))
                {
                    if (isTop)
                        data.ExtData = "Top";

                    yield return data;
                }
            }
        }
    }

    /// <summary>
    /// Bars with an exactly equal Y offset form one row, and bars are ordered by X inside it.
    /// GroupBy keeps rows in the order of their first bar in the input, and any tiny difference in
    /// Y starts a separate row.
    /// </summary>
    private static IEnumerable<List<WorkRebarData>> GroupWorkRebarsByHorizontal(IEnumerable<WorkRebarData> rebarsData)
    {
        return rebarsData
            .GroupBy(r => r.FromColumnCenterOffset.Y)
            .Select(grouping => grouping
                .OrderBy(w => w.FromColumnCenterOffset.X)
                .ToList());
    }
    #endregion
    #endregion
    #endregion

    #region Transverse layout

    #region Shared
    /// <summary> Получение пролетов (деление длины с учетом расположенных элементов) </summary>
    private static List<Span> GetSpans(AdvancedBeam advancedBeam)
    {
        Line centroidLine = advancedBeam.Geometry.LongitudinalCentroidLine;
        XYZ startPoint = centroidLine.GetEndPoint(0);
        XYZ centroidLineStart = startPoint;
        XYZ endPoint = centroidLine.GetEndPoint(1);
        // With processing of related elements turned off, or with no relations, the whole axis is
        // one Free span between planes normal to the axis at its two ends.
        if (!advancedBeam.ReinforcementData.TransverseLayoutProcessRelativeElements
            || !advancedBeam.Relations.HasRelationsForSpans)
        {
            return
            [
                new Span
                {
                    StartPlane = Plane.CreateByNormalAndOrigin(centroidLine.Direction, startPoint),
                    EndPlane = Plane.CreateByNormalAndOrigin(centroidLine.Direction, endPoint),
                    LengthFt = centroidLine.Length,
                    SpanType = SpanType.Free
                }
            ];
        }

        List<BaseRelativeElement> relativeElements = new();
        relativeElements.AddRange(advancedBeam.Relations.GetAllRelativeElementsForSpans());

        // Face points of the related elements, each tagged with its element and with that
        // element's start/end flags.
        List<PointAndElement> points = GetPoints(advancedBeam, relativeElements).ToList();
        // The beam's start and end are added as points with InvalidElementId unless an element
        // face already lies within 0.01 ft (about 3 mm) of them. This keeps span bounds from
        // doubling at the ends.
        if (!points.Any(p => p.Point.DistanceTo(startPoint) <= 0.01))
            points.Add(new PointAndElement
            {
                ElementId = ElementId.InvalidElementId,
                Point = startPoint
            });

        if (!points.Any(p => p.Point.DistanceTo(endPoint) <= 0.01))
            points.Add(new PointAndElement
            {
                ElementId = ElementId.InvalidElementId,
                Point = endPoint
            });

        // сортировка точек по направлению от начальной точки оси
        points.Sort((p1, p2) => p1.Point.DistanceTo(centroidLineStart).CompareTo(p2.Point.DistanceTo(centroidLineStart)));
        List<Span> spans = new();

        // Each pair of neighbouring sorted points bounds a span. Example: a 6000 mm beam with a
        // column under 2800–3200 mm gives points 0, 2800, 3200, 6000. The spans are 0–2800
        // FreeEnd, 2800–3200 AboveMiddleElement (same element) and 3200–6000 FreeEnd.
        for (int i = 1; i < points.Count; i++)
        {
            PointAndElement first = points[i - 1];
            PointAndElement second = points[i];
            Span newSpan = new()
            {
                StartPlane = Plane.CreateByNormalAndOrigin(centroidLine.Direction, first.Point),
                EndPlane = Plane.CreateByNormalAndOrigin(centroidLine.Direction, second.Point),
                LengthFt = first.Point.DistanceTo(second.Point)
            };
            // Two points from the same element, such as the two faces of one column, bound the
            // stretch over that element.
            if (first.ElementId == second.ElementId)
            {
                // первая и вторая точка принадлежат одному элементу - пролёт над элементом
                newSpan.SpanType = SpanType.AboveMiddleElement;
            }
            else
            {
                if (first.ElementId == ElementId.InvalidElementId)
                {
                    // первая точка - начало балки
                    // вторая точка - точка пересечения с элементом

                    newSpan.SpanType = second.IsStartElement
                        ? SpanType.AboveMiddleElement
                        : SpanType.FreeEnd;
                }
                else if (second.ElementId == ElementId.InvalidElementId)
                {
                    // первая точка - точка пересечения с элементом
                    // вторая точка - конец балки

                    newSpan.SpanType = first.IsEndElement
                        ? SpanType.AboveMiddleElement
                        : SpanType.FreeEnd;
                }
                else
                {
                    // первая точка - точка пересечения с элементом
                    // вторая точка - точка пересечения с другим элементом
                    // нет пролета над элементом

                    // Эти пролеты не пропускаются для того,
                    // чтобы в дальнейшем для них правильно выставлялись шаги тонкой раскладки
                    newSpan.SpanType = SpanType.Free;
                }
            }

            spans.Add(newSpan);
        }

        // пропускаем расчет для пролетов для элементов, которые должны быть учтены
        foreach (Span span in spans)
        {
            // The skip flag is set only when TransverseLayoutSkipUnderlyingElements is on. It then
            // applies to AboveMiddleElement and FreeStart spans, and no transverse points are
            // placed in them.
            span.SkipTransverseReinforcement = advancedBeam.ReinforcementData.TransverseLayoutSkipUnderlyingElements
                                               && span.SpanType is SpanType.AboveMiddleElement or SpanType.FreeStart;
        }

        return spans;
    }

    /// <summary>
    /// Counts the first span as following a skipped one, so layout there restarts from the span
    /// start plus the indent instead of stepping on from an earlier point.
    /// </summary>
    private static bool PreviousSpanSkiped(this List<Span> spans, int currentSpanIndex)
    {
        return currentSpanIndex == 0 || spans[currentSpanIndex - 1].SkipTransverseReinforcement;
    }

    /// <summary>
    /// Counts the last span as followed by a skipped one, so the end correction in
    /// GetTransverseLayoutPoints runs for it.
    /// </summary>
    private static bool NextSpanSkipped(this List<Span> spans, int currentSpanIndex)
    {
        return currentSpanIndex == spans.Count - 1 || spans[currentSpanIndex + 1].SkipTransverseReinforcement;
    }

    /// <summary> Точки пересечения с относительными элементами </summary>
    private static IEnumerable<PointAndElement> GetPoints(
        AdvancedBeam advancedBeam,
        IEnumerable<BaseRelativeElement> relativeElements)
    {
        // Face points are ranked by distance from this axis start point.
        XYZ centroidLineStart = advancedBeam.Geometry.LongitudinalCentroidLine.GetEndPoint(0);
        foreach (BaseRelativeElement relativeElement in relativeElements)
        {
            if (relativeElement == null)
                continue;

            // Если между данной точкой и центром тяжести точек имеется точек,
            // то будут добавлены крайние (ближние к данной и к центру тяжести)
            var helpList = GetPoints(advancedBeam, relativeElement.Solid, relativeElement.Id).ToList();
            // With more than two face points, only the nearest and the farthest from the axis
            // start are kept, so one element adds at most two span bounds.
            if (helpList.Count > 2)
            {
                helpList.Sort((p1, p2) => p1.Point.DistanceTo(centroidLineStart).CompareTo(p2.Point.DistanceTo(centroidLineStart)));
                yield return helpList.First();
                yield return helpList.Last();
            }
            else
            {
                foreach (PointAndElement point in helpList)
                    yield return point;
            }
        }
    }

    /// <summary>
    /// Faces whose normal is parallel to the axis cross the beam. Projecting the axis midpoint onto
    /// each face plane gives where that face cuts the axis line. A point is kept only if
    /// IsPointBelongs places it on the axis.
    /// </summary>
    private static IEnumerable<PointAndElement> GetPoints(AdvancedBeam advancedBeam, Solid solid, ElementId elementId)
    {
        Line centroidLine = advancedBeam.Geometry.LongitudinalCentroidLine;
        XYZ centerPoint = centroidLine.GetCenterPoint();
        // Computed once per solid, so every point of this element carries the same start/end
        // flags.
        bool isStartElement = IsStartUnderlyingElement(solid, centroidLine, advancedBeam.UpDirection);
        bool isEndElement = IsEndUnderlyingElement(solid, centroidLine, advancedBeam.UpDirection);

        foreach (PlanarFace face in solid.Faces
                     .OfType<PlanarFace>()
                     .Where(f => f.FaceNormal.IsParallelTo(centroidLine.Direction)))
        {
            Plane plane = Plane.CreateByNormalAndOrigin(face.FaceNormal, face.Origin);
            XYZ point = GeometryUtils.ProjectOnto(plane, centerPoint);
            if (UtilsGeomUtils.IsPointBelongs(centroidLine, point, true))
            {
                yield return new PointAndElement
                {
                    ElementId = elementId,
                    Point = point,
                    IsStartElement = isStartElement,
                    IsEndElement = isEndElement
                };
            }
        }
    }

    /// <summary> Является ли элемент начальным по отношению к оси </summary>
    private static bool IsStartUnderlyingElement(Solid solid, Line beamCentroidLine, XYZ upDirection)
    {
        // Probe from the axis start along −UpDirection for 1000 units. The element counts as a
        // start element when any part of the probe lies inside its solid, i.e. it sits below the
        // beam start.
        XYZ pt = beamCentroidLine.GetEndPoint(0);
        Line testLine = Line.CreateBound(pt, pt - upDirection * 1000);
        return GeometryUtils.GetInsideLine(solid, testLine) != null;
    }

    /// <summary> Является ли элемент конечным по отношению к оси </summary>
    private static bool IsEndUnderlyingElement(Solid solid, Line beamCentroidLine, XYZ upDirection)
    {
        // Same probe at the axis end point, used to mark elements below the beam end.
        XYZ pt = beamCentroidLine.GetEndPoint(1);
        Line testLine = Line.CreateBound(pt, pt - upDirection * 1000);
        return GeometryUtils.GetInsideLine(solid, testLine) != null;
    }
    #endregion

    #region Create layout

    /// <summary> Получения точек расположения шаблонов тонкой раскладки </summary>
    public static List<XYZ> GetTransverseLayoutPoints(AdvancedBeam advancedBeam)
    {
        // Spans are walked in order, and all points go into one shared result list. A span's first
        // step measures from the previous span's last point unless that span was skipped, so
        // spacing carries across span bounds. currentLength adds up distance along the axis and
        // stops points past its length.
        List<XYZ> result = [];

        BeamReinforcementData rd = advancedBeam.ReinforcementData;
        double mainStep = rd.TransverseLayoutMainStep.MmToFt();
        double thickeningStep = rd.TransverseLayoutThickeningStep.MmToFt();
        // Points come from projecting this centre onto span planes and then stepping along the
        // axis, so the layout follows a line through the profile centre parallel to the axis.
        XYZ startPoint = advancedBeam.Geometry.ProfileCurveLoop.GetCenterPoint();
        Line centroidLine = advancedBeam.Geometry.LongitudinalCentroidLine;
        double indent = rd.TransverseLayoutIndentFromBeamEnd.MmToFt();
        double currentLength = 0;

        // список пролетов из списка относительных точек
        // необходим для более правильного сгущения раскладки
        List<Span> spans = GetSpans(advancedBeam);

        // построение раскладки пролетов

        for (int i = 0; i < spans.Count; i++)
        {
            Span span = spans[i];
            if (span.SkipTransverseReinforcement)
                continue;

            // точки-помощники
            List<XYZ> helpList = [];
            XYZ startPlanePoint = GeometryUtils.ProjectOnto(span.StartPlane, startPoint);

            // получение длины сгущения
            double thickeningLength = double.NaN;
            // Thickening length applies only to Free and FreeEnd spans. Example: a fraction of 1/4
            // on a 4000 mm span gives 1000 mm. It is capped at the span length, and it stays NaN
            // when neither input mode is selected.
            if (rd.TransverseLayoutThickening
                && span.SpanType is SpanType.Free or SpanType.FreeEnd)
            {
                if (rd.TransverseLayoutThickeningSetInMm)
                {
                    thickeningLength = rd.TransverseLayoutThickeningMm.MmToFt();
                }
                else if (rd.TransverseLayoutThickeningSetInFraction)
                {
                    thickeningLength = span.LengthFt * rd.TransverseLayoutThickeningFractionNumerator /
                                       rd.TransverseLayoutThickeningFractionDenominator;
                }

                if (!double.IsNaN(thickeningLength) && thickeningLength > span.LengthFt)
                    thickeningLength = span.LengthFt;
            }

            // текущий шаг
            double currentStep;
            // && binds tighter than ||, so this branch runs when there is no thickening length, or
            // for a FreeEnd span that is not last while end thickening is off. Otherwise the span
            // starts inside its thickened zone with the thickening step.
            if (double.IsNaN(thickeningLength)
                || span.SpanType == SpanType.FreeEnd
                && !rd.TransverseLayoutThickeningAtEnds
                && i != spans.Count - 1)
            {
                // Spans over an element never get a thickening length, but with thickening on they
                // use the thickening step along their whole length.
                currentStep = span.SpanType is SpanType.AboveMiddleElement or SpanType.FreeStart && rd.TransverseLayoutThickening
                    ? thickeningStep
                    : mainStep;
            }
            else
            {
                currentStep = thickeningStep;
            }

            double helpLength = 0;

            // считаем пока пока длина меньше длины текущего пролета
            bool isFirstThickening = false;
            while (helpLength < span.LengthFt)
            {
                // The reference point is the span start projection when nothing is placed yet, or
                // on the first step after a skipped span. Otherwise it is the last placed point,
                // which may lie in the previous span.
                XYZ lastPoint = result.Any()
                    ? helpLength == 0 && spans.PreviousSpanSkiped(i) // это нужно для начальных пролётов
                        ? startPlanePoint
                        : result.Last()
                    : startPlanePoint;

                // Those same start cases move by the indent from the span start; every other step
                // moves by the current step.
                XYZ nextPoint = !result.Any()
                    || (helpLength == 0 && spans.PreviousSpanSkiped(i)) // это нужно для начальных пролётов
                    ? lastPoint + centroidLine.Direction * indent
                    : lastPoint + centroidLine.Direction * currentStep;

                // On a span's first step helpLength is measured from the span start plane rather
                // than from lastPoint, because lastPoint may belong to the previous span.
                // helpLength is therefore the point's offset inside this span.
                var distanceToAdd = nextPoint.DistanceTo(lastPoint);

                // проверка выхода за пределы оси перенесена вниз
                // то есть при неполном сгущение (например с промежутком 200; сгущение 70; раскл 50; расстояние до элемента 120)
                // была проблема, точка сгущения попадала за ось
                if (helpLength == 0)
                    helpLength += nextPoint.DistanceTo(GeometryUtils.ProjectOnto(span.StartPlane, nextPoint));
                else
                    helpLength += distanceToAdd;

                currentLength += distanceToAdd;

                // Once past the start thickening zone, the step depends on whether the point has
                // entered the thickening zone at the span end.
                if (!double.IsNaN(thickeningLength) && helpLength > thickeningLength)
                {
                    if (helpLength > span.LengthFt - thickeningLength)
                    {
                        if (i == spans.Count - 1
                            && span.SpanType == SpanType.FreeEnd
                            && !rd.TransverseLayoutThickeningAtEnds)
                        {
                            // The last FreeEnd span keeps the main step at its far end when end
                            // thickening is off.
                            currentStep = mainStep;
                        }
                        else
                        {
                            currentStep = thickeningStep;
                            if (!isFirstThickening)
                            {
                                isFirstThickening = true;

                                // пересчет helpLength
                                helpLength -= distanceToAdd;
                                currentLength -= distanceToAdd;

                                // Finds the smallest indent + k·thickeningStep that is at least
                                // the thickening length. Example: 1000 mm zone, 50 mm indent, 100
                                // mm step gives 1050 mm. The first thickened point is moved to
                                // span length − 1050 mm, so later 100 mm steps end exactly 50 mm
                                // before the span end.
                                double toSubtract = indent;
                                while (toSubtract < thickeningLength)
                                {
                                    toSubtract += thickeningStep;
                                }

                                nextPoint = startPlanePoint + centroidLine.Direction * (span.LengthFt - toSubtract);

                                distanceToAdd = nextPoint.DistanceTo(lastPoint);
                                helpLength += distanceToAdd;
                                currentLength += distanceToAdd;
                            }
                        }
                    }
                    else
                    {
                        // Between the two zones: the main step, unless this is a span over an
                        // element with thickening on.
                        currentStep = span.SpanType is SpanType.AboveMiddleElement or SpanType.FreeStart && rd.TransverseLayoutThickening
                            ? thickeningStep
                            : mainStep;
                    }
                }

                // Points are kept only inside the span and within the axis length. Otherwise only
                // the axis total is undone; helpLength stays past the span length, which ends the
                // loop.
                if (helpLength < span.LengthFt && currentLength < centroidLine.Length)
                {
                    result.Add(nextPoint);
                    helpList.Add(nextPoint);
                }
                else
                {
                    currentLength -= distanceToAdd;
                }
            }

            // проверка добавления раскладки на случай, когда точка попадает за пределы (возможны случаи, когда достигается либо ось, либо пролет)
            if ((i == spans.Count - 1 || spans.NextSpanSkipped(i)) && result.Any())
            {
                // For the last span, or one before a skipped span, the final point is checked
                // against the profile centre projected onto the span end plane.
                XYZ lastSpanPoint = GeometryUtils.ProjectOnto(span.EndPlane, startPoint);
                double lastPointToLastSpanPointDistance = lastSpanPoint.DistanceTo(result.Last());
                // If the last point is not within 0.01 ft of one indent from the end plane, it is
                // moved to exactly that distance.
                if (Math.Abs(lastPointToLastSpanPointDistance - indent) > 0.01)
                {
                    result[result.Count - 1] = lastSpanPoint - centroidLine.Direction * indent;

                    if (result.Count > 1)
                    {
                        XYZ previousPoint = result[result.Count - 2];
                        double available = previousPoint.DistanceTo(result.Last());
                        // A previous point closer than 50 mm is pushed back to 50 mm before the
                        // moved last point.
                        if (available < 50.MmToFt())
                        {
                            // дистанция составит 50 мм
                            result[result.Count - 2] = result.Last() - centroidLine.Direction * 50.MmToFt();
                        }
                        else if (available > currentStep)
                        {
                            // A gap wider than the step gets one extra point. If the span placed a
                            // single point after a skipped span, the extra point goes at the
                            // indent from the span start, and only if it is more than 25 mm from
                            // the last point. Otherwise it goes one step after the previous point.
                            if (helpList.Count == 1 && spans.PreviousSpanSkiped(i))
                            {
                                XYZ newPoint = startPlanePoint + centroidLine.Direction * indent;
                                if (result.Last().DistanceTo(newPoint) > 25.MmToFt())
                                    result.Insert(result.Count - 1, newPoint);
                            }
                            else
                            {
                                result.Insert(result.Count - 1, previousPoint + centroidLine.Direction * currentStep);
                            }
                        }
                    }
                }
            }
        }

        return result;
    }
    #endregion

    #region Transverse shapes
    /// <summary> Данные для создания поперечной арматуры </summary>
    public static List<RebarCreationData> GetDataForCreateTransverseReinforcement(
        AdvancedBeam advancedBeam,
        List<XYZ> points,
        TransverseShape transverseShape)
    {
        XYZ profileHorizontalVector = advancedBeam.Geometry.RectangularProfile.HorizontalLine.Direction;
        XYZ profileVerticalVector = advancedBeam.Geometry.RectangularProfile.VerticalLine.Direction;
        // Named shape comes from the shape image name and hook type. It selects which curves the
        // drawing data returns for Revit.
        RebarNamedShape type = transverseShape.Definition.ImageName.ToNamedShape(transverseShape.HookType);
        List<ShapeDrawingItem> drawingItems = transverseShape.DrawingData.GetCurvesForRevit(type);
        List<BaseShapeHolder> shapes = new();
        // Each layout point receives its own copy of the drawing curves, placed with the point as
        // profile origin, and the point also serves as the ShapeHolder origin.
        shapes.AddRange(points.Select(p => new ShapeHolder(
            ConvertToRevitCurves(drawingItems, p, profileHorizontalVector, profileVerticalVector).ToList(),
            p)));

        // The axis direction is passed with the shapes, since the transverse bars lie in planes
        // across it.
        return RebarSketchUtils.CreateReinforcementDataFromShapeLists(
            shapes,
            advancedBeam.Geometry.LongitudinalCentroidLine.Direction,
            advancedBeam.Beam);
    }

    /// <summary>
    /// Both shapes' preview curves are placed around the profile centre projected onto the
    /// cross-section plane, and every pair of curves is tested. It returns true at the first
    /// intersecting pair and false if none intersect.
    /// </summary>
    public static bool IsIntersectShapeGeometry(
        TransverseShape firstShape,
        TransverseShape secondShape,
        AdvancedBeam advancedBeam)
    {
        Plane plane = advancedBeam.Geometry.CrossSectionPlane;
        XYZ centerPoint = GeometryUtils.ProjectOnto(plane, advancedBeam.Geometry.ProfileCurveLoop.GetCenterPoint());
        XYZ profileHorizontalVector = advancedBeam.Geometry.RectangularProfile.HorizontalLine.Direction;
        XYZ profileVerticalVector = advancedBeam.Geometry.RectangularProfile.VerticalLine.Direction;
        IEnumerable<Curve> firstShapePreviewCurves = ConvertToRevitCurves(firstShape.DrawingData.PreviewCurves, centerPoint, profileHorizontalVector, profileVerticalVector);
        // Materialised because it is iterated again for each curve of the first shape; the first
        // sequence is read only once.
        List<Curve> secondShapePreviewCurves = ConvertToRevitCurves(secondShape.DrawingData.PreviewCurves, centerPoint, profileHorizontalVector, profileVerticalVector).ToList();
        foreach (Curve firstHookCurve in firstShapePreviewCurves)
        {
            foreach (Curve secondHookCurve in secondShapePreviewCurves)
            {
                if (GeometryUtils.IsIntersectCurve(firstHookCurve, secondHookCurve))
                    return true;
            }
        }

        return false;
    }

    /// <summary> Преобразование контура чертежа поперечной арматуры в кривую Revit </summary>
    /// <returns>Если null - ошибка конвертации</returns>
    public static Curve ConvertToRevitCurve(
        ShapeDrawingItem shapeDrawingItem,
        XYZ profileCenterPoint,
        XYZ profileHorizontalVector,
        XYZ profileVerticalVector)
    {
        // Line items use Points[0] and Points[1] as ends, converted from drawing millimetres to
        // model coordinates.
        if (shapeDrawingItem.Type == ShapeDrawingCurveType.Line)
        {
            return GeometryUtils.TryCreateLine(
                shapeDrawingItem.Points[0].ConvertToModel(profileCenterPoint, profileHorizontalVector, profileVerticalVector),
                shapeDrawingItem.Points[1].ConvertToModel(profileCenterPoint, profileHorizontalVector, profileVerticalVector));
        }

        if (shapeDrawingItem.Type == ShapeDrawingCurveType.Arc)
        {
            // Arc.Create takes two end points and then a point on the arc, so Points[0] and
            // Points[2] are the ends and Points[1] lies between them on the arc.
            return Arc.Create(
                shapeDrawingItem.Points[0].ConvertToModel(profileCenterPoint, profileHorizontalVector, profileVerticalVector),
                shapeDrawingItem.Points[2].ConvertToModel(profileCenterPoint, profileHorizontalVector, profileVerticalVector),
                shapeDrawingItem.Points[1].ConvertToModel(profileCenterPoint, profileHorizontalVector, profileVerticalVector));
        }

        // Item types other than Line and Arc yield null.
        return null;
    }

    /// <summary>Преобразование контура чертежа поперечной арматуры в кривые Revit</summary>
    private static IEnumerable<Curve> ConvertToRevitCurves(
        IEnumerable<ShapeDrawingItem> drawingItems,
        XYZ profileCenterPoint,
        XYZ profileHorizontalVector,
        XYZ profileVerticalVector)
    {
        // Lazy projection; it runs again on each enumeration, and null results from unsupported
        // items stay in the sequence.
        return drawingItems.Select(shapeDrawingItem =>
            ConvertToRevitCurve(shapeDrawingItem, profileCenterPoint, profileHorizontalVector, profileVerticalVector));
    }

    /// <summary>
    /// Drawing X runs along the profile horizontal and Y along the profile vertical, both in
    /// millimetres. Example: (100, −50) lands 0.328 ft along the horizontal and 0.164 ft against
    /// the vertical from the centre.
    /// </summary>
    private static XYZ ConvertToModel(
        this System.Windows.Point point,
        XYZ profileCenterPoint,
        XYZ profileHorizontalVector,
        XYZ profileVerticalVector)
    {
        return profileCenterPoint
               + profileHorizontalVector * point.X.MmToFt()
               + profileVerticalVector * point.Y.MmToFt();
    }
    #endregion
    #endregion

    #region Intersection details

    /// <summary> Расчёт данных для деталировки узла пересечения балок под углом 90 градусов </summary>
    public static IntersectionDetailsRebarsData CalculateDataForCornerIntersectionDetails(
        BeamsIntersection intersection,
        RebarBarType firstRebarBarType, RebarBarType secondRebarBarType)
    {
        // Corner detailing needs exactly two elements and corner data; otherwise it returns null.
        if (intersection.Elements.Count != 2)
            return null;

        if (intersection.CornerData == null)
            return null;

        // Horizontal rebar points in ascending Z; the beam whose working bar diameter sets the
        // offset comes back through the out parameter.
        List<XYZ> points = intersection
            .GetHorizontalRebarPoints(out AdvancedBeam advancedBeam)
            .OrderBy(p => p.Z)
            .ToList();

        double workDiameter = advancedBeam.ReinforcementData.WorkingRebarBarType.ModelDiameterFt;
        // Offset is half the working bar diameter plus half the first bar type's model diameter.
        // For 20 mm and 10 mm bars that is 10 + 5 = 15 mm, in feet.
        double offsetX = (workDiameter / 2)
                         + (RenbeRia.Utils.RebarUtils.GetDiameter(firstRebarBarType, RenbeRia.Enums.DiameterType.Model) / 2);
        IntersectionsDetailData data = new IntersectionsDetailData(
            intersection, firstRebarBarType, secondRebarBarType, offsetX, 0);
        // The lowest point forms one group laid out upward; all the others form a second group
        // ordered top down and laid out downward. Z values 0.1, 0.5 and 0.9 split into [0.1] and
        // [0.9, 0.5].
        List<List<XYZ>> rebarPoints = new()
        {
            new List<XYZ> { points[0] },
            points.Skip(1).OrderByDescending(p => p.Z).ToList()
        };
        for (int i = 0; i < rebarPoints.Count; i++)
        {
            // The same data object serves both groups; only Points and LayoutDirection change
            // between calls, and both detail results are read after the loop.
            data.Points = rebarPoints[i];
            data.LayoutDirection = i == 0 ? XYZ.BasisZ : XYZ.BasisZ.Negate();
            Reinforcement.Common.Utils.IntersectionUtils.CreateDetailsDataForCornerIntersection(data);
        }

        return new IntersectionDetailsRebarsData(data.DataForFirstDetail, data.DataForSecondDetail);
    }

    /// <summary> Расчёт данных для деталировки узла пересечения балок под углом не равным 90 градусов </summary>
    public static IntersectionDetailsRebarsData CalculationDataForTShapedIntersectionDetails(
        BeamsIntersection intersection,
        RebarBarType firstRebarBarType,
        RebarBarType secondRebarBarType)
    {
        // T-shaped detailing needs TShapedData; unlike the corner case, the element count is not
        // checked.
        TShapedData tShapedData = intersection.TShapedData;
        if (tShapedData == null)
            return null;

        List<XYZ> points = intersection
            .GetHorizontalRebarPoints(out AdvancedBeam advancedBeam)
            .OrderBy(p => p.Z)
            .ToList();

        double workDiameter = advancedBeam.ReinforcementData.WorkingRebarBarType.ModelDiameterFt;
        double firstOffsetX = (workDiameter / 2)
                              + (RenbeRia.Utils.RebarUtils.GetDiameter(firstRebarBarType, RenbeRia.Enums.DiameterType.Model) / 2);
        // Both bar types give an offset here, each half the working diameter plus half its own
        // diameter.
        double secondOffsetX = (workDiameter / 2)
                               + (RenbeRia.Utils.RebarUtils.GetDiameter(secondRebarBarType, RenbeRia.Enums.DiameterType.Model) / 2);
        IntersectionsDetailData data = new IntersectionsDetailData(
            intersection, firstRebarBarType, secondRebarBarType, firstOffsetX, secondOffsetX);

        List<List<XYZ>> rebarPoints = new()
        {
            new List<XYZ> { points[0] },
            points.Skip(1).OrderByDescending(p => p.Z).ToList()
        };
        for (int i = 0; i < rebarPoints.Count; i++)
        {
            data.Points = rebarPoints[i];
            data.LayoutDirection = i == 0 ? XYZ.BasisZ : XYZ.BasisZ.Negate();
            Reinforcement.Common.Utils.IntersectionUtils.CreateDetailsDataForTShapedIntersection(data);
        }

        return new IntersectionDetailsRebarsData(data.DataForFirstDetail, data.DataForSecondDetail);
    }

    /// <summary> Расчёт данных для деталировки узла пересечения балок под любым углом </summary>
    public static IntersectionDetailsRebarsData CalculationDataForCrossIntersectionDetails(
        BeamsIntersection intersection,
        RebarBarType firstRebarBarType,
        RebarBarType secondRebarBarType)
    {
        // Cross detailing needs CrossData. Only the first bar type sets an offset; the second
        // offset is passed as zero.
        CrossData crossData = intersection.CrossData;
        if (crossData == null)
            return null;

        List<XYZ> points = intersection
            .GetHorizontalRebarPoints(out AdvancedBeam advancedBeam)
            .OrderBy(p => p.Z)
            .ToList();

        double workDiameter = advancedBeam.ReinforcementData.WorkingRebarBarType.ModelDiameterFt;
        double offSetX = (workDiameter / 2)
                         + (RenbeRia.Utils.RebarUtils.GetDiameter(firstRebarBarType, RenbeRia.Enums.DiameterType.Model) / 2);
        IntersectionsDetailData data = new IntersectionsDetailData(
            intersection, firstRebarBarType, secondRebarBarType, offSetX, 0);

        List<List<XYZ>> rebarPoints = new()
        {
            new List<XYZ> { points[0] },
            points.Skip(1).OrderByDescending(p => p.Z).ToList()
        };
        for (int i = 0; i < rebarPoints.Count; i++)
        {
            data.Points = rebarPoints[i];
            data.LayoutDirection = i == 0 ? XYZ.BasisZ : XYZ.BasisZ.Negate();
            Reinforcement.Common.Utils.IntersectionUtils.CreateDetailsDataForCrossIntersection(data);
        }

        return new IntersectionDetailsRebarsData(data.DataForFirstDetail, data.DataForSecondDetail);
    }
    #endregion

    /// <summary> Точка пересечения с элементом </summary>
    private class PointAndElement
    {
        /// <summary>
        /// Where an element face, or the beam start or end, lies on the beam axis.
        /// </summary>
        public XYZ Point { get; set; }
        /// <summary>
        /// InvalidElementId marks the beam's own start and end points added in GetSpans.
        /// </summary>
        public ElementId ElementId { get; set; }

        /// <summary>
        /// Copied from IsStartUnderlyingElement and IsEndUnderlyingElement for every face point of
        /// the element. GetSpans reads them to classify spans that touch the beam ends.
        /// </summary>
        public bool IsStartElement { get; set; }
        public bool IsEndElement { get; set; }
    }
}
