/*
 * Collects dimension references for every element whose geometry passes Utils.IntersectOnPlane
 * against one work line and plane in the active graphical view. A caller passes elements one at a
 * time to ProcessElement, with the category handlers, a transform and an optional link instance.
 * Each handler branch that matches the element takes lines, planar faces or edges from its
 * geometry and stores them as GeometryItem entries, or stores whole-element ReferenceItem entries.
 * The first candidate accepted by IsParallelToBase becomes the base item, and every later
 * candidate must be parallel to it. GetReferences then prunes overlapping geometry items and
 * returns the remaining references, geometry first, and GetImprovedWorkLine derives a line from
 * the base item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using RenbeRia.Utils;
using mprDimByLine.Enum;
using mprDimByLine.Models;

namespace mprDimByLine.Services
{
    /// <summary>
    /// Represents a service for summary geometry for base element
    /// </summary>
    public class SummaryGeometryService
    {
        /// <summary>
        /// Kept so GetReferencesInternal can read the active document when references are
        /// requested, not only at construction.
        /// </summary>
        private readonly UIApplication _uiApplication;
        /// <summary>
        /// The active graphical view captured at construction. Both Options objects are bound to
        /// it, and many branches below test its type (ViewPlan, ViewSection) or its DetailLevel
        /// before they read any geometry.
        /// </summary>
        private readonly View _currentView;
        /// <summary>
        /// The line that dimensions are placed along. Every candidate line, face or edge is checked
        /// against it with Utils.IntersectOnPlane, and the wall side-face branch also intersects
        /// solids with it.
        /// </summary>
        private readonly Line _workLine;
        /// <summary>
        /// Both endpoints are cached once so the level branch can compare a level's elevation with
        /// the Z range of the work line without reading the line again.
        /// </summary>
        private readonly XYZ _workLinePt0;
        private readonly XYZ _workLinePt1;
        /// <summary>
        /// The same plane is passed to every storage, every Utils split and every GeometryItem, so
        /// all candidates from all elements are judged on one plane.
        /// </summary>
        private readonly Plane _plane;
        /// <summary>
        /// Reads geometry including objects the view hides. Branches that want centre lines or
        /// other non-visible geometry use this set of options.
        /// </summary>
        private readonly Options _optionsAllGeometry;
        /// <summary>
        /// Reads only geometry the view displays. Branches that should take faces only from solids
        /// the user can see use this set of options.
        /// </summary>
        private readonly Options _optionsOnlyVisible;
        
        /// <summary>
        /// Geometry-based candidates (lines, planar faces, edges) gathered across all
        /// ProcessElement calls. RemoveMatches prunes it before any reference is produced, so the
        /// list shrinks the first time references are enumerated.
        /// </summary>
        private readonly List<GeometryItem> _geometryItems;
        /// <summary>
        /// Null until IsParallelToBase first accepts a candidate. After that it stays fixed for the
        /// life of the service, decides parallelism for every later candidate and supplies
        /// GetImprovedWorkLine.
        /// </summary>
        private GeometryItem _baseGeometryItem;
        /// <summary>
        /// Whole-element references for grids, reference planes and levels. These skip geometry
        /// extraction and are never pruned by RemoveMatches.
        /// </summary>
        private readonly List<ReferenceItem> _referenceItems;

        /// <summary>
        /// Initializes a new instance of the <see cref="SummaryGeometryService"/> class.
        /// </summary>
        public SummaryGeometryService(UIApplication uiApplication, Line workLine, Plane plane)
        {
            _uiApplication = uiApplication;
            // ActiveUIDocument is read at once, so a document must be open in the UI when the
            // service is built; a later view switch does not change this field.
            _currentView = uiApplication.ActiveUIDocument.ActiveGraphicalView;
            _workLine = workLine;
            _workLinePt0 = workLine.GetEndPoint(0);
            _workLinePt1 = workLine.GetEndPoint(1);
            _plane = plane;

            // ComputeReferences is set in both option sets because only geometry carrying a
            // Reference can be dimensioned. Most branches below skip objects whose Reference is
            // null.
            _optionsAllGeometry = new Options
            {
                ComputeReferences = true,
                View = _currentView,
                IncludeNonVisibleObjects = true
            };

            _optionsOnlyVisible = new Options
            {
                ComputeReferences = true,
                View = _currentView,
                IncludeNonVisibleObjects = false
            };

            // Both lists start empty and nothing clears them between ProcessElement calls, so one
            // instance gathers the results for one work line.
            _geometryItems = new List<GeometryItem>();
            _referenceItems = new List<ReferenceItem>();
        }

        /// <summary>
        /// Process element
        /// </summary>
        public void ProcessElement(
            Element element,
            List<CategoryHandler> categoryHandlers,
            Transform transform,
            RevitLinkInstance revitLinkInstance)
        {
            // Only handlers switched on by DimIt are tried. For each handler every branch below is
            // tested, but a branch works only when the handler name, the element's category and
            // often its runtime type and the view type all agree. Some branches change flags on
            // the handler object itself, and those changes stay for later elements.
            foreach (var handler in categoryHandlers.Where(c => c.DimIt))
            {
                // When the definition supports both centre and face dimensioning but the user
                // chose neither, no branch would add anything, so the handler is skipped before
                // any geometry is read.
                if (handler.Definition.CanDimCenterAndFaces && handler.ByCenter == false && handler.BySideFaces == false)
                    continue;

                // Грани по центру и/или геометрия
                if (handler.Name == CategoryHandlerName.Grids && element.Is(BuiltInCategory.OST_Grids))
                {
                    if (element is Grid grid)
                    {
                        // Set when at least one grid line passes both the plane test and the
                        // parallel check. The grid is then added once as a whole-element
                        // reference, however many of its lines matched.
                        bool isMade = false;
                        // Reading or transforming the grid geometry may throw. Any exception is
                        // swallowed here, so the curve-based attempt below still runs and one bad
                        // grid does not stop the handler loop.
                        try
                        {
                            var gridGeometry = grid.get_Geometry(_optionsAllGeometry);
                            if (gridGeometry != null)
                            {
                                // The geometry is moved by the supplied transform before it is
                                // tested, so it is compared with the work line and plane in the
                                // same coordinates.
                                gridGeometry = gridGeometry.GetTransformed(transform);
                                foreach (var geometryObject in gridGeometry)
                                {
                                    if (!(geometryObject is Line gridLine))
                                        continue;
                                    if (Utils.IntersectOnPlane(_workLine, gridLine, _plane))
                                    {
                                        // The loop does not stop at the first match, so every
                                        // crossing line is still passed to IsParallelToBase. When
                                        // no base exists yet, the first line that qualifies
                                        // becomes the base here.
                                        if (IsParallelToBase(geometryObject, element, revitLinkInstance))
                                        {
                                            isMade = true;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // ignore
                        }

                        // Used only when the geometry route gave nothing. It takes the grid's own
                        // Curve, and only when that curve is a straight Line that already carries
                        // a Reference.
                        if (isMade == false)
                        {
                            // Пытаемся сделать создание по линии грида
                            if (grid.Curve is Line line)
                            {
                                if (line.Reference != null)
                                {
                                    if (Utils.IntersectOnPlane(_workLine, line, _plane))
                                    {
                                        if (IsParallelToBase(line, element, revitLinkInstance))
                                        {
                                            isMade = true;
                                        }
                                    }
                                }
                            }
                        }

                        if (isMade)
                        {
                            // The reference is built from the Grid element itself rather than from
                            // a geometry line. For a grid in a linked model it is converted with
                            // CreateLinkReference so it can be dimensioned from the host document.
                            _referenceItems.Add(revitLinkInstance == null
                                ? new ReferenceItem(new Reference(grid), grid, revitLinkInstance)
                                : new ReferenceItem(new Reference(grid).CreateLinkReference(revitLinkInstance), grid, revitLinkInstance));
                        }
                    }
                }

                if (handler.Name == CategoryHandlerName.Parts && element.Is(BuiltInCategory.OST_Parts))
                {
                    // Создание по объемной модели: (фильтр на отображаемые)
                    var geometryElement = element.get_Geometry(_optionsOnlyVisible).GetTransformed(transform);
                    // Parts are dimensioned by their faces from visible solids only. A face is
                    // offered to the storage when it is planar, has a Reference and passes the
                    // plane test; the storage's TryAdd decides whether it is kept.
                    var parallelFaces = new ParallelPlanarFaceStorage(_plane);
                    foreach (var geometryObject in geometryElement.OfType<Solid>())
                    {
                        foreach (var face in geometryObject.Faces)
                        {
                            if (face is PlanarFace planarFace &&
                                planarFace.Reference != null &&
                                Utils.IntersectOnPlane(_workLine, planarFace, _plane))
                                parallelFaces.TryAdd(planarFace);
                        }
                    }

                    // At least two faces are needed before Utils.GetMiddleAndSidePlanarFaces
                    // splits them. Only the Side faces that pass the parallel check are added; the
                    // Middle face is never used for parts.
                    if (parallelFaces.Count >= 2)
                    {
                        var sideInfo = Utils.GetMiddleAndSidePlanarFaces(parallelFaces.GetPlanarFaces());
                        foreach (var sideFace in sideInfo.Side.Where(f => IsParallelToBase(f, element, revitLinkInstance)))
                        {
                            _geometryItems.Add(
                                new GeometryItem(sideFace, _plane, element, revitLinkInstance));
                        }
                    }
                }

                // Only walls without a CurtainGrid get here, and only when Utils.TryGetOrientation
                // succeeds. The orientation must be perpendicular to the view direction, or, in a
                // section view, it may also be parallel to it. Curtain walls are handled by their
                // own branch further down.
                if (handler.Name == CategoryHandlerName.Walls &&
                    element.Is(BuiltInCategory.OST_Walls) &&
                    element is Wall w &&
                    w.CurtainGrid == null &&
                    Utils.TryGetOrientation(w, out var orientation) &&
                    (orientation.IsPerpendicularTo(_currentView.ViewDirection) || (_currentView is ViewSection && orientation.IsParallelTo(_currentView.ViewDirection))))
                {
                    // Centre mode reads all geometry, including non-visible objects. It collects
                    // referenced straight lines and referenced planar faces together, and each
                    // must pass the plane test first.
                    if (handler.ByCenter)
                    {
                        // Центр: профиль и по граням
                        var geometryElement = w.get_Geometry(_optionsAllGeometry).GetTransformed(transform);
                        var parallelLines = new ParallelLineStorage(_plane);
                        var parallelFaces = new ParallelPlanarFaceStorage(_plane);
                        foreach (var geometryObject in geometryElement)
                        {
                            if (geometryObject is Line gLine && gLine.Reference != null)
                            {
                                if (Utils.IntersectOnPlane(_workLine, gLine, _plane))
                                    parallelLines.TryAdd(gLine);
                            }
                            else if (geometryObject is Solid solid)
                            {
                                foreach (var face in solid.Faces)
                                {
                                    if (face is PlanarFace planarFace &&
                                        planarFace.Reference != null &&
                                        Utils.IntersectOnPlane(_workLine, planarFace, _plane))
                                        parallelFaces.TryAdd(planarFace);
                                }
                            }
                        }

                        // Lines take priority over faces: the middle face is used only when no
                        // line was collected at all. In either case only the Middle is added, and
                        // only if it exists and passes the parallel check.
                        if (parallelLines.Count > 0)
                        {
                            var sideInfo = Utils.GetMiddleAndSideLines(parallelLines.GetLines(), _plane);
                            if (sideInfo.Middle != null && IsParallelToBase(sideInfo.Middle, element, revitLinkInstance))
                            {
                                _geometryItems.Add(new GeometryItem(sideInfo.Middle, _plane, w, revitLinkInstance));
                            }
                        }
                        else if (parallelFaces.Count > 0)
                        {
                            var sideFaces = Utils.GetMiddleAndSidePlanarFaces(parallelFaces.GetPlanarFaces());
                            if (sideFaces.Middle != null && IsParallelToBase(sideFaces.Middle, element, revitLinkInstance))
                            {
                                _geometryItems.Add(new GeometryItem(sideFaces.Middle, _plane, w, revitLinkInstance));
                            }
                        }
                    }

                    // Side mode runs independently of centre mode. A handler with both options on
                    // can therefore add a centre item and the side faces for the same wall.
                    if (handler.BySideFaces)
                    {
                        // По сторонам
                        if (Utils.IntersectWithWall(_workLine, w, _currentView))
                        {
                            var parallelFaces = new ParallelPlanarFaceStorage(_plane);
                            var geometryElement = w.get_Geometry(_optionsOnlyVisible).GetTransformed(transform);
                            foreach (var geometryObject in geometryElement)
                            {
                                if (!(geometryObject is Solid solid))
                                    continue;
                                if (solid.IntersectWithCurve(_workLine, new SolidCurveIntersectionOptions()).SegmentCount <= 0)
                                    continue;
                                foreach (var face in solid.Faces)
                                {
                                    if (face is PlanarFace pFace && pFace.Reference != null)
                                    {
                                        if (Utils.IntersectOnPlane(_workLine, pFace, _plane))
                                            parallelFaces.TryAdd(pFace);
                                    }
                                }
                            }

                            // Two or more faces are required. Only the Side faces from the split
                            // are added, after the parallel filter.
                            if (parallelFaces.Count >= 2)
                            {
                                var sideFaces = Utils.GetMiddleAndSidePlanarFaces(parallelFaces.GetPlanarFaces());
                                foreach (var sideFace in sideFaces.Side.Where(f => IsParallelToBase(f, element, revitLinkInstance)))
                                {
                                    _geometryItems.Add(new GeometryItem(sideFace, _plane, w, revitLinkInstance));
                                }
                            }
                        }
                        else
                        {
                            // With no wall crossing reported, faces are collected from every
                            // visible solid of the wall, with the same face tests and the same
                            // two-face minimum as the branch above.
                            var parallelFaces = new ParallelPlanarFaceStorage(_plane);
                            var geometryElement = w.get_Geometry(_optionsOnlyVisible).GetTransformed(transform);
                            foreach (var geometryObject in geometryElement.OfType<Solid>())
                            {
                                foreach (var face in geometryObject.Faces)
                                {
                                    if (face is PlanarFace planarFace &&
                                        planarFace.Reference != null &&
                                        Utils.IntersectOnPlane(_workLine, planarFace, _plane))
                                        parallelFaces.TryAdd(planarFace);
                                }
                            }

                            if (parallelFaces.Count >= 2)
                            {
                                var sideFaces = Utils.GetMiddleAndSidePlanarFaces(parallelFaces.GetPlanarFaces());
                                foreach (var sideFace in sideFaces.Side.Where(f => IsParallelToBase(f, element, revitLinkInstance)))
                                {
                                    _geometryItems.Add(new GeometryItem(sideFace, _plane, w, revitLinkInstance));
                                }
                            }
                        }
                    }
                }

                // Walls with a CurtainGrid are read with all geometry, including non-visible
                // objects. They add the Side faces of the split once at least two faces were
                // collected.
                if (handler.Name == CategoryHandlerName.CurtainWalls &&
                    element.Is(BuiltInCategory.OST_Walls) &&
                    element is Wall curtainWall &&
                    curtainWall.CurtainGrid != null)
                {
                    var parallelFaces = new ParallelPlanarFaceStorage(_plane);
                    var geometryElement = curtainWall.get_Geometry(_optionsAllGeometry).GetTransformed(transform);
                    foreach (var geometryObject in geometryElement.OfType<Solid>())
                    {
                        foreach (var face in geometryObject.Faces)
                        {
                            if (face is PlanarFace planarFace &&
                                planarFace.Reference != null &&
                                Utils.IntersectOnPlane(_workLine, planarFace, _plane))
                                parallelFaces.TryAdd(planarFace);
                        }
                    }

                    if (parallelFaces.Count >= 2)
                    {
                        var sideFaces = Utils.GetMiddleAndSidePlanarFaces(parallelFaces.GetPlanarFaces());
                        foreach (var sideFace in sideFaces.Side.Where(f => IsParallelToBase(f, element, revitLinkInstance)))
                        {
                            _geometryItems.Add(new GeometryItem(sideFace, _plane, curtainWall, revitLinkInstance));
                        }
                    }
                }

                if (handler.Name == CategoryHandlerName.CurtainGridLines &&
                    element.Is(BuiltInCategory.OST_CurtainGridsWall) &&
                    element is CurtainGridLine)
                {
                    // Curtain grid lines do not pick a middle or sides. Every straight referenced
                    // line that qualifies becomes its own item through ProcessAllLines.
                    ProcessAllLines(element, transform, revitLinkInstance);
                }

                if (handler.Name == CategoryHandlerName.CurtainWallsMullions &&
                    element.Is(BuiltInCategory.OST_CurtainWallMullions) &&
                    element is Mullion mullion)
                {
                    // Mullions are read through ProcessFamily with all geometry, so the handler's
                    // centre and side flags decide what is added.
                    ProcessFamily(handler, mullion, _optionsAllGeometry, transform, revitLinkInstance);
                }

                if (handler.Name == CategoryHandlerName.CurtainWallsPanels &&
                    element.Is(BuiltInCategory.OST_CurtainWallPanels) &&
                    element is Panel panel)
                {
                    // Curtain panels follow the same ProcessFamily route as mullions, with all
                    // geometry.
                    ProcessFamily(handler, panel, _optionsAllGeometry, transform, revitLinkInstance);
                }

                // Только линии
                if ((handler.Name == CategoryHandlerName.Lines ||
                     handler.Name == CategoryHandlerName.DetailLines ||
                     handler.Name == CategoryHandlerName.RoomSeparationLines ||
                     handler.Name == CategoryHandlerName.ReferenceLines) &&
                    (element.Is(BuiltInCategory.OST_Lines) || element.Is((BuiltInCategory)(-2000066)) || element.Is((BuiltInCategory)(-2000083))) &&
                    (element is ModelLine ||
                     element is DetailLine))
                {
                    // The line handlers accept only a ModelLine or a DetailLine in the listed
                    // categories. Every straight referenced line of the element that passes the
                    // plane and parallel tests is added on its own.
                    ProcessAllLines(element, transform, revitLinkInstance);
                }

                // По контурам
                if ((handler.Name == CategoryHandlerName.StructuralColumns || handler.Name == CategoryHandlerName.Columns) &&
                    (element.Is(BuiltInCategory.OST_Columns) || element.Is(BuiltInCategory.OST_StructuralColumns)) &&
                    element is FamilyInstance columnInstance)
                {
                    // Either column handler name accepts both architectural and structural column
                    // categories, as long as the element is a FamilyInstance. It is then read
                    // through ProcessFamily with all geometry.
                    ProcessFamily(handler, columnInstance, _optionsAllGeometry, transform, revitLinkInstance);
                }

                // Because && binds tighter than ||, this reads as (Floors handler and floor
                // category) or (FoundationSlabs handler and structural foundation category). In
                // both cases the element must also be a Floor.
                if ((handler.Name == CategoryHandlerName.Floors && element.Is(BuiltInCategory.OST_Floors) ||
                     handler.Name == CategoryHandlerName.FoundationSlabs && element.Is(BuiltInCategory.OST_StructuralFoundation)) &&
                    element is Floor f)
                {
                    // Создание по геометрии (фильтр на отображаемые)
                    var geometryElement = f.get_Geometry(_optionsOnlyVisible).GetTransformed(transform);
                    var parallelFaces = new ParallelPlanarFaceStorage(_plane);
                    foreach (var geometryObject in geometryElement.OfType<Solid>())
                    {
                        foreach (var face in geometryObject.Faces)
                        {
                            if (face is PlanarFace planarFace &&
                                planarFace.Reference != null &&
                                Utils.IntersectOnPlane(_workLine, planarFace, _plane))
                                parallelFaces.TryAdd(planarFace);
                        }
                    }

                    // Unlike walls and parts, floors keep every collected face that passes the
                    // parallel check, not only the Side set. At least two faces are still
                    // required.
                    if (parallelFaces.Count >= 2)
                    {
                        foreach (var sideFace in parallelFaces
                                     .GetPlanarFaces()
                                     .Where(fa => IsParallelToBase(fa, element, revitLinkInstance)))
                        {
                            _geometryItems.Add(
                                new GeometryItem(sideFace, _plane, f, revitLinkInstance));
                        }
                    }
                }

                if (handler.Name == CategoryHandlerName.Roofs && element.Is(BuiltInCategory.OST_Roofs))
                {
                    // Roofs go through ProcessVisibleEdges with the handler's own centre and side
                    // flags, unchanged.
                    ProcessVisibleEdges(element, handler, transform, revitLinkInstance);
                }

                // Ramps are handled only in plan views. They use referenced lines from all
                // geometry rather than faces, and any exception thrown while reading their
                // geometry is swallowed.
                if (handler.Name == CategoryHandlerName.Ramps && element.Is(BuiltInCategory.OST_Ramps) && _currentView is ViewPlan)
                {
                    // Лучше выбрать по линейке, а не по граням
                    try
                    {
                        var geometryElement = element.get_Geometry(_optionsAllGeometry).GetTransformed(transform);
                        var lineStorage = new ParallelLineStorage(_plane);
                        foreach (var geometryObject in geometryElement)
                        {
                            if (!(geometryObject is Line lineObject))
                                continue;
                            if (lineObject.Reference == null)
                                continue;
                            if (Utils.IntersectOnPlane(_workLine, lineObject, _plane))
                                lineStorage.TryAdd(lineObject);
                        }

                        // At least two lines are required, and only the Side lines of the split
                        // are added after the parallel filter.
                        if (lineStorage.Count >= 2)
                        {
                            var sideInfo = Utils.GetMiddleAndSideLines(lineStorage.GetLines(), _plane);
                            foreach (var l in sideInfo.Side
                                         .Where(l => IsParallelToBase(l, element, revitLinkInstance)))
                            {
                                _geometryItems.Add(
                                    new GeometryItem(l, _plane, element, revitLinkInstance));
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // do nothing
                    }
                }

                if (handler.Name == CategoryHandlerName.Rebar && element.Is(BuiltInCategory.OST_Rebar))
                {
                    // Rebar and RebarInSystem at Coarse detail add their lines one by one. At
                    // finer detail, lines are matched to faces of the visible solids. Any other
                    // FamilyInstance in the rebar category goes through ProcessFamily.
                    if (element is Rebar || element is RebarInSystem)
                    {
                        if (_currentView!.DetailLevel == ViewDetailLevel.Coarse)
                        {
                            ProcessAllLines(element, transform, revitLinkInstance);
                        }
                        else
                        {
                            // Пытаемся задать определения по граням
                            var geometryElement = element.get_Geometry(_optionsOnlyVisible).GetTransformed(transform);
                            var parallelFacesList = new List<PlanarFace>();
                            var linesListByFaces = new ParallelLineStorage(_plane);
                            // Becomes true once a planar face of a visible solid has an edge whose
                            // curve is a straight Line that passes the plane test. Without it, the
                            // second geometry read below is skipped.
                            bool hasFound = false;
                            foreach (var solid in geometryElement.OfType<Solid>())
                            {
                                foreach (var face in solid.Faces.OfType<PlanarFace>())
                                {
                                    foreach (var edgeArray in face.EdgeLoops)
                                    {
                                        foreach (var edge in edgeArray)
                                        {
                                            var edgeCurve = edge.AsCurve();
                                            if (edgeCurve is Line line &&
                                                Utils.IntersectOnPlane(_workLine, line, _plane))
                                            {
                                                parallelFacesList.Add(face);
                                                hasFound = true;
                                                break;
                                            }
                                        }
                                    }

                                    parallelFacesList.Add(face);
                                }
                            }

                            if (hasFound)
                            {
                                // Candidate lines then come from all geometry, including
                                // non-visible objects. This branch does not check their Reference
                                // before offering them to the storage.
                                var geometryElementAll =
                                    element.get_Geometry(_optionsAllGeometry).GetTransformed(transform);
                                foreach (var geometryObject in geometryElementAll)
                                {
                                    if (geometryObject is Line line &&
                                        Utils.IntersectOnPlane(_workLine, line, _plane))
                                        linesListByFaces.TryAdd(line);
                                }

                                // Both collections must be non-empty. For each collected face, a
                                // line is grouped with that face when IsIntersectCurve returns
                                // true for one of the face's edge curves, with Disjoint and
                                // Overlap as the result list passed in.
                                if (parallelFacesList.Count > 0 && linesListByFaces.Count > 0)
                                {
                                    var listOfLines = new List<Line>();
                                    foreach (var face in parallelFacesList)
                                    {
                                        var listOfLinesByFace = new List<Line>();
                                        foreach (var edgeArray in face.EdgeLoops)
                                        {
                                            foreach (var edge in edgeArray)
                                            {
                                                foreach (var line in linesListByFaces.GetLines())
                                                {
                                                    if (edge.AsCurve().IsIntersectCurve(line,
                                                            new List<SetComparisonResult>(2)
                                                            {
                                                                SetComparisonResult.Disjoint,
                                                                SetComparisonResult.Overlap
                                                            }))
                                                    {
                                                        listOfLinesByFace.Add(line);
                                                    }
                                                }
                                            }
                                        }

                                        // The group of lines for the current face is split by
                                        // Utils.GetMiddleAndSideLines.
                                        var sideInfo = Utils.GetMiddleAndSideLines(listOfLinesByFace, _plane);
                                        // Per face, Side lines are kept when BySideFaces is on and
                                        // the Middle line when ByCenter is on. The parallel filter
                                        // then runs once over the combined list.
                                        if (handler.BySideFaces)
                                        {
                                            foreach (var line in sideInfo.Side)
                                            {
                                                listOfLines.Add(line);
                                            }
                                        }

                                        if (handler.ByCenter && sideInfo.Middle != null)
                                            listOfLines.Add(sideInfo.Middle);
                                    }

                                    // The same line can enter the list from more than one face.
                                    // Overlapping GeometryItems are thinned later by
                                    // RemoveMatches, when references are requested.
                                    foreach (var line in listOfLines
                                                 .Where(l => IsParallelToBase(l, element, revitLinkInstance)))
                                    {
                                        _geometryItems.Add(new GeometryItem(line, _plane, element, revitLinkInstance));
                                    }
                                }
                            }
                        }
                    }
                    else if (element is FamilyInstance familyInstance)
                    {
                        // A FamilyInstance in the rebar category that is neither Rebar nor
                        // RebarInSystem is read through ProcessFamily with all geometry.
                        ProcessFamily(handler, familyInstance, _optionsAllGeometry, transform, revitLinkInstance);
                    }
                }

                if (handler.Name == CategoryHandlerName.RebarDimensions &&
                    element.Is(BuiltInCategory.OST_Rebar) &&
                    (element is Rebar || element is RebarInSystem))
                {
                    // At Coarse detail, RebarDimensions splits the referenced lines from visible
                    // geometry and adds only the Side lines. The Rebar handler above instead adds
                    // every qualifying line.
                    if (_currentView!.DetailLevel == ViewDetailLevel.Coarse)
                    {
                        var geometryElement = element.get_Geometry(_optionsOnlyVisible).GetTransformed(transform);
                        var lineStorage = new ParallelLineStorage(_plane);
                        foreach (var geometryObject in geometryElement)
                        {
                            if (geometryObject is Line lineObject &&
                                lineObject.Reference != null &&
                                Utils.IntersectOnPlane(_workLine, lineObject, _plane))
                                lineStorage.TryAdd(lineObject);
                        }

                        // One collected line is enough to attempt the split here, unlike the ramp
                        // branch, which needs two.
                        if (lineStorage.Count > 0)
                        {
                            var sideInfo = Utils.GetMiddleAndSideLines(lineStorage.GetLines(), _plane);
                            foreach (var l in sideInfo.Side.Where(l => IsParallelToBase(l, element, revitLinkInstance)))
                            {
                                _geometryItems.Add(
                                    new GeometryItem(l, _plane, element, revitLinkInstance));
                            }
                        }
                    }
                    else
                    {
                        // Geometry
                        var geometryElement = element.get_Geometry(_optionsOnlyVisible).GetTransformed(transform);
                        var parallelFacesList = new List<PlanarFace>();
                        var linesListByFaces = new ParallelLineStorage(_plane);
                        bool hasFound = false;
                        var tempListOfSolids = geometryElement.OfType<Solid>().ToList();
                        // This continue moves on to the next handler. A rebar without any visible
                        // solid gives nothing for this handler, but later handlers still see it.
                        if (tempListOfSolids.Count == 0)
                            continue;
                        // Only the first and last solids are inspected. Example: with five solids,
                        // indices 0 and 4 are used; with a single solid, that solid is inspected
                        // twice.
                        var lastTwoSolids = new List<Solid>()
                        {
                            tempListOfSolids.First(),
                            tempListOfSolids.Last()
                        };
                        foreach (var solid in lastTwoSolids)
                        {
                            foreach (var face in solid.Faces.OfType<PlanarFace>())
                            {
                                foreach (var edgeArray in face.EdgeLoops)
                                {
                                    foreach (var edge in edgeArray)
                                    {
                                        var edgeCurve = edge.AsCurve();
                                        if (edgeCurve is Line line &&
                                            Utils.IntersectOnPlane(_workLine, line, _plane))
                                        {
                                            parallelFacesList.Add(face);
                                            hasFound = true;
                                            break;
                                        }
                                    }
                                }

                                parallelFacesList.Add(face);
                            }
                        }

                        if (hasFound)
                        {
                            var geometryElementAll =
                                element.get_Geometry(_optionsAllGeometry).GetTransformed(transform);
                            foreach (var geometryObject in geometryElementAll)
                            {
                                if (geometryObject is Line line &&
                                    Utils.IntersectOnPlane(_workLine, line, _plane))
                                    linesListByFaces.TryAdd(line);
                            }

                            if (parallelFacesList.Count > 0 && linesListByFaces.Count > 0)
                            {
                                var listOfLines = new List<Line>();
                                foreach (var face in parallelFacesList)
                                {
                                    var listOfLinesByFace = new List<Line>();
                                    foreach (var edgeArray in face.EdgeLoops)
                                    {
                                        foreach (var edge in edgeArray)
                                        {
                                            foreach (var line in linesListByFaces.GetLines())
                                            {
                                                if (edge.AsCurve().IsIntersectCurve(line,
                                                        new List<SetComparisonResult>(2)
                                                        {
                                                            SetComparisonResult.Disjoint,
                                                            SetComparisonResult.Overlap
                                                        }))
                                                {
                                                    listOfLinesByFace.Add(line);
                                                }
                                            }
                                        }
                                    }

                                    // Each face's matching lines are split, and only the Side
                                    // lines are kept at this stage; the handler's ByCenter flag
                                    // plays no part in this branch.
                                    var sideInfo = Utils.GetMiddleAndSideLines(listOfLinesByFace, _plane);
                                    foreach (var l in sideInfo.Side)
                                    {
                                        listOfLines.Add(l);
                                    }
                                }

                                // The Side lines from all faces are split by
                                // Utils.GetMiddleAndSideLines again. Only the Side of that
                                // combined result is added, after the parallel filter.
                                var info = Utils.GetMiddleAndSideLines(listOfLines, _plane);
                                foreach (var l in info.Side.Where(l => IsParallelToBase(l, element, revitLinkInstance)))
                                {
                                    _geometryItems.Add(
                                        new GeometryItem(l, _plane, element, revitLinkInstance));
                                }
                            }
                        }
                    }
                }

                if (handler.Name == CategoryHandlerName.IfcRebar &&
                         element.Is(BuiltInCategory.OST_Rebar) &&
                         element is FamilyInstance ifcRebar)
                {
                    // ByCenter is forced on before ProcessFamily. The assignment is made on the
                    // handler object, so it remains set for later elements and later calls that
                    // use the same handler.
                    handler.ByCenter = true;
                    ProcessFamily(handler, ifcRebar, _optionsAllGeometry, transform, revitLinkInstance);
                }

                if (handler.Name == CategoryHandlerName.StructuralFraming &&
                         element.Is(BuiltInCategory.OST_StructuralFraming) &&
                         element is FamilyInstance framingInstance)
                {
                    // In a Coarse plan view, framing first adds each of its qualifying lines and
                    // then still runs ProcessFamily. In any other view or detail level, only
                    // ProcessFamily runs.
                    if (_currentView.DetailLevel == ViewDetailLevel.Coarse && _currentView is ViewPlan)
                    {
                        ProcessAllLines(element, transform, revitLinkInstance);
                    }

                    ProcessFamily(
                        handler,
                        framingInstance,
                        _optionsAllGeometry,
                        transform,
                        revitLinkInstance);
                }

                if (handler.Name == CategoryHandlerName.Truss &&
                    element.Is(BuiltInCategory.OST_Truss) &&
                    element is Truss truss)
                {
                    // Trusses read all geometry and collect only straight referenced lines that
                    // pass the plane test.
                    var geometryElement = truss.get_Geometry(_optionsAllGeometry).GetTransformed(transform);
                    var lineStorage = new ParallelLineStorage(_plane);
                    foreach (var geometryObject in geometryElement)
                    {
                        if (!(geometryObject is Line lineObject))
                            continue;
                        if (lineObject.Reference == null)
                            continue;
                        if (Utils.IntersectOnPlane(_workLine, lineObject, _plane))
                            lineStorage.TryAdd(lineObject);
                    }

                    // Only the Middle of the split is added, and only if it passes the parallel
                    // check; truss side lines are never used.
                    if (lineStorage.Count > 0)
                    {
                        var sideInfo = Utils.GetMiddleAndSideLines(lineStorage.GetLines(), _plane);
                        if (sideInfo.Middle != null && IsParallelToBase(sideInfo.Middle, element, revitLinkInstance))
                        {
                            _geometryItems.Add(new GeometryItem(sideInfo.Middle, _plane, truss, revitLinkInstance));
                        }
                    }
                }

                if (handler.Name == CategoryHandlerName.Windows &&
                    element.Is(BuiltInCategory.OST_Windows) &&
                    element is FamilyInstance windowInstance &&
                    _currentView is ViewSection)
                {
                    // Windows are dimensioned only in section views, through ProcessFamily with
                    // all geometry.
                    ProcessFamily(handler, windowInstance, _optionsAllGeometry, transform, revitLinkInstance);
                }

                if (handler.Name == CategoryHandlerName.Doors &&
                    element.Is(BuiltInCategory.OST_Doors) &&
                    element is FamilyInstance doorInstance &&
                    _currentView is ViewSection)
                {
                    // Doors follow the same rule as windows: section views only, through
                    // ProcessFamily with all geometry.
                    ProcessFamily(handler, doorInstance, _optionsAllGeometry, transform, revitLinkInstance);
                }

                if ((handler.Name == CategoryHandlerName.Duct || handler.Name == CategoryHandlerName.RoundDuct) &&
                    element.Is(BuiltInCategory.OST_DuctCurves))
                {
                    // Both duct handler names share this block. At Coarse detail every qualifying
                    // line is added. At finer detail the Duct handler serves ducts without a
                    // readable diameter and the RoundDuct handler serves ducts with one.
                    if (_currentView.DetailLevel == ViewDetailLevel.Coarse)
                    {
                        ProcessAllLines(element, transform, revitLinkInstance);
                    }
                    else
                    {
                        // Starts true and becomes false only when reading Diameter throws. An
                        // element that is not a Duct leaves it true, and then neither route below
                        // runs, because both need a Duct.
                        bool ductHasDiameter = true;
                        try
                        {
                            // The pattern `is var _` only forces the Diameter getter to run. The
                            // body is empty, so only whether the getter throws affects the result.
                            if (element is Duct ductElement && ductElement.Diameter is var _)
                            {
                            }
                        }
                        catch
                        {
                            ductHasDiameter = false;
                        }

                        if (handler.Name == CategoryHandlerName.Duct && ductHasDiameter == false &&
                            element is Duct duct)
                        {
                            // Lines feed the centre choice and solid edges feed the side choice.
                            // An edge qualifies when it has a Reference and its curve is a
                            // straight Line that passes the plane test.
                            var geometryElement = duct.get_Geometry(_optionsAllGeometry).GetTransformed(transform);
                            var lineStorage = new ParallelLineStorage(_plane);
                            var edgeStorage = new ParallelEdgeStorage(_plane);
                            foreach (var geometryObject in geometryElement)
                            {
                                if (geometryObject is Line lineObject)
                                {
                                    if (lineObject.Reference != null &&
                                        Utils.IntersectOnPlane(_workLine, lineObject, _plane))
                                        lineStorage.TryAdd(lineObject);
                                }

                                // A Line is never a Solid, so after the line check the loop moves
                                // on for any object that is not a solid.
                                if (!(geometryObject is Solid solid))
                                    continue;
                                foreach (var solidEdge in solid.Edges)
                                {
                                    if (solidEdge.Reference == null)
                                        continue;
                                    var curve = solidEdge.AsCurve();
                                    if (!(curve is Line line2 &&
                                          Utils.IntersectOnPlane(_workLine, line2, _plane)))
                                        continue;
                                    edgeStorage.TryAdd(solidEdge);
                                }
                            }

                            // ByCenter adds the Middle of the collected lines when it exists and
                            // is parallel to the base.
                            if (handler.ByCenter && lineStorage.Count > 0)
                            {
                                var sideInfo = Utils.GetMiddleAndSideLines(lineStorage.GetLines(), _plane);
                                if (sideInfo.Middle != null && IsParallelToBase(sideInfo.Middle, element, revitLinkInstance))
                                {
                                    _geometryItems.Add(new GeometryItem(sideInfo.Middle, _plane, duct,
                                        revitLinkInstance));
                                }
                            }

                            // BySideFaces adds the Side edges of the split made by
                            // Utils.GetMiddleAndSideEdges, each one filtered by the parallel
                            // check.
                            if (handler.BySideFaces && edgeStorage.Count > 0)
                            {
                                var sideInfo = Utils.GetMiddleAndSideEdges(edgeStorage.GetEdges(), _plane);
                                foreach (var edge in sideInfo.Side
                                             .Where(e => IsParallelToBase(e, element, revitLinkInstance)))
                                {
                                    _geometryItems.Add(new GeometryItem(edge, _plane, duct, revitLinkInstance));
                                }
                            }
                        }

                        // This mirrors the block above for ducts whose Diameter could be read:
                        // centre from referenced lines, sides from referenced straight solid
                        // edges.
                        if (handler.Name == CategoryHandlerName.RoundDuct && ductHasDiameter &&
                            element is Duct diameterDuct)
                        {
                            var geometryElement =
                                diameterDuct.get_Geometry(_optionsAllGeometry).GetTransformed(transform);
                            var lineStorage = new ParallelLineStorage(_plane);
                            var edgeStorage = new ParallelEdgeStorage(_plane);
                            foreach (var geometryObject in geometryElement)
                            {
                                if (geometryObject is Line lineObject)
                                {
                                    if (lineObject.Reference != null &&
                                        Utils.IntersectOnPlane(_workLine, lineObject, _plane))
                                        lineStorage.TryAdd(lineObject);
                                }

                                if (!(geometryObject is Solid solid))
                                    continue;
                                foreach (var solidEdge in solid.Edges)
                                {
                                    if (solidEdge.Reference == null)
                                        continue;
                                    var curve = solidEdge.AsCurve();
                                    if (!(curve is Line line2 &&
                                          Utils.IntersectOnPlane(_workLine, line2, _plane)))
                                        continue;
                                    edgeStorage.TryAdd(solidEdge);
                                }
                            }

                            if (handler.ByCenter && lineStorage.Count > 0)
                            {
                                var sideInfo = Utils.GetMiddleAndSideLines(lineStorage.GetLines(), _plane);
                                if (sideInfo.Middle != null &&
                                    IsParallelToBase(sideInfo.Middle, element, revitLinkInstance))
                                {
                                    _geometryItems.Add(new GeometryItem(sideInfo.Middle, _plane, diameterDuct,
                                        revitLinkInstance));
                                }
                            }

                            if (handler.BySideFaces && edgeStorage.Count > 0)
                            {
                                var sideInfo = Utils.GetMiddleAndSideEdges(edgeStorage.GetEdges(), _plane);
                                foreach (var edge in sideInfo.Side
                                             .Where(e => IsParallelToBase(e, element, revitLinkInstance)))
                                {
                                    _geometryItems.Add(new GeometryItem(edge, _plane, diameterDuct,
                                        revitLinkInstance));
                                }
                            }
                        }
                    }
                }

                if (handler.Name == CategoryHandlerName.Pipe && element.Is(BuiltInCategory.OST_PipeCurves))
                {
                    if (element is Pipe pipe)
                    {
                        // Pipes follow the duct pattern. Coarse detail adds every qualifying line.
                        // Finer detail adds the middle referenced line for ByCenter and the side
                        // solid edges for BySideFaces.
                        if (_currentView.DetailLevel == ViewDetailLevel.Coarse)
                        {
                            ProcessAllLines(element, transform, revitLinkInstance);
                        }
                        else
                        {
                            var geometryElement = pipe.get_Geometry(_optionsAllGeometry).GetTransformed(transform);
                            var lineStorage = new ParallelLineStorage(_plane);
                            var edgeStorage = new ParallelEdgeStorage(_plane);
                            foreach (var geometryObject in geometryElement)
                            {
                                if (geometryObject is Line lineObject)
                                {
                                    if (lineObject.Reference != null &&
                                        Utils.IntersectOnPlane(_workLine, lineObject, _plane))
                                        lineStorage.TryAdd(lineObject);
                                }

                                if (!(geometryObject is Solid solid))
                                    continue;
                                foreach (var solidEdge in solid.Edges)
                                {
                                    if (solidEdge.Reference == null)
                                        continue;
                                    var curve = solidEdge.AsCurve();
                                    if (curve is Line line2 &&
                                        Utils.IntersectOnPlane(_workLine, line2, _plane))
                                    {
                                        edgeStorage.TryAdd(solidEdge);
                                    }
                                }
                            }

                            if (handler.ByCenter && lineStorage.Count > 0)
                            {
                                var sideInfo = Utils.GetMiddleAndSideLines(lineStorage.GetLines(), _plane);
                                if (sideInfo.Middle != null && IsParallelToBase(sideInfo.Middle, element, revitLinkInstance))
                                {
                                    _geometryItems.Add(new GeometryItem(sideInfo.Middle, _plane, pipe,
                                        revitLinkInstance));
                                }
                            }

                            if (handler.BySideFaces && edgeStorage.Count > 0)
                            {
                                var sideInfo = Utils.GetMiddleAndSideEdges(edgeStorage.GetEdges(), _plane);
                                foreach (var edge in sideInfo.Side
                                             .Where(e => IsParallelToBase(e, element, revitLinkInstance)))
                                {
                                    _geometryItems.Add(new GeometryItem(edge, _plane, pipe,
                                        revitLinkInstance));
                                }
                            }
                        }
                    }
                }

                if (handler.Name == CategoryHandlerName.CableTray &&
                    element.Is(BuiltInCategory.OST_CableTray) &&
                    element is CableTray cableTray)
                {
                    // Cable trays differ from pipes and ducts on the side choice. At finer detail
                    // they use planar faces, at least two of them, instead of solid edges.
                    if (_currentView.DetailLevel == ViewDetailLevel.Coarse)
                    {
                        ProcessAllLines(element, transform, revitLinkInstance);
                    }
                    else
                    {
                        var geometryElement = cableTray.get_Geometry(_optionsAllGeometry).GetTransformed(transform);
                        var lineStorage = new ParallelLineStorage(_plane);
                        var faceStorage = new ParallelPlanarFaceStorage(_plane);
                        foreach (var geometryObject in geometryElement)
                        {
                            if (geometryObject is Line lineObject)
                            {
                                if (lineObject.Reference != null &&
                                    Utils.IntersectOnPlane(_workLine, lineObject, _plane))
                                    lineStorage.TryAdd(lineObject);
                            }

                            if (!(geometryObject is Solid solid))
                                continue;
                            foreach (var face in solid.Faces)
                            {
                                // This checks the Reference on the Face before the cast. Faces
                                // must be planar, referenced and pass the plane test.
                                if (face is PlanarFace planarFace && face.Reference != null && Utils.IntersectOnPlane(_workLine, planarFace, _plane))
                                    faceStorage.TryAdd(planarFace);
                            }
                        }

                        if (handler.ByCenter && lineStorage.Count > 0)
                        {
                            var sideInfo = Utils.GetMiddleAndSideLines(lineStorage.GetLines(), _plane);
                            if (sideInfo.Middle != null && IsParallelToBase(sideInfo.Middle, element, revitLinkInstance))
                            {
                                _geometryItems.Add(new GeometryItem(sideInfo.Middle, _plane, cableTray,
                                    revitLinkInstance));
                            }
                        }

                        if (handler.BySideFaces && faceStorage.Count >= 2)
                        {
                            var sideInfo = Utils.GetMiddleAndSidePlanarFaces(faceStorage.GetPlanarFaces());
                            foreach (var face in sideInfo.Side.Where(f => IsParallelToBase(f, element, revitLinkInstance)))
                            {
                                _geometryItems.Add(new GeometryItem(face, _plane, cableTray,
                                    revitLinkInstance));
                            }
                        }
                    }
                }

                if (handler.Name == CategoryHandlerName.Conduit && element.Is(BuiltInCategory.OST_Conduit))
                {
                    // Conduits use the same line-and-edge pattern as pipes, but read geometry
                    // through the element rather than a typed variable.
                    if (_currentView.DetailLevel == ViewDetailLevel.Coarse)
                    {
                        ProcessAllLines(element, transform, revitLinkInstance);
                    }
                    else
                    {
                        var geometryElement = element.get_Geometry(_optionsAllGeometry).GetTransformed(transform);
                        var lineStorage = new ParallelLineStorage(_plane);
                        var edgeStorage = new ParallelEdgeStorage(_plane);
                        foreach (var geometryObject in geometryElement)
                        {
                            if (geometryObject is Line lineObject)
                            {
                                if (lineObject.Reference != null &&
                                    Utils.IntersectOnPlane(_workLine, lineObject, _plane))
                                    lineStorage.TryAdd(lineObject);
                            }

                            if (!(geometryObject is Solid solid))
                                continue;
                            foreach (var solidEdge in solid.Edges)
                            {
                                if (solidEdge.Reference == null)
                                    continue;
                                var curve = solidEdge.AsCurve();
                                if (curve is Line line2 &&
                                    Utils.IntersectOnPlane(_workLine, line2, _plane))
                                {
                                    edgeStorage.TryAdd(solidEdge);
                                }
                            }
                        }

                        if (handler.ByCenter && lineStorage.Count > 0)
                        {
                            var sideInfo = Utils.GetMiddleAndSideLines(lineStorage.GetLines(), _plane);
                            if (sideInfo.Middle != null && IsParallelToBase(sideInfo.Middle, element, revitLinkInstance))
                            {
                                _geometryItems.Add(new GeometryItem(sideInfo.Middle, _plane, element, revitLinkInstance));
                            }
                        }

                        if (handler.BySideFaces && edgeStorage.Count > 0)
                        {
                            var sideInfo = Utils.GetMiddleAndSideEdges(edgeStorage.GetEdges(), _plane);
                            foreach (var edge in sideInfo.Side.Where(e => IsParallelToBase(e, element, revitLinkInstance)))
                            {
                                _geometryItems.Add(new GeometryItem(edge, _plane, element, revitLinkInstance));
                            }
                        }
                    }
                }

                if (handler.Name == CategoryHandlerName.MechanicalEquipment &&
                    element.Is(BuiltInCategory.OST_MechanicalEquipment) &&
                    element is FamilyInstance mepFamily)
                {
                    // Mechanical equipment is read with visible-only geometry, so family geometry
                    // that the view hides gives no candidates.
                    ProcessFamily(handler, mepFamily, _optionsOnlyVisible, transform, revitLinkInstance);
                }

                if (handler.Name == CategoryHandlerName.DuctTerminal &&
                    element.Is(BuiltInCategory.OST_DuctTerminal) &&
                    element is FamilyInstance ductTerminalFamily)
                {
                    // BySideFaces is forced on before ProcessFamily. The flag stays set on the
                    // handler object for every later element.
                    handler.BySideFaces = true;
                    ProcessFamily(handler, ductTerminalFamily, _optionsOnlyVisible, transform, revitLinkInstance);
                }

                if (handler.Name == CategoryHandlerName.Ceilings && element.Is(BuiltInCategory.OST_Ceilings))
                {
                    // Ceilings, like floors, keep every visible face that was collected and passes
                    // the parallel check, as long as at least two faces were collected.
                    var geometryElement = element.get_Geometry(_optionsOnlyVisible).GetTransformed(transform);
                    var parallelFaces = new ParallelPlanarFaceStorage(_plane);
                    foreach (var geometryObject in geometryElement)
                    {
                        if (geometryObject is Solid solid)
                        {
                            foreach (var face in solid.Faces)
                            {
                                if (face is PlanarFace planarFace &&
                                    planarFace.Reference != null &&
                                    Utils.IntersectOnPlane(_workLine, planarFace, _plane))
                                    parallelFaces.TryAdd(planarFace);
                            }
                        }
                    }

                    if (parallelFaces.Count >= 2)
                    {
                        var sideFaces = parallelFaces.GetPlanarFaces().Where(f => IsParallelToBase(f, element, revitLinkInstance));
                        foreach (var sideFace in sideFaces)
                        {
                            _geometryItems.Add(new GeometryItem(sideFace, _plane, element, revitLinkInstance));
                        }
                    }
                }

                if (handler.Name == CategoryHandlerName.StructuralFoundation && element.Is(BuiltInCategory.OST_StructuralFoundation) && element is FamilyInstance structuralFoundation)
                {
                    // FamilyInstance structural foundations go through ProcessFamily here.
                    // Foundations that are Floor elements are handled by the slab branch above,
                    // under the FoundationSlabs handler.
                    ProcessFamily(handler, structuralFoundation, _optionsAllGeometry, transform, revitLinkInstance);
                }

                if (handler.Name == CategoryHandlerName.ReferencePlanes && element.Is(BuiltInCategory.OST_CLines) && element is ReferencePlane referencePlane)
                {
                    // A bound line from the bubble end to the free end, moved by the transform, is
                    // built only for testing against the work line. The dimension reference comes
                    // from ReferencePlane.GetReference, converted for links.
                    var refLine = Line.CreateBound(transform.OfPoint(referencePlane.BubbleEnd), transform.OfPoint(referencePlane.FreeEnd));
                    if (Utils.IntersectOnPlane(_workLine, refLine, _plane) &&
                        IsParallelToBase(refLine, element, revitLinkInstance))
                    {
                        _referenceItems.Add(revitLinkInstance == null
                            ? new ReferenceItem(referencePlane.GetReference(), referencePlane, revitLinkInstance)
                            : new ReferenceItem(referencePlane.GetReference().CreateLinkReference(revitLinkInstance), referencePlane, revitLinkInstance));
                    }
                }

                if (handler.Name == CategoryHandlerName.StairsRailing && element.Is(BuiltInCategory.OST_StairsRailing))
                {
                    // BySideFaces is forced on for railings before ProcessFamily reads all
                    // geometry, and the flag persists on the handler.
                    handler.BySideFaces = true;
                    ProcessFamily(handler, element, _optionsAllGeometry, transform, revitLinkInstance);
                }
                
                if (handler.Name == CategoryHandlerName.GenericModel && element.Is(BuiltInCategory.OST_GenericModel))
                {
                    // Создание по объемной модели: (фильтр на отображаемые)
                    var geometryElement = element.get_Geometry(_optionsOnlyVisible).GetTransformed(transform);
                    var parallelFaces = new ParallelPlanarFaceStorage(_plane);
                    foreach (var geometryObject in geometryElement.OfType<Solid>())
                    {
                        foreach (var face in geometryObject.Faces)
                        {
                            if (face is PlanarFace planarFace &&
                                planarFace.Reference != null &&
                                Utils.IntersectOnPlane(_workLine, planarFace, _plane))
                                parallelFaces.TryAdd(planarFace);
                        }
                    }

                    if (parallelFaces.Count >= 2)
                    {
                        foreach (var sideFace in parallelFaces
                                     .GetPlanarFaces()
                                     .Where(fa => IsParallelToBase(fa, element, revitLinkInstance)))
                        {
                            _geometryItems.Add(
                                new GeometryItem(sideFace, _plane, element, revitLinkInstance));
                        }
                    }
                }
                
                if (handler.Name == CategoryHandlerName.Levels && element.Is(BuiltInCategory.OST_Levels) && element is Level level && _currentView is ViewSection)
                {
                    // A level is skipped only when its elevation is above both work-line endpoints
                    // or below both. Example: endpoints at Z 0 and 10 keep levels at 0, 5 and 10
                    // and skip a level at 12. The continue moves on to the next handler.
                    if ((level.Elevation > _workLinePt0.Z && level.Elevation > _workLinePt1.Z) || 
                        level.Elevation < _workLinePt0.Z && level.Elevation < _workLinePt1.Z)
                        continue;
                    // A line of length 1 from the view origin along the view's right direction is
                    // passed to IsParallelToBase. When no base exists yet it may become the base;
                    // the returned value is not used, so the level is added either way.
                    var createLine = Line.CreateBound(_currentView.Origin, _currentView.Origin + _currentView.RightDirection * 1);
                    IsParallelToBase(createLine, level, revitLinkInstance);
                    // Like grids, the level is referenced as a whole element and converted with
                    // CreateLinkReference when it comes from a link.
                    _referenceItems.Add(revitLinkInstance == null
                        ? new ReferenceItem(new Reference(level), level, revitLinkInstance)
                        : new ReferenceItem(new Reference(level).CreateLinkReference(revitLinkInstance), level, revitLinkInstance));
                }

                if (handler.Name == CategoryHandlerName.AreaReinforcement && element.Is(BuiltInCategory.OST_AreaRein))
                {
                    if (element is AreaReinforcement areaReinforcement)
                    {
                        // Area reinforcement collects only straight referenced lines from visible
                        // geometry.
                        var geometryElement = areaReinforcement.get_Geometry(_optionsOnlyVisible).GetTransformed(transform);
                        var lineStorage = new ParallelLineStorage(_plane);
                        foreach (var geometryObject in geometryElement)
                        {
                            if (geometryObject is Line lineObject)
                            {
                                if (lineObject.Reference != null &&
                                    Utils.IntersectOnPlane(_workLine, lineObject, _plane))
                                    lineStorage.TryAdd(lineObject);
                            }
                        }

                        if (lineStorage.Count > 0)
                        {
                            var sideInfo = Utils.GetMiddleAndSideLines(lineStorage.GetLines(), _plane);
                            // More than one Side line is required, so a split that yields a single
                            // side line adds nothing.
                            if (sideInfo.Side.Count > 1)
                            {
                                foreach (var l in sideInfo.Side.Where(l => IsParallelToBase(l, element, revitLinkInstance)))
                                {
                                    _geometryItems.Add(new GeometryItem(l, _plane, element, revitLinkInstance));
                                }
                            }
                        }
                    }
                }

                if (handler.Name == CategoryHandlerName.PathReinforcement && element.Is(BuiltInCategory.OST_PathRein))
                {
                    if (element is PathReinforcement pathReinforcement)
                    {
                        // Path reinforcement collects straight referenced lines from visible
                        // geometry.
                        var geometryElement = pathReinforcement.get_Geometry(_optionsOnlyVisible).GetTransformed(transform);
                        var lineStorage = new ParallelLineStorage(_plane);
                        foreach (var geometryObject in geometryElement)
                        {
                            if (geometryObject is Line lineObject)
                            {
                                if (lineObject.Reference != null &&
                                    Utils.IntersectOnPlane(_workLine, lineObject, _plane))
                                    lineStorage.TryAdd(lineObject);
                            }
                        }

                        // Every collected line that passes the parallel check is added, with no
                        // middle or side split.
                        foreach (var l in lineStorage.GetLines().Where(l => IsParallelToBase(l, element, revitLinkInstance)))
                        {
                            _geometryItems.Add(new GeometryItem(l, _plane, element, revitLinkInstance));
                        }
                    }
                }
                
                if (handler.Name == CategoryHandlerName.PipeInsulations && element.Is(BuiltInCategory.OST_PipeInsulations))
                {
                    if (element is PipeInsulation)
                    {
                        // BySideFaces is forced on before ProcessVisibleEdges, so pipe insulation
                        // always goes through the split path in that method.
                        handler.BySideFaces = true;
                        ProcessVisibleEdges(element, handler, transform, revitLinkInstance);
                    }
                }
                
                if (handler.Name == CategoryHandlerName.DuctInsulations && element.Is(BuiltInCategory.OST_DuctInsulations))
                {
                    if (element is DuctInsulation)
                    {
                        // Duct insulation, like pipe insulation, has BySideFaces forced on before
                        // ProcessVisibleEdges.
                        handler.BySideFaces = true;
                        ProcessVisibleEdges(element, handler, transform, revitLinkInstance);
                    }
                }

                if (handler.Name == CategoryHandlerName.Casework &&
                    element.Is(BuiltInCategory.OST_Casework) &&
                    element is FamilyInstance caseworkFamily && _currentView is ViewSection)
                {
                    // Casework is dimensioned only in section views, through ProcessFamily with
                    // visible-only geometry.
                    ProcessFamily(handler, caseworkFamily, _optionsOnlyVisible, transform, revitLinkInstance);
                }
            }
        }

        /// <summary>
        /// Get improved work line or null
        /// </summary>
        public Line GetImprovedWorkLine()
        {
            // Returns null until some candidate has become the base item. After that, the base
            // item builds the line from the original work line.
            return _baseGeometryItem?.GetImprovedWorkLine(_workLine);
        }
        
        /// <summary>
        /// Gets references array for current work line (base and all children in collection)
        /// </summary>
        public ReferenceArray GetReferences()
        {
            // Enumerating the sequence triggers RemoveMatches, which permanently shrinks
            // _geometryItems. A second call works on the already pruned list.
            var res = new ReferenceArray();
            foreach (var reference in GetReferencesInternal())
                res.Append(reference);
            return res;
        }

        private IEnumerable<Reference> GetReferencesInternal()
        {
            // Because this is an iterator, the document lookup and RemoveMatches run only when
            // enumeration begins, not when the method is called.
            var doc = _uiApplication.ActiveUIDocument.Document;
            RemoveMatches();
            foreach (var geometryItem in _geometryItems)
            {
                // FixReference receives the current document and may return null; such items are
                // skipped without error. All geometry references come before all whole-element
                // references in the output.
                var reference = geometryItem.FixReference(doc);
                if (reference != null)
                    yield return reference;
            }

            foreach (var referenceItem in _referenceItems)
            {
                var reference = referenceItem.FixReference(doc);
                if (reference != null)
                    yield return reference;
            }
        }

        /// <summary>
        /// The base is chosen first-come. The first object whose GeometryItem has a non-null
        /// CheckLineOnPlane becomes the base and is accepted, while earlier objects with a null
        /// CheckLineOnPlane are rejected. Later calls defer to the base's IsParallel, so the order
        /// of handlers and elements decides which object is the base.
        /// </summary>
        private bool IsParallelToBase(
            GeometryObject geometryObject,
            Element element,
            RevitLinkInstance revitLinkInstance)
        {
            if (_baseGeometryItem == null)
            {
                // This GeometryItem is kept only when it becomes the base. Callers still build
                // their own GeometryItem before adding it to the list.
                var geometryItem = new GeometryItem(
                    geometryObject,
                    _plane,
                    element,
                    revitLinkInstance);
                if (geometryItem.CheckLineOnPlane != null)
                {
                    _baseGeometryItem = geometryItem;
                    return true;
                }

                return false;
            }

            return _baseGeometryItem.IsParallel(geometryObject);
        }

        private void ProcessAllLines(
            Element element,
            Transform transform,
            RevitLinkInstance revitLinkInstance)
        {
            // Reads all geometry, including non-visible objects. Each straight line with a
            // Reference that passes the plane test and the parallel check is added as its own
            // item; solids and curves that are not lines are ignored.
            var geometryElement = element.get_Geometry(_optionsAllGeometry).GetTransformed(transform);
            foreach (var geometryObject in geometryElement)
            {
                if (!(geometryObject is Line lineObject))
                    continue;
                if (lineObject.Reference == null)
                    continue;
                if (Utils.IntersectOnPlane(_workLine, lineObject, _plane))
                {
                    if (IsParallelToBase(lineObject, element, revitLinkInstance))
                        _geometryItems.Add(new GeometryItem(lineObject, _plane, element, revitLinkInstance));
                }
            }
        }

        private void ProcessVisibleEdges(
            Element element,
            CategoryHandler handler,
            Transform transform,
            RevitLinkInstance revitLinkInstance)
        {
            // Reads only visible geometry and gathers edges rather than faces. Only solids for
            // which HasVolume returns true are searched.
            var geometryElement = element.get_Geometry(_optionsOnlyVisible).GetTransformed(transform);
            var edgeStorage = new ParallelEdgeStorage(_plane);
            foreach (var solidFace in geometryElement.OfType<Solid>().Where(s => s.HasVolume()))
            {
                foreach (var face in solidFace.Faces.OfType<Face>())
                {
                    // Each referenced edge of every face is offered to the edge storage when its
                    // curve is a straight Line that passes the plane test.
                    foreach (var edge in face.EdgeLoops.OfType<EdgeArray>().SelectMany(a => a.OfType<Edge>())
                                 .Where(e => e.Reference != null))
                    {
                        if (edge.AsCurve() is Line cLine && Utils.IntersectOnPlane(_workLine, cLine, _plane))
                        {
                            edgeStorage.TryAdd(edge);
                        }
                    }
                }
            }

            // When centre or side mode is on, the collected edges are split into middle and sides.
            // Otherwise every stored edge is added after the parallel filter.
            if (handler.ByCenter || handler.BySideFaces)
            {
                var sideInfo = Utils.GetMiddleAndSideEdges(edgeStorage.GetEdges(), _plane);
                // The middle edge is added without calling IsParallelToBase, so it is neither
                // filtered by the base nor able to become the base.
                if (handler.ByCenter && sideInfo.Middle != null)
                {
                    _geometryItems.Add(new GeometryItem(sideInfo.Middle, _plane, element, revitLinkInstance));
                }

                // More than one side edge is needed. Example: two side edges are added after the
                // parallel filter, while a single side edge adds nothing.
                if (handler.BySideFaces && sideInfo.Side.Count > 1)
                {
                    foreach (var edge in sideInfo.Side.Where(e => IsParallelToBase(e, element, revitLinkInstance)))
                    {
                        _geometryItems.Add(new GeometryItem(edge, _plane, element, revitLinkInstance));
                    }
                }
            }
            else
            {
                foreach (var edge in edgeStorage.GetEdges().Where(e => IsParallelToBase(e, element, revitLinkInstance)))
                {
                    _geometryItems.Add(new GeometryItem(edge, _plane, element, revitLinkInstance));
                }
            }
        }

        private void ProcessFamily(
            CategoryHandler categoryHandler,
            Element element,
            Options options,
            Transform transform,
            RevitLinkInstance revitLinkInstance,
            bool getAllLines = false)
        {
            // Geometry is read with the options the caller chose (all geometry or visible only)
            // and moved by the transform.
            var geometryElement = element.get_Geometry(options).GetTransformed(transform);
            ParallelLineStorage lineStorage = null;
            ParallelPlanarFaceStorage planarFaceStorage = null;
            ParallelEdgeStorage parallelEdgeStorage = null;
            // Only straight referenced lines and referenced planar faces of solids with volume are
            // collected. The edge storage is created alongside them, and all three must exist for
            // the split below.
            if (geometryElement != null)
            {
                lineStorage = new ParallelLineStorage(_plane);
                planarFaceStorage = new ParallelPlanarFaceStorage(_plane);
                parallelEdgeStorage = new ParallelEdgeStorage(_plane);
                foreach (var geometryObject in geometryElement)
                {
                    if (geometryObject is Line l && l.Reference != null)
                    {
                        if (Utils.IntersectOnPlane(_workLine, l, _plane))
                            lineStorage.TryAdd(l);
                    }
                    else if (geometryObject is Solid solid && solid.HasVolume())
                    {
                        foreach (var face in solid.Faces)
                        {
                            if (face is PlanarFace planarFace &&
                                planarFace.Reference != null &&
                                Utils.IntersectOnPlane(_workLine, planarFace, _plane))
                                planarFaceStorage.TryAdd(planarFace);
                        }
                    }
                }
            }

            // The storages exist only when geometry was read, so an element without geometry adds
            // nothing.
            if (lineStorage == null)
                return;

            // With getAllLines, each qualifying line is added separately and the handler's centre
            // and side flags are ignored.
            if (getAllLines)
            {
                foreach (var line in lineStorage.GetLines().Where(l => IsParallelToBase(l, element, revitLinkInstance)))
                {
                    _geometryItems.Add(new GeometryItem(line, _plane, element, revitLinkInstance));
                }
            }
            else
            {
                // Each Lazy computes its middle and side split only when a branch below first asks
                // for it, and at most once per call.
                var lineSideInfo = new Lazy<MiddleSideInfo<Line>>(() => Utils.GetMiddleAndSideLines(lineStorage.GetLines(), _plane));
                var planeSideInfo = new Lazy<MiddleSideInfo<PlanarFace>>(() => Utils.GetMiddleAndSidePlanarFaces(planarFaceStorage.GetPlanarFaces()));
                var edgeSideInfo = new Lazy<MiddleSideInfo<Edge>>(() => Utils.GetMiddleAndSideEdges(parallelEdgeStorage.GetEdges(), _plane));

                // Centre mode tries the middle line, then the middle planar face, then the middle
                // edge, and adds the first one that exists and passes the parallel check. A middle
                // line that fails the check still lets the face be tried.
                if (categoryHandler.ByCenter)
                {
                    if (lineSideInfo.Value.Middle is { } middleLine && IsParallelToBase(middleLine, element, revitLinkInstance))
                    {
                        _geometryItems.Add(new GeometryItem(middleLine, _plane, element, revitLinkInstance));
                    }
                    else if (planeSideInfo.Value.Middle is { } middlePlanarFace &&
                             IsParallelToBase(middlePlanarFace, element, revitLinkInstance))
                    {
                        _geometryItems.Add(new GeometryItem(middlePlanarFace, _plane, element, revitLinkInstance));
                    }
                    else if (edgeSideInfo.Value.Middle is { } middleEdge && IsParallelToBase(middleEdge, element, revitLinkInstance))
                    {
                        _geometryItems.Add(new GeometryItem(middleEdge, _plane, element, revitLinkInstance));
                    }
                }

                if (categoryHandler.BySideFaces)
                {
                    // When both lines and faces have sides, the set with the larger SideDistance
                    // wins and a tie goes to faces. Example: line SideDistance 1.2 against face
                    // SideDistance 0.9 adds the line sides.
                    if (lineSideInfo.Value.Side.Any() && planeSideInfo.Value.Side.Any())
                    {
                        if (lineSideInfo.Value.SideDistance > planeSideInfo.Value.SideDistance)
                        {
                            foreach (var line in lineSideInfo.Value.Side.Where(l => IsParallelToBase(l, element, revitLinkInstance)))
                            {
                                _geometryItems.Add(new GeometryItem(line, _plane, element, revitLinkInstance));
                            }
                        }
                        else
                        {
                            foreach (var sideFace in planeSideInfo.Value.Side.Where(l => IsParallelToBase(l, element, revitLinkInstance)))
                            {
                                _geometryItems.Add(
                                    new GeometryItem(sideFace, _plane, element, revitLinkInstance));
                            }
                        }
                    }
                    else if (lineSideInfo.Value.Side.Any())
                    {
                        // Only lines have sides here, so the line sides are added after the
                        // parallel filter.
                        foreach (var line in lineSideInfo.Value.Side.Where(l => IsParallelToBase(l, element, revitLinkInstance)))
                        {
                            _geometryItems.Add(new GeometryItem(line, _plane, element, revitLinkInstance));
                        }
                    }
                    else if (planeSideInfo.Value.Side.Any())
                    {
                        // Only faces have sides here, so the face sides are added after the
                        // parallel filter.
                        foreach (var sideFace in planeSideInfo.Value.Side.Where(l => IsParallelToBase(l, element, revitLinkInstance)))
                        {
                            _geometryItems.Add(
                                new GeometryItem(sideFace, _plane, element, revitLinkInstance));
                        }
                    }
                    else if (edgeSideInfo.Value.Side.Any())
                    {
                        // Edge sides are used only when neither lines nor faces produced any.
                        foreach (var edge in edgeSideInfo.Value.Side.Where(l => IsParallelToBase(l, element, revitLinkInstance)))
                        {
                            _geometryItems.Add(
                                new GeometryItem(edge, _plane, element, revitLinkInstance));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Удаление одинаковых элементов из коллекции
        /// </summary>
        private void RemoveMatches()
        {
            // Counts restarts of the pruning loop. If more than 1000 duplicate removals are
            // needed, OverflowException is thrown.
            int counter = 0;
            while (true)
            {
                if (counter > 1000)
                    throw new OverflowException();
                counter++;
                bool isRemoveFinished = false;
                // Each pass walks the list from the end and drops items whose CheckLineOnPlane is
                // null as it meets them. The first overlapping or equal pair found removes one
                // member and ends the pass, and a new pass starts. A pass that removes no pair
                // ends the method.
                for (int i = _geometryItems.Count - 1; i >= 0; i--)
                {
                    if (isRemoveFinished)
                        break;
                    var item = _geometryItems[i];
                    if (item.CheckLineOnPlane == null)
                    {
                        _geometryItems.Remove(item);
                        continue;
                    }

                    for (int j = _geometryItems.Count - 1; j >= 0; j--)
                    {
                        var compareItem = _geometryItems[j];
                        if (compareItem.CheckLineOnPlane == null)
                        {
                            _geometryItems.Remove(compareItem);
                            continue;
                        }

                        // Skips comparing an item with itself.
                        if (item == compareItem)
                            continue;
                        var l1 = item.CheckLineOnPlane;
                        var l2 = compareItem.CheckLineOnPlane;
                        // Overlap and Equal are the comparison results that mark the two items as
                        // duplicates; Disjoint, Subset and Superset do not.
                        if (l1.IsIntersectCurve(l2, new List<SetComparisonResult>(2)
                        {
                            SetComparisonResult.Overlap, SetComparisonResult.Equal
                        }))
                        {
                            // Of two duplicates, the one with the smaller DistanceToPlane
                            // survives, and on a tie the outer-loop item is removed. Example:
                            // DistanceToPlane values 0.5 and 2.0 keep the 0.5 item.
                            _geometryItems.Remove(item.DistanceToPlane < compareItem.DistanceToPlane ? compareItem : item);
                            isRemoveFinished = true;
                            break;
                        }
                    }
                }

                // When a whole pass finds no duplicate pair, the list is stable and pruning stops.
                if (isRemoveFinished == false)
                    break;
            }
        }
    }
}
