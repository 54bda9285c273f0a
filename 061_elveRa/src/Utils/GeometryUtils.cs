/*
 * Answers view-relative geometry questions about Revit elements wrapped in ElementWrapper: it
 * picks planar faces and lines aligned with the view's up or right direction, collects edge points
 * clipped to the view's crop region, and groups, sorts or averages lines and points. The
 * constructor reads the view's directions and crop shape once and builds a thin extrusion from the
 * crop loops; every later crop test uses that snapshot, so an instance does not see crop edits
 * made after it was created. Face and line queries store extracted solids and lines on the
 * wrapper's Solids and Lines properties and reuse them when those are set. The host-face queries
 * rebuild the host's Solids on every call. Most queries are lazy iterators, so geometry is read
 * only when the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Utils;
using elveRa.Models;

namespace elveRa.Utils
{
    using View = Autodesk.Revit.DB.View;

    /// <summary>
    /// Предоставляет расширенные методы для работы с геометрией элементов
    /// </summary>
    public class GeometryUtils
    {
        private readonly View _view;
        private readonly Options _options;
        private readonly XYZ _upDirection;
        private readonly XYZ _rightDirection;
        private readonly XYZ _viewDirection;
        /// <summary>
        /// Either the view's own crop shape or, when that shape has no loops, a single rectangle
        /// derived from the crop box.
        /// </summary>
        private readonly List<CurveLoop> _cropShapeCurveLoops;
        /// <summary>
        /// Extrusion of the crop loops, 1 unit deep along the view direction; IsPointInsideCropBox
        /// tests points against it.
        /// </summary>
        private readonly Solid _solidFromCropShapeCurveLoops;

        /// <summary>Конструктор</summary>
        /// <param name="view">Вид, в котором осуществляются расчеты</param>
        public GeometryUtils(View view)
        {
            _view = view;
            // ComputeReferences is enabled so faces, edges and lines carry References; the
            // checkReference filters and GetLines rely on this.
            _options = new Options { View = view, ComputeReferences = true };
            _upDirection = view.UpDirection;
            _rightDirection = view.RightDirection;
            _viewDirection = view.ViewDirection;
            // Materialized with ToList because the extrusion on the next line and all crop tests
            // reuse the same loops; the loops must exist before the solid is built.
            _cropShapeCurveLoops = GetCropShapeCurveLoops().ToList();
            _solidFromCropShapeCurveLoops = GetSolidFromCropShapeCurveLoops();
        }

        /// <summary>
        /// Yields the tessellation of every crop boundary curve; a straight segment tessellates to
        /// its two ends, so a rectangular crop gives 8 points, each corner twice.
        /// </summary>
        public IEnumerable<XYZ> GetPointsOfCropBox()
        {
            foreach (var curveLoop in _cropShapeCurveLoops)
            {
                foreach (var curve in curveLoop)
                {
                    foreach (var xyz in curve.Tessellate())
                    {
                        yield return xyz;
                    }
                }
            }
        }

        /// <summary>
        /// True when at least one geometry object remains after solids with null or empty edge
        /// collections are dropped; curves and other non-solid objects always count, and an element
        /// without geometry gives false.
        /// </summary>
        public bool HasVisibleObjectsInGeometry(ElementWrapper element)
        {
            var geometryObjects = element.GetGeometry(_options).ToList();
            // Walks backwards so RemoveAt does not shift the indices still to be visited.
            for (var i = geometryObjects.Count - 1; i >= 0; i--)
            {
                if (geometryObjects[i] is Solid { Edges: null or { IsEmpty: true } })
                    geometryObjects.RemoveAt(i);
            }

            return geometryObjects.Any();
        }

        /// <summary>
        /// Faces whose normal is parallel to the view's up direction. The view sees them edge-on,
        /// so they appear as horizontal lines. Because this is an iterator, the solid cache on the
        /// wrapper is filled on the first enumeration, not at the call.
        /// </summary>
        public IEnumerable<PlanarFace> GetHorizontalPlanarFaces(ElementWrapper element, bool checkReference)
        {
            if (element.Solids == null)
                element.Solids = GetSolids(element).ToList();
            foreach (var face in element.Solids.SelectMany(solid => solid.Faces.Cast<Face>()))
            {
                if (face is PlanarFace planarFace &&
                    planarFace.FaceNormal.IsParallelTo(_upDirection))
                {
                    if (checkReference && planarFace.Reference == null)
                        continue;

                    yield return planarFace;
                }
            }
        }

        /// <summary>
        /// Mirror of GetHorizontalPlanarFaces using the right direction, so the faces appear
        /// edge-on as vertical lines in the view.
        /// </summary>
        public IEnumerable<PlanarFace> GetVerticalPlanarFaces(ElementWrapper element, bool checkReference)
        {
            if (element.Solids == null)
                element.Solids = GetSolids(element).ToList();
            foreach (var face in element.Solids.SelectMany(solid => solid.Faces.Cast<Face>()))
            {
                if (face is PlanarFace planarFace &&
                    planarFace.FaceNormal.IsParallelTo(_rightDirection))
                {
                    if (checkReference && planarFace.Reference == null)
                        continue;

                    yield return planarFace;
                }
            }
        }

        /// <summary>
        /// Returns the first cached line parallel to locationLine, or null when there is none. The
        /// cache comes from GetLines, which includes non-visible objects but keeps only lines that
        /// have a Reference.
        /// </summary>
        public Line GetLineParallelToLocationLine(ElementWrapper element, Line locationLine)
        {
            if (element.Lines == null)
                element.Lines = GetLines(element).ToList();

            foreach (var line in element.Lines)
            {
                if (line.IsParallelTo(locationLine))
                    return line;
            }

            return null;
        }

        /// <summary>
        /// Получение горизонтальных поверхностей для выделенного элемента
        /// сгенерированных элементом-хостом. 
        /// Может быть полезно в случае арматуры по поверхности основы перекрытия
        /// </summary>
        /// <param name="element">Выделенный элемент</param>
        /// <param name="checkReference">Проверяет существует ли ссылка на элемент</param>
        /// <returns></returns>
        public IEnumerable<PlanarFace> GetGeneratedHostHorizontalPlanarFaces(ElementWrapper element, bool checkReference)
        {
            // Получаем элемент-хост
            var hostElement = element.GetHostElement();
            // No host means an empty sequence, not an exception.
            if (hostElement == null)
                yield break;

            // Rebuilt on every call and overwrites any solids already stored on the host wrapper.
            hostElement.Solids = GetSolids(hostElement).ToList();
            foreach (var face in hostElement.Solids.SelectMany(solid => solid.Faces.Cast<Face>()))
            {
                if (!(face is PlanarFace planarFace) || !planarFace.FaceNormal.IsParallelTo(_upDirection))
                    continue;

                if (checkReference && planarFace.Reference == null)
                    continue;

                // Keeps only faces the host reports as generated by the selected element, so faces
                // of the host's own body are skipped.
                if (hostElement.GetGeneratingElementIds(planarFace).Select(i => i).Contains(element.Id))
                    yield return planarFace;
            }
        }

        /// <summary>
        /// Получение вертикальных поверхностей для выделенного элемента
        /// сгенерированных элементом-хостом
        /// Может быть полезно в случае арматуры по поверхности основы перекрытия
        /// </summary>
        /// <param name="element">Выделенный элемент</param>
        /// <param name="checkReference">Проверяет существует ли ссылка на элемент</param>
        /// <returns></returns>
        public IEnumerable<PlanarFace> GetGeneratedHostVerticalPlanarFaces(ElementWrapper element,
            bool checkReference)
        {
            // Получаем элемент-хост
            var hostElement = element.GetHostElement();
            if (hostElement == null)
                yield break;

            hostElement.Solids = GetSolids(hostElement).ToList();
            foreach (var face in hostElement.Solids.SelectMany(solid => solid.Faces.Cast<Face>()))
            {
                if (!(face is PlanarFace planarFace)
                    || !planarFace.FaceNormal.IsParallelTo(_rightDirection))
                    continue;

                if (checkReference && planarFace.Reference == null)
                    continue;

                if (hostElement.GetGeneratingElementIds(planarFace).Select(i => i).Contains(element.Id))
                    yield return planarFace;
            }
        }

        /// <summary>
        /// For a rebar cut by the view plane: each arc in the geometry gets a helper line through
        /// its center along the view direction, running 100 units each side. Straight segments
        /// parallel to the view's up direction that have a Reference are kept when IsIntersectCurve
        /// reports contact with any helper line.
        /// </summary>
        public IEnumerable<Line> GetVerticalLinesFromDissectedRebar(ElementWrapper element)
        {
            // Семейство арматурного стержня, разрезанного по секущей плоскости вида
            var geometryObjects = element.GetGeometry(_options, true).ToList();
            var arcCenterHelpLines = geometryObjects.OfType<Arc>()
                .Select(a => Line.CreateBound(a.Center - _view.ViewDirection * 100, a.Center + _view.ViewDirection * 100)).ToList();

            foreach (var geometryObject in geometryObjects)
            {
                if (geometryObject is not Line line ||
                    !line.IsParallelTo(_view.UpDirection) ||
                    line.Reference == null)
                    continue;

                foreach (var arcCenterHelpLine in arcCenterHelpLines)
                {
                    if (RenbeRia.Utils.GeometryUtils.IsIntersectCurve(arcCenterHelpLine, line))
                    {
                        yield return line;
                        // Stops after the first matching helper line, so a segment is yielded once
                        // even if it meets several.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same procedure as GetVerticalLinesFromDissectedRebar, matching segments parallel to the
        /// view's right direction instead.
        /// </summary>
        public IEnumerable<Line> GetHorizontalLinesFromDissectedRebar(ElementWrapper element)
        {
            //Семейство арматурного стержня, разрезанного по секущей плоскости вида
            var geometryObjects = element.GetGeometry(_options, true).ToList();
            var arcCenterHelpLines = geometryObjects.OfType<Arc>()
                .Select(a => Line.CreateBound(a.Center - _view.ViewDirection * 100, a.Center + _view.ViewDirection * 100)).ToList();

            foreach (var geometryObject in geometryObjects)
            {
                if (geometryObject is not Line line ||
                    !line.IsParallelTo(_view.RightDirection) ||
                    line.Reference == null)
                    continue;

                foreach (var arcCenterHelpLine in arcCenterHelpLines)
                {
                    if (RenbeRia.Utils.GeometryUtils.IsIntersectCurve(arcCenterHelpLine, line))
                    {
                        yield return line;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Оси арматурного стержня без изогнутых участков
        /// </summary>
        /// <param name="element">Арматурный стержень</param>
        /// <returns></returns>
        public List<Line> GetRebarCenterlineLines(ElementWrapper element)
        {
            // A null rebar gives an empty list, never null.
            var rebar = element.GetRebar();
            // Arguments are adjustForSelfIntersection, suppressHooks and suppressBendRadius, all
            // true, plus every multiplanar curve and bar position 0. With bend radii suppressed,
            // the bends become corners between straight segments, and OfType<Line> drops any
            // non-line curve that remains.
            return rebar != null
                ? rebar.GetCenterlineCurves(true, true, true, MultiplanarOption.IncludeAllMultiplanarCurves, 0).OfType<Line>()
                    .ToList()
                : new List<Line>();
        }

        /// <summary>
        /// Greedy grouping. Each line is compared only with the first line of each existing group
        /// and joins the first group that matches, so the result depends on input order. Example: A
        /// and B collinear, C apart gives [[A, B], [C]].
        /// </summary>
        public List<List<Line>> GetGroupLyingOnOneStraightLine(List<Line> lines)
        {
            var groups = new List<List<Line>>();
            foreach (var line in lines)
            {
                if (!groups.Any())
                {
                    groups.Add([line]);
                    continue;
                }

                var isLineProcessed = false;
                foreach (var group in groups)
                {
                    if (IsLieOnOneStraightLine(group.First(), line))
                    {
                        group.Add(line);
                        isLineProcessed = true;
                        break;
                    }
                }

                if (!isLineProcessed)
                {
                    groups.Add([line]);
                }
            }

            return groups;
        }

        /// <summary>
        /// Sorts in place by distance from each origin to a point 1000 units behind the first
        /// line's origin, opposite to vector. Example: vector (1,0,0) and first origin (0,0,0) put
        /// the point at (-1000,0,0); origins at x=5 and x=2 then sort as 2, 5. An empty list throws
        /// at First.
        /// </summary>
        public void SortLinesAlongVector(List<Line> lines, XYZ vector)
        {
            var pt = lines.First().Origin - vector * 1000;
            lines.Sort((l1, l2) => l1.Origin.DistanceTo(pt).CompareTo(l2.Origin.DistanceTo(pt)));
        }

        /// <summary>
        /// For every edge of the face, yields its tessellated points that lie inside the crop, then
        /// its crossings with the crop boundary. Vertices shared by adjacent edges come out more
        /// than once.
        /// </summary>
        public IEnumerable<XYZ> GetEdgesPoints(PlanarFace planarFace)
        {
            foreach (EdgeArray edgeLoop in planarFace.EdgeLoops)
            {
                foreach (Edge edge in edgeLoop)
                {
                    Curve geom = edge.AsCurve();
                    foreach (var xyz in geom.Tessellate())
                    {
                        if (IsPointInsideCropBox(xyz))
                            yield return xyz;
                    }

                    foreach (var xyz in GetPointsOfCurveIntersectionWithCropBox(geom))
                    {
                        yield return xyz;
                    }
                }
            }
        }

        /// <summary>
        /// Возвращает все вершины ребер, точки пересечения ребер с границами окна обрезки вида
        /// </summary>
        /// <param name="element"></param>
        /// <param name="includeNonVisibleObjects"></param>
        /// <param name="includeMiddlePoints"></param>
        /// <returns></returns>
        public IEnumerable<XYZ> GetPoints(ElementWrapper element, bool includeNonVisibleObjects, bool includeMiddlePoints)
        {
            // Local helper that captures includeMiddlePoints. The midpoint uses normalized
            // parameter 0.5, so it applies only to bound curves.
            IEnumerable<XYZ> GetPointsFromCurve(Curve curve)
            {
                foreach (XYZ xyz in curve.Tessellate())
                {
                    if (IsPointInsideCropBox(xyz))
                        yield return xyz;
                }

                foreach (XYZ xyz in GetPointsOfCurveIntersectionWithCropBox(curve))
                {
                    yield return xyz;
                }

                if (includeMiddlePoints && curve.IsBound)
                    yield return curve.Evaluate(0.5, true);
            }

            // Solids contribute their edges and curves contribute themselves; other geometry kinds
            // fall through the switch and add nothing.
            foreach (var geomObject in element.GetGeometry(_options, includeNonVisibleObjects))
            {
                switch (geomObject)
                {
                    case Solid solid:
                        foreach (Edge edge in solid.Edges)
                        {
                            foreach (var xyz in GetPointsFromCurve(edge.AsCurve()))
                            {
                                yield return xyz;
                            }
                        }

                        break;
                    case Curve curve:
                        {
                            foreach (var xyz in GetPointsFromCurve(curve))
                            {
                                yield return xyz;
                            }

                            break;
                        }
                }
            }

            // For elements placed on a host, also walks the host faces generated by this element.
            // This is where points come from when the element's geometry lives in the host.
            if (element.IsInHostPlaced())
            {
                var hostElement = element.GetHostElement();
                // Ends the whole iterator, but only after the element's own points have already
                // been yielded.
                if (hostElement == null)
                    yield break;

                hostElement.Solids = GetSolids(hostElement).ToList();

                foreach (var face in hostElement.Solids.SelectMany(solid => solid.Faces.Cast<Face>()))
                {
                    // Unlike the face queries, no orientation or PlanarFace filter applies here:
                    // every generated face counts.
                    if (!hostElement.GetGeneratingElementIds(face).Select(i => i).Contains(element.Id))
                        continue;

                    foreach (EdgeArray faceLoop in face.EdgeLoops)
                    {
                        foreach (Edge edge in faceLoop)
                        {
                            foreach (var xyz in GetPointsFromCurve(edge.AsCurve()))
                            {
                                yield return xyz;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Arithmetic mean of the coordinates. An empty list divides 0 by 0 and gives NaN
        /// coordinates.
        /// </summary>
        public XYZ GetCenterPoint(List<XYZ> points)
        {
            var xCoords = points.Select(p => p.X).ToArray();
            var yCoords = points.Select(p => p.Y).ToArray();
            var zCoords = points.Select(p => p.Z).ToArray();
            return new XYZ(
                xCoords.Sum() / xCoords.Length,
                yCoords.Sum() / yCoords.Length,
                zCoords.Sum() / zCoords.Length);
        }

        /// <summary>
        /// Возвращает центр элемента
        /// </summary>
        /// <param name="element">Элемент</param>
        /// <returns></returns>
        public XYZ GetCenterPoint(Element element)
        {
            // Uses the element's bounding box in this view and returns the midpoint of its Min and
            // Max corners.
            var box = element.get_BoundingBox(_view);
            if (box == null)
                throw new Exception("BoundingBox of an Element is not found");
            return (box.Min + box.Max) / 2;
        }

        /// <summary>
        /// Always returns one of the input points: the one closest to their centroid.
        /// </summary>
        public XYZ GetCenterNearestPoint(List<XYZ> points)
        {
            return GetNearestPoint(points, GetCenterPoint(points));
        }

        /// <summary>
        /// Linear scan. On equal distances the earlier point is kept, and an empty list returns
        /// null.
        /// </summary>
        public XYZ GetNearestPoint(List<XYZ> points, XYZ fromPt)
        {
            XYZ nearestPoint = null;
            foreach (var point in points)
            {
                if (nearestPoint == null)
                    nearestPoint = point;
                else
                {
                    if (point.DistanceTo(fromPt) < nearestPoint.DistanceTo(fromPt))
                        nearestPoint = point;
                }
            }

            return nearestPoint;
        }

        /// <summary>
        /// Проверяет является ли grid вертикальным грид
        /// </summary>
        /// <param name="elementWrapper"></param>
        /// <returns></returns>
        public bool IsVerticalGrid(ElementWrapper elementWrapper)
        {
            // Checks only the first Line in the grid's geometry; a grid whose geometry has no Line
            // returns false.
            if (elementWrapper.GetGeometry(_options).FirstOrDefault(g => g is Line) is not Line line)
                return false;

            return line.Direction.IsParallelTo(_upDirection);
        }

        /// <summary>
        /// Проверяет является ли grid горизонтальным грид
        /// </summary>
        /// <param name="elementWrapper"></param>
        /// <returns></returns>
        public bool IsHorizontalGrid(ElementWrapper elementWrapper)
        {
            if (elementWrapper.GetGeometry(_options).FirstOrDefault(g => g is Line) is not Line line)
                return false;

            return line.Direction.IsParallelTo(_rightDirection);
        }

        /// <summary>
        /// Planes match when their normals are parallel and secondPlane's origin lies within 0.0001
        /// of its ProjectOnto result on firstPlane.
        /// </summary>
        public bool IsMatch(Plane firstPlane, Plane secondPlane)
        {
            return
                firstPlane.Normal.IsParallelTo(secondPlane.Normal) &&
                firstPlane.ProjectOnto(secondPlane.Origin).DistanceTo(secondPlane.Origin) <= 0.0001;
        }

        /// <summary>
        /// Skips solids with zero volume, so cached Solids hold only solids with a body.
        /// </summary>
        private IEnumerable<Solid> GetSolids(ElementWrapper element)
        {
            foreach (var geometryObject in element.GetGeometry(_options))
            {
                if (geometryObject is Solid solid && solid.Volume > 0)
                    yield return solid;
            }
        }

        /// <summary>
        /// Includes non-visible objects but keeps only lines with a Reference, which a caller can
        /// use for dimensioning.
        /// </summary>
        private IEnumerable<Line> GetLines(ElementWrapper element)
        {
            foreach (var geometryObject in element.GetGeometry(_options, true))
            {
                if (geometryObject is Line line && line.Reference != null)
                    yield return line;
            }
        }

        private IEnumerable<CurveLoop> GetCropShapeCurveLoops()
        {
            var viewCropRegionShapeManager = _view.GetCropRegionShapeManager();
            var cropShape = viewCropRegionShapeManager.GetCropShape();
            // The bounding-box rectangle is the fallback when the crop region manager returns no
            // loops.
            return cropShape.Count != 0 ? cropShape : BuildCurveLoopFromBoundingBox();
        }

        private Solid GetSolidFromCropShapeCurveLoops()
        {
            // Only this slab's footprint matters: IsPointInsideCropBox probes it with a long line
            // along the view direction, so the 1-unit depth rarely matters.
            return GeometryCreationUtilities.CreateExtrusionGeometry(_cropShapeCurveLoops, _viewDirection, 1);
        }

        private bool IsPointInsideCropBox(XYZ pt)
        {
            // With cropping off, every point counts as inside.
            if (!_view.CropBoxActive)
                return true;

            // A 2000-unit probe through pt along the view direction. If any part of it lies inside
            // the slab, pt projects into the crop region, whatever its depth within 1000 units.
            var curve = Line.CreateBound(pt - _viewDirection * 1000, pt + _viewDirection * 1000);

            try
            {
                return _solidFromCropShapeCurveLoops.IntersectWithCurve(curve,
                           new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside })
                       .SegmentCount > 0;
            }
            catch (Exception)
            {
                // A failed intersection counts as inside, so a point is kept rather than dropped
                // when the test throws.
                return true;
            }
        }

        private IEnumerable<XYZ> GetPointsOfCurveIntersectionWithCropBox(Curve curve)
        {
            // Unbound curves, an inactive crop or an empty loop list produce no points.
            if (!curve.IsBound || !_view.CropBoxActive || !_cropShapeCurveLoops.Any())
                yield break;

            var startPoint = curve.GetEndPoint(0);
            // Translates the curve so its start point lands on the crop plane. Example: a start 3
            // units in front of the plane moves 3 units back along the normal. The returned points
            // therefore lie in the crop plane, not at the curve's original depth.
            var transform = Transform.CreateTranslation(_cropShapeCurveLoops.First().GetPlane().ProjectOnto(startPoint) - startPoint);
            curve = curve.CreateTransformed(transform); // Смещаем для последующих вычислений

            foreach (var curveLoop in _cropShapeCurveLoops)
            {
                foreach (Curve c in curveLoop)
                {
                    List<RenbeRia.Models.CurveIntersectionPoint> intersectionPoints = null;
                    // The out list is filled by IsIntersectCurve; curves that do not touch, or
                    // touch with no points, are skipped.
                    if (!RenbeRia.Utils.GeometryUtils.IsIntersectCurve(c, curve, out intersectionPoints) || !intersectionPoints.Any())
                        continue;

                    foreach (var intersectionPoint in intersectionPoints)
                    {
                        yield return intersectionPoint.Point;
                    }
                }
            }
        }

        /// <summary>
        /// Collinear means the two lines are parallel to each other and to the segment joining
        /// their origins. When TryCreateLine returns no line, the pair counts as not collinear.
        /// </summary>
        private bool IsLieOnOneStraightLine(Line firstLine, Line secondLine)
        {
            if (!firstLine.IsParallelTo(secondLine))
                return false;

            var connectingLine = RenbeRia.Utils.GeometryUtils.TryCreateLine(firstLine.Origin, secondLine.Origin);
            if (connectingLine == null)
                return false;

            return firstLine.IsParallelTo(connectingLine) && secondLine.IsParallelTo(connectingLine);
        }

        /// <summary>
        /// Получить сквозные ребра в направлении вида:
        ///  вертикальные - слева и справа
        ///  горизонтальные - сверху и снизу
        /// </summary>
        /// <param name="element">Элемент</param>
        /// <param name="lineToCheck">Проверяемая линия. Определяет в каком направлении искать</param>
        /// <returns></returns>
        internal IEnumerable<Edge> GetOverallEdges(ElementWrapper element, Line lineToCheck)
        {
            if (element.Solids == null)
                element.Solids = GetSolids(element).ToList();

            // Collects every referenced straight edge of the element's cached solids that is
            // parallel to lineToCheck.
            var edges = element.Solids.SelectMany(s => s.Faces.OfType<Face>().SelectMany(f => f.EdgeLoops.OfType<EdgeArray>().SelectMany(ea => ea.OfType<Edge>())))
                .Where(e => e.Reference != null)
                .Where(e => e.AsCurve() is Line line && line.IsParallelTo(lineToCheck)).ToList();

            List<Edge> outputEdges = new List<Edge>();

            // Horizontal edges are ordered by the elevation of their start point.
            if (lineToCheck.IsParallelTo(_view.RightDirection))
                edges.Sort((f, s) => f.AsCurve().GetEndPoint(0).Z.CompareTo(s.AsCurve().GetEndPoint(0).Z));
            else if (lineToCheck.IsParallelTo(_view.UpDirection))
            {
                // Vertical edges are ordered by world X or Y, whichever axis the view's right
                // direction follows in either sense. Any other view orientation returns an empty
                // list.
                if (_view.RightDirection.IsAlmostEqualTo(XYZ.BasisX, 1e-05) || _view.RightDirection.IsAlmostEqualTo(-XYZ.BasisX, 1e-05))
                    edges.Sort((f, s) => f.AsCurve().GetEndPoint(0).X.CompareTo(s.AsCurve().GetEndPoint(0).X));
                else if (_view.RightDirection.IsAlmostEqualTo(XYZ.BasisY, 1e-05) || _view.RightDirection.IsAlmostEqualTo(-XYZ.BasisY, 1e-05))
                    edges.Sort((f, s) => f.AsCurve().GetEndPoint(0).Y.CompareTo(s.AsCurve().GetEndPoint(0).Y));
                else
                    return outputEdges;
            }

            // After sorting, the first and last edges are the two extremes. A single edge is
            // returned once, and when lineToCheck matches neither direction the edges keep their
            // collection order.
            if (edges.Count > 0)
            {
                outputEdges.Add(edges.First());
                if (edges.Count > 1)
                    outputEdges.Add(edges.Last());
            }

            return outputEdges;
        }

        private IEnumerable<CurveLoop> BuildCurveLoopFromBoundingBox()
        {
            // Builds the crop rectangle in the plane through the view origin spanned by right and
            // up. It projects crop-box corners, transformed into model coordinates, onto that
            // plane.
            var cropBox = _view.CropBox;
            var section = Plane.CreateByOriginAndBasis(_view.Origin, _view.RightDirection, _view.UpDirection);

            // CropBox норально может быть не в плоскости секущего вида и в этому 
            // необходимо спроецировать угловые точки на эту плоскость
            section.Project(cropBox.Transform.OfPoint(cropBox.Min), out var minUv, out var _);
            // These three corners and Min share Min.Z; the U range comes from these four.
            section.Project(cropBox.Transform.OfPoint(new XYZ(cropBox.Max.X, cropBox.Min.Y, cropBox.Min.Z)), out var uMaxVMinUv, out var _);
            section.Project(cropBox.Transform.OfPoint(new XYZ(cropBox.Min.X, cropBox.Max.Y, cropBox.Min.Z)), out var uMinVMaxUv, out var _);
            section.Project(cropBox.Transform.OfPoint(new XYZ(cropBox.Max.X, cropBox.Max.Y, cropBox.Min.Z)), out var uMaxVMaxUv, out var _);
            // The V range comes only from Min and Max. Example: identity transform, view origin at
            // the model origin, right X, up Y, Min (0,0,-5) and Max (10,8,0) give U 0 to 10 and V
            // 0 to 8.
            section.Project(cropBox.Transform.OfPoint(cropBox.Max), out var maxUv, out var _);

            var uList = new[] { minUv.U, uMaxVMinUv.U, uMinVMaxUv.U, uMaxVMaxUv.U };
            var uMin = uList.Min();
            var uMax = uList.Max();
            var vMin = minUv.V;
            var vMax = maxUv.V;

            var curveLoop = new CurveLoop();
            var bottomLeft = section.Origin + section.XVec * uMin + section.YVec * vMin;
            var bottomRight = section.Origin + section.XVec * uMax + section.YVec * vMin;
            var topRight = section.Origin + section.XVec * uMax + section.YVec * vMax;
            var topLeft = section.Origin + section.XVec * uMin + section.YVec * vMax;

            // Четыре линии
            curveLoop.Append(Line.CreateBound(bottomLeft, bottomRight));
            curveLoop.Append(Line.CreateBound(bottomRight, topRight));
            curveLoop.Append(Line.CreateBound(topRight, topLeft));
            curveLoop.Append(Line.CreateBound(topLeft, bottomLeft));

            // A single loop, ordered bottom-left, bottom-right, top-right, top-left in the view's
            // right and up basis.
            return [curveLoop];
        }
    }
}
