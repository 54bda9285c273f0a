/*
 * Models one junction where several walls meet and derives rebar placement data from those walls.
 * Levels, Widths and Heights are built on first read and kept for the object's lifetime, and
 * Heights uses Widths to size its test circle. CalculatePolygonByVerticalRebarsLocationLines must
 * run before the polygon check and both GetPointsForVerticalRebars overloads, because they read
 * IntersectionPolygonByVerticalRebarsLocationLines, which stays null until that method assigns it.
 * The overload taking a wall shifts the polygon corners by junction type (corner, T-shaped, cross)
 * and bar diameters. GetHorizontalRebarPoints picks one wall's horizontal bar points by step and
 * caches them until ClearCache.
 */
namespace jalviTec.Models;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Reinforcement;
using Reinforcement.Common.Enums;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.Intersections;
using Reinforcement.Common.Utils;
using RenbeRia.Utils;
using jalviTec.Application;
using jalviTec.Enums;
using jalviTec.Models.ReinforcementAdvancedData;
using jalviTec.Utils;
using RenbeRia.Models;
using static Reinforcement.Common.Utils.GeomUtils;
using static RenbeRia.Utils.GeometryUtils;

/// <inheritdoc />
public class WallsIntersection : BaseIntersection
{
    /// <summary>
    /// Cache behind Levels; null until the first read, and ClearCache does not reset it.
    /// </summary>
    private HashSet<string> _levels;
    /// <summary>
    /// Cache behind Widths, in millimetres; null until the first read, and ClearCache does not
    /// reset it. Heights reads Widths, so reading Heights also fills this cache.
    /// </summary>
    private HashSet<int> _widths;
    /// <summary>
    /// Cache behind Heights, in millimetres; null until the first read and never reset in this
    /// class.
    /// </summary>
    private HashSet<int> _heights;
    /// <summary>
    /// Result cache for GetHorizontalRebarPoints. It is reused only while _usedAdvancedWall is also
    /// non-null, and ClearCache resets both.
    /// </summary>
    private IList<XYZ> _wallHorizontalRebarsPoints;
    /// <summary>
    /// The wall whose points were cached in _wallHorizontalRebarsPoints; it is returned through the
    /// out parameter on cached calls.
    /// </summary>
    private AdvancedWall _usedAdvancedWall;

    /// <inheritdoc />
    public WallsIntersection(
        IEnumerable<AdvancedWall> walls,
        XYZ intersectionPoint)
        : base(walls.Select(w => (BaseLinearAdvancedElement)w).ToList(), intersectionPoint)
    {
    }

    /// <summary>
    /// Габаритный полигон для вертикальных стержней
    /// </summary>
    public List<Line> IntersectionPolygonByVerticalRebarsLocationLines { get; private set; }

    /// <summary>
    /// Коллекция с данными об уровнях стен, участвующих в пересечении
    /// </summary>
    public HashSet<string> Levels
    {
        // Built once from every AdvancedWall in Elements; other element kinds are ignored, and
        // walls on the same level collapse into one entry because the set drops duplicates.
        get
        {
            if (_levels != null)
                return _levels;

            _levels = new HashSet<string>();
            foreach (var advancedWall in Elements.OfType<AdvancedWall>())
            {
                _levels.Add(advancedWall.Level);
            }

            return _levels;
        }
    }

    /// <summary>
    /// Коллекция с данными о толщине стен, участвующих в пересечении
    /// </summary>
    public HashSet<int> Widths
    {
        // Built once from every AdvancedWall in Elements. Walls of equal thickness give a single
        // entry, so a junction of two 200 mm walls yields {200}.
        get
        {
            if (_widths != null)
                return _widths;

            _widths = new HashSet<int>();
            foreach (var advancedWall in Elements.OfType<AdvancedWall>())
            {
                _widths.Add(advancedWall.WidthInMm);
            }

            return _widths;
        }
    }

