/*
 * Sorts a wall's solid into classified planar faces and answers geometric queries about it. The
 * constructor gets the solid and at once sorts its planar faces into top, bottom, other
 * horizontal, along, transverse and other vertical lists. GetDifferenceFaces must be called
 * afterwards to fill VerticalDifferenceFaces from the transverse list, which stays null until
 * then. GetOpeningFaces and GetInnerLoops are lazy iterators over the solid and the exterior side
 * face, and BottomHelpLines is built on first read and cached. Top and bottom faces are decided by
 * casting short rays against the same WallSolid.
 */
namespace jalviTec.Models
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using RenbeRia.Utils;

    /// <summary>
    /// Класс геометрии усиленной стены (которой записываются границы усиления)
    /// </summary>
    public class AdvancedWallGeometry
    {
        /// <summary>
        /// The queries read the wall's Wall, LocationLine and HeightsInMm from this object.
        /// </summary>
        private readonly AdvancedWall _advancedWall;

        /// <summary>
        /// Cache for BottomHelpLines; null means the lines have not been built yet.
        /// </summary>
        private List<Line> _bottomHelpLines;

        /// <summary>
        /// Инициализация нового экземпляра <see cref="AdvancedWallGeometry"/>
        /// </summary>
        /// <param name="advancedWall">Усиленная стена</param>
        public AdvancedWallGeometry(AdvancedWall advancedWall)
        {
            _advancedWall = advancedWall;
            // WallSolid must be set before GetWallFaces runs, because every top and bottom test
            // casts rays against it.
            WallSolid = Reinforcement.Common.Utils.GeomUtils.GetSolid(advancedWall.Wall, null);
            GetWallFaces();
        }

        /// <summary>
        /// 3D-тело стены
        /// </summary>
        public Solid WallSolid { get; }

        /// <summary>
        /// Верхние планарные грани
        /// </summary>
        public List<PlanarFace> TopFaces { get; private set; }

        /// <summary>
        /// Нижние планарные грани
        /// </summary>
        public List<PlanarFace> BottomFaces { get; private set; }

        /// <summary>
        /// Остальные горизонтальные грани
        /// </summary>
        public List<PlanarFace> OtherHorizontalFaces { get; private set; }

        /// <summary>
        /// Грани вдоль стены
        /// </summary>
        public List<PlanarFace> AlongFaces { get; private set; }

        /// <summary>
        /// Торцевые грани (перпендикулярные оси стены)
        /// </summary>
        public List<PlanarFace> TransverseVerticalFaces { get; private set; }

        /// <summary>
        /// Грани перепада
        /// </summary>
        public List<PlanarFace> VerticalDifferenceFaces { get; private set; }

        /// <summary>
        /// Остальные вертикальные грани
        /// </summary>
        public List<PlanarFace> OtherVerticalFace { get; private set; }

        /// <summary>
        /// Вспомогательные линии для определения попадания точки выше стены
        /// </summary>
        public List<Line> BottomHelpLines
        {
            get
            {
                if (_bottomHelpLines == null)
                {
                    _bottomHelpLines = new List<Line>();
                    var wallLine = _advancedWall.LocationLine;
                    var startPoint = wallLine.GetEndPoint(0);
                    var dist = wallLine.Length / 10;
                    for (int i = 0; i < 11; i++)
                    {
                        var p = startPoint + (wallLine.Direction * dist * i);
                        // Each helper line keeps its sample point's X and Y and runs straight down
                        // 10000 units from it.
                        _bottomHelpLines.Add(Line.CreateBound(p, new XYZ(p.X, p.Y, p.Z - 10000)));
                    }
                }

                return _bottomHelpLines;
            }
        }

        /// <summary>
        /// Получение граней перепада
        /// </summary>
        public void GetDifferenceFaces()
        {
            // The list is rebuilt on each call from TransverseVerticalFaces, which the constructor
            // fills.
            VerticalDifferenceFaces = new List<PlanarFace>();
            foreach (var planarFace in TransverseVerticalFaces)
            {
                if (IsFaceByDifference(planarFace))
                    VerticalDifferenceFaces.Add(planarFace);
            }
        }

        /// <summary>
        /// Получение граней проёма
        /// </summary>
        /// <param name="openingId">Id проёма</param>
        public IEnumerable<Face> GetOpeningFaces(ElementId openingId)
        {
            // Deferred: faces are tested only as the caller enumerates, and a face is yielded when
            // the wall lists the opening among the elements that generated it.
            foreach (Face wallSolidFace in WallSolid.Faces)
            {
                if (_advancedWall.Wall.GetGeneratingElementIds(wallSolidFace).Any(x => x == openingId))
                    yield return wallSolidFace;
            }
        }

        /// <summary>
        /// Get inner loops
        /// </summary>
        public IEnumerable<CurveLoop> GetInnerLoops()
        {
            // Only the first planar face among the exterior side faces is used; with none, the
            // iterator yields nothing.
            var sideFace = HostObjectUtils.GetSideFaces(_advancedWall.Wall, ShellLayerType.Exterior)
                .Select(r => _advancedWall.Wall.GetGeometryObjectFromReference(r)).OfType<PlanarFace>()
                .FirstOrDefault();
            if (sideFace != null)
            {
                var loops = sideFace.GetEdgesAsCurveLoops().ToList();
                for (var i = 0; i < loops.Count; i++)
                {
                    var loop = loops[i];
                    var isInner = false;
                    // может совпадать смежная сторона
                    foreach (var curve in loop)
                    {
                        var positiveResults = 0;
                        // Three samples near the curve middle (normalized 0.45, 0.5 and 0.55)
                        // vote, and two positives mark the whole loop as inner, so one sample
                        // landing exactly on another loop's edge cannot decide on its own.
                        var pt = curve.Evaluate(0.45, true);
                        if (IsInnerLoop(pt, curve, i, loops))
                            positiveResults++;
                        pt = curve.Evaluate(0.5, true);
                        if (IsInnerLoop(pt, curve, i, loops))
                            positiveResults++;
                        pt = curve.Evaluate(0.55, true);
                        if (IsInnerLoop(pt, curve, i, loops))
                            positiveResults++;
                        if (positiveResults >= 2)
                        {
                            isInner = true;
                            break;
                        }
                    }

                    if (isInner)
                    {
                        yield return loop;
                    }
                }
            }
        }

        /// <summary>
        /// Parity ray test: an odd number of crossings with the other loops means the point lies
        /// inside one of them.
        /// </summary>
        private bool IsInnerLoop(XYZ pt, Curve curve, int i, List<CurveLoop> loops)
        {
            // The ray direction is the cross product of the curve's chord and the wall
            // Orientation, so it is perpendicular to both; its length grows with the chord length
            // because the chord is not normalized.
            var p2 = pt + ((curve.GetEndPoint(1) - curve.GetEndPoint(0)).CrossProduct(_advancedWall.Wall.Orientation) * 100000);
            var ls = Line.CreateBound(pt, p2);
            var intersectsCount = 0;
            for (int j = 0; j < loops.Count; j++)
            {
                // The point's own loop is skipped, so only enclosure by another loop counts.
                if (i == j)
                    continue;
                var cur = loops[j];
                foreach (var c in cur)
                {
                    // Lines parallel to the ray are skipped; any other curve counts as one
                    // crossing only when the intersection reports exactly one point.
                    if (c is Line l && l.IsParallelTo(ls))
                        continue;
                    if (ls.IsIntersectCurve(c, out var intPoints)
                        && intPoints.Count == 1)
                    {
                        intersectsCount++;
                    }
                }
            }

            // Example: a point inside a rectangular outer loop crosses one of its sides, so the
            // count is 1, odd, and the result is true; a point outside crosses two sides or none,
            // giving false.
            return intersectsCount % 2 != 0;
        }

        /// <summary>
        /// Получение граней
        /// </summary>
        private void GetWallFaces()
        {
            // The tolerance applies to |dot| − 1, so a normal counts as aligned when |cos| > 0.99,
            // which is within about 8 degrees of the axis.
            var tolerance = 0.01;
            TopFaces = new List<PlanarFace>();
            BottomFaces = new List<PlanarFace>();
            OtherHorizontalFaces = new List<PlanarFace>();
            AlongFaces = new List<PlanarFace>();
            TransverseVerticalFaces = new List<PlanarFace>();
            OtherVerticalFace = new List<PlanarFace>();

            var topAdditionalFaces = new List<PlanarFace>();
            var bottomAdditionalFaces = new List<PlanarFace>();

            // The cast requires a straight location line; a wall with an arc location would throw
            // here.
            var wallLine = (Line)((LocationCurve)_advancedWall.Wall.Location).Curve;
            var wallVector = (wallLine.GetEndPoint(1) - wallLine.GetEndPoint(0)).Normalize();

            // Revit FindInserts with rectangular openings included and shadows, embedded walls and
            // shared embedded inserts excluded.
            var inserts = _advancedWall.Wall.FindInserts(true, false, false, false);

            foreach (Face face in WallSolid.Faces)
            {
                // Non-planar faces are dropped and end up in no list.
                if (!(face is PlanarFace pg))
                    continue;

                // Отдельно надо получить верхние и нижние грани Insert-ов,
                // так как они отсекаются, если добавить в коллекцию вместе
                var isInsert = false;
                foreach (var insertId in inserts)
                {
                    // A face belongs to an insert when any of its generating element ids matches
                    // one of the inserts.
                    if (_advancedWall.Wall.GetGeneratingElementIds(pg).Any(x => x == insertId))
                    {
                        isInsert = true;
                        break;
                    }
                }

                if (isInsert)
                {
                    if (IsRealOuterFace(pg, XYZ.BasisZ))
                    {
                        topAdditionalFaces.Add(pg);
                        continue;
                    }

                    if (IsRealOuterFace(pg, -XYZ.BasisZ))
                    {
                        bottomAdditionalFaces.Add(pg);
                        continue;
                    }

                    // Any insert face that is neither a real top face nor a real bottom face lands
                    // here, whatever its direction.
                    OtherHorizontalFaces.Add(pg);
                    continue;
                }

                // The order of checks matters: a face accepted as top or bottom is never tested
                // against the wall's horizontal directions.
                if (IsRealOuterFace(pg, XYZ.BasisZ))
                {
                    TopFaces.Add(pg);
                    continue;
                }

                if (IsRealOuterFace(pg, -XYZ.BasisZ))
                {
                    BottomFaces.Add(pg);
                    continue;
                }

                // TransverseVertical face
                if (System.Math.Abs(System.Math.Abs(pg.FaceNormal.DotProduct(wallVector)) - 1) < tolerance)
                {
                    // The normal is parallel to the wall line within tolerance; e.g. a normal 5
                    // degrees off the line gives |dot| of about 0.996, a difference of 0.004,
                    // which is below 0.01.
                    TransverseVerticalFaces.Add(pg);
                    continue;
                }

                // AlongFace
                if (System.Math.Abs(System.Math.Abs(pg.FaceNormal.DotProduct(_advancedWall.Wall.Orientation)) - 1) < tolerance)
                {
                    // The normal is parallel to the wall Orientation, so these faces face the
                    // sides of the wall.
                    AlongFaces.Add(pg);
                    continue;
                }

                // Whatever matched neither axis within tolerance ends up here.
                OtherVerticalFace.Add(pg);
            }

            // Insert может стоять не вплотную к краям стены и тогда
            // его нижние и верхние грани нужно добавить к списку здесь для дальнейшей обработки
            if (TopFaces.Any())
                OtherHorizontalFaces.AddRange(topAdditionalFaces);
            else
                TopFaces.AddRange(topAdditionalFaces);
            // Same rule as for top faces: insert bottom faces stand in for BottomFaces only when
            // no ordinary bottom face was found.
            if (BottomFaces.Any())
                OtherHorizontalFaces.AddRange(bottomAdditionalFaces);
            else
                BottomFaces.AddRange(bottomAdditionalFaces);
        }

        /// <summary>
        /// Грань является гранью перепада
        /// </summary>
        /// <param name="planarFace">Планарная грань</param>
        private bool IsFaceByDifference(PlanarFace planarFace)
        {
            // A face is a difference face unless one of its straight vertical edges is at least as
            // long as some wall height; a face with no straight vertical edges, or a wall with no
            // heights, gives true.
            foreach (EdgeArray edgeArray in planarFace.EdgeLoops)
            {
                foreach (Edge edge in edgeArray)
                {
                    if (!(edge.AsCurve() is Line line))
                        continue;

                    if (System.Math.Abs(System.Math.Abs(line.Direction.DotProduct(XYZ.BasisZ)) - 1) < 0.0001)
                    {
                        foreach (int height in _advancedWall.HeightsInMm)
                        {
                            // Example: with heights 3000 and 2700, a 500 mm edge passes both
                            // checks, while a 2800 mm edge fails against 2700 and returns false.
                            if ((int)System.Math.Round(line.Length.FtToMm()) >= height)
                                return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A face counts as outer in direction normal when no ray cast 100 units that way from its
        /// tessellated edge points runs inside WallSolid; the face's own normal is never consulted.
        /// </summary>
        private bool IsRealOuterFace(PlanarFace planarFace, XYZ normal)
        {
            var opt = new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside };
            var l = planarFace.GetEdgesAsCurveLoops();
            foreach (CurveLoop curveLoop in l)
            {
                foreach (Curve curve in curveLoop)
                {
                    foreach (XYZ point in curve.Tessellate())
                    {
                        var ray = GeometryUtils.TryCreateLine(point, point + (normal * 100));
                        // Points for which no ray could be created are skipped.
                        if (ray == null)
                            continue;

                        // An intersection call that throws is ignored, so that point neither
                        // confirms nor rejects the face.
                        try
                        {
                            var res = WallSolid.IntersectWithCurve(ray, opt);
                            if (res.SegmentCount > 0)
                                return false;
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                }
            }

            // Also reached when no ray produced an inside segment, including a face whose edges
            // give no points.
            return true;
        }
    }
}
