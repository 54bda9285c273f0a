/*
 * Builds finishing walls along each room's boundary, one Revit transaction per room, from the
 * first condition of a build step's configuration. For each wall base, the valid parts of its
 * layers are walked in order. A change of layer regenerates the document and re-reads the room
 * boundaries. Each base element on a boundary segment is checked by
 * ShouldCreateFinishingForBaseElement, and the new wall may be clipped to that base wall's height
 * and extent. New walls are tagged in extensible storage, given parameter values and joined
 * through ConnectingFinishingWallsService and RevitUtils.TrimEndWalls. Per-room results wait in
 * RoomWallBuildState until commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.IFC;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using renreRa.Enums;
using renreRa.Helpers;
using renreRa.Models;
using RenbeRia;
using RenbeRia.Utils;
using static RenbeRia.Utils.NumericExtensions;

namespace renreRa.Services
{
    /// <summary>
    /// The document is read once in the constructor, so every Create call writes into whichever
    /// document was active when the service was built.
    /// </summary>
    public class WallsCreateService
    {
        /// <summary>
        /// Receives success, warning and error messages, most of them keyed by room id.
        /// </summary>
        private readonly ResultService _resultService;
        /// <summary>
        /// Advanced once per room passed to Create.
        /// </summary>
        private readonly BuildProgressService _buildProgressService;
        private readonly Document _doc;
        private readonly ConnectingFinishingWallsService _connectingFinishingWallsService;

        public WallsCreateService(ResultService resultService, BuildProgressService buildProgressService)
        {
            _resultService = resultService;
            _buildProgressService = buildProgressService;
            // ModPlus.UiApplication must already have an active UI document here; its Document is
            // kept for the lifetime of the service.
            _doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            // Shares the same document, so the joins it makes apply to walls created inside this
            // service's transactions.
            _connectingFinishingWallsService = new ConnectingFinishingWallsService(_doc);
        }

        /// <summary>
        /// Returns wrappers only for rooms whose transaction committed. A room that throws or does
        /// not commit adds nothing, and a thrown exception is logged as an error for that room.
        /// </summary>
        public List<WallWrapper> Create(
            FinishingBuildStepItem finishingBuildStep,
            IList<RoomWrapper> rooms,
            DataCache dataCache)
        {
            // Out values for GetLinePlaneIntersection in the horizontal clipping below; each is
            // only compared with the line length right after the call that sets it.
            double p1 = default;
            double p2 = default;
            ConfigurationItem configuration = finishingBuildStep.Configuration;
            // Only the first condition drives the whole build; its wall bases, selection mode and
            // parameter rules are reused for every room.
            ConditionItem conditionItem = configuration.Conditions.FirstOrDefault();
            var result = new List<WallWrapper>();
            foreach (var room in rooms)
            {
                // Progress advances once per room before any work, so rooms that fail still count.
                _buildProgressService.Step();
                // Clears results left on the room by an earlier run; it is cleared again if this
                // room's transaction throws or does not commit.
                room.ResetTransientState();
                // Buffers this room's walls, join segments and sketch groups until commit, so a
                // room that does not commit contributes none of them.
                var roomBuildState = new RoomWallBuildState();

                try
                {
                    // One transaction per room: an error in one room undoes only that room's
                    // walls, while earlier rooms stay committed.
                    using (var ts = new Transaction(_doc, "Create walls in room"))
                    {
                        // Failures raised on commit go to FailureProcessor.Instance first;
                        // SetClearAfterRollback drops the failure messages if the transaction is
                        // rolled back.
                        var failureHandlingOptions = ts.GetFailureHandlingOptions();
                        failureHandlingOptions.SetFailuresPreprocessor(FailureProcessor.Instance);
                        failureHandlingOptions.SetClearAfterRollback(true);
                        failureHandlingOptions.SetForcedModalHandling(true);
                        ts.SetFailureHandlingOptions(failureHandlingOptions);

                        ts.Start();

                        // Starts at 0 and is shared by all wall bases of the room. The first valid
                        // part triggers a boundary refresh unless its layer number is 0, and later
                        // refreshes happen only when the number differs from the part before, even
                        // across bases.
                        int previousLayerNumber = 0;
                        // Every finishing wall of the room is placed on the room's own level, and
                        // the heights and offsets below are measured against it.
                        var levelId = room.Room.LevelId;

                        foreach (var wallBase in conditionItem.WallTypeBaseItems)
                        {
                            // In SelectBases mode, a base without a valid base wall type is
                            // skipped together with all its layers.
                            if (conditionItem.BaseSelectionMode == BaseSelectionMode.SelectBases
                                && !wallBase.IsValidBaseWallType)
                            {
                                continue;
                            }

                            // Ids of finishing walls created for this base across all its layers.
                            // Later layers may build only on these walls, and the first layer uses
                            // the list to avoid building on them.
                            var createdWallIdsForBase = new List<ElementId>();
                            // Cached base type names, linked ones included, kept only where the
                            // display name matches one chosen for this base; first-layer base
                            // elements are matched against them by name.
                            var baseWallTypeNames = dataCache
                                .GetWallTypeAndColumnsNamesWithLinks(_doc)
                                .Where(w => wallBase.SelectedBaseTypeNameItems
                                    .Any(x => x.DisplayName == w.DisplayName))
                                .ToList();

                            // Flattens layers into (layer, part) pairs, in layer order and then
                            // part order, so all parts of one layer run before the next layer's
                            // boundary refresh.
                            foreach (var (layer, finishingPart) in wallBase.Layers
                                .SelectMany(l => l.Parts, (l, p) => (l, p)))
                            {
                                // Parts without a valid finishing type produce no walls and are
                                // not counted as the layer's first or last part below.
                                if (!finishingPart.IsValidFinishingWallType)
                                {
                                    continue;
                                }

                                // Update boundaries
                                if (previousLayerNumber != layer.Number)
                                {
                                    previousLayerNumber = layer.Number;
                                    // Regeneration comes first so that the re-read segments can
                                    // take into account the walls created for the previous layer.
                                    _doc.Regenerate();
                                    room.UpdateBoundarySegments();
                                }

                                // Resolved per part; its width sets both the short-segment
                                // threshold and the sideways offset of the new wall's curve.
                                var finishingWallType = dataCache.GetWallType(_doc, finishingPart.FinishingTypeNameItem);
                                var firstValidPart = layer.Parts.First(p => p.IsValidFinishingWallType);

                                // Despite its name, this is true only for the layer's first valid
                                // part. For that part, each segment starts with
                                // needToDivideBaseWall set, so its first created wall becomes the
                                // bottom wall and follows the dividing offset and height rules
                                // below.
                                var isLastFinishingPart = ReferenceEquals(firstValidPart, finishingPart);

                                // Each boundary loop is joined segment by segment to its
                                // predecessor, then closed by joining its last and first kept
                                // segments.
                                foreach (var boundarySegments in room.BoundarySegments)
                                {
                                    foreach (var boundarySegment in boundarySegments)
                                    {
                                        // Segments shorter than half the finishing type's width
                                        // get no wall and are marked Skip, which the neighbour
                                        // lookup and the closing join rely on. For a type 0.5
                                        // wide, a segment 0.2 long is skipped.
                                        if (boundarySegment.Curve.Length < (finishingWallType.Width / 2d))
                                        {
                                            boundarySegment.Skip = true;
                                            continue;
                                        }

                                        // When creating a finishing layer, I divide the existing wall base
                                        // (or not the wall), if the finishing does not consist of one layer.
                                        var needToDivideBaseWall = isLastFinishingPart;

                                        // Получу полную высоту сегмента, например, высота помещения и т.д.
                                        // Если я знаю, что мне нужно 1 или более верхнего финиша, то я должен у
                                        // отрезка знать полную высоту.
                                        var segmentHeight =
                                            configuration.IsBottomOffsetRoomLevel
                                                ? boundarySegment.HeightRoom
                                                : boundarySegment.HeightRoom - room.Room.BaseOffset;

                                        // верхний финиш
                                        if (segmentHeight == 0d && finishingPart.IsToRoomTop)
                                        {
                                            // A part that runs to the room top has nothing to
                                            // cover at exactly zero height. A warning is logged
                                            // for the room, and the segment is also left out of
                                            // joining.
                                            _resultService.Add(
                                                Language.GetItem("msg14"),
                                                room.Id.ToString(),
                                                ResultItemType.Warning);
                                            continue;
                                        }

                                        // Высота полного финиша, не учитывая сдвиг от "пола помещения"
                                        var needHeight =
                                            finishingPart.IsToRoomTop
                                                ? segmentHeight - finishingPart.BottomOffset.MmToFt()
                                                + wallBase.TopOffset.MmToFt()
                                                : finishingPart.ActualHeight.MmToFt();

                                        // Each base element on the segment can carry one wall.
                                        // needToDivideBaseWall is cleared after the first created
                                        // wall or the first line-like element, so a segment gets
                                        // at most one bottom wall per part.
                                        foreach (var baseElement in boundarySegment.BaseElements)
                                        {
                                            // Model lines, curtain walls, model curves and curtain
                                            // systems get no finishing; meeting one also turns off
                                            // dividing for the rest of this segment.
                                            if (baseElement.BaseElement is ModelLine
                                                || (baseElement.BaseElement is Wall wall && wall.CurtainGrid != null)
                                                || baseElement.BaseElement is Autodesk.Revit.DB.ModelCurve
                                                || baseElement.BaseElement is CurtainSystem)
                                            {
                                                // skip wall segments from Model Lines
                                                needToDivideBaseWall = false;
                                                continue;
                                            }

                                            // The selection mode and the layer decide whether this
                                            // base element may carry a finishing wall.
                                            if (!ShouldCreateFinishingForBaseElement(
                                                    conditionItem,
                                                    wallBase,
                                                    layer.Number == 1,
                                                    baseElement,
                                                    baseWallTypeNames,
                                                    createdWallIdsForBase))
                                            {
                                                continue;
                                            }

                                            // Обработка наклонных стен /создание смещенной исходной геометрии/
                                            double topOffsetCreatingWall = 0;
                                            // These stay zero unless the base wall branch below
                                            // sets them; zero makes the part fall back to its own
                                            // bottom offset and needHeight.
                                            double heightCreatingWall = 0;
                                            // Maps the base wall's location curve into the
                                            // coordinates of the boundary segment before clipping.
                                            var wallTransform = baseElement.Transform;
                                            // Stays null unless a base wall is clipped
                                            // horizontally; in that case the clipped, shifted base
                                            // wall line replaces the segment curve.
                                            Curve wallOffsetCurve = null;

                                            if (baseElement.BaseElement is Wall baseWall)
                                            {
                                                var wallOriginalCurve = (baseWall.Location as LocationCurve).Curve;

                                                // The base wall's vertical extent from its wrapper;
                                                // when either end is NaN, no vertical or horizontal
                                                // clipping happens.
                                                var wallMinZ = baseElement.WallWrapper.GetMinZ();
                                                var wallMaxZ = baseElement.WallWrapper.GetMaxZ();

                                                // Наклонная: mayby exception
                                                if (!wallMinZ.Equals(double.NaN) && !wallMaxZ.Equals(double.NaN))
                                                {
                                                    // double.Equals treats NaN as equal to NaN, unlike
                                                    // ==, so the check above does detect NaN. The
                                                    // segment start is raised by the room's base offset
                                                    // when offsets are not measured from the room level.
                                                    var segmentStartZ
                                                        = configuration.IsBottomOffsetRoomLevel
                                                            ? boundarySegment.Curve.GetEndPoint(0).Z
                                                            : boundarySegment.Curve.GetEndPoint(0).Z
                                                            + room.Room.BaseOffset;

                                                    // The wall is limited to the overlap of the wanted
                                                    // span and the base wall's height. needHeight is the
                                                    // full span: for a part running to the room top with
                                                    // segmentHeight 10, converted bottom offset 1 and
                                                    // base top offset 0.5, it is 9.5; otherwise it is
                                                    // the part's own height.
                                                    var topLimit = Math.Min(
                                                        segmentStartZ + needHeight
                                                                      + finishingPart.BottomOffset.MmToFt(),
                                                        wallMaxZ);

                                                    // A dividing part keeps its requested bottom even
                                                    // below the base wall; other parts start no lower
                                                    // than the base wall's bottom.
                                                    var botLimit = needToDivideBaseWall
                                                        ? segmentStartZ + finishingPart.BottomOffset.MmToFt()
                                                        : Math.Max(
                                                            segmentStartZ + finishingPart.BottomOffset.MmToFt(),
                                                            wallMinZ);

                                                    // When the wanted span and the base wall do not
                                                    // overlap, no wall is made for this base element.
                                                    if (botLimit >= topLimit ||
                                                        segmentStartZ + finishingPart.BottomOffset.MmToFt() >=
                                                        wallMaxZ)
                                                    {
                                                        // skip!
                                                        continue;
                                                    }

                                                    // Example, offsets from the room level: segment at Z
                                                    // 0, bottom offset 0, needHeight 10, base wall from
                                                    // 2 to 8, not dividing. The top is 8 and the bottom
                                                    // 2, so the wall gets offset 2 and height 6; when
                                                    // dividing, the bottom stays 0 and the height is 8.
                                                    // The offset is measured from the curve's own Z.
                                                    topOffsetCreatingWall =
                                                        botLimit - boundarySegment.Curve.GetEndPoint(0).Z;
                                                    heightCreatingWall = topLimit - botLimit;

                                                    // Horizontal clipping runs only for non-dividing
                                                    // parts, on a base wall whose bottom is above the
                                                    // segment start, when the segment is a straight
                                                    // line.
                                                    if (!needToDivideBaseWall)
                                                    {
                                                        // Если при расчете геометрии отрезка точки не выступают вверх, то
                                                        // оставляю как есть
                                                        if (wallMinZ > segmentStartZ
                                                            && boundarySegment.Curve is Line segmentOffsetLine)
                                                        {
                                                            // Planes at the two segment ends, with normals along
                                                            // the segment at its start and against it at its
                                                            // end, bound the span the finishing may cover.
                                                            var segmentPlaneMin = Plane.CreateByNormalAndOrigin(
                                                                segmentOffsetLine.Direction,
                                                                segmentOffsetLine.GetEndPoint(0));

                                                            var segmentPlaneMax = Plane.CreateByNormalAndOrigin(
                                                                segmentOffsetLine.Direction.Negate(),
                                                                segmentOffsetLine.GetEndPoint(1));

                                                            // The base wall's location line in segment
                                                            // coordinates, reversed when its direction differs
                                                            // from the segment's, so both lines run the same way
                                                            // before the plane tests.
                                                            var baseWallOriginalLine = Line.CreateBound(
                                                                wallTransform.OfPoint(wallOriginalCurve.GetEndPoint(0)),
                                                                wallTransform.OfPoint(wallOriginalCurve.GetEndPoint(1)));

                                                            if (!segmentOffsetLine.Direction.IsAlmostEqualTo(
                                                                    baseWallOriginalLine.Direction))
                                                            {
                                                                baseWallOriginalLine = Line.CreateBound(
                                                                    baseWallOriginalLine.GetEndPoint(1),
                                                                    baseWallOriginalLine.GetEndPoint(0));
                                                            }

                                                            var p11 = baseWallOriginalLine.GetEndPoint(0);
                                                            var p22 = baseWallOriginalLine.GetEndPoint(1);
                                                            Line resultLine;
                                                            // If GeometryHelper.IsInside reports both ends on
                                                            // the inner side of both planes, the base wall line
                                                            // lies within the segment span and is used
                                                            // unchanged.
                                                            if (GeometryHelper.IsInside(p11, segmentPlaneMin)
                                                                && GeometryHelper.IsInside(p11, segmentPlaneMax)
                                                                && GeometryHelper.IsInside(p22, segmentPlaneMin)
                                                                && GeometryHelper.IsInside(p22, segmentPlaneMax))
                                                            {
                                                                resultLine = baseWallOriginalLine;
                                                            }
                                                            else
                                                            {
                                                                // An end beyond the start plane is replaced by the
                                                                // line's intersection with that plane, keeping the
                                                                // end that is inside. The new line is then turned to
                                                                // run along the segment, and its ends are re-read
                                                                // for the end-plane test.
                                                                if (!GeometryHelper.IsInside(
                                                                        p11,
                                                                        segmentPlaneMin)
                                                                    || !GeometryHelper.IsInside(
                                                                        p22,
                                                                        segmentPlaneMin))
                                                                {
                                                                    var resultMinPoint =
                                                                        GeometryUtils.GetLinePlaneIntersection(
                                                                            baseWallOriginalLine,
                                                                            segmentPlaneMin,
                                                                            out p1);

                                                                    if (baseWallOriginalLine.Length > p1)
                                                                    {
                                                                        baseWallOriginalLine = GeometryHelper.IsInside(
                                                                            p11,
                                                                            segmentPlaneMin)
                                                                                                   ? Line.CreateBound(
                                                                                                       p11,
                                                                                                       resultMinPoint)
                                                                                                   : Line.CreateBound(
                                                                                                       p22,
                                                                                                       resultMinPoint);

                                                                        if (!segmentOffsetLine.Direction.IsAlmostEqualTo(
                                                                                baseWallOriginalLine.Direction))
                                                                        {
                                                                            baseWallOriginalLine = Line.CreateBound(
                                                                                baseWallOriginalLine.GetEndPoint(1),
                                                                                baseWallOriginalLine.GetEndPoint(0));
                                                                        }

                                                                        p11 = baseWallOriginalLine.GetEndPoint(0);
                                                                        p22 = baseWallOriginalLine.GetEndPoint(1);
                                                                    }
                                                                }

                                                                // Same trimming against the end plane, but the line
                                                                // is not reoriented afterward.
                                                                if (!GeometryHelper.IsInside(p11, segmentPlaneMax)
                                                                    || !GeometryHelper.IsInside(p22, segmentPlaneMax))
                                                                {
                                                                    var wallResultMaxPoint =
                                                                        GeometryUtils.GetLinePlaneIntersection(
                                                                            baseWallOriginalLine,
                                                                            segmentPlaneMax,
                                                                            out p2);

                                                                    if (baseWallOriginalLine.Length > p2)
                                                                    {
                                                                        baseWallOriginalLine = GeometryHelper.IsInside(
                                                                            p11,
                                                                            segmentPlaneMax)
                                                                                                   ? Line.CreateBound(
                                                                                                       p11,
                                                                                                       wallResultMaxPoint)
                                                                                                   : Line.CreateBound(
                                                                                                       p22,
                                                                                                       wallResultMaxPoint);
                                                                    }
                                                                }

                                                                resultLine = baseWallOriginalLine;
                                                            }

                                                            // The clipped line is shifted sideways by half the
                                                            // base wall's width, the negative distance with
                                                            // BasisZ fixing the side, before the finishing
                                                            // offset is applied to it.
                                                            wallOffsetCurve = resultLine.CreateOffset(
                                                                -baseWall.Width / 2d,
                                                                XYZ.BasisZ);
                                                        }
                                                    }
                                                }
                                            }

                                            // Without clipping, the finishing follows the room
                                            // boundary segment itself.
                                            if (wallOffsetCurve == null)
                                            {
                                                wallOffsetCurve = boundarySegment.Curve;
                                            }

                                            // При определении смещения по нулевой высоте нужно привести смещение в
                                            // положительное
                                            var offsetBuild = wallOffsetCurve
                                                .CreateOffset(
                                                -finishingWallType.Width / 2d,
                                                XYZ.BasisZ);

                                            // offsetBuild above moves the reference curve by half
                                            // the finishing type's width, to the same side as the
                                            // base wall shift, so the new wall is placed half its
                                            // own width off that curve.
                                            var bottomOffset = finishingPart.BottomOffset.MmToFt();

                                            // A bottom found from the base wall overrides the
                                            // part's bottom offset; a computed value of exactly 0
                                            // falls back to bottomOffset.
                                            var valueForFirstFinishFromBase = topOffsetCreatingWall != 0
                                                                                  ? topOffsetCreatingWall
                                                                                  : bottomOffset;

                                            // Non-dividing parts use that value. So do dividing
                                            // parts with a negative bottom offset when offsets are
                                            // not measured from the room level. Other dividing
                                            // parts start at the room's base offset.
                                            var offsetWall = !needToDivideBaseWall ||
                                                             (!configuration.IsBottomOffsetRoomLevel
                                                              && bottomOffset < 0)
                                                                 ? valueForFirstFinishFromBase
                                                                 : room.Room.BaseOffset;

                                            // Скорректирую высоту создаваемой стены
                                            var heightWall = heightCreatingWall == 0
                                                                 ? needHeight
                                                                 : heightCreatingWall;

                                            // Lowering the base to offsetWall while adding the
                                            // difference to the height keeps the top in place.
                                            // Example with no base wall limit: bottom offset 1,
                                            // needHeight 8, room base offset 0.5. Then offsetWall
                                            // is 0.5 and the height is 8 + 1 − 0.5 = 8.5, so the
                                            // top is at 9, as with offset 1 and height 8.
                                            if (needToDivideBaseWall)
                                            {
                                                heightWall += valueForFirstFinishFromBase - offsetWall;
                                            }

                                            // если высота <= 0
                                            if (heightWall <= 0)
                                            {
                                                // Non-positive heights are dropped before
                                                // Wall.Create, leaving this base element without a
                                                // wall.
                                                continue;
                                            }

                                            // Created on the room's level with flip and structural
                                            // both false, using the height and base offset
                                            // computed above.
                                            var finishingWall = Wall.Create(
                                                _doc,
                                                offsetBuild,
                                                finishingWallType.Id,
                                                levelId,
                                                heightWall,
                                                offsetWall,
                                                false,
                                                false);
                                            // The location line is switched to the interior finish
                                            // face after creation; the curve had already been
                                            // offset by half the type's width.
                                            finishingWall.get_Parameter(BuiltInParameter.WALL_KEY_REF_PARAM).Set(
                                                (int)WallLocationLine.FinishFaceInterior);

                                            // One success message per created wall, naming the
                                            // finishing type, logged for the room.
                                            _resultService.Add(
                                                string.Format(
                                                    Language.GetItem("msg13"),
                                                    finishingPart.FinishingTypeNameItem.DisplayName),
                                                room.Id.ToString());
                                            // Recording the id lets later layers of this base
                                            // accept this wall as their base element.
                                            createdWallIdsForBase.Add(finishingWall.Id);

                                            // For a wall reporting this built-in category, the
                                            // document is regenerated before the join changes
                                            // below.
                                            if (finishingWall.Is((BuiltInCategory)(-2003500)))
                                            {
                                                _doc.Regenerate();
                                            }

                                            // Отключение соединения для стен
                                            WallUtils.DisallowWallJoinAtEnd(finishingWall, 0);
                                            // With automatic joins off at both ends, the corners
                                            // between finishing walls are left to the ConnectWalls
                                            // and TrimEndWalls calls below.
                                            WallUtils.DisallowWallJoinAtEnd(finishingWall, 1);

                                            // Identity transform because the wall lives in the
                                            // host document; the layer's border flag and the
                                            // room's base offset travel with the wrapper.
                                            var actualFinishingWallWrapper = new WallWrapper(
                                                finishingWall,
                                                Transform.Identity)
                                            {
                                                IsBorderRoom = layer.IsBorderRoom,
                                                BaseOffsetRoom = room.Room.BaseOffset
                                            };
                                            // Only the first wall created on this segment for a
                                            // dividing part becomes the bottom wall. The flag is
                                            // then cleared, so further base elements on the
                                            // segment are treated as non-dividing.
                                            if (needToDivideBaseWall)
                                            {
                                                // размещаю нижний финиш в списке созданных стен
                                                needToDivideBaseWall = false;

                                                actualFinishingWallWrapper.UserBottomOffset =
                                                    finishingPart.BottomOffset.MmToFt();
                                                actualFinishingWallWrapper.IsBottomWall = true;
                                            }

                                            // Buffered in the room state and published to the
                                            // result only after commit.
                                            roomBuildState.CreatedWalls.Add(actualFinishingWallWrapper);

                                            // The segment keeps the new wall together with its
                                            // base element, so the segment objects passed to
                                            // ConnectWalls below carry the walls built on them.
                                            boundarySegment.CreateWalls.Add(
                                                new FinishingWallWrapper(
                                                    actualFinishingWallWrapper,
                                                    baseElement.BaseElement,
                                                    boundarySegment));
                                            // Adds the new wall to its base wall's sketch group
                                            // when the base qualifies.
                                            AddWallForEditSketch(
                                                roomBuildState.WallsForEditSketch,
                                                baseElement,
                                                boundarySegment.Curve,
                                                actualFinishingWallWrapper);

                                            // Lists the wall among the room's created walls in the
                                            // room's own storage.
                                            ExtensibleStorageService.AddElementIdInExtStorage(
                                                room.Room,
                                                BuildingElementType.Wall,
                                                finishingWall.Id);

                                            // Пишу id помещения у элемента, а также id этапа
                                            // С помощью данных записей выполняется поиск созданных элементов у
                                            // помещения
                                            ExtensibleStorageService.SetElementIdInExtStorage(
                                                finishingWall,
                                                "ModPlus_renreRa_ParentRoomId",
                                                room.Id);
                                            ExtensibleStorageService.SetStringValueInExtStorage(
                                                finishingWall,
                                                "ModPlus_renreRa_StepId",
                                                finishingBuildStep.StepId);

                                            // Room parameters are copied to the wall by the
                                            // condition's copy rules, then fixed values from the
                                            // value rules are set; problems go to the result
                                            // service.
                                            CopyParameterValueHelper.CopyParameterValues(
                                                room.Room,
                                                finishingWall,
                                                conditionItem.WallTypeParameterCopyRules,
                                                _resultService);

                                            CopyParameterValueHelper.SetParameterValues(
                                                finishingWall,
                                                conditionItem.WallTypeParameterValueRules,
                                                _resultService);

                                            // Geometry is joined with the base element only when
                                            // that element is not from a link, is not empty and is
                                            // not already joined.
                                            if (configuration.AttachingFinishingToBase)
                                            {
                                                if (configuration.AttachingFinishingToBase
                                                    && !baseElement.IsFromLink
                                                    && !baseElement.IsEmpty
                                                    && !JoinGeometryUtils.AreElementsJoined(
                                                        _doc,
                                                        finishingWall,
                                                        baseElement.BaseElement))
                                                {
                                                    try
                                                    {
                                                        JoinGeometryUtils.JoinGeometry(
                                                            _doc,
                                                            finishingWall,
                                                            baseElement.BaseElement);
                                                    }
                                                    catch (Autodesk.Revit.Exceptions.ArgumentException)
                                                    {
                                                        // A refused join keeps the wall and only logs a
                                                        // warning naming both ids.
                                                        _resultService.Add(
                                                            string.Format(
                                                                Language.GetItem("msg26"),
                                                                finishingWall.Id,
                                                                baseElement.Id),
                                                            ResultItemType.Warning);
                                                    }
                                                }
                                            }
                                        }

                                        // Every segment reaching this point is queued for later
                                        // joins, even when no wall was made on it; segments
                                        // skipped above are not queued.
                                        roomBuildState.SegmentsForJoin.Add(boundarySegment);

                                        // With joins turned off, the segment is still queued above
                                        // but is not connected now.
                                        if (configuration.WallJoinsType == WallJoinsType.None)
                                        {
                                            continue;
                                        }

                                        // The first segment in the loop has no predecessor; it is
                                        // joined when the loop is closed.
                                        var index = boundarySegments.IndexOf(boundarySegment);
                                        if (index == 0)
                                        {
                                            continue;
                                        }

                                        var previousIndex = index - 1;
                                        var previousBoundarySegment = boundarySegments[previousIndex];
                                        // Only one skipped predecessor is stepped over. If the one
                                        // before it is skipped too, or the skipped one sits at
                                        // index 0, it is used as it is.
                                        if (previousBoundarySegment.Skip && previousIndex > 0)
                                        {
                                            previousBoundarySegment = boundarySegments[previousIndex - 1];
                                        }

                                        // Joins the predecessor's walls with this segment's walls
                                        // using the configured join type.
                                        _connectingFinishingWallsService.ConnectWalls(
                                            previousBoundarySegment,
                                            boundarySegment,
                                            configuration.WallJoinsType);
                                    }

                                    if (configuration.WallJoinsType == WallJoinsType.None)
                                    {
                                        continue;
                                    }

                                    // Closes the loop by joining the last and first non-skipped
                                    // segments. If every segment of the loop is skipped, Last
                                    // throws, and the catch below reports the room with its
                                    // transaction undone.
                                    _connectingFinishingWallsService.ConnectWalls(
                                        boundarySegments.Last(b => !b.Skip),
                                        boundarySegments.First(b => !b.Skip),
                                        configuration.WallJoinsType);
                                }

                                // Wall ends are trimmed once per layer, after its last valid part, so
                                // later parts do not trim walls still being placed.
                                if (ReferenceEquals(finishingPart, layer.Parts.Last(p => p.IsValidFinishingWallType)))
                                {
                                    RevitUtils.TrimEndWalls(room, false, _doc);
                                }
                            }
                        }

                        // Commit runs the failure preprocessor; any status other than Committed
                        // discards the buffered state.
                        var ts1 = ts.Commit();
                        if (ts1 == TransactionStatus.Committed)
                        {
                            // Published only now, so the result and the room's join and sketch
                            // lists hold only walls from committed transactions.
                            result.AddRange(roomBuildState.CreatedWalls);
                            room.BoundarySegmentsForJoinsWalls.AddRange(roomBuildState.SegmentsForJoin);
                            room.WallsForEditSketch.AddRange(roomBuildState.WallsForEditSketch);
                        }
                        else
                        {
                            // The room is reset so that nothing built during the failed attempt
                            // stays on it.
                            room.ResetTransientState();
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions are caught per room, so the remaining rooms are still processed;
                    // leaving the using block without Commit rolls the transaction back.
                    room.ResetTransientState();
                    // An error text containing the wall height range message is replaced by the
                    // localized msg18; other texts are shown unchanged after msg12.
                    var message = exception.Message.Contains("The given value for height must be greater than 0 and no more than 30000 feet")
                                  ? Language.GetItem("msg18")
                                  : exception.Message;
                    _resultService.Add(
                        $"{Language.GetItem("msg12")}: {message}",
                        room.Id.ToString(),
                        ResultItemType.Error);
                }
            }

            // Holds walls from committed rooms only, in room order.
            return result;
        }

        /// <summary>
        /// Decides whether a base element may carry a finishing wall. In the first layer, the
        /// element must match a selected base name or the base's filter, and must not be a
        /// finishing wall already made for this base. In later layers, only walls made for this
        /// base in earlier layers qualify, so each layer stacks on the one before. Any other
        /// selection mode accepts every element.
        /// </summary>
        private static bool ShouldCreateFinishingForBaseElement(
            ConditionItem conditionItem,
            WallTypeBaseItem wallBase,
            bool isFirstLayer,
            BaseElementWrapper baseElementWrapper,
            IList<TypeNameItem> baseWallTypeNames,
            IList<ElementId> createdWallIdsForBase)
        {
            switch (conditionItem.BaseSelectionMode)
            {
                // Обработка сценариев BaseSelectionMode
                case BaseSelectionMode.SelectBases when isFirstLayer:
                    // The base element wrapper's Name is compared with the display names of the
                    // selected base types.
                    return baseWallTypeNames.Any(w => w.DisplayName == baseElementWrapper.Name)
                           && !createdWallIdsForBase.Contains(baseElementWrapper.Id);
                case BaseSelectionMode.SelectBases:
                    return createdWallIdsForBase
                        .Contains(baseElementWrapper.Id);
                case BaseSelectionMode.Filter when isFirstLayer:
                    return wallBase
                           .BasisFilterWalls
                           .IsMatch(baseElementWrapper.BaseElement)
                           && !createdWallIdsForBase
                         .Contains(baseElementWrapper.Id);
                case BaseSelectionMode.Filter:
                    return createdWallIdsForBase
                        .Contains(baseElementWrapper.Id);
                default:
                    return true;
            }
        }

        /// <summary>
        /// Groups a base wall with the finishing walls placed on it, for later sketch editing; only
        /// bases whose wrapper curve is a straight line count. A wall whose base is already a
        /// member of a group joins that group, so later layers extend it. Otherwise a group is
        /// started only for bases with a modified sketch or from a link.
        /// </summary>
        private static void AddWallForEditSketch(
            IList<List<WallWrapper>> wallsForEditSketch,
            BaseElementWrapper baseElement,
            Curve boundarySegmentCurve,
            WallWrapper newWallWrapper)
        {
            if (baseElement.IsEmpty || !(baseElement.WallWrapper?.Curve is Line))
                return;
            var group = wallsForEditSketch.FirstOrDefault(list => list.Any(i => i.Id == baseElement.Id));
            if (group != null)
            {
                group.Add(newWallWrapper);
            }
            else if (baseElement.WallWrapper.IsModifiedSketch || baseElement.IsFromLink)
            {
                var mainWallWrapper = baseElement.WallWrapper;
                // The shared base wrapper is changed in place to remember the boundary curve it
                // was matched on.
                mainWallWrapper.BoundaryCurve = boundarySegmentCurve;
                wallsForEditSketch.Add(new List<WallWrapper> { mainWallWrapper, newWallWrapper });
            }
        }

        /// <summary>
        /// Per-room buffers kept apart from the room until its transaction commits.
        /// </summary>
        private sealed class RoomWallBuildState
        {
            public List<WallWrapper> CreatedWalls { get; } = new List<WallWrapper>();
            public List<BoundarySegmentWrapper> SegmentsForJoin { get; } = new List<BoundarySegmentWrapper>();
            public List<List<WallWrapper>> WallsForEditSketch { get; } = new List<List<WallWrapper>>();
        }
    }
}