    /// <summary>
    /// Коллекция с данными о высоте стен, участвующих в пересечении
    /// </summary>
    public HashSet<int> Heights
    {
        // Measures each wall's height near the junction from the vertical span of the wall solid
        // edges that pass close to the intersection point in plan. Walls with no such edge add
        // nothing, and equal heights merge into one entry.
        get
        {
            if (_heights != null)
                return _heights;

            _heights = new HashSet<int>();

            // The test circle radius is the thickest wall converted to feet; for widths {200, 300}
            // it is 300 mm, about 0.984 ft. If there are no walls, Widths is empty and Max throws
            // InvalidOperationException.
            var maxWidthInFt = Widths.Max().MmToFt();

            // круг по линии для проеверки пересечения со стенами
            var startPoint = new XYZ(IntersectionPoint.X, IntersectionPoint.Y, 0);
            // A full circle (0 to 2π) in the XY plane at Z = 0, centred on the intersection
            // point's plan position. The edges are flattened to the same Z below so that both lie
            // in one plane.
            var arcToCheckIntersect = Arc.Create(
                startPoint,
                maxWidthInFt, 0, 2 * Math.PI,
                XYZ.BasisX,
                XYZ.BasisY);

            foreach (var advancedWall in Elements.OfType<AdvancedWall>())
            {
                var zPoints = new List<double>();
                var edges = advancedWall.Geometry.WallSolid.Edges;
                // Only straight edges of the wall solid are considered; curved edges never add
                // heights.
                foreach (Edge edge in edges)
                {
                    if (edge.AsCurve() is Line line)
                    {
                        // The edge is flattened to Z = 0 so it can be tested against the circle in
                        // plan; edges whose flattened line comes back null are skipped.
                        var lineWithZeroZPoint = line.CreateWithZeroZ();
                        if (lineWithZeroZPoint != null)
                        {
                            // Unbinding extends the flattened edge to an infinite line, so an edge
                            // counts if its line crosses the circle even when the segment itself
                            // ends before it.
                            lineWithZeroZPoint.MakeUnbound();
                            if (arcToCheckIntersect.IsIntersectCurve(lineWithZeroZPoint))
                            {
                                // The Z values come from the original 3D edge, not the flattened
                                // copy, so they keep the real heights.
                                zPoints.Add(line.GetEndPoint(0).Z);
                                zPoints.Add(line.GetEndPoint(1).Z);
                            }
                        }
                    }
                }

                if (zPoints.Any())
                {
                    // Height is the Z span of the matching edges, converted from feet to mm and
                    // rounded to even. For example, Z values 0 and 9.8425 ft give 2999.994 mm,
                    // which rounds to 3000.
                    _heights.Add((int)Math.Round((zPoints.Max() - zPoints.Min()).FtToMm(), MidpointRounding.ToEven));
                }
            }

            return _heights;
        }
    }

    /// <summary>
    /// Коллекция значений параметра для группировки пересечений у стен, участвующих в пересечении
    /// </summary>
    public HashSet<string> ParametersForGrouping
    {
        // Not cached: a new set is built from every wall on each read, so repeated reads always
        // reflect the walls' current values.
        get
        {
            var result = new HashSet<string>();
            foreach (var advancedWall in Elements.OfType<AdvancedWall>())
                result.Add(advancedWall.ParameterForIntersectionsGrouping);

            return result;
        }
    }

