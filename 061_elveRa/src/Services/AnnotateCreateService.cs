/*
 * Builds annotations in the active Revit view for wrapped elements: linear dimensions, spot
 * elevations and tags, driven by a list of annotation configurations and their per-category
 * settings. Create is the entry point. Inside one transaction group it gathers outline points of
 * the selected categories and runs CreateDimensions, CreateElevations and CreateTags, each in its
 * own transaction. It then post-processes the results by merging dimensions, deleting coinciding
 * elevations, switching crowded elevations to a secondary type and removing duplicate rebar tags,
 * and finally records the created ids in the view's extensible storage. Placement helpers share
 * the view plane, view scale and point sets cached in fields, and per-element failures go into a
 * result service shown at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia;
using RenbeRia.Utils;
using elveRa.Enums;
using elveRa.Models;
using elveRa.Utils;
using elveRa.ViewModels.Configurations;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using Document = Autodesk.Revit.DB.Document;
using GeometryUtils = elveRa.Utils.GeometryUtils;

namespace elveRa.Services
{
    using View = Autodesk.Revit.DB.View;

    /// <summary>
    /// Сервис создает подписи в виде
    /// размеров, отметок высот и типовых марок
    /// </summary>
    public class AnnotateCreateService
    {
        private readonly Document _doc;
        /// <summary>
        /// The view is read once in the constructor, so every annotation this instance creates goes
        /// to the view that was active at construction time, even if the active view changes later.
        /// </summary>
        private readonly View _view;
        /// <summary>
        /// Every millimetre offset from the configurations is passed through MmToFt and multiplied
        /// by this scale. The offset therefore keeps the same printed size on the sheet whatever
        /// scale the view uses.
        /// </summary>
        private readonly int _viewScale;
        /// <summary>
        /// A plane through the view origin with the view direction as its normal. Points are
        /// projected onto it so that tag and dimension positions lie in the view's own plane.
        /// </summary>
        private readonly Plane _viewPlane;
        private readonly GeometryUtils _geometryUtils;
        /// <summary>
        /// Filled at the start of Create and read only through GetPointsByAnnotateOffsetFrom for
        /// the FromOutline mode. It must therefore be set before any placement helper runs, and it
        /// is reordered in place whenever GetVerticalPlane or GetHorizontalPlane sorts it.
        /// </summary>
        private List<XYZ> _pointsOfAllElements;
        /// <summary>
        /// Crop box corner points, fixed at construction and used for the FromCropBox offset mode.
        /// Like the outline list, the plane helpers reorder it in place.
        /// </summary>
        private readonly List<XYZ> _pointsOfCropBox;
        /// <summary>
        /// Collects per-element creation errors from all three creation methods; Create shows them
        /// only when asked to.
        /// </summary>
        private readonly ResultService _resultService;

        /// <summary>
        /// Создает экземпляр класса
        /// </summary>
        public AnnotateCreateService(Document doc)
        {
            _doc = doc;
            // The view, its scale and its plane are all derived here from the active view, and
            // GeometryUtils is built for the same view so its geometry queries agree with these
            // fields.
            _view = _doc.ActiveView;
            _viewScale = _view.Scale;
            _viewPlane = Plane.CreateByNormalAndOrigin(_view.ViewDirection, _view.Origin);
            _geometryUtils = new GeometryUtils(_view);
            _pointsOfCropBox = _geometryUtils.GetPointsOfCropBox().ToList();
            _resultService = new ResultService();
        }

        /// <summary>
        /// Создает подписи в соответствии с конфигурациями
        /// </summary>
        /// <param name="configurations">Конфигурации подписей</param>
        /// <param name="elements">Обрабатываемые элементы</param>
        /// <param name="showCreationErrors">Отображать ошибки создания подписей</param>
        public void Create(List<AnnotateConfiguration> configurations, List<ElementWrapper> elements, bool showCreationErrors)
        {
            // Every inner transaction below runs inside this group, and Assimilate at the end
            // merges them all into a single undo step.
            using (var tg = new TransactionGroup(_doc, Language.GetPluginLocalName(ModPlusConnector.Instance)))
            {
                tg.Start();

                // categories
                var processedCategories = new List<BuiltInCategory>();
                // Only configurations with Proceed set contribute, and within them only the
                // categories marked IsSelected. A category selected in several configurations
                // appears more than once, which is harmless for the Contains test below.
                foreach (var annotateConfiguration in configurations.Where(c => c.Proceed))
                {
                    processedCategories.AddRange(
                        annotateConfiguration.CategoryConfigurations
                            .Where(c => c.IsSelected)
                            .Select(c => c.RevitBuiltInCategory.BuiltInCategory));
                }

                // Outline points of every element whose category is being processed. The
                // FromOutline mode uses these to place annotations on the outer edge of the whole
                // selection rather than of each element.
                _pointsOfAllElements = elements.Where(e => processedCategories.Contains(e.BuiltInCategory))
                    .SelectMany(e => _geometryUtils.GetPoints(e, true, false)).ToList();

                // When the view has no sketch plane, one is created on the view plane in its own
                // transaction. That transaction is still inside the group, so it becomes part of
                // the same undo step.
                if (_view.SketchPlane == null)
                {
                    using (var t = new Transaction(_doc, "Set sketch plane"))
                    {
                        t.Start();
                        _view.SketchPlane = SketchPlane.Create(_doc, _viewPlane);
                        t.Commit();
                    }
                }

                var dimensionIds = new List<ElementId>();
                var elevationIds = new List<ElementId>();
                // Maps each created spot elevation id to the category configuration that produced
                // it. ChangeSpotDimTypeIfNotFit later uses this to look up the minimum distance
                // and secondary type for each elevation.
                var elevationCatConfigs =
                    new Dictionary<ElementId, ElevationCategoryConfiguration>();
                // Data for every rebar tag that is created. PostProcessRebarTags uses it to find
                // and delete duplicate tags on the same bars.
                var rebarTagsData = new List<RebarTagData>();

                // Takes the MergeDimension flag of the last processed dimension configuration, so
                // with several dimension configurations only the last one decides whether merging
                // happens.
                var mergeDimension = false;
                var allTagIds = new List<ElementId>();
                var deletedTagIds = new List<ElementId>();

                // Dispatches on the runtime type of each proceeding configuration. Every kind of
                // annotation opens and commits its own transaction inside the group.
                foreach (var annotateConfiguration in configurations.Where(c => c.Proceed))
                {
                    switch (annotateConfiguration)
                    {
                        case DimensionConfiguration dimensionConfiguration:
                            // CreateDimensions can return InvalidElementId when a dimension could
                            // not be built or was discarded. Such ids are filtered out here so
                            // that merging and storage see only real elements.
                            SafeExecute.Execute(() => dimensionIds.AddRange(
                                CreateDimensions(dimensionConfiguration, elements).Where(id =>
                                    id != ElementId.InvalidElementId)));
                            mergeDimension = dimensionConfiguration.MergeDimension;
                            break;
                        case ElevationConfiguration elevationConfiguration:
                            SafeExecute.Execute(() => elevationIds.AddRange(
                                CreateElevations(elevationConfiguration, elements, elevationCatConfigs)));
                            break;
                        case TagConfiguration tagConfiguration:
                            SafeExecute.Execute(() =>
                            {
                                // CreateTags returns the rebar tag data and, through its out
                                // parameter, the ids of all tags it created, rebar or not. Both
                                // lists are collected inside the same delegate.
                                rebarTagsData.AddRange(
                                    CreateTags(tagConfiguration, elements, out var tagIds));
                                allTagIds.AddRange(tagIds);
                            });
                            break;
                    }
                }

                // merge dimensions
                if (mergeDimension)
                    SafeExecute.Execute(() => dimensionIds = MergeDimensions(dimensionIds).ToList());

                // Remove match elevations
                SafeExecute.Execute(() => RemoveMatchElevations(elevationIds));

                // Change spot dimensions type, if not fit
                SafeExecute.Execute(() => ChangeSpotDimTypeIfNotFit(elevationIds, configurations, elevationCatConfigs));

                // Rebar tags
                SafeExecute.Execute(() => PostProcessRebarTags(rebarTagsData, out deletedTagIds));
                // The post-processing runs in a fixed order: merge dimensions, delete coinciding
                // elevations, then retype the remaining elevations, so that retyping never looks
                // at an elevation that has already been deleted. Tag ids deleted as duplicates are
                // dropped here, so storage receives only tags that still exist.
                allTagIds.RemoveAll(tId => deletedTagIds.Contains(tId));

                // add elements ids in ext storage
                using (var t = new Transaction(_doc, "Adding ids in extensible storage"))
                {
                    t.Start();

                    // The three id lists are written to the view's extensible storage under
                    // separate annotation types, all in one transaction after the post-processing
                    // has finished.
                    ExtensibleStorageService.AddElementIdsCollectionInExtStorage(
                        _view,
                        AnnotationType.Dimension,
                        dimensionIds);
                    ExtensibleStorageService.AddElementIdsCollectionInExtStorage(
                        _view,
                        AnnotationType.Elevation,
                        elevationIds);
                    ExtensibleStorageService.AddElementIdsCollectionInExtStorage(
                        _view,
                        AnnotationType.Tag,
                        allTagIds);

                    t.Commit();
                }

                // Assimilate commits the group and fuses all inner transactions into one entry in
                // the undo history.
                tg.Assimilate();
            }

            // show result
            if (showCreationErrors)
                _resultService.Show(ModPlus.GetRevitWindowHandle(), null, "; ");
        }
        
        /// <summary>
        /// Creates linear dimensions for one dimension configuration inside a single transaction
        /// and returns the ids of the dimensions it adds; some may be InvalidElementId. Rebar is
        /// handled by a separate branch that pools bar lines into shared dimension chains. Other
        /// categories get per-element chains, plus shared chains for end-on ducts, pipes and cable
        /// trays when the offset is taken from the outline or the crop box.
        /// </summary>
        private IEnumerable<ElementId> CreateDimensions(
            DimensionConfiguration configuration,
            IReadOnlyCollection<ElementWrapper> elements)
        {
            var result = new List<ElementId>();

            using (var t = new Transaction(_doc, "Create dimensions"))
            {
                t.Start();

                foreach (var catConfig in configuration.CategoryConfigurations.Cast<DimensionCategoryConfiguration>()
                    .Where(c => c.IsSelected))
                {
                    // A category with neither direction enabled produces nothing, so it is skipped
                    // before any type lookup.
                    if (!catConfig.CreateVerticalDimension && !catConfig.CreateHorizontalDimension)
                        continue;

                    // Skipping here guarantees that the GetTypeForElement call below finds a type
                    // and does not throw.
                    if (!HasTypeForElement(catConfig, configuration))
                        continue;

                    // Left and Bottom give -1 and the other positions give +1. The sign multiplies
                    // the offset along RightDirection or UpDirection, so Left moves the dimension
                    // line toward negative RightDirection.
                    var horizontalOffsetSign = catConfig.HorizontalPosition == HorizontalPosition.Left ? -1 : 1;
                    var verticalOffsetSign = catConfig.VerticalPosition == VerticalPosition.Bottom ? -1 : 1;

                    // Resolves ByMainConfiguration to the configuration-level setting, so
                    // annotateOffsetFrom holds one concrete mode from here on.
                    var annotateOffsetFrom = GetOffsetFrom(catConfig, configuration);

                    // The cast to DimensionType relies on dimension configurations holding
                    // dimension types.
                    var typeForElement = (DimensionType)GetTypeForElement(catConfig, configuration);

                    // Rebar dimensions are built from the bar lines of each bar and then merged
                    // across bars. Per-element placement is replaced by outline placement, so all
                    // chains line up on the outline of the processed elements.
                    if (catConfig.RevitBuiltInCategory.BuiltInCategory == BuiltInCategory.OST_Rebar)
                    {
                        // REBAR ONLY
                        if (annotateOffsetFrom == AnnotateOffsetFrom.FromElement)
                            annotateOffsetFrom = AnnotateOffsetFrom.FromOutline;

                        var verticalDimensionTags = new List<Tuple<XYZ, List<Line>>>();
                        var horizontalDimensionTags = new List<Tuple<XYZ, List<Line>>>();

                        // Only bars whose first centerline line is parallel to the view direction
                        // are taken, that is, bars seen end-on in this view. Wrappers that are not
                        // rebar, or that have no centerline, are rejected.
                        foreach (var element in elements.Where(element =>
                        {
                            if (element.IsRebar())
                            {
                                var lines = _geometryUtils.GetRebarCenterlineLines(element);
                                if (lines != null && lines.Any())
                                    return _view.ViewDirection.IsParallelTo(lines.First()
                                        .Direction);
                            }

                            return false;
                        }))
                        {
                            // An element that yields no points is skipped entirely, in both
                            // directions.
                            var pointsOfElement = _geometryUtils.GetPoints(element, true, false).ToList();
                            if (!pointsOfElement.Any())
                                continue;

                            // create vertical dimension
                            if (catConfig.CreateVerticalDimension)
                            {
                                // With the offset taken from the outline, the plane is a vertical
                                // line in the view at the left or right extreme of all processed
                                // points.
                                var tagPlane = GetVerticalPlane(GetPointsByAnnotateOffsetFrom(annotateOffsetFrom, pointsOfElement), catConfig.HorizontalPosition);
                                XYZ pointOnTag;
                                if (catConfig.ByGeometryCenter)
                                {
                                    pointOnTag =
                                        _viewPlane.ProjectOnto(
                                            _geometryUtils.GetCenterPoint(pointsOfElement));
                                }
                                else
                                {
                                    // Without the geometry-center option, the first point is
                                    // projected onto the view plane and then onto the tag plane,
                                    // which moves it sideways onto the outline edge. It is then
                                    // pushed out further by the scaled horizontal offset.
                                    pointOnTag =
                                        _viewPlane.ProjectOnto(pointsOfElement.First()); // all points on one line
                                    pointOnTag = tagPlane.ProjectOnto(pointOnTag);

                                    pointOnTag += horizontalOffsetSign * (_view.RightDirection *
                                                         (catConfig.HorizontalOffset.MmToFt() * _viewScale));
                                }

                                // Each entry pairs the position of the future dimension line with
                                // the horizontal lines of this bar, which become its references.
                                verticalDimensionTags.Add(new Tuple<XYZ, List<Line>>(pointOnTag,
                                    _geometryUtils.GetHorizontalLinesFromDissectedRebar(element).ToList()));
                            }

                            // create horizontal dimension
                            if (catConfig.CreateHorizontalDimension)
                            {
                                // Same placement as the vertical case, rotated: the plane is
                                // horizontal at the top or bottom extreme and the offset runs
                                // along UpDirection.
                                var tagPlane =
                                    GetHorizontalPlane(GetPointsByAnnotateOffsetFrom(annotateOffsetFrom, pointsOfElement), catConfig.VerticalPosition);

                                XYZ pointOnTag;
                                if (catConfig.ByGeometryCenter)
                                {
                                    pointOnTag =
                                        _viewPlane.ProjectOnto(
                                            _geometryUtils.GetCenterPoint(pointsOfElement));
                                }
                                else
                                {
                                    pointOnTag =
                                        _viewPlane.ProjectOnto(pointsOfElement.First());
                                    pointOnTag = tagPlane.ProjectOnto(pointOnTag);

                                    pointOnTag +=
                                        verticalOffsetSign * (_view.UpDirection *
                                                                (catConfig.VerticalOffset.MmToFt() *
                                                                 _viewScale));
                                }

                                // Horizontal dimensions reference the vertical lines of the bar.
                                horizontalDimensionTags.Add(new Tuple<XYZ, List<Line>>(pointOnTag,
                                    _geometryUtils.GetVerticalLinesFromDissectedRebar(element).ToList()));
                            }
                        }

                        // merge tags
                        for (var i = 0; i < verticalDimensionTags.Count; i++)
                        {
                            // Entries whose points lie on one vertical line of the view, or
                            // coincide, are folded into a single chain. The lines of entry j are
                            // appended to entry i and slot j is set to null. For example, points
                            // at (0,0), (0,5) and (3,0) in view coordinates leave two chains: the
                            // first holds the lines of both bars at x = 0.
                            if (verticalDimensionTags[i] == null) continue;
                            for (var j = 0; j < verticalDimensionTags.Count; j++)
                            {
                                if (verticalDimensionTags[j] == null || i == j)
                                    continue;
                                // TryCreateLine returns null for points too close to form a line;
                                // that case is treated as the same position and merged too.
                                var line = RenbeRia.Utils.GeometryUtils.TryCreateLine(verticalDimensionTags[i].Item1, verticalDimensionTags[j].Item1);
                                if (line == null ||
                                    line.IsParallelTo(_view.UpDirection))
                                {
                                    verticalDimensionTags[i].Item2.AddRange(verticalDimensionTags[j].Item2);
                                    verticalDimensionTags[j] = null;
                                }
                            }
                        }

                        // The horizontal chains are merged the same way, by points lying on one
                        // line along RightDirection.
                        for (var i = 0; i < horizontalDimensionTags.Count; i++)
                        {
                            if (horizontalDimensionTags[i] == null) continue;
                            for (var j = 0; j < horizontalDimensionTags.Count; j++)
                            {
                                if (horizontalDimensionTags[j] == null || i == j)
                                    continue;
                                var line = RenbeRia.Utils.GeometryUtils.TryCreateLine(horizontalDimensionTags[i].Item1, horizontalDimensionTags[j].Item1);
                                if (line == null ||
                                    line.IsParallelTo(_view.RightDirection))
                                {
                                    horizontalDimensionTags[i].Item2.AddRange(horizontalDimensionTags[j].Item2);
                                    horizontalDimensionTags[j] = null;
                                }
                            }
                        }

                        // Multi-annotation ids are kept apart from result, so they are neither
                        // merged nor stored by Create; they are written to storage directly below.
                        var multiAnnotationIds = new List<ElementId>();

                        // commit
                        foreach (var tagData in verticalDimensionTags.Where(t => t != null))
                        {
                            // Unbound lines are used because only the direction and one point
                            // matter; Revit fits the extent of the dimension to its references.
                            var dimensionLine = Line.CreateUnbound(tagData.Item1, _view.UpDirection);
                            var references = new ReferenceArray();
                            // Lines lying on one straight line are grouped, and from each group
                            // only one reference is taken. Sorting along RightDirection and
                            // picking the first for Left or the last for Right chooses the line
                            // nearest to the side where the dimension sits.
                            foreach (var sameLines in _geometryUtils.GetGroupLyingOnOneStraightLine(tagData.Item2))
                            {
                                _geometryUtils.SortLinesAlongVector(sameLines, _view.RightDirection);
                                references.Append(catConfig.HorizontalPosition == HorizontalPosition.Left
                                    ? sameLines.First().Reference
                                    : sameLines.Last().Reference);
                            }

                            // Grids count only when IsHorizontalGrid holds for them, and they are
                            // appended after the bar references, so a chain can tie the bars to
                            // those grids.
                            if (catConfig.BindToGrids)
                            {
                                foreach (var grid in elements.Where(e =>
                                    e.IsGrid() && _geometryUtils.IsHorizontalGrid(e)))
                                    references.Append(grid.GetReference());
                            }

                            if (catConfig.BindToLevels)
                            {
                                foreach (var level in elements.Where(e => e.IsLevel()))
                                    references.Append(level.GetReference());
                            }

                            // In multi-annotation mode the references are handed to
                            // CreateMultiRebarAnnotation, which builds a plain dimension first and
                            // then replaces it. Otherwise a plain dimension is kept and its
                            // equality display is set.
                            if (catConfig.RebarDimensioningMode == RebarDimensioningMode.CreateMultiAnnotation)
                            {
                                multiAnnotationIds.Add(CreateMultiRebarAnnotation(references, dimensionLine, typeForElement, catConfig));
                            }
                            else
                            {
                                // Invalid ids are not added here, although the non-rebar branch
                                // below adds CreateDimension results unfiltered; Create filters
                                // both.
                                var elementId = CreateDimension(references, dimensionLine, typeForElement);
                                if (elementId != ElementId.InvalidElementId)
                                {
                                    result.Add(elementId);
                                    SetEqualityDisplayParameter(elementId, catConfig.UseEqualityFormula ? 2 : 0);
                                }
                            }
                        }

                        foreach (var tagData in horizontalDimensionTags.Where(t => t != null))
                        {
                            // Horizontal chains use RightDirection as the line direction. Their
                            // bar lines are sorted along UpDirection, and Bottom picks the lowest
                            // line of each group.
                            var dimensionLine = Line.CreateUnbound(tagData.Item1, _view.RightDirection);
                            var references = new ReferenceArray();
                            foreach (var sameLines in _geometryUtils.GetGroupLyingOnOneStraightLine(tagData.Item2))
                            {
                                // Only grids that pass IsVerticalGrid are bound here, and no
                                // levels are added to horizontal chains.
                                _geometryUtils.SortLinesAlongVector(sameLines, _view.UpDirection);
                                references.Append(
                                    catConfig.VerticalPosition == VerticalPosition.Bottom
                                        ? sameLines.First().Reference
                                        : sameLines.Last().Reference);
                            }

                            if (catConfig.BindToGrids)
                            {
                                foreach (var grid in elements.Where(e => e.IsGrid() && _geometryUtils.IsVerticalGrid(e)))
                                    references.Append(grid.GetReference());
                            }

                            if (catConfig.RebarDimensioningMode == RebarDimensioningMode.CreateMultiAnnotation)
                            {
                                multiAnnotationIds.Add(CreateMultiRebarAnnotation(references, dimensionLine, typeForElement, catConfig));
                            }
                            else
                            {
                                var elementId = CreateDimension(references, dimensionLine, typeForElement);
                                if (elementId != ElementId.InvalidElementId)
                                {
                                    result.Add(elementId);
                                    SetEqualityDisplayParameter(elementId, catConfig.UseEqualityFormula ? 2 : 0);
                                }
                            }
                        }

                        // The multi-annotation ids of this category are written to storage here,
                        // inside the dimension transaction, after invalid ids are removed.
                        if (catConfig.RebarDimensioningMode == RebarDimensioningMode.CreateMultiAnnotation)
                        {
                            ExtensibleStorageService.AddElementIdsCollectionInExtStorage(
                                _view,
                                AnnotationType.Dimension,
                                multiAnnotationIds.Where(eId => eId != ElementId.InvalidElementId));
                        }
                    }
                    else
                    {
                        // These four arrays gather axial references of end-on ducts, pipes and
                        // cable trays across all elements when the offset comes from the outline
                        // or the crop box. Each array is dimensioned once after the element loop;
                        // the vertical and horizontal cases each fill two of them.
                        var verticalReferences = new ReferenceArray();
                        var horizontalReferences = new ReferenceArray();
                        var overallReferences = new ReferenceArray();
                        var abovereferences = new ReferenceArray();

                        // Each element is handled in its own try block, so a failure on one
                        // element is recorded and the loop moves on.
                        foreach (var element in elements.Where(e => e.BuiltInCategory == catConfig.RevitBuiltInCategory.BuiltInCategory))
                        {
                            try
                            {
                                // True for a duct, pipe or cable tray whose straight location line
                                // runs along the view direction. Such an element is seen in
                                // cross-section, and its faces are not used for dimensions.
                                var isRoundOrPipeAndIsParallel =
                                    (element.IsDuct() || element.IsPipe() || element.IsCableTray()) &&
                                    element.GetLocationCurve() is Line curveLine &&
                                    _view.ViewDirection.IsParallelTo(curveLine.Direction);

                                // vertical dimension
                                if (catConfig.CreateVerticalDimension)
                                {
                                    var verticalDimensionLineReferences = new ReferenceArray();
                                    if (!isRoundOrPipeAndIsParallel)
                                    {
                                        // Faces are taken for non-MEP elements always, and for
                                        // ducts, pipes and cable trays not seen end-on only when
                                        // Overall is set.
                                        if (!(element.IsDuct() || element.IsPipe() || element.IsCableTray()) ||
                                            ((element.IsDuct() || element.IsPipe() || element.IsCableTray()) && catConfig.Overall))
                                        {
                                            // top and bottom
                                            var planarFaces = element.IsInHostPlaced()
                                                ? _geometryUtils
                                                    .GetGeneratedHostHorizontalPlanarFaces(element, true).ToList()
                                                : _geometryUtils.GetHorizontalPlanarFaces(element, true).ToList();
                                            // Sorting by the Z of each face origin orders the
                                            // faces from bottom to top, which the furniture
                                            // trimming below relies on.
                                            planarFaces.Sort((f1, f2) => f1.Origin.Z.CompareTo(f2.Origin.Z));
                                            if (catConfig.RevitBuiltInCategory.BuiltInCategory == BuiltInCategory.OST_Furniture
                                                && catConfig.Overall
                                                && planarFaces.Count > 2)
                                            {
                                                // For furniture with Overall set, only the lowest
                                                // and highest faces are kept. Five faces give
                                                // RemoveRange(1, 3), which leaves indices 0 and 4.
                                                planarFaces.RemoveRange(1, planarFaces.Count - 2);
                                            }

                                            foreach (PlanarFace face in planarFaces)
                                                verticalDimensionLineReferences.Append(face.Reference);
                                        }
                                    }

                                    // End-on MEP elements dimensioned by axis get a line parallel
                                    // to their location line. With FromElement it joins this
                                    // element's own chain; with FromOutline or FromCropBox it goes
                                    // to a shared array. So the helper arrays are filled only in
                                    // those two modes.
                                    if (isRoundOrPipeAndIsParallel && catConfig.Axial)
                                    {
                                        // отмечать по оси
                                        var locationLine = element.GetLocationCurve() as Line;
                                        switch (annotateOffsetFrom)
                                        {
                                            case AnnotateOffsetFrom.FromElement:
                                                verticalDimensionLineReferences.Append(
                                                    _geometryUtils
                                                        .GetLineParallelToLocationLine(element, locationLine)
                                                        .Reference);
                                                break;
                                            case AnnotateOffsetFrom.FromOutline:
                                                horizontalReferences.Append(
                                                    _geometryUtils
                                                        .GetLineParallelToLocationLine(element, locationLine)
                                                        .Reference);
                                                break;
                                            case AnnotateOffsetFrom.FromCropBox:
                                                abovereferences.Append(
                                                    _geometryUtils
                                                        .GetLineParallelToLocationLine(element, locationLine)
                                                        .Reference);
                                                break;
                                        }
                                    }

                                    // A pipe running along RightDirection gets its overall edges
                                    // as references for the vertical chain when Overall is set.
                                    if ((element.IsPipe()) && catConfig.Overall)
                                    {
                                        if (element.GetLocationCurve() is Line line &&
                                            line.IsParallelTo(_view.RightDirection))
                                        {
                                            foreach (var edge in _geometryUtils.GetOverallEdges(element, line))
                                                verticalDimensionLineReferences.Append(edge.Reference);
                                        }
                                    }

                                    // Grids and levels are appended only when the element already
                                    // supplied a reference. This prevents a chain made only of
                                    // grids and levels.
                                    if (!verticalDimensionLineReferences.IsEmpty)
                                    {
                                        if (catConfig.BindToGrids)
                                        {
                                            foreach (var grid in elements.Where(e =>
                                                e.IsGrid() && _geometryUtils.IsHorizontalGrid(e)))
                                                verticalDimensionLineReferences.Append(grid.GetReference());
                                        }
                                        
                                        if (catConfig.BindToLevels)
                                        {
                                            foreach (var level in elements.Where(e => e.IsLevel()))
                                                verticalDimensionLineReferences.Append(
                                                    level.GetReference());
                                        }
                                    }

                                    // A linear dimension needs at least two references, so chains
                                    // with fewer are not created.
                                    if (verticalDimensionLineReferences.Size >= 2)
                                    {
                                        var pointsOfElement = _geometryUtils.GetPoints(element, false, false)
                                            .ToList();
                                        // This continue leaves the whole element, so its
                                        // horizontal dimension is not attempted either.
                                        if (!pointsOfElement.Any())
                                            continue;

                                        // In FromElement mode the plane comes from this element's
                                        // own points, in the other modes from the outline or crop
                                        // box points.
                                        var tagPlane = GetVerticalPlane(GetPointsByAnnotateOffsetFrom(annotateOffsetFrom, pointsOfElement), catConfig.HorizontalPosition);
                                        XYZ pointOnTag;
                                        if (catConfig.ByGeometryCenter)
                                        {
                                            pointOnTag =
                                                _viewPlane.ProjectOnto(
                                                    _geometryUtils.GetCenterPoint(pointsOfElement));
                                        }
                                        else
                                        {
                                            pointOnTag =
                                                _viewPlane.ProjectOnto(pointsOfElement
                                                    .First()); // all points on one line
                                            pointOnTag = tagPlane.ProjectOnto(pointOnTag);

                                            // The offset is HorizontalOffset through MmToFt, times
                                            // the view scale, signed by the chosen side.
                                            pointOnTag += horizontalOffsetSign * (_view.RightDirection *
                                                                                  (catConfig.HorizontalOffset
                                                                                       .MmToFt() *
                                                                                   _viewScale));
                                        }

                                        Line dimensionLine = Line.CreateUnbound(pointOnTag, _view.UpDirection);
                                        result.Add(CreateDimension(verticalDimensionLineReferences, dimensionLine,
                                            typeForElement));
                                    }
                                }

                                // horizontal dimension
                                if (catConfig.CreateHorizontalDimension)
                                {
                                    var horizontalDimensionLineReferences = new ReferenceArray();
                                    // Mirrors the vertical case with vertical faces, the
                                    // side-to-side ordering and UpDirection in place of
                                    // RightDirection.
                                    if (!isRoundOrPipeAndIsParallel)
                                    {
                                        if (!(element.IsDuct() || element.IsPipe() || element.IsCableTray()) ||
                                            ((element.IsDuct() || element.IsPipe() || element.IsCableTray()) && catConfig.Overall))
                                        {
                                            // left and right
                                            var planarFaces = element.IsInHostPlaced()
                                                ? _geometryUtils
                                                    .GetGeneratedHostVerticalPlanarFaces(element, true).ToList()
                                                : _geometryUtils.GetVerticalPlanarFaces(element, true).ToList();
                                            // Faces are ordered by the U coordinate of their
                                            // origin projected on the view plane, so the furniture
                                            // trimming keeps the two outermost faces along U.
                                            planarFaces.Sort((f1, f2) =>
                                            {
                                                _viewPlane.Project(f1.Origin, out var uv1, out _);
                                                _viewPlane.Project(f2.Origin, out var uv2, out _);
                                                return uv1.U.CompareTo(uv2.U);
                                            });
                                            if (catConfig.RevitBuiltInCategory.BuiltInCategory == BuiltInCategory.OST_Furniture
                                                && catConfig.Overall
                                                && planarFaces.Count > 2)
                                            {
                                                planarFaces.RemoveRange(1, planarFaces.Count - 2);
                                            }

                                            foreach (PlanarFace face in planarFaces)
                                                horizontalDimensionLineReferences.Append(face.Reference);
                                        }
                                    }

                                    // The axial reference goes to the element's own horizontal
                                    // chain for FromElement, or to one of the shared arrays
                                    // dimensioned after the loop for FromOutline or FromCropBox.
                                    if (isRoundOrPipeAndIsParallel && catConfig.Axial)
                                    {
                                        // отмечать по оси
                                        var locationLine = element.GetLocationCurve() as Line;
                                        switch (annotateOffsetFrom)
                                        {
                                            case AnnotateOffsetFrom.FromElement:
                                                horizontalDimensionLineReferences.Append(
                                                    _geometryUtils
                                                        .GetLineParallelToLocationLine(element, locationLine)
                                                        .Reference);
                                                break;
                                            case AnnotateOffsetFrom.FromOutline:
                                                verticalReferences.Append(
                                                    _geometryUtils
                                                        .GetLineParallelToLocationLine(element, locationLine)
                                                        .Reference);
                                                break;
                                            case AnnotateOffsetFrom.FromCropBox:
                                                overallReferences.Append(
                                                    _geometryUtils
                                                        .GetLineParallelToLocationLine(element, locationLine)
                                                        .Reference);
                                                break;
                                        }
                                    }

                                    // A pipe running along UpDirection gets its overall edges for
                                    // the horizontal chain when Overall is set.
                                    if ((element.IsPipe()) && catConfig.Overall)
                                    {
                                        if (element.GetLocationCurve() is Line line &&
                                            line.IsParallelTo(_view.UpDirection))
                                        {
                                            foreach (var edge in _geometryUtils.GetOverallEdges(element, line))
                                                horizontalDimensionLineReferences.Append(edge.Reference);
                                        }
                                    }

                                    // Only grids are bound to horizontal chains; levels are not
                                    // added here.
                                    if (!horizontalDimensionLineReferences.IsEmpty)
                                    {
                                        if (catConfig.BindToGrids)
                                        {
                                            foreach (var grid in elements.Where(e =>
                                                e.IsGrid() && _geometryUtils.IsVerticalGrid(e)))
                                                horizontalDimensionLineReferences.Append(grid.GetReference());
                                        }
                                    }

                                    // The same rule of at least two references applies to
                                    // horizontal chains.
                                    if (horizontalDimensionLineReferences.Size >= 2)
                                    {
                                        var pointsOfElement = _geometryUtils.GetPoints(element, false, false)
                                            .ToList();
                                        if (!pointsOfElement.Any())
                                            continue;
                                        var tagPlane =
                                            GetHorizontalPlane(GetPointsByAnnotateOffsetFrom(annotateOffsetFrom, pointsOfElement), catConfig.VerticalPosition);

                                        XYZ pointOnTag;
                                        if (catConfig.ByGeometryCenter)
                                        {
                                            pointOnTag =
                                                _viewPlane.ProjectOnto(
                                                    _geometryUtils.GetCenterPoint(pointsOfElement));
                                        }
                                        else
                                        {
                                            pointOnTag =
                                                _viewPlane.ProjectOnto(pointsOfElement
                                                    .First()); // all points on one line
                                            pointOnTag = tagPlane.ProjectOnto(pointOnTag);

                                            pointOnTag +=
                                                verticalOffsetSign * (_view.UpDirection *
                                                                      (catConfig.VerticalOffset.MmToFt() *
                                                                       _viewScale));
                                        }

                                        Line dimensionLine = Line.CreateUnbound(pointOnTag, _view.RightDirection);
                                        result.Add(CreateDimension(horizontalDimensionLineReferences, dimensionLine,
                                            typeForElement));
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                // The message is a localized prefix plus the exception text, keyed
                                // by the element id, so failures can be reported per element.
                                _resultService.Add(Language.GetItem("h4") + ": " + exception.Message,
                                    element.Id.ToString(), ResultItemType.Error);
                            }
                        }

                        // references adding

                        foreach (var hrr in new[] { horizontalReferences, abovereferences })
                        {
                            // Empty arrays are skipped, and an array is filled only in its offset
                            // mode, so at most one of the two produces a dimension for a given
                            // category.
                            if (hrr.Size <= 0)
                                continue;

                            if (catConfig.BindToGrids)
                            {
                                foreach (var grid in elements.Where(e =>
                                    e.IsGrid() && _geometryUtils.IsHorizontalGrid(e)))
                                    hrr.Append(grid.GetReference());
                            }
                            
                            if (catConfig.BindToLevels)
                            {
                                foreach (var level in elements.Where(e => e.IsLevel()))
                                    hrr.Append(level.GetReference());
                            }

                            // Null is passed as element points because this code is reached only
                            // for FromOutline or FromCropBox, where GetPointsByAnnotateOffsetFrom
                            // ignores that argument.
                            var tagPlane = GetVerticalPlane(GetPointsByAnnotateOffsetFrom(annotateOffsetFrom, null), catConfig.HorizontalPosition);
                            // Any point serves as a start, because only its position across the
                            // chain matters. Projecting the origin onto the view plane and then
                            // onto the tag plane puts it on the outline or crop box edge before
                            // the offset is applied.
                            var pointOnTag = _viewPlane.ProjectOnto(XYZ.Zero);
                            pointOnTag = tagPlane.ProjectOnto(pointOnTag);
                            pointOnTag += horizontalOffsetSign * (_view.RightDirection *
                                                      (catConfig.HorizontalOffset.MmToFt() * _viewScale));

                            Line dimensionLine = Line.CreateUnbound(pointOnTag, _view.UpDirection);
                            result.Add(CreateDimension(hrr, dimensionLine, typeForElement));
                        }

                        // The shared horizontal chains are built the same way, placed by the top
                        // or bottom plane and offset along UpDirection.
                        foreach (var vrr in new[] { verticalReferences, overallReferences })
                        {
                            if (vrr.Size <= 0)
                                continue;

                            if (catConfig.BindToGrids)
                            {
                                foreach (var grid in elements.Where(e =>
                                    e.IsGrid() && _geometryUtils.IsVerticalGrid(e)))
                                    vrr.Append(grid.GetReference());
                            }

                            // As above, the null argument is safe because only outline or crop box
                            // points are used here.
                            var tagPlane = GetHorizontalPlane(GetPointsByAnnotateOffsetFrom(annotateOffsetFrom, null), catConfig.VerticalPosition);
                            var pointOnTag = _viewPlane.ProjectOnto(XYZ.Zero);
                            pointOnTag = tagPlane.ProjectOnto(pointOnTag);
                            pointOnTag += verticalOffsetSign * (_view.UpDirection *
                                                      (catConfig.VerticalOffset.MmToFt() *
                                                       _viewScale));

                            Line dimensionLine = Line.CreateUnbound(pointOnTag, _view.RightDirection);
                            result.Add(CreateDimension(vrr, dimensionLine, typeForElement));
                        }
                    }
                }

                t.Commit();
            }

            return result;
        }
        
        /// <summary>
        /// Creates spot elevations for one elevation configuration inside a single transaction.
        /// Each created id is recorded in elevationCatConfigs with its category configuration, and
        /// the returned list holds the same ids. Ducts, pipes and cable trays are marked on their
        /// axis or overall geometry, floors on their top or bottom faces, and other categories on
        /// their horizontal faces.
        /// </summary>
        private IEnumerable<ElementId> CreateElevations(
            ElevationConfiguration configuration,
            IReadOnlyCollection<ElementWrapper> elements,
            Dictionary<ElementId, ElevationCategoryConfiguration> elevationCatConfigs)
        {
            var result = new List<ElementId>();

            using (var t = new Transaction(_doc, "Create elevations"))
            {
                t.Start();

                foreach (var catConfig in configuration.CategoryConfigurations.Cast<ElevationCategoryConfiguration>()
                    .Where(c => c.IsSelected))
                {
                    // Skipping categories without a usable type keeps GetTypeForElement from
                    // throwing below.
                    if (!HasTypeForElement(catConfig, configuration))
                        continue;

                    var horizontalOffsetSign = catConfig.HorizontalPosition == HorizontalPosition.Left ? -1 : 1;

                    var annotateOffsetFrom = GetOffsetFrom(catConfig, configuration);

                    foreach (var element in elements.Where(e =>
                        e.BuiltInCategory == catConfig.RevitBuiltInCategory.BuiltInCategory))
                    {
                        try
                        {
                            // Only straight runs are considered, and only when the run lies along
                            // the view direction or along RightDirection. Runs seen at any other
                            // angle get no elevation.
                            if (element.IsPipe() || element.IsDuct() || element.IsCableTray())
                            {
                                // pipe, duct or cable tray

                                var curveLine = element.GetLocationCurve() as Line;
                                if (curveLine is null)
                                    continue;
                                if (!(_view.ViewDirection.IsParallelTo(curveLine.Direction) ||
                                         _view.RightDirection.IsParallelTo(curveLine.Direction)))
                                    continue;
                                
                                var geometryObjects = new List<GeometryObject>();
                                // Axial and Overall can both be set, in which case the run gets an
                                // elevation for the axis line and for each overall edge or face.
                                if (catConfig.Axial)
                                {
                                    // axial
                                    geometryObjects.Add(
                                        _geometryUtils.GetLineParallelToLocationLine(element, curveLine));
                                }

                                // Cable trays are marked on their horizontal faces, while ducts
                                // and pipes are marked on their overall edges.
                                if (catConfig.Overall)
                                {
                                    // edges
                                    geometryObjects.AddRange(element.IsCableTray()
                                        ? _geometryUtils.GetHorizontalPlanarFaces(element, true)
                                        : _geometryUtils.GetOverallEdges(element, curveLine));
                                }

                                foreach (var geometryObject in geometryObjects)
                                {
                                    if (geometryObject == null)
                                        continue;
                                    // GetPoints and GetReference accept only Line, Edge and
                                    // PlanarFace; any other geometry type throws and is recorded
                                    // as an error for the element.
                                    var pointsOfGeometry = GetPoints(geometryObject);
                                    // A point 1000 units to the chosen side is used to sort the
                                    // points by distance, so the first point ends up roughly the
                                    // outermost one on that side. That point becomes where the
                                    // elevation is measured.
                                    var sortPoint = pointsOfGeometry.First() + horizontalOffsetSign * (_view.RightDirection *
                                                        1000.0);
                                    pointsOfGeometry.Sort((p1, p2) =>
                                        p1.DistanceTo(sortPoint).CompareTo(p2.DistanceTo(sortPoint)));
                                    // The leader is routed relative to this vertical plane. In
                                    // FromElement mode it passes through the outermost point
                                    // itself, so the leader starts right at the geometry.
                                    var tagPlane = GetVerticalPlane(GetPointsByAnnotateOffsetFrom(annotateOffsetFrom, pointsOfGeometry), catConfig.HorizontalPosition);
                                    var pointOnTag = pointsOfGeometry.First();
                                    var pointA = tagPlane.ProjectOnto(pointOnTag);
                                    
                                    // The bend point sits 2 units, through MmToFt and the view
                                    // scale, out from the tag plane, and the end point sits at the
                                    // configured horizontal offset. Both lie on the chosen side,
                                    // which gives a short leader running horizontally away from
                                    // the geometry.
                                    var hs = _doc.Create.NewSpotElevation(
                                        _view,
                                        GetReference(geometryObject), // geometryObject
                                        pointOnTag,
                                        pointA + horizontalOffsetSign * (_view.RightDirection * (2.MmToFt() * _viewScale)), // pointA
                                        pointA + horizontalOffsetSign * (_view.RightDirection * (catConfig.HorizontalOffset.MmToFt() * _viewScale)), // pointB
                                        pointOnTag, // pointOnTag
                                        true); // useLeader

                                    // The type is set after creation because NewSpotElevation
                                    // takes no type argument.
                                    hs.ChangeTypeId(GetTypeForElement(catConfig, configuration).Id);
                                    result.Add(hs.Id);
                                    // Each id is a new element, so Add never meets a duplicate
                                    // key; ChangeSpotDimTypeIfNotFit depends on every stored
                                    // elevation id being present here.
                                    elevationCatConfigs.Add(hs.Id, catConfig);
                                }
                            }
                            else if (element.IsFloor())
                            {
                                var pfs = _geometryUtils.GetHorizontalPlanarFaces(element, true);
                                if (pfs == null)
                                    continue;
                                foreach (var pf in pfs)
                                {
                                    var position = catConfig.SpotDimPosition;
                                    // A face whose normal points downward counts as a bottom face.
                                    // SpotDimPosition can then restrict marking to the top faces
                                    // or to the bottom faces only.
                                    var itBottomFace = pf.FaceNormal.Z < 0;
                                    if ((itBottomFace &&
                                         position == SpotDimPosition.OnlyTopFace) ||
                                        (!itBottomFace && position == SpotDimPosition.OnlyBottomFace))
                                        continue;

                                    var pointsOfFace = _geometryUtils.GetEdgesPoints(pf).ToList();

                                    // Faces with fewer than two edge points are skipped, since the
                                    // sorting and placement below need a real outline.
                                    if (pointsOfFace.Count < 2) continue;

                                    var sortPoint = pointsOfFace.First() + horizontalOffsetSign * (_view.RightDirection *
                                                        1000.0);
                                    pointsOfFace.Sort((p1, p2) =>
                                        p1.DistanceTo(sortPoint).CompareTo(p2.DistanceTo(sortPoint)));

                                    var tagPlane = GetVerticalPlane(GetPointsByAnnotateOffsetFrom(annotateOffsetFrom, pointsOfFace), catConfig.HorizontalPosition);
                                    var pointOnTag = pointsOfFace.First();
                                    var pointA = tagPlane.ProjectOnto(pointOnTag);

                                    var hs = _doc.Create.NewSpotElevation(
                                        _view,
                                        pf.Reference, // geometryObject
                                        pointOnTag,
                                        pointA + horizontalOffsetSign * (_view.RightDirection * (2.MmToFt() * _viewScale)), // pointA
                                        pointA + horizontalOffsetSign * (_view.RightDirection * (catConfig.HorizontalOffset.MmToFt() * _viewScale)), // pointB
                                        pointOnTag, // pointOnTag
                                        true); // useLeader

                                    // With IsDiffTypeForBottomFace set, bottom faces get the
                                    // secondary spot elevation type, and top faces keep the
                                    // primary one.
                                    bool changeAlsoType = catConfig.IsDiffTypeForBottomFace;

                                    if (changeAlsoType && itBottomFace)
                                    {
                                        hs.ChangeTypeId(GetSecondarySpotElevationTypeForElement(catConfig, configuration).Id);
                                    }
                                    else
                                    {
                                        hs.ChangeTypeId(GetTypeForElement(catConfig, configuration).Id);
                                    }

                                    result.Add(hs.Id);
                                    elevationCatConfigs.Add(hs.Id, catConfig);
                                }
                            }
                            else
                            {
                                // other category
                                var pfs = element.IsInHostPlaced()
                                    ? _geometryUtils.GetGeneratedHostHorizontalPlanarFaces(element, true).ToList()
                                    : _geometryUtils.GetHorizontalPlanarFaces(element, true).ToList();
                                if (pfs == null)
                                    continue;
                                // The faces are ordered from bottom to top so that the furniture
                                // trimming keeps the lowest and the highest face.
                                pfs.Sort((f1, f2) => f1.Origin.Z.CompareTo(f2.Origin.Z));
                                if (catConfig.RevitBuiltInCategory.BuiltInCategory == BuiltInCategory.OST_Furniture
                                    && catConfig.Overall
                                    && pfs.Count > 2)
                                {
                                    // Furniture with Overall set and more than two faces is
                                    // reduced to its first and last face, so it gets only two
                                    // elevations.
                                    pfs.RemoveRange(1, pfs.Count - 2);
                                }
                                foreach (var pf in pfs)
                                {
                                    // bottom face and top face
                                    var pointsOfFace = _geometryUtils.GetEdgesPoints(pf).ToList();
                                    if (pointsOfFace.Count < 2)
                                        continue;

                                    var sortPoint = pointsOfFace.First() + horizontalOffsetSign * (_view.RightDirection * 1000.0);
                                    pointsOfFace.Sort((p1, p2) =>
                                        p1.DistanceTo(sortPoint).CompareTo(p2.DistanceTo(sortPoint)));
                                    var tagPlane = GetVerticalPlane(GetPointsByAnnotateOffsetFrom(annotateOffsetFrom, pointsOfFace), catConfig.HorizontalPosition);

                                    var pointOnTag = pointsOfFace.First();
                                    var pointA = tagPlane.ProjectOnto(pointOnTag);
                                    var hs = _doc.Create.NewSpotElevation(
                                        _view,
                                        pf.Reference, // geometryObject
                                        pointOnTag,
                                        pointA + horizontalOffsetSign * (_view.RightDirection * (2.MmToFt() * _viewScale)), // pointA
                                        pointA + horizontalOffsetSign * (_view.RightDirection * (catConfig.HorizontalOffset.MmToFt() * _viewScale)), // pointB
                                        pointOnTag, // pointOnTag
                                        true); // useLeader

                                    hs.ChangeTypeId(GetTypeForElement(catConfig, configuration).Id);
                                    result.Add(hs.Id);
                                    elevationCatConfigs.Add(hs.Id, catConfig);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // Errors are recorded per element with a localized prefix, and the
                            // remaining elements are still processed.
                            _resultService.Add(Language.GetItem("h5") + ": " + exception.Message,
                                element.Id.ToString(), ResultItemType.Error);
                        }
                    }
                }

                t.Commit();
            }

            return result;
        }
        
        /// <summary>
        /// Creates tags for one tag configuration inside a single transaction. Every tag id is
        /// returned through allTagIds, and rebar tags also return RebarTagData for later duplicate
        /// removal. The tag head position depends on the tag type: Attached snaps to an edge plane,
        /// Free snaps and then offsets, and NoLeader only offsets.
        /// </summary>
        private IEnumerable<RebarTagData> CreateTags(
            TagConfiguration configuration,
            IReadOnlyCollection<ElementWrapper> elements,
            out List<ElementId> allTagIds)
        {
            var result = new List<RebarTagData>();

            allTagIds = new List<ElementId>();

            using (var t = new Transaction(_doc, "Create tags"))
            {
                t.Start();

                foreach (var catConfig in configuration.CategoryConfigurations.Cast<TagCategoryConfiguration>()
                    .Where(c => c.IsSelected))
                {
                    // For tag configurations HasTypeForElement is true only when the category has
                    // a Revit type selected, so GetTypeForElement below returns that type.
                    if (!HasTypeForElement(catConfig, configuration))
                        continue;

                    var horizontalOffsetSign = catConfig.HorizontalPosition == HorizontalPosition.Left ? -1 : 1;
                    var verticalOffsetSign = catConfig.VerticalPosition == VerticalPosition.Bottom ? -1 : 1;

                    var annotateOffsetFrom = GetOffsetFrom(catConfig, configuration);

                    foreach (var element in elements.Where(e =>
                        e.BuiltInCategory == catConfig.RevitBuiltInCategory.BuiltInCategory))
                    {
                        try
                        {
                            // The visibility check decides the first flag passed to GetPoints, so
                            // elements without visible objects are sampled differently.
                            var hasVisibleObjectsInGeometry = _geometryUtils.HasVisibleObjectsInGeometry(element);

                            // These points feed the center calculation and, through
                            // GetPlaneForTags, the plane used to align attached and free tags.
                            var pointsOfElement = _geometryUtils.GetPoints(element, !hasVisibleObjectsInGeometry, true)
                                .ToList();

                            XYZ pointOnElementOrCentralLine;
                            // NoLeader tags are centred on the element itself, while tags with
                            // leaders use the sampled points; rebar uses the center-nearest point
                            // rather than the plain center.
                            if (catConfig.TagType == TagType.NoLeader)
                            {
                                pointOnElementOrCentralLine = _geometryUtils.GetCenterPoint(element.GetElement());
                            }
                            else
                            {
                                pointOnElementOrCentralLine = element.IsRebar() ? _geometryUtils.GetCenterNearestPoint(pointsOfElement) : _geometryUtils.GetCenterPoint(pointsOfElement);
                            }

                            // The anchor is projected onto the view plane so that head positions
                            // and leader ends lie in the view.
                            pointOnElementOrCentralLine = _viewPlane.ProjectOnto(pointOnElementOrCentralLine);
                            // The leader end is captured before any plane snapping or offset, so
                            // it stays on the element while the head moves away.
                            var markerLeaderEndPoint = pointOnElementOrCentralLine;
                            
                            Plane tagPlane;
                            // Attached tags are only snapped onto the chosen edge plane, with no
                            // offset. Free tags are snapped and then offset in both directions,
                            // and NoLeader tags are offset from the center without snapping.
                            if (catConfig.TagType == TagType.Attached)
                            {
                                tagPlane = GetPlaneForTags(catConfig.AttachedTagBaseFrom, annotateOffsetFrom, pointsOfElement);
                                pointOnElementOrCentralLine = tagPlane.ProjectOnto(pointOnElementOrCentralLine);
                            }
                            else if (catConfig.TagType == TagType.Free)
                            {
                                tagPlane = GetPlaneForTags(catConfig.FreeTagTypeOrientation, annotateOffsetFrom, pointsOfElement);
                                pointOnElementOrCentralLine = tagPlane.ProjectOnto(pointOnElementOrCentralLine);
                                pointOnElementOrCentralLine += horizontalOffsetSign * (_view.RightDirection *
                                                 (catConfig.HorizontalOffset.MmToFt() * _viewScale));
                                pointOnElementOrCentralLine += verticalOffsetSign * (_view.UpDirection *
                                                 (catConfig.VerticalOffset.MmToFt() * _viewScale));
                            }
                            else
                            {
                                // No plane is used for NoLeader tags, so their RebarTagData
                                // carries a null Plane.
                                tagPlane = null;
                                pointOnElementOrCentralLine += horizontalOffsetSign * (_view.RightDirection *
                                                 (catConfig.HorizontalOffset.MmToFt() * _viewScale));
                                pointOnElementOrCentralLine += verticalOffsetSign * (_view.UpDirection *
                                                 (catConfig.VerticalOffset.MmToFt() * _viewScale));
                            }

                            if (element.IsRebar())
                            {
                                // One tag is created per subelement reference of the rebar, and
                                // each gets its own RebarTagData entry. PostProcessRebarTags later
                                // reduces the tags that show the same text on the same host and
                                // shape.
                                var references = element.GetSubelementReferences();
                                foreach (var reference in references)
                                {
                                    // The leader flag is always true for rebar; for NoLeader the
                                    // leader is switched off right after creation.
                                    var it = IndependentTag.Create(_doc,
                                        GetTypeForElement(catConfig, configuration).Id,
                                        _view.Id,
                                        reference,
                                        true,
                                        TagOrientation.Horizontal,
                                        pointOnElementOrCentralLine);
                                    allTagIds.Add(it.Id);

                                    // For free tags the leader end is released from the element,
                                    // the head is placed at the offset point, and the leader end
                                    // is pinned to the captured point on the bar.
                                    if (catConfig.TagType == TagType.Free)
                                    {
                                        it.LeaderEndCondition = LeaderEndCondition.Free;
                                        it.TagHeadPosition = pointOnElementOrCentralLine;
                                        it.SetLeaderEnd(reference, markerLeaderEndPoint);
                                    }

                                    if (catConfig.TagType == TagType.NoLeader)
                                    {
                                        it.HasLeader = false;
                                    }

                                    // TagText is read after creation, so it reflects the label
                                    // Revit resolved for this bar. The text, host id and shape id
                                    // together are what the duplicate grouping compares.
                                    var td = new RebarTagData
                                    {
                                        Id = it.Id,
                                        Point = markerLeaderEndPoint,
                                        Plane = tagPlane,
                                        TagText = it.TagText,
                                        TaggedElementHostId = element.GetRebar().GetHostId(),
                                        ShapeId = element.GetRebar().GetShapeId()
                                    };
                                    result.Add(td);
                                }
                            }
                            else
                            {
                                // Non-rebar elements get a single tag, with a leader unless the
                                // type is NoLeader.
                                var tag = IndependentTag.Create(_doc,
                                    GetTypeForElement(catConfig, configuration).Id,
                                    _view.Id,
                                    element.GetReference(),
                                    catConfig.TagType != TagType.NoLeader,
                                    TagOrientation.Horizontal,
                                    pointOnElementOrCentralLine);
                                allTagIds.Add(tag.Id);

                                // Attached tags have their head set explicitly to the snapped
                                // point. Free tags also get a free leader end pinned at the
                                // captured point on the element.
                                if (catConfig.TagType == TagType.Attached)
                                {
                                    tag.TagHeadPosition = pointOnElementOrCentralLine;
                                }
                                else if (catConfig.TagType == TagType.Free)
                                {
                                    tag.LeaderEndCondition = LeaderEndCondition.Free;
                                    tag.TagHeadPosition = pointOnElementOrCentralLine;
                                    tag.SetLeaderEnd(element.GetReference(), markerLeaderEndPoint);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            _resultService.Add(Language.GetItem("h6") + ": " + exception.Message,
                                element.Id.ToString(), ResultItemType.Error);
                        }
                    }
                }

                t.Commit();
            }

            return result;
        }
        
        /// <summary>
        /// Deletes spot elevations that repeat another one. Two elevations match when both their
        /// origin Z and text position Z differ by less than 0.0001 ft, regardless of X and Y. The
        /// deleted ids are also removed from the caller's list, so later steps never see them.
        /// </summary>
        private void RemoveMatchElevations(List<ElementId> elevationIds)
        {
            if (!elevationIds.Any())
                return;

            var spotDimensions = new List<SpotDimension>();
            foreach (var id in elevationIds)
            {
                // Ids that no longer resolve to a SpotDimension are left out of the comparison.
                if (_doc.GetElement(id) is SpotDimension sd) spotDimensions.Add(sd);
            }

            var deleteIds = new List<ElementId>();
            foreach (var spotDimension in spotDimensions)
            {
                // An elevation already marked for deletion cannot remove others, so of every
                // matching set only the one that comes first in list order survives. For example,
                // with A, B and C all at Z = 3.0 and equal text heights, A keeps itself and B and
                // C are deleted.
                if (deleteIds.Contains(spotDimension.Id))
                    continue;
                foreach (var dimension in spotDimensions)
                {
                    if (dimension == spotDimension) continue;
                    if (deleteIds.Contains(dimension.Id))
                        continue;
                    // Only Z is compared, so elevations at the same height and with the same text
                    // height are treated as duplicates even when they sit on different elements.
                    if (Math.Abs(spotDimension.Origin.Z - dimension.Origin.Z) < 0.0001 &&
                        Math.Abs(spotDimension.TextPosition.Z - dimension.TextPosition.Z) < 0.0001)
                        deleteIds.Add(dimension.Id);
                }
            }

            if (deleteIds.Any())
            {
                // The shared list is trimmed before the delete transaction, so
                // ChangeSpotDimTypeIfNotFit and storage receive only the survivors.
                elevationIds.RemoveAll(deleteIds.Contains);
                using (var t = new Transaction(_doc, "Remove match elevations"))
                {
                    t.Start();
                    _doc.Delete(deleteIds);
                    t.Commit();
                }
            }
        }

        /// <summary>
        /// Switches a spot elevation to its secondary type when the next elevation above it is
        /// closer than the minimum vertical distance of its category. The distance comes from the
        /// category or from its configuration, scaled to the model through MmToFt and the view
        /// scale.
        /// </summary>
        private void ChangeSpotDimTypeIfNotFit(List<ElementId> elevationIds, List<AnnotateConfiguration> configurations, Dictionary<ElementId, ElevationCategoryConfiguration> elevationCatConfigs)
        {
            if (!elevationIds.Any())
                return;

            // Every processed elevation configuration supplies the minimum distances and the
            // secondary types of its own categories.
            var minDistances = new Dictionary<ElevationCategoryConfiguration, (double, ElementType)>();
            foreach (var configuration in configurations.Where(c => c.Proceed).OfType<ElevationConfiguration>())
            foreach (ElevationCategoryConfiguration catConfig in configuration.CategoryConfigurations)
            {
                // A category can override the configuration-wide minimum distance; otherwise the
                // configuration value is used.
                int minDistanceValue = catConfig.IsCatOverridesMinVerticalDistance
                    ? catConfig.MinVerticalDistance
                    : configuration.MinVerticalDistance;

                // The distance is converted through MmToFt and multiplied by the view scale, so it
                // is compared in model units against differences in Z. The secondary type is
                // resolved once per category here.
                minDistances.Add(catConfig, new (minDistanceValue.MmToFt() * _viewScale, GetSecondarySpotElevationTypeForElement(catConfig, configuration)));
            }

            var spotDimensions = new List<SpotDimension>();
            foreach (var id in elevationIds)
            {
                if (_doc.GetElement(id) is SpotDimension sd) spotDimensions.Add(sd);
            }

            // Sorting by origin Z makes each neighbour pair below an elevation and the one
            // directly above it.
            spotDimensions.Sort((sd1, sd2) => sd1.Origin.Z.CompareTo(sd2.Origin.Z));

            using (var t = new Transaction(_doc, "Change spot dimension type"))
            {
                t.Start();

                // The loop stops one short of the end, so the topmost elevation is never retyped.
                for (int i = 0; i < (spotDimensions.Count-1); i++)
                {
                    // Every remaining id was stored in elevationCatConfigs when it was created,
                    // and its category comes from a proceeding configuration, so both lookups
                    // succeed.
                    var item = minDistances[elevationCatConfigs[spotDimensions[i].Id]];
                 
                    // Elevations already of the secondary type are left alone.
                    if (spotDimensions[i].SpotDimensionType.Id != item.Item2.Id)
                    {
                        // Example: elevations at Z 10.0 and 10.5 with a threshold of 1.0 give 0.5
                        // < 1.0, so the lower one gets the secondary type.
                        if (spotDimensions[i + 1].Origin.Z - spotDimensions[i].Origin.Z < item.Item1)
                        {
                            spotDimensions[i].ChangeTypeId(item.Item2.Id);
                        }
                    }
                }

                t.Commit();
            }
        }
        
        /// <summary>
        /// Creates a dimension and cleans it up. It returns the id of a usable dimension, or
        /// InvalidElementId when creation fails, throws, or leaves nothing worth keeping.
        /// </summary>
        private ElementId CreateDimension(ReferenceArray referenceArray, Line dimLine, DimensionType type)
        {
            try
            {
                var dimension = _doc.Create.NewDimension(_view, dimLine, referenceArray, type);
                if (dimension != null)
                {
                    // When TryRemoveZeroes returns true, referenceArray holds the reduced
                    // reference set and the dimension is rebuilt from it. If fewer than two
                    // references remain, the dimension is deleted instead.
                    if (dimension.TryRemoveZeroes(ref referenceArray))
                    {
                        if (referenceArray.Size < 2)
                        {
                            _doc.Delete(dimension.Id);
                            return ElementId.InvalidElementId;
                        }

                        // The rebuild happens before the old dimension is deleted. If it returns
                        // null, the original dimension with its zero segments is kept rather than
                        // losing the annotation.
                        var newDimension = _doc.Create.NewDimension(_view, dimLine, referenceArray, type);
                        if (newDimension == null)
                            return dimension.Id;

                        _doc.Delete(dimension.Id);

                        return newDimension.Id;
                    }

                    // A dimension with no segments measures a single value, and a value below
                    // 0.0001 ft means both references coincide, so it is deleted.
                    if (dimension.NumberOfSegments == 0 && dimension.Value < 0.0001)
                    {
                        _doc.Delete(dimension.Id);
                        return ElementId.InvalidElementId;
                    }

                    return dimension.Id;
                }
            }
            catch
            {
                // Any exception from the Revit calls becomes an invalid id. Callers treat that the
                // same as a dimension that was not created.
                return ElementId.InvalidElementId;
            }

            return ElementId.InvalidElementId;
        }
        
        /// <summary>
        /// Turns a set of references into a multi-reference annotation. A plain dimension is built
        /// first through CreateDimension, so its bounding box places the tag and its cleaned
        /// references become the input. That dimension is then deleted and replaced by the
        /// annotation, whose dimension and tag Revit creates together.
        /// </summary>
        private ElementId CreateMultiRebarAnnotation(
            ReferenceArray referenceArray,
            Line dimLine,
            DimensionType dimType,
            DimensionCategoryConfiguration catConfig)
        {
            // If CreateDimension returns an invalid id, GetElement yields nothing and the method
            // returns InvalidElementId without building an annotation.
            if (_doc.GetElement(CreateDimension(referenceArray, dimLine, dimType)) is Dimension dim)
            {
                // получим начальную точку для тэга
                var isDimensionDirectionEqualsViewUpDirection = dimLine.Direction.IsAlmostEqualTo(_view.UpDirection);
                // The bounding box in this view gives the vertical extent of the dimension for a
                // vertical chain, and its center for a horizontal one.
                var bb = dim.get_BoundingBox(_view);
                var tagHeadPosition = dimLine.Origin;
                var offset = catConfig.MultiAnnotationTagOffset;
                // For a vertical chain the tag is raised by half the bounding box height along
                // global Z. It is then shifted sideways, to the left when placed by geometry
                // center, otherwise toward the configured side.
                if (isDimensionDirectionEqualsViewUpDirection)
                {
                    // Half the height of the bounding box places the tag at mid-height of the
                    // chain.
                    tagHeadPosition += XYZ.BasisZ * ((bb.Max.Z - bb.Min.Z) / 2);
                    if (catConfig.ByGeometryCenter)
                    {// по умолчанию марка размещается слева
                        tagHeadPosition -= offset.MmToFt() * _viewScale * _view.RightDirection;
                    }
                    else
                    {
                        tagHeadPosition += (catConfig.HorizontalPosition == HorizontalPosition.Right ? 1 : -1) *
                                           offset.MmToFt() * _viewScale * _view.RightDirection;
                    }
                }
                else
                {
                    // For a horizontal chain the tag sits over the bounding box center in plan,
                    // keeps the dimension line height, and is projected onto the view plane before
                    // the vertical offset is applied.
                    var pToView = (bb.Min + bb.Max) / 2;
                    tagHeadPosition = _viewPlane.ProjectOnto(new XYZ(pToView.X, pToView.Y, tagHeadPosition.Z));

                    if (catConfig.ByGeometryCenter)
                    {
                        // отступ выше задается положительным числом. Ниже - отрицательным
                        tagHeadPosition += offset.MmToFt() * _viewScale * XYZ.BasisZ;
                    }
                    else
                    {
                        tagHeadPosition += (catConfig.VerticalPosition == VerticalPosition.Top ? 1 : -1) * offset.MmToFt() * _viewScale * XYZ.BasisZ;
                    }
                }

                // сохраним ссылки до удаления размера
                var references = dim.References;

                // The references were read before the delete, so they stay available after the
                // temporary dimension is gone.
                _doc.Delete(dim.Id);

                // определяем тип мульти аннотации
                var multiReferenceAnnotationType = (MultiReferenceAnnotationType)catConfig.SelectedMultiAnnotationType.ElementType;

                // The annotation is laid out on the same line as the temporary dimension, in the
                // view plane, as a linear dimension.
                var collectorOptions = new MultiReferenceAnnotationOptions(multiReferenceAnnotationType)
                {
                    DimensionLineOrigin = dimLine.Origin,
                    DimensionLineDirection = dimLine.Direction,
                    DimensionPlaneNormal = _view.ViewDirection,
                    DimensionStyleType = DimensionStyleType.Linear
                };

                // обрабатываем ссылки, для арматуры отдельно
                var elementsToDimension = new List<ElementId>();
                var additionalReferencesToDimension = new List<Reference>();
                // Rebar references are turned into element ids for the annotation, and all other
                // references, such as grids and levels, are passed as additional references.
                foreach (Reference reference in references)
                {
                    if (_doc.GetElement(reference) is Rebar rebar)
                    {
                        // арматура
                        var lines = _geometryUtils.GetRebarCenterlineLines(new ElementWrapper(rebar));
                        // Only bars with a centerline line parallel to the view direction, that is
                        // bars seen end-on, are included. Other bars are dropped from the
                        // annotation.
                        if (lines != null && lines.Any() && lines.Any(l => l.IsParallelTo(_view.ViewDirection)))
                        {
                            // только однопроекционная арматура
                            elementsToDimension.Add(rebar.Id);
                        }
                    }
                    else
                    {
                        additionalReferencesToDimension.Add(reference);
                    }
                }

                // The element list is always set, even when empty, while additional references are
                // set only when there are any.
                collectorOptions.SetElementsToDimension(elementsToDimension);

                if (additionalReferencesToDimension.Any())
                {
                    collectorOptions.SetAdditionalReferencesToDimension(additionalReferencesToDimension);
                }

                // Revit validates the references first; if they cannot form a linear dimension,
                // nothing is created and InvalidElementId is returned.
                if (MultiReferenceAnnotation.AreReferencesValidForLinearDimension(_doc, _view.Id, collectorOptions))
                {
                    var multiReferenceAnnotation = MultiReferenceAnnotation.Create(_doc, _view.Id, collectorOptions);

                    // The equality display is set on the dimension inside the annotation, not on
                    // the annotation itself.
                    SetEqualityDisplayParameter(multiReferenceAnnotation.DimensionId, catConfig.UseEqualityFormula ? 2 : 0);

                    // The tag head is moved only when the annotation has a tag that resolves to an
                    // IndependentTag.
                    if (multiReferenceAnnotation.TagId != ElementId.InvalidElementId && _doc.GetElement(multiReferenceAnnotation.TagId) is IndependentTag tagElement)
                    {
                        tagElement.TagHeadPosition = tagHeadPosition;
                    }

                    // The annotation id is returned, not the id of its dimension, and the caller
                    // stores it under the dimension annotation type.
                    return multiReferenceAnnotation.Id;
                }
            }

            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// Sets the equality display parameter of a dimension. The value passed applies only to
        /// dimensions with more than one segment; all others get 0.
        /// </summary>
        private void SetEqualityDisplayParameter(ElementId dimensionId, int value)
        {
            if (_doc.GetElement(dimensionId) is Dimension dim)
            {
                // Single-segment dimensions always receive 0, whatever value the caller passed.
                if (dim.NumberOfSegments > 1)
                {
                    dim.get_Parameter(BuiltInParameter.DIM_DISPLAY_EQ).Set(value);
                }
                else
                {
                    dim.get_Parameter(BuiltInParameter.DIM_DISPLAY_EQ).Set(0);
                }
            }
        }

        /// <summary>
        /// Replaces the dimension ids with the result of MergeDimService when at least one id
        /// resolves to a Dimension. Otherwise the input ids come back unchanged, and an empty input
        /// returns at once.
        /// </summary>
        private IEnumerable<ElementId> MergeDimensions(IReadOnlyCollection<ElementId> dimensionIds)
        {
            if (!dimensionIds.Any())
                return dimensionIds;
            var dimensions = new List<Dimension>();
            foreach (var id in dimensionIds)
            {
                if (_doc.GetElement(id) is Dimension dimension)
                    dimensions.Add(dimension);
            }

            // Ids that no longer resolve to a Dimension are left out of the merge input.
            if (dimensions.Any())
                return new MergeDimService().MergeExecute(dimensions, _doc);
            return dimensionIds;
        }
        
        /// <summary>
        /// Deletes duplicate rebar tags, keeping one tag per group. The out list returns the
        /// deleted ids so the caller can drop them from storage; it stays empty when nothing is
        /// deleted.
        /// </summary>
        private void PostProcessRebarTags(List<RebarTagData> rebarTagsData, out List<ElementId> deletedTagIds)
        {
            deletedTagIds = new List<ElementId>();

            // With no rebar tags nothing is grouped and deletedTagIds stays an empty list.
            if (!rebarTagsData.Any())
                return;

            // все маркеры собираются в группы если : 
            // - лежат на одной плоскости
            // - одинаково удалены от рассматриваемого плана
            // - имеют одинаковый текст
            // - отмечают один и тот же объект
            var groups = new List<List<RebarTagData>>();
            // Each tag joins the first group whose first member matches it on every listed
            // criterion, or starts a new group. Membership is always checked against that first
            // member only.
            foreach (var rebarTagData in rebarTagsData)
            {
                var hasBeenAdded = false;
                foreach (var group in groups)
                {
                    // The distance test uses GetDistance, the distance from the tag point to its
                    // plane, with a tolerance of 0.001 ft.
                    var anotherTd = group.First();
                    if (_geometryUtils.IsMatch(rebarTagData.Plane, anotherTd.Plane) 
                        && Math.Abs(rebarTagData.GetDistance() - anotherTd.GetDistance()) < 0.001
                        && rebarTagData.TagText == anotherTd.TagText
                        && rebarTagData.TaggedElementHostId == anotherTd.TaggedElementHostId
                        && rebarTagData.ShapeId == anotherTd.ShapeId)
                    {
                        hasBeenAdded = true;
                        group.Add(rebarTagData);
                        break;
                    }
                }

                if (!hasBeenAdded)
                {
                    groups.Add(new List<RebarTagData> { rebarTagData });
                }
            }

            var deleteTagIds = new List<ElementId>();
            // Only groups with more than one tag lose members.
            foreach (var list in groups.Where(l => l.Count > 1))
            {
                // The kept tag is the one whose point is closest to the centroid of the group's
                // points. For points at x = 0, 1 and 2 on one line the centroid is x = 1, so the
                // middle tag stays and the other two are deleted.
                var centralPointOfListTagPoints = _geometryUtils.GetCenterPoint(list.Select(d => d.Point).ToList());
                var minDistanceTagData = list.First();
                foreach (var tagData in list)
                {
                    if (tagData.Point.DistanceTo(centralPointOfListTagPoints) < minDistanceTagData.Point.DistanceTo(centralPointOfListTagPoints))
                        minDistanceTagData = tagData;
                }

                // Every member except the kept one is marked for deletion; when distances tie, the
                // first tag in the list is kept.
                foreach (var tagData in list)
                {
                    if (minDistanceTagData == tagData)
                        continue;
                    deleteTagIds.Add(tagData.Id);
                }
            }

            if (deleteTagIds.Any())
            {
                // The out list is set only when something is actually deleted, and the deletion
                // runs in its own transaction.
                deletedTagIds = deleteTagIds;
                using (var t = new Transaction(_doc, "Remove match tags"))
                {
                    t.Start();
                    _doc.Delete(deleteTagIds);
                    t.Commit();
                }
            }
        }
        
        /// <summary>
        /// Decides whether a category can be annotated. It needs a selected type, and either that
        /// type comes from Revit or the configuration supplies a fallback. The fallback is the
        /// selected type of a dimension configuration or the primary type of an elevation
        /// configuration. It mirrors GetTypeForElement, so a true result means that method returns
        /// without throwing.
        /// </summary>
        private bool HasTypeForElement(CategoryConfiguration categoryConfiguration, AnnotateConfiguration annotateConfiguration)
        {
            if (categoryConfiguration.SelectedElementType is null)
                return false;

            if (categoryConfiguration.SelectedElementType.Type == ElementTypeType.Revit)
                return true;

            // Tag configurations have no fallback, so their categories pass only with a Revit type
            // of their own.
            if (annotateConfiguration is DimensionConfiguration dimensionConfiguration 
                && dimensionConfiguration.SelectedElementType != null)
                return true;

            if (annotateConfiguration is ElevationConfiguration elevationConfiguration 
                && elevationConfiguration.PrimarySelectedElementType != null)
                return true;

            return false;
        }

        /// <summary>
        /// Получить тип аннотации для указанной категории.
        /// Если для категории выбран тип из Revit -
        /// метод возращает тип категории, если какой-либо другой,
        /// то будет возвращен тип из конфигурации, а не категории.
        /// </summary>
        /// <param name="categoryConfiguration">Конфигурация категории</param>
        /// <param name="annotateConfiguration">Общая конфигурация</param>
        private ElementType GetTypeForElement(CategoryConfiguration categoryConfiguration, AnnotateConfiguration annotateConfiguration)
        {
            // A category type from Revit wins. Any other kind of category selection defers to the
            // configuration-level type.
            if (categoryConfiguration.SelectedElementType.Type == ElementTypeType.Revit)
            {
                return categoryConfiguration.SelectedElementType.ElementType;
            }

            if (annotateConfiguration is DimensionConfiguration configurationD)
                return configurationD.SelectedElementType.ElementType;
            if (annotateConfiguration is ElevationConfiguration configurationE)
                return configurationE.PrimarySelectedElementType.ElementType;

            // Reached only for configurations without a fallback type; HasTypeForElement filters
            // those out before this is called.
            throw new ArgumentException("Not configuration with PrimarySelectedElementType!");
        }

        /// <summary>
        /// Returns the secondary spot elevation type, taken from the category when it has a Revit
        /// type and otherwise from the elevation configuration. Calling it with anything other than
        /// an elevation configuration and category configuration throws.
        /// </summary>
        private ElementType GetSecondarySpotElevationTypeForElement(CategoryConfiguration categoryConfiguration, AnnotateConfiguration annotateConfiguration)
        {
            if (annotateConfiguration is not ElevationConfiguration elevationConfiguration ||
                categoryConfiguration is not ElevationCategoryConfiguration elevationCatConfig)
            {
                throw new ArgumentException("annotateConfiguration type is not ElevationConfiguration");
            }

            // Unlike the primary lookup, nothing checks for a null secondary selection before it
            // is read.
            if (elevationCatConfig.SecondarySelectedElementType.Type == ElementTypeType.Revit)
            {
                return elevationCatConfig.SecondarySelectedElementType.ElementType;
            }

            return elevationConfiguration.SecondarySelectedElementType.ElementType;
        }

        /// <summary>
        /// The resolved mode is one of the concrete offset modes; every placement helper receives
        /// it through GetPointsByAnnotateOffsetFrom.
        /// </summary>
        private AnnotateOffsetFrom GetOffsetFrom(CategoryConfiguration categoryConfiguration, AnnotateConfiguration annotateConfiguration)
        {
            // ByMainConfiguration means the category inherits the offset mode of its configuration.
            return categoryConfiguration.OffsetFrom == AnnotateOffsetFrom.ByMainConfiguration
                ? annotateConfiguration.OffsetFrom
                : categoryConfiguration.OffsetFrom;
        }

        /// <summary>
        /// Returns a plane with RightDirection as its normal through the leftmost or rightmost
        /// point, so projecting onto it moves a point sideways onto that edge. The list is sorted
        /// in place, which also reorders the shared outline or crop box lists when they are passed.
        /// </summary>
        private Plane GetVerticalPlane(List<XYZ> points, HorizontalPosition horizontalPosition)
        {
            // A point 1000 units past the first point on the chosen side; the point nearest to it
            // is close to the extreme point on that side.
            var sortPoint = horizontalPosition == HorizontalPosition.Left
                    ? (points.First() - _view.RightDirection * 1000.0)
                    : (points.First() + _view.RightDirection * 1000.0);

            // Sorting by distance to the far point brings that extreme point to the front. An
            // empty list throws on First.
            points.Sort((p1, p2) =>
                                    p1.DistanceTo(sortPoint).CompareTo(p2.DistanceTo(sortPoint)));
            return Plane.CreateByNormalAndOrigin(_view.RightDirection, points.First());
        }

        /// <summary>
        /// Same as GetVerticalPlane along UpDirection: the plane passes through the lowest or
        /// highest point and projection moves points up or down onto it.
        /// </summary>
        private Plane GetHorizontalPlane(List<XYZ> points, VerticalPosition verticalPosition)
        {
            var sortPoint = verticalPosition == VerticalPosition.Bottom
                                    ? (points.First() - _view.UpDirection * 1000.0)
                                    : (points.First() + _view.UpDirection * 1000.0);
            points.Sort((p1, p2) =>
                                    p1.DistanceTo(sortPoint).CompareTo(p2.DistanceTo(sortPoint)));
            return Plane.CreateByNormalAndOrigin(_view.UpDirection, points.First());
        }

        /// <summary>
        /// Chooses which point set positions an annotation. FromOutline uses the points of all
        /// processed elements, FromCropBox the crop box corners, and any other mode the element's
        /// own points, which may be null when the caller passes none.
        /// </summary>
        private List<XYZ> GetPointsByAnnotateOffsetFrom(AnnotateOffsetFrom annotateOffsetFrom, List<XYZ> elementPoints)
        {
            // The shared list is returned itself, not a copy, so callers that sort it change its
            // order for later calls.
            if (annotateOffsetFrom == AnnotateOffsetFrom.FromOutline)
                return _pointsOfAllElements;
            if (annotateOffsetFrom == AnnotateOffsetFrom.FromCropBox)
                return _pointsOfCropBox;

            return elementPoints;
        }

        /// <summary>
        /// Maps a side choice to the matching edge plane. Left and Right give vertical planes; Top
        /// and Bottom give horizontal ones.
        /// </summary>
        private Plane GetPlaneForTags(AttachedTagBaseFrom from, AnnotateOffsetFrom offsetFrom, List<XYZ> points)
        {
            switch (from)
            {
                case AttachedTagBaseFrom.ByLeft:
                    return GetVerticalPlane(GetPointsByAnnotateOffsetFrom(offsetFrom, points), HorizontalPosition.Left);
                case AttachedTagBaseFrom.ByRight:
                    return GetVerticalPlane(GetPointsByAnnotateOffsetFrom(offsetFrom, points), HorizontalPosition.Right);
                case AttachedTagBaseFrom.ByTop:
                    return GetHorizontalPlane(GetPointsByAnnotateOffsetFrom(offsetFrom, points), VerticalPosition.Top);
                case AttachedTagBaseFrom.ByBottom:
                    return GetHorizontalPlane(GetPointsByAnnotateOffsetFrom(offsetFrom, points), VerticalPosition.Bottom);
                default:
                    // Any value outside the four sides throws, and the tag for that element is
                    // reported as an error by CreateTags.
                    throw new ArgumentOutOfRangeException(nameof(from), from, null);
            }
        }

        /// <summary>
        /// Returns the end points of a line or edge, or the edge points of a planar face. These are
        /// the geometry kinds CreateElevations passes in.
        /// </summary>
        private List<XYZ> GetPoints(GeometryObject geometryObject)
        {
            if (geometryObject is Line line)
            {
                return new List<XYZ> { line.GetEndPoint(0), line.GetEndPoint(1) };
            }
            if (geometryObject is Edge edge)
            {
                var curve = edge.AsCurve();
                return new List<XYZ> { curve.GetEndPoint(0), curve.GetEndPoint(1) };
            }

            if (geometryObject is PlanarFace planarFace)
            {
                return _geometryUtils.GetEdgesPoints(planarFace).ToList();
            }

            throw new ArgumentException("not supported type");
        }

        /// <summary>
        /// Returns the Revit reference of the same three geometry kinds that GetPoints accepts, so
        /// the elevation is hosted on the exact object its points came from.
        /// </summary>
        private Reference GetReference(GeometryObject geometryObject)
        {
            if (geometryObject is Line line)
            {
                return line.Reference;
            }
            if (geometryObject is Edge edge)
            {
                return edge.Reference;
            }

            if (geometryObject is PlanarFace planarFace)
            {
                return planarFace.Reference;
            }

            throw new ArgumentException("not supported type");
        }
        
        /// <summary>
        /// Holds what PostProcessRebarTags needs about one rebar tag: its id, the leader end point
        /// on the bar, the plane used to place the head, the resolved tag text, and the host and
        /// shape ids of the bar.
        /// </summary>
        private class RebarTagData
        {
            /// <summary>
            /// NaN marks a distance not yet computed, so the value is calculated at most once per
            /// instance.
            /// </summary>
            private double _distance = double.NaN;

            public ElementId Id { get; set; }
            public Plane Plane { get; set; }
            public XYZ Point { get; set; }
            public string TagText { get; set; }
            public ElementId TaggedElementHostId { get; set; }
            public ElementId ShapeId { get; set; }

            /// <summary>
            /// Returns how far Point lies from Plane: the point is projected onto the plane and the
            /// distance between the two is measured. The result is cached on first call.
            /// </summary>
            public double GetDistance()
            {
                if (!double.IsNaN(_distance))
                    return _distance;
                
                _distance = Plane.ProjectOnto(Point).DistanceTo(Point);
                return _distance;
            }
        }
    }
}