    /// <summary>
    /// Расчет габаритного полигона для вертикальных стержней
    /// </summary>
    public void CalculatePolygonByVerticalRebarsLocationLines()
    {
        // Tolerance for the absolute dot products of unit vectors below, so 1 means parallel and 0
        // means perpendicular, within 0.01.
        var tolerance = 1.0 / 100;

        // Вспомогательные линии для определения габаритного полигона
        var helperLines = new List<Line>();
        // Every vertical rebar location line of every wall is copied at the intersection point's
        // Z, so all helper lines lie in one horizontal plane and can intersect.
        foreach (var advancedWall in Elements.OfType<AdvancedWall>())
        {
            foreach (var line in advancedWall.VerticalRebarsLocationLines)
            {
                helperLines.Add(
                    Line.CreateBound(new XYZ(line.GetEndPoint(0).X, line.GetEndPoint(0).Y, IntersectionPoint.Z),
                    new XYZ(line.GetEndPoint(1).X, line.GetEndPoint(1).Y, IntersectionPoint.Z)));
            }
        }

        // ... ищем пересечения вспом. линий - это возможные точки полигона
        var helperIntersectionPoints = new List<XYZ>();
        
        // Every ordered pair is tested, so each pair of lines is checked twice; AddIfNotSimilar
        // keeps a single copy of a point found from both sides or from several pairs.
        for (int i = 0; i < helperLines.Count; i++)
        {
            for (var j = 0; j < helperLines.Count; j++)
            {
                if (i == j)
                    continue;

                if (helperLines[i].IsIntersectCurve(helperLines[j], out var result))
                {
                    foreach (var curveIntersectionPoint in result)
                    {
                        var point = curveIntersectionPoint.Point;
                        helperIntersectionPoints.AddIfNotSimilar(point);
                    }
                }
            }
        }

        // проверяем возможные точки - тут может быть ситуация, когда точка попадает на основание стены
        // будет пустое пересечение со сторонами стен...
        for (int l = helperIntersectionPoints.Count - 1; l >= 0; l--)
        {
            // The loop runs from the last index down so that RemoveAt(l) does not shift points not
            // yet visited. checkSuitable stops the wall loop once the point has been removed.
            var checkSuitable = false;
            foreach (var advancedWall in Elements.OfType<AdvancedWall>())
            {
                // After a removal, index l no longer refers to the checked point, so no further
                // walls may be examined for it.
                if (checkSuitable)
                {
                    break;
                }

                // Направление для проверки
                var facesForCheck = new List<PlanarFace>();

                // The point is tested against the wall's along faces, transverse vertical faces
                // and other vertical faces together.
                facesForCheck.AddRange(advancedWall.Geometry.AlongFaces);
                facesForCheck.AddRange(advancedWall.Geometry.TransverseVerticalFaces);
                facesForCheck.AddRange(advancedWall.Geometry.OtherVerticalFace);

                var intHelperPointForCheck = helperIntersectionPoints[l];
                foreach (var verticalFace in facesForCheck)
                {
                    // The candidate point is raised to the face's centre height so that the
                    // projection meets the face at a height it actually spans.
                    var helperPointForCheck = new XYZ(
                        intHelperPointForCheck.X,
                        intHelperPointForCheck.Y,
                        verticalFace.GetCenterPoint().Z);

                    // Faces that give no projection for the point are skipped.
                    var findDepth = verticalFace.Project(helperPointForCheck);

                    if (findDepth != null)
                    {
                        // Unit vector from the candidate to its projection on the face. Its
                        // absolute dot product with the wall's Orientation is close to 1 when the
                        // projection runs along that orientation and close to 0 when it runs
                        // across it.
                        var intersectDirection = (findDepth.XYZPoint - helperPointForCheck).Normalize();
                        var intersectionAngle = Math.Abs(intersectDirection.DotProduct(advancedWall.Wall.Orientation));

                        // Only projections along or across the wall's orientation count. A face is
                        // skipped when the angle is near neither 0 nor 1.
                        if (Math.Abs(intersectionAngle) > tolerance && Math.Abs(intersectionAngle - 1) > tolerance)
                            continue;

                        // The projection distance is converted from feet to mm and rounded to a
                        // whole millimetre, so it can be compared with VerticalBinding.
                        var distance = Math.Round(findDepth.Distance.FtToMm());

                        // A candidate closer than the wall's VerticalBinding to any qualifying
                        // face of any wall is dropped. With a binding of 40 mm, a point 25 mm from
                        // a face is removed and one 50 mm away stays.
                        if (distance < advancedWall.ReinforcementData.VerticalBinding)
                        {
                            checkSuitable = true;
                            helperIntersectionPoints.RemoveAt(l);
                            break;
                        }
                    }
                }
            }
        }

        // Candidate polygon edges: every pair of surviving corner points joined by a line.
        var resultLines = new List<Line>();

        // ... из точек пересечения формируются линии - это полигон для вертикальныйх стержней
        for (int i = 0; i < helperIntersectionPoints.Count; i++)
        {
            for (var j = 0; j < helperIntersectionPoints.Count; j++)
            {
                if (i == j)
                    continue;

                // TryCreateLine results that are null are skipped, and HasEqualLine keeps one copy
                // of a line already in the list.
                var line = helperIntersectionPoints[i].TryCreateLine(helperIntersectionPoints[j]);
                if (line != null && !resultLines.HasEqualLine(line))
                    resultLines.Add(line);
            }
        }
        
        // Indexes of edges to discard: those not parallel to any wall's location line.
        var indexesToDelete = new List<int>();

        // Проверка на линии основания стены - если не попала в полигон от линии - помечаем как лишнюю
        // ошибка - если прилипшие стены - их основания тоже попадают в полигон - это неправильно
        
        for (int i = 0; i < resultLines.Count; i++)
        {
            // An edge is kept only if the absolute dot product of its direction with some wall's
            // location line direction is within 0.01 of 1. For four corners of a junction of two
            // perpendicular walls, the four sides are kept and the two diagonals (about 0.707
            // against both walls) are removed.
            var checkLine = resultLines[i];

            var isIntersectWall = false;
            foreach (var advancedWall in Elements.OfType<AdvancedWall>())
            {
                var angle =
                    Math.Abs(advancedWall.LocationLine.Direction.DotProduct(checkLine.Direction));
                
                if (Math.Abs(angle - 1) < tolerance)
                {
                    isIntersectWall = true;
                    break;
                }
            }
            
            if (!isIntersectWall)
            {
                indexesToDelete.Add(i);
            }
        }
        
        // Removal runs from the highest index down, so each RemoveAt leaves the indexes still to
        // be removed unchanged.
        indexesToDelete.Sort();
        indexesToDelete.Reverse();
        indexesToDelete.ForEach(i => resultLines.RemoveAt(i));
        
        // This is the only place the polygon is assigned. Until this method has run, the members
        // that read it find null.
        IntersectionPolygonByVerticalRebarsLocationLines = resultLines;
    }

    /// <summary>
    /// Проверка нахождения позиции для вертикального стержня в пределах полигона по точкам пересечения вспомогательных линий
    /// </summary>
    /// <param name="line">Основная линия, которую проверяем</param>
    /// <returns>True - если основаная линия входит в расчитанный полигон</returns>
    public bool IsVerticalRebarLineOnIntersectionPolygonByVerticalRebarsLocationLines(Line line)
    {
        // Horizontal plane through the intersection point, so the rebar line's start is compared
        // at the same height as the polygon edges.
        var projectionPlanForCheck = Plane.CreateByNormalAndOrigin(
            XYZ.BasisZ,
            IntersectionPoint);

        // Only the start point of the line is tested; its end point is ignored.
        var eachPoint = projectionPlanForCheck.ProjectOnto(line.GetEndPoint(0));

        // True as soon as the projected point lies on any polygon edge. An empty polygon gives
        // false.
        foreach (var checkBoundLine in IntersectionPolygonByVerticalRebarsLocationLines)
        {
            if (checkBoundLine.IsPointBelongs(eachPoint))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Получаем точки для вертикальных стержней
    /// </summary>
    public List<XYZ> GetPointsForVerticalRebars()
    {
        // Collects the distinct end points of the polygon edges in the order the edges list them,
        // with no junction-type adjustment.
        var pointsForVerticalRebars = new List<XYZ>();
        foreach (var line in IntersectionPolygonByVerticalRebarsLocationLines)
        {
            if (!pointsForVerticalRebars.HasSimilarPoint(line.GetEndPoint(0)))
                pointsForVerticalRebars.Add(line.GetEndPoint(0));

            if (!pointsForVerticalRebars.HasSimilarPoint(line.GetEndPoint(1)))
                pointsForVerticalRebars.Add(line.GetEndPoint(1));
        }

        return pointsForVerticalRebars;
    }

    /// <summary>
    /// Получаем точки для вертикальных стержней
    /// </summary>
    public List<XYZ> GetPointsForVerticalRebars(AdvancedWall advancedWall, double wallMaxHeight)
    {
        // The junction's ReinforcementData must be a WallsIntersectionReinforcementData, or the
        // cast throws InvalidCastException.
        var reinforcementData = (WallsIntersectionReinforcementData)ReinforcementData;

        var result = new List<XYZ>();

        // Same distinct polygon corners as the parameterless overload; the adjustments below start
        // from these.
        foreach (var line in IntersectionPolygonByVerticalRebarsLocationLines)
        {
            result.AddIfNotSimilar(line.GetEndPoint(0));
            result.AddIfNotSimilar(line.GetEndPoint(1));
        }


        // The start of the wall's location line gives the base Z for the vertical probe lines.
        var centerPoint = advancedWall.LocationLine.GetEndPoint(0);
        var foundCount = 0;

        // Дополнительная проверка для Т-образных узлов
        for (int i = result.Count - 1; i >= 0; i--)
        {
            // Each corner is probed with a vertical line from the base Z up to wallMaxHeight + 1
            // ft. foundCount counts corners whose probe has no segment inside this wall's solid.
            var checkPoint = result[i];

            // Линия для проверки пересечения со стеной
            var wallIntLine = Line.CreateBound(
                new XYZ(checkPoint.X, checkPoint.Y, centerPoint.Z),
                new XYZ(checkPoint.X, checkPoint.Y, centerPoint.Z + wallMaxHeight + 1));

            var intersectResultArray = advancedWall.Geometry.WallSolid.IntersectWithCurve(
                wallIntLine,
                new SolidCurveIntersectionOptions()
                {
                    ResultType = SolidCurveIntersectionMode.CurveSegmentsInside
                });

            // ReSharper disable once InvertIf
            if (intersectResultArray.SegmentCount == 0)
            {
                foundCount++;
            }
        }

        // When no corner falls inside the given wall's solid, the corners are returned without any
        // adjustment.
        if (result.Count == foundCount)
        {
            // То есть узел пересечения стен - не содержит стен-труб - все горизнотальные пересечения -
            // образуют квадрат или трапецию)
            return result;
        }

        // Diameter in mm of the vertical bar used in junctions: the main vertical bar type when
        // the wall uses the main vertical settings, otherwise the junction-specific bar type. It
        // is passed to GetCorrectDistanceForRebarOnBendCorner as the laying value.
        var layingForVertical = advancedWall.ReinforcementData.VerticalInIntersectionsUseMainVerticalSettings
            ? advancedWall.ReinforcementData.VerticalRebarBarType.ModelDiameterMm
            : advancedWall.ReinforcementData.VerticalInIntersectionsRebarBarType.ModelDiameterMm;

        var backgroundHorizontalRebarsLocation = advancedWall.ReinforcementData.HorizontalLocation;

        // Extra offset in feet for a junction bar thicker or thinner than the main vertical bar.
        // It stays 0 unless junction settings are in use and the nominal diameters differ by more
        // than 0.1 mm. Then it is half the difference in model diameters: 0.06 ft and 0.04 ft give
        // 0.01 ft, and the value is negative when the junction bar is thinner.
        var addLayingDepthRebar0 = 0.0;

        if (!advancedWall.ReinforcementData.VerticalInIntersectionsUseMainVerticalSettings)
        {
            if (Math.Abs(advancedWall.ReinforcementData.VerticalRebarBarType.NominalDiameterMm -
                         advancedWall.ReinforcementData.VerticalInIntersectionsRebarBarType.NominalDiameterMm) > 0.1)
            {
                var verticalIntersectionsBarDia = advancedWall.ReinforcementData.VerticalInIntersectionsRebarBarType
                    .ModelDiameterFt;
                var verticalMainBarDia = advancedWall.ReinforcementData.VerticalRebarBarType.ModelDiameterFt;
                
                addLayingDepthRebar0 = (verticalIntersectionsBarDia - verticalMainBarDia) / 2;
            }
        }

        // Adjustments apply only when intersection reinforcement is enabled in Settings and the
        // parent group exists and is selected. Otherwise, and for junction types not handled
        // below, the unadjusted corners are returned at the end.
        if (Settings.Instance.CreateIntersectionsReinforcement &&
            ParentGroup?.Selected == true)
        {
            // Corner junction with corner reinforcement enabled, background horizontal bars on the
            // outside, and corner data present.
            if (IntersectionType == IntersectionType.Corner &&
                reinforcementData.CornerCreate &&
                backgroundHorizontalRebarsLocation == BackgroundHorizontalRebarsLocation.Outside &&
                CornerData != null)
            {
                // The corner nearest the outside corner point and the corner nearest the inside
                // corner point become the two connection points. Both are removed, and the first
                // two remaining corners become point0 and point1, so at least two other corners
                // must be left.
                var pointForConnectWith0 =
                    result.OrderBy(p => p.DistanceTo(CornerData.OutsidePoint)).First();
                var pointForConnectWith1 =
                    result.OrderBy(p => p.DistanceTo(CornerData.InsidePoint)).First();

                result.Remove(pointForConnectWith1);
                result.Remove(pointForConnectWith0);

                var point0 = result[0];
                var point1 = result[1];

                // Types A and C move only the outside point toward the inside point. The distance
                // is the bend-corner value for the first bar at the angle seen from the outside
                // point between point0 and point1, plus the diameter offset times its sine.
                if (reinforcementData.CornerReinforcementType == IntersectionCornerReinforcementType.TypeA ||
                    reinforcementData.CornerReinforcementType == IntersectionCornerReinforcementType.TypeC)
                {
                    var angle0 = (pointForConnectWith0 - point0).Normalize()
                        .AngleTo((pointForConnectWith0 - point1).Normalize());
                    pointForConnectWith0 +=
                        (pointForConnectWith1 - pointForConnectWith0).Normalize() *
                        (ReinforcementUtils.GetCorrectDistanceForRebarOnBendCorner(
                             reinforcementData.CornerFirstBarRebarBarType,
                             layingForVertical,
                             angle0)
                         + addLayingDepthRebar0 * Math.Sin(angle0));

                    // When the diameters differ, the other three points also move by offset ×
                    // sin(their own angle): point0 toward point1, point1 toward point0, and the
                    // inside point toward the outside point. Each angle is taken from points
                    // already moved. For example, at a 90° angle with a 0.01 ft offset, the shift
                    // is exactly 0.01 ft.
                    if (addLayingDepthRebar0 != 0)
                    {
                        var angle1 = (point0 - pointForConnectWith0).Normalize()
                            .AngleTo((point0 - pointForConnectWith1).Normalize());
                        point0 += (point1 - point0).Normalize() * (addLayingDepthRebar0 * Math.Sin(angle1));
                        var angle2 = (point1 - pointForConnectWith0).Normalize()
                            .AngleTo((point1 - pointForConnectWith1).Normalize());
                        point1 += (point0 - point1).Normalize() * (addLayingDepthRebar0 * Math.Sin(angle2));
                        var angle3 = (pointForConnectWith1 - point0).Normalize()
                            .AngleTo((pointForConnectWith1 - point1).Normalize());
                        pointForConnectWith1 +=
                            (pointForConnectWith0 - pointForConnectWith1).Normalize() *
                            (addLayingDepthRebar0 * Math.Sin(angle3));
                    }
                }

                // Type B applies no bend-corner distance; all four points move only by the
                // diameter offset, and only when it is non-zero.
                if (reinforcementData.CornerReinforcementType == IntersectionCornerReinforcementType.TypeB)
                {
                    if (addLayingDepthRebar0 != 0)
                    {
                        var angle0 = (pointForConnectWith0 - point0).Normalize()
                            .AngleTo((pointForConnectWith0 - point1).Normalize());
                        pointForConnectWith0 += (pointForConnectWith1 - pointForConnectWith0).Normalize()
                                                * (addLayingDepthRebar0 * Math.Sin(angle0));
                        
                        var angle1 = (point0 - pointForConnectWith0).Normalize()
                            .AngleTo((point0 - pointForConnectWith1).Normalize());
                        point0 += (point1 - point0).Normalize() * (addLayingDepthRebar0 * Math.Sin(angle1));
                        var angle2 = (point1 - pointForConnectWith0).Normalize()
                            .AngleTo((point1 - pointForConnectWith1).Normalize());
                        point1 += (point0 - point1).Normalize() * (addLayingDepthRebar0 * Math.Sin(angle2));
                        var angle3 = (pointForConnectWith1 - point0).Normalize()
                            .AngleTo((pointForConnectWith1 - point1).Normalize());
                        pointForConnectWith1 += (pointForConnectWith0 - pointForConnectWith1).Normalize()
                                                * (addLayingDepthRebar0 * Math.Sin(angle3));
                    }
                }

                // Type D moves the outside point using the first bar type and point0 and point1
                // using the second bar type, each with the bend-corner distance plus offset ×
                // sine. The inside point gets only the diameter shift.
                if (reinforcementData.CornerReinforcementType == IntersectionCornerReinforcementType.TypeD)
                {
                    var angle0 = (pointForConnectWith0 - point0).Normalize()
                        .AngleTo((pointForConnectWith0 - point1).Normalize());
                    pointForConnectWith0 +=
                        (pointForConnectWith1 - pointForConnectWith0).Normalize() *
                        (ReinforcementUtils.GetCorrectDistanceForRebarOnBendCorner(
                             reinforcementData.CornerFirstBarRebarBarType,
                             layingForVertical,
                             angle0)
                         + addLayingDepthRebar0 * Math.Sin(angle0));
                    var angle1 = (point0 - pointForConnectWith0).Normalize()
                        .AngleTo((point0 - pointForConnectWith1).Normalize());
                    point0 +=
                        (point1 - point0).Normalize() *
                        (ReinforcementUtils.GetCorrectDistanceForRebarOnBendCorner(
                             reinforcementData.CornerSecondBarRebarBarType,
                             layingForVertical,
                             angle1)
                         + addLayingDepthRebar0 * Math.Sin(angle1));
                    var angle2 = (point1 - pointForConnectWith0).Normalize()
                        .AngleTo((point1 - pointForConnectWith1).Normalize());
                    point1 +=
                        (point0 - point1).Normalize() *
                        (ReinforcementUtils.GetCorrectDistanceForRebarOnBendCorner(
                             reinforcementData.CornerSecondBarRebarBarType,
                             layingForVertical,
                             angle2)
                         + addLayingDepthRebar0 * Math.Sin(angle2));

                    if (addLayingDepthRebar0 != 0)
                    {
                        var angle3 = (pointForConnectWith1 - point0).Normalize()
                            .AngleTo((pointForConnectWith1 - point1).Normalize());
                        pointForConnectWith1 +=
                            (pointForConnectWith0 - pointForConnectWith1).Normalize() *
                            (addLayingDepthRebar0 * Math.Sin(angle3));
                    }
                }

                // Type E is like type D but uses the first bar type for the outside point, point0
                // and point1.
                if (reinforcementData.CornerReinforcementType == IntersectionCornerReinforcementType.TypeE)
                {
                    var angle0 = (pointForConnectWith0 - point0).Normalize()
                        .AngleTo((pointForConnectWith0 - point1).Normalize());
                    pointForConnectWith0 +=
                        (pointForConnectWith1 - pointForConnectWith0).Normalize() *
                        (ReinforcementUtils.GetCorrectDistanceForRebarOnBendCorner(
                             reinforcementData.CornerFirstBarRebarBarType,
                             layingForVertical,
                             angle0)
                         + addLayingDepthRebar0 * Math.Sin(angle0));

                    var angle1 = (point0 - pointForConnectWith0).Normalize()
                        .AngleTo((point0 - pointForConnectWith1).Normalize());
                    point0 +=
                        (point1 - point0).Normalize() *
                        (ReinforcementUtils.GetCorrectDistanceForRebarOnBendCorner(
                             reinforcementData.CornerFirstBarRebarBarType,
                             layingForVertical,
                             angle1)
                         + addLayingDepthRebar0 * Math.Sin(angle1));
                    var angle2 = (point1 - pointForConnectWith0).Normalize()
                        .AngleTo((point1 - pointForConnectWith1).Normalize());
                    point1 +=
                        (point0 - point1).Normalize() *
                        (ReinforcementUtils.GetCorrectDistanceForRebarOnBendCorner(
                             reinforcementData.CornerFirstBarRebarBarType,
                             layingForVertical,
                             angle2)
                         + addLayingDepthRebar0 * Math.Sin(angle2));

                    if (addLayingDepthRebar0 != 0)
                    {
                        var angle3 = (pointForConnectWith1 - point0).Normalize()
                            .AngleTo((pointForConnectWith1 - point1).Normalize());
                        pointForConnectWith1 +=
                            (pointForConnectWith0 - pointForConnectWith1).Normalize() *
                            (addLayingDepthRebar0 * Math.Sin(angle3));
                    }
                }

                // The order is fixed: outside connection point, inside connection point, point0,
                // point1. With any corner type other than A to E, the points come back unshifted
                // in this order.
                return
                    new List<XYZ>
                    {
                        pointForConnectWith0,
                        pointForConnectWith1,
                        point0,
                        point1
                    };
            }

            // T-shaped junction with T-shaped reinforcement enabled, background horizontal bars on
            // the outside, and T-shaped data present.
            if (IntersectionType == IntersectionType.Tshaped &&
                reinforcementData.TshapedCreate &&
                backgroundHorizontalRebarsLocation == BackgroundHorizontalRebarsLocation.Outside &&
                TShapedData != null)
            {
                // Corners are sorted by distance to the head's outside centre point. The two
                // nearest become the outer connection points and are removed from the front of the
                // list, so at least two corners are required.
                var headCenterPoint = TShapedData.OutsideCenterPoint;
                result.Sort((p1, p2) => p1.DistanceTo(headCenterPoint).CompareTo(p2.DistanceTo(headCenterPoint)));

                var pointForConnectWith0 = result[0];
                var pointForConnectWith1 = result[1];

                result.RemoveAt(0);
                result.RemoveAt(0);

                var webWallDirection = TShapedData.WebElementLocationVector;

                // Each outer point moves along the bisector of the direction toward the other
                // outer point and the web wall direction. The angle between those two directions
                // sets the bend-corner distance; with a head perpendicular to the web it is π/2,
                // and the bisector runs at 45°.
                var direction1 = (pointForConnectWith1 - pointForConnectWith0).Normalize();
                var direction1WithToPerpendicular = (direction1 + webWallDirection).Normalize();
                var direction1Angle = direction1.AngleTo(webWallDirection);

                var direction2 = (pointForConnectWith0 - pointForConnectWith1).Normalize();
                var direction2WithToPerpendicular = (direction2 + webWallDirection).Normalize();
                var direction2Angle = direction2.AngleTo(webWallDirection);

                // Only types A to D move the points. For other types the outer points are only
                // moved to the end of the list.
                if (reinforcementData.TshapedReinforcementType == IntersectionTshapedReinforcementType.TypeA ||
                    reinforcementData.TshapedReinforcementType == IntersectionTshapedReinforcementType.TypeB ||
                    reinforcementData.TshapedReinforcementType == IntersectionTshapedReinforcementType.TypeC ||
                    reinforcementData.TshapedReinforcementType == IntersectionTshapedReinforcementType.TypeD)
                {
                    pointForConnectWith0 += direction1WithToPerpendicular *
                                            (ReinforcementUtils.GetCorrectDistanceForRebarOnBendCorner(
                                                 reinforcementData.TshapedFirstBarRebarBarType,
                                                 layingForVertical,
                                                 direction1Angle)
                                             + addLayingDepthRebar0 * Math.Sin(direction1Angle));
                    pointForConnectWith1 += direction2WithToPerpendicular *
                                            (ReinforcementUtils.GetCorrectDistanceForRebarOnBendCorner(
                                                 reinforcementData.TshapedFirstBarRebarBarType,
                                                 layingForVertical,
                                                 direction2Angle)
                                             + addLayingDepthRebar0 * Math.Sin(direction2Angle));

                    // When diameters differ, the next two corners (result[0] and result[1]) move
                    // by the offset toward their projections on the web element's location plane.
                    // This needs at least two corners besides the outer ones.
                    if (addLayingDepthRebar0 != 0)
                    {
                        var webPlane = TShapedData.WebElement.LocationPlane;

                        var pointForConnectVector0 = (RenbeRia.Utils.GeometryUtils.ProjectOnto(webPlane, result[0]) - result[0]).Normalize();
                        result[0] += pointForConnectVector0 * addLayingDepthRebar0;
                        var pointForConnectVector1 = (RenbeRia.Utils.GeometryUtils.ProjectOnto(webPlane, result[1]) - result[1]).Normalize();
                        result[1] += pointForConnectVector1 * addLayingDepthRebar0;
                    }
                }

                // Returned order: remaining corners first, then the two outer connection points.
                result.Add(pointForConnectWith0);
                result.Add(pointForConnectWith1);

                return result;
            }

            // Cross junctions always return here, shifted or not.
            if (IntersectionType == IntersectionType.Cross)
            {
                // точка пересечения стен попадает в пересечение - горизонтальный стержень выходит за пределы вертикального
                if (addLayingDepthRebar0 != 0 && CrossData != null)
                {
                    // Every corner moves by the offset toward the first element's location plane,
                    // then, using the moved positions, toward the second element's location plane.
                    var firstElementToMove = CrossData.FirstElement;

                    var projectionPlane0 = firstElementToMove.LocationPlane;

                    for (int i = 0; i < result.Count; i++)
                    {
                        var pointForConnectVector0 =
                            (RenbeRia.Utils.GeometryUtils.ProjectOnto(projectionPlane0, result[i]) - result[i])
                            .Normalize();
                        result[i] += pointForConnectVector0 * addLayingDepthRebar0;
                    }

                    var secondElementToMove = CrossData.SecondElement;
                    var projectionPlane1 = secondElementToMove.LocationPlane;

                    for (int i = 0; i < result.Count; i++)
                    {
                        var pointForConnectVector0 =
                            (RenbeRia.Utils.GeometryUtils.ProjectOnto(projectionPlane1, result[i]) - result[i])
                            .Normalize();
                        result[i] += pointForConnectVector0 * addLayingDepthRebar0;
                    }
                }

                return result;
            }
        }
        
        // Unadjusted corners: the setting is off, the group is not selected, or the junction type
        // or its data did not match above.
        return result;
    }

    /// <summary>
    /// Получение точек для горизонтальных фоновых стержней
    /// </summary>
    /// <param name="stepBy">Способ определения шага горизонтального дополнительного фонового</param>
    /// <param name="usedAdvancedWall">Стена, данные которой были использованы для получения точек фоновых стержней 
    /// на данном узле (который определяется по типу определения шага)</param>
    /// <returns></returns>
    public IList<XYZ> GetHorizontalRebarPoints(
        IntersectionDetailStepBy stepBy,
        out AdvancedWall usedAdvancedWall) 
    {
        // Once cached, the same points and wall are returned whatever stepBy is passed, until
        // ClearCache runs. When no wall was chosen, nothing reusable is cached and the selection
        // runs again on every call.
        if (_wallHorizontalRebarsPoints != null && _usedAdvancedWall != null)
        {
            usedAdvancedWall = _usedAdvancedWall;
            return _wallHorizontalRebarsPoints;
        }

        var wallHorizontalRebarsPoints = new List<XYZ>();
        // A step of 0 means no wall has been chosen yet. A wall whose HorizontalStep is 0 is
        // therefore replaced by the next wall, whatever stepBy is.
        var stepForCheck = 0;
        usedAdvancedWall = null;

        foreach (var element in Elements.OfType<AdvancedWall>())
        {
            // A wall's horizontal bar points are computed on demand when either end's list is
            // missing.
            if (element.PointsOfHorizontalRebarsForWall0End == null ||
                element.PointsOfHorizontalRebarsForWall1End == null)
            {
                ReinforcementCalculationService.CalculateDataForBackgroundHorizontalRebars(element);
            }

            // первый случай, когда это торец 0 (начало) - тогда берем на этом узле - точки для торца 0
            if (element.AdvancedEnd0Intersection == this)
            {
                // This junction is the wall's start end, so the start-end points are used. The
                // first wall is always taken. A later wall replaces it only when its step is
                // strictly greater under ByMaxStep or strictly smaller under ByMinStep, so ties
                // keep the earlier wall. With steps 200, 150 and 200, ByMaxStep keeps the first
                // wall and ByMinStep picks the second.
                if (stepForCheck == 0)
                {
                    wallHorizontalRebarsPoints = element.PointsOfHorizontalRebarsForWall0End;
                    stepForCheck = element.ReinforcementData.HorizontalStep;
                    usedAdvancedWall = element;
                }
                else
                {
                    if (stepBy == IntersectionDetailStepBy.ByMaxStep && element.ReinforcementData.HorizontalStep > stepForCheck)
                    {
                        wallHorizontalRebarsPoints = element.PointsOfHorizontalRebarsForWall0End;
                        stepForCheck = element.ReinforcementData.HorizontalStep;
                        usedAdvancedWall = element;
                    }
                    else if (stepBy == IntersectionDetailStepBy.ByMinStep && element.ReinforcementData.HorizontalStep < stepForCheck)
                    {
                        // так тут уже решаем по минимальному шагу
                        wallHorizontalRebarsPoints = element.PointsOfHorizontalRebarsForWall0End;
                        stepForCheck = element.ReinforcementData.HorizontalStep;
                        usedAdvancedWall = element;
                    }
                }
            }
            else
            {
                // второй вариант - это торец 1 - тогда берем PointsOfHorizontalRebarsForWall1End

                if (stepForCheck == 0)
                {
                    // Any wall whose start-end junction is not this one is treated as meeting here
                    // at its other end and gives its end-1 points; the step selection is the same
                    // as above.
                    wallHorizontalRebarsPoints = element.PointsOfHorizontalRebarsForWall1End;
                    stepForCheck = element.ReinforcementData.HorizontalStep;
                    usedAdvancedWall = element;
                }
                else
                {
                    if (stepBy == IntersectionDetailStepBy.ByMaxStep && element.ReinforcementData.HorizontalStep > stepForCheck)
                    {
                        wallHorizontalRebarsPoints = element.PointsOfHorizontalRebarsForWall1End;
                        stepForCheck = element.ReinforcementData.HorizontalStep;
                        usedAdvancedWall = element;
                    }
                    else if (stepBy == IntersectionDetailStepBy.ByMinStep && element.ReinforcementData.HorizontalStep < stepForCheck)
                    {
                        // так тут уже решаем по минимальному шагу
                        wallHorizontalRebarsPoints = element.PointsOfHorizontalRebarsForWall1End;
                        stepForCheck = element.ReinforcementData.HorizontalStep;
                        usedAdvancedWall = element;
                    }
                }
            }
        }
        
        // Both cache fields are set together so the next call can return early.
        _wallHorizontalRebarsPoints = wallHorizontalRebarsPoints;
        _usedAdvancedWall = usedAdvancedWall;
        return wallHorizontalRebarsPoints;
    }

    /// <summary>
    /// Получение наибольшего диаметра стержня для расчета точек вертикальных стержней - для стен, на которых
    /// используется горизонтальное расположение внутренних горизонтальных стержней
    /// </summary>
    public double GetBiggestStirrupDiameterInFtIfRotatedAndHorizontalInside()
    {
        // Only walls that create stirrups, rotate them and place background horizontal bars inside
        // are considered; the largest model stirrup diameter in feet is returned. With no such
        // wall the result is NaN, which compares false with every number, so callers need
        // double.IsNaN to detect it.
        var possibleDia = new List<double>();
        foreach (var element in Elements.OfType<AdvancedWall>())
        {
            if (element.ReinforcementData.StirrupsCreate &&
                element.ReinforcementData.StirrupRotate &&
                element.ReinforcementData.HorizontalLocation == BackgroundHorizontalRebarsLocation.Inside)
                possibleDia.Add(element.ReinforcementData.StirrupRebarBarType.ModelDiameterFt);
        }

        return possibleDia.Any() ? possibleDia.Max() : double.NaN;
    }

    /// <summary>
    /// Очистка кэш данных об используемых для расчета фоновых стержней - использование PointsOfHorizontalRebarsForWall
    /// для торцов участвующих в пересечении стен
    /// </summary>
    public void ClearCache()
    {
        // Only the horizontal rebar point cache is reset. The Levels, Widths and Heights caches
        // and the polygon keep their values.
        _usedAdvancedWall = null;
        _wallHorizontalRebarsPoints = null;
    }
}
