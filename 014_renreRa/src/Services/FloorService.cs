/*
 * Builds finishing floors for rooms in the active Revit document and joins them with walls. For
 * each room, Create gets an outline from GetCurveLoops. That outline is the room's finish
 * boundary, pushed into or trimmed back at door and window openings according to the first
 * condition's lead-into-door settings. Inside one transaction, Create can delete floors already
 * recorded for the room in extensible storage, then makes one floor per valid floor type, records
 * it and joins it with the opening host walls. Inner loops are cut as openings in a second
 * transaction that runs only after the first commits. JoinWithFinishingWalls is a separate pass
 * that joins tagged floors with runs of collinear walls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.IFC;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using renreRa.Enums;
using renreRa.Helpers;
using renreRa.Models;
using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;
using NumericExtensions = RenbeRia.Utils.NumericExtensions;

namespace renreRa.Services
{
    /// <summary>
    /// Every transaction, lookup and element creation in this class works on the single document
    /// captured by the constructor.
    /// </summary>
    public class FloorService
    {
        /// <summary>
        /// Receives success, error and failure messages, mostly keyed by the id of the room or
        /// opening they concern.
        /// </summary>
        private readonly ResultService _resultService;
        /// <summary>
        /// Advanced once per room in Create, before that room's work starts.
        /// </summary>
        private readonly BuildProgressService _buildProgressService;
        /// <summary>
        /// The document of the UI document that was active when the service was constructed.
        /// </summary>
        private readonly Document _doc;

        public FloorService(ResultService resultService, BuildProgressService buildProgressService)
        {
            _resultService = resultService;
            _buildProgressService = buildProgressService;
            _doc = ModPlus.UiApplication.ActiveUIDocument.Document;
        }

        /// <summary>
        /// Создание покрытий по полу внутри помещения
        /// </summary>
        /// <param name="finishingBuildStep">Текущий шаг построения отделки</param>
        /// <param name="floorTypeItems">Типы полов</param>
        /// <param name="rooms">Обрабатываемые помещения</param>
        /// <param name="allRooms">Все найденные помещения</param>
        /// <param name="dataCache">Кэшированные данные</param>
        /// <param name="includeCreatedWalls">Учитывать отделочные стены, созданные для помещения</param>
        /// <param name="isUpdate">Выполняется обновление</param>
        public void Create(
            FinishingBuildStepItem finishingBuildStep,
            List<FloorTypeItem> floorTypeItems,
            IList<RoomWrapper> rooms,
            IList<RoomWrapper> allRooms,
            DataCache dataCache,
            bool includeCreatedWalls,
            bool isUpdate = false)
        {
            // The floor kind keys both the ids read from the room's storage and the ids written to
            // it, so a rebuild deletes only floors of the same kind.
            var type = includeCreatedWalls ? BuildingElementType.FloorAboveWalls : BuildingElementType.FloorUnderWalls;

            // Every room in this run shares this configuration; only its first condition supplies
            // lead settings and parameter rules.
            ConfigurationItem configuration = finishingBuildStep.Configuration;
            var conditionItem = configuration.Conditions.FirstOrDefault();
            foreach (var roomWrapper in rooms)
            {
                // Called before the try block, so a room that fails still advances progress.
                _buildProgressService.Step();
                try
                {
                    // Заполняем начальные данные о дверях и стенах. Далее при создании покрытия доп проверяем наличие
                    roomWrapper.FillBoundaryWalls(dataCache);

                    // Geometry is computed before any transaction starts, so a bad boundary fails
                    // here and is caught below without changing the model. The out list collects
                    // the walls hosting processed openings, and each created floor is joined with
                    // them.
                    IList<CurveLoop> curveLoops = GetCurveLoops(
                        configuration, roomWrapper, allRooms, conditionItem, dataCache, includeCreatedWalls, isUpdate,
                        out var openingHostWalls);

                    // Проверяем типы полов
                    List<FloorTypeItem> validFloorItems = new List<FloorTypeItem>();
                    // Read before anything is deleted, so the list holds the floors recorded for
                    // this room and kind before this run.
                    List<ElementId> elementIdsInExtStorage = ExtensibleStorageService.GetElementIdsInExtStorage(roomWrapper.Room, type);
                    // Invalid types are only reported. If none are valid, the transaction still
                    // runs and may delete old floors while creating none.
                    foreach (var floorTypeItem in floorTypeItems)
                    {
                        if (floorTypeItem.IsValid)
                        {
                            validFloorItems.Add(floorTypeItem);
                        }
                        else
                        {
                            // When the item has no type name, a generic message is reported;
                            // otherwise the name is inserted into the message.
                            if (floorTypeItem.FloorTypeName?.DisplayName == null)
                                _resultService.Add(Language.GetItem("msg3"), roomWrapper.Id.ToString(), ResultItemType.Error);
                            else
                                _resultService.Add(
                                    string.Format(Language.GetItem("msg4"), floorTypeItem.FloorTypeName.DisplayName),
                                    roomWrapper.Id.ToString(), ResultItemType.Error);
                        }
                    }

                    // Только после проверки - начинаем транзакцию
                    using (Transaction transaction = new Transaction(_doc, "Create floors in room"))
                    {
                        // Messages are held back and reported only after the floors and any
                        // openings have committed.
                        List<string> successBuildResults = new List<string>();
                        // Inner loops per created floor; their openings are cut later, in a
                        // separate transaction after the floors commit.
                        Dictionary<Floor, List<CurveLoop>> floorOpenings = new Dictionary<Floor, List<CurveLoop>>();
                        // Failures go through the shared preprocessor, are handled modally, and
                        // are cleared after a rollback.
                        var failureHandling = transaction.GetFailureHandlingOptions();
                        failureHandling.SetClearAfterRollback(true);
                        failureHandling.SetForcedModalHandling(true);
                        failureHandling.SetFailuresPreprocessor(FailureProcessor.Instance);
                        transaction.SetFailureHandlingOptions(failureHandling);

                        transaction.Start();
                        // Rebuild mode: removes the floors this room recorded earlier for the same
                        // kind.
                        if (configuration.RemoveCreatedFinishingElements)
                        {
                            // Удаляем ранее созданные покрытия
                            if (elementIdsInExtStorage.Any())
                            {
                                foreach (var elementId in elementIdsInExtStorage)
                                {
                                    var element = _doc.GetElement(elementId);
                                    // Ids whose element no longer exists are skipped and stay in
                                    // storage; only deleted floors are removed from the room's
                                    // list.
                                    if (element != null)
                                    {
                                        _doc.Delete(element.Id);
                                        ExtensibleStorageService.RemoveElementId(roomWrapper.Room, type, elementId);
                                    }
                                }
                            }
                        }

                        foreach (FloorTypeItem floorTypeItem in validFloorItems)
                        {
                            FloorType floorType;
                            Floor floor;
                            // Each floor type gets its own subtransaction, so a failed commit
                            // drops only that type's floor and leaves the others in place.
                            using (SubTransaction subtransaction = new SubTransaction(_doc))
                            {
                                subtransaction.Start();
                                
                                floorType = dataCache.GetFloorType(_doc, floorTypeItem.FloorTypeName);
                                ElementId levelId = roomWrapper.Room.LevelId;

                                // Перезадача отсортированного списка контуров в зависимости от величины их периметра
                                curveLoops = curveLoops
                                    .OrderByDescending(l => l.GetExactLength())
                                    .ToList();

                                // Если будут пол с проёмом - сначала пол, затем проём
                                CurveArray curveArray = new CurveArray();
                                foreach (Curve curve in curveLoops.First())
                                {
                                    curveArray.Append(curve);
                                }

                                // The floor is created as non-structural on the room's level, from
                                // the outer loop only.
                                floor = _doc.Create.NewFloor(curveArray, floorType, _doc.GetElement(levelId) as Level, false);
                                // Recording the id lets a later rebuild delete this floor and lets
                                // JoinWithFinishingWalls find it.
                                ExtensibleStorageService.AddElementIdInExtStorage(roomWrapper.Room, type, floor.Id);

                                // JoinWithFinishingWalls uses the parent room tag to choose which
                                // floors to join; the step id ties the floor to this build step.
                                ExtensibleStorageService.SetElementIdInExtStorage(floor, "ModPlus_renreRa_ParentRoomId", roomWrapper.Id);
                                ExtensibleStorageService.SetStringValueInExtStorage(floor, "ModPlus_renreRa_StepId", finishingBuildStep.StepId);
                                
                                // MmToFt converts LevelOffset. If IsBottomOffsetRoomLevel is
                                // false, the room's BaseOffset is added. For example, a converted
                                // offset of 0.1 ft with a BaseOffset of 0.5 ft gives a top 0.6 ft
                                // above the level; otherwise it is 0.1 ft.
                                var floorTopOffset = configuration.IsBottomOffsetRoomLevel
                                    ? floorTypeItem.LevelOffset.MmToFt()
                                    : floorTypeItem.LevelOffset.MmToFt() + roomWrapper.Room.BaseOffset;
                                floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).Set(floorTopOffset);
                                
                                floor.get_Parameter(BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL).Set(0); // Если не присвоить по умолчанию - ставит значение несущего пола
                                
                                // Копирование значений параметров
                                CopyParameterValueHelper.CopyParameterValues(roomWrapper.Room, floor, conditionItem.FloorTypeParameterCopyRules, _resultService);

                                // Установка значений параметров
                                CopyParameterValueHelper.SetParameterValues(floor, conditionItem.FloorTypeParameterValueRules, _resultService);

                                // If the subtransaction does not commit, this type gets no wall
                                // joins, no openings and no success message.
                                if (subtransaction.Commit() != TransactionStatus.Committed)
                                    continue;
                            }

                            // Runs inside the open main transaction, after the floor exists.
                            JoinWithOpeningHostWalls(floor, openingHostWalls);

                            // Only outlines with more than one loop need openings.
                            if (curveLoops.Count > 1)
                                floorOpenings[floor] = curveLoops.Skip(1).ToList();

                            successBuildResults.Add(string.Format(Language.GetItem("msg5"), floorType.Name));
                        }

                        // Openings are attempted only when the floors have committed.
                        if (transaction.Commit() == TransactionStatus.Committed) // Создание покрытий
                        {
                            var success = true;
                            // If the openings transaction does not commit, the floors stay but
                            // none of this room's success messages are reported.
                            if (floorOpenings.Any()) // Если есть внутренние контуры - транзакция создания вырезов
                            {
                                using (Transaction openingsTransaction = new Transaction(_doc, "Create floor openings in room"))
                                {
                                    openingsTransaction.Start();
                                    foreach (var floorOpening in floorOpenings)
                                    {
                                        foreach (var oc in floorOpening.Value)
                                        {
                                            CurveArray ca = new CurveArray();
                                            foreach (Curve curve in oc)
                                                ca.Append(curve);
                                            // Each inner loop becomes a separate opening cut
                                            // perpendicular to the floor's face.
                                            _doc.Create.NewOpening(floorOpening.Key, ca, true);
                                        }
                                    }

                                    success = openingsTransaction.Commit() == TransactionStatus.Committed;
                                }
                            }

                            if (success)
                            {
                                foreach (var msg in successBuildResults)
                                {
                                    _resultService.Add(msg, roomWrapper.Id.ToString(), ResultItemType.Success);
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // A known Revit boundary message is swapped for a localized text; any other
                    // exception message is passed through unchanged.
                    var tError = exception.Message.Contains("The input curve loops cannot compose a valid boundary") ? Language.GetItem("msg7") : exception.Message;
                    _resultService.Add(Language.GetItem("msg6") + ": " + tError, roomWrapper.Id.ToString(), ResultItemType.Failed);
                }
            }
        }

        /// <summary>
        /// Объединение пола с отделочными стенами
        /// </summary>
        /// <param name="rooms">Помещения</param>
        /// <param name="createdWalls">Отделочные стены</param>
        public void JoinWithFinishingWalls(IEnumerable<RoomWrapper> rooms, IEnumerable<WallWrapper> createdWalls)
        {
            // получаем стены, объединённые с ранее созданными покрытиями, и созданные стены отделки
            IEnumerable<Wall> walls = rooms
                .SelectMany(GetFinishingFloors)
                .SelectMany(floor => GetJoinedElements<Wall>(floor))
                .Concat(createdWalls
                    .Select(w => _doc.GetElement(w.Id))
                    .OfType<Wall>());

            // Holds the ids of every wall already covered by a processed run, so each run of
            // collinear walls is handled once even though the source list can repeat walls.
            HashSet<ElementId> processedWallIds = new HashSet<ElementId>();
            // Pairs are gathered first and joined afterwards, so the join-state checks do not
            // happen while this method is changing joins.
            List<(Floor Floor, Wall Wall)> floorWallsToJoin = new List<(Floor Floor, Wall Wall)>();
            foreach (Wall wall in walls)
            {
                if (processedWallIds.Contains(wall.Id))
                    continue;

                // The run contains this wall and all walls reachable through geometry joins that
                // share its direction.
                var wallsAlong = GetWallsAlong(wall);
                processedWallIds.UnionWith(wallsAlong
                    .Select(w => w.Id));

                // Takes the floors joined with any wall in the run that carry a parent room tag,
                // with duplicate floors removed by id.
                var floorsToCheck = wallsAlong
                    .SelectMany(wall => GetJoinedElements<Floor>(wall))
                    .Where(floor => !string.IsNullOrEmpty(floor.GetExtParameter("ModPlus_renreRa_ParentRoomId")))
                    .GroupBy(floor => floor.Id)
                    .Select(group => group.First());

                foreach (var floor in floorsToCheck)
                {
                    // Built once per floor and used to test each wall in the run.
                    var intersectsFloorFilter = new ElementIntersectsElementFilter(floor);

                    // Pairs the floor with each wall in the run that intersects it but is not yet
                    // joined to it.
                    floorWallsToJoin.AddRange(wallsAlong
                        .Where(wall => !JoinGeometryUtils.AreElementsJoined(_doc, floor, wall) &&
                                       intersectsFloorFilter.PassesFilter(wall))
                        .Select(wall => (floor, wall))); // floor + wall 
                }
            }

            // Объединение
            if (floorWallsToJoin.Any())
            {
                // All joins run in one transaction with the same failure handling as Create.
                // JoinWithWall catches per-pair errors, so one bad pair does not abort the rest.
                using (Transaction t = new Transaction(_doc, "Join floors with finishing walls"))
                {
                    var failureHandling = t.GetFailureHandlingOptions();
                    failureHandling.SetClearAfterRollback(true);
                    failureHandling.SetForcedModalHandling(true);
                    failureHandling.SetFailuresPreprocessor(FailureProcessor.Instance);
                    t.SetFailureHandlingOptions(failureHandling);

                    t.Start();
                    foreach ((var floor, Wall wall) in floorWallsToJoin)
                    {
                        JoinWithWall(floor, wall);
                    }

                    t.Commit();
                }
            }
        }

        /// <summary>
        /// Builds the floor outline by extruding the finish boundary into a solid. For each opening
        /// found in the boundary walls, it either subtracts the opening prism (no lead) or trims
        /// the prism and adds it back. Curtain mullion solids are then subtracted, and the loops of
        /// the solid's downward face are read back. If there are no openings and no curtain solids,
        /// or no such face is found, it returns the finish boundary.
        /// </summary>
        private IList<CurveLoop> GetCurveLoops(
            ConfigurationItem configurationItem,
            RoomWrapper roomWrapper, 
            IList<RoomWrapper> allRooms,
            ConditionItem conditionItem,
            DataCache dataCache,
            bool includeCreatedWalls, 
            bool isUpdate,
            out List<Wall> openingHostWalls)
        {
            // Assigned first so the out list is always non-null, even when the method returns the
            // plain finish boundary.
            openingHostWalls = new List<Wall>();
            LeadIntoDoorType leadIntoDoorType = conditionItem.LeadIntoDoorType;
            int leadIntoDoorValue = conditionItem.LeadIntoDoorValue;
            // Outline along the finish faces, with collinear segments merged; this is the base for
            // the solid and the fallback result.
            var roomBoundaryByFinish = GeometryHelper.MergeCollinearCurves(
                ExporterIFCUtils.GetRoomBoundaryAsCurveLoopArray(roomWrapper.Room, GeometryOptions.OptionsByFinish, true));
            // The boundary along wall centres is used only to prepare opening contours and to take
            // the working plane.
            var roomBoundaryByCenter = GeometryHelper.ReCreate(
                ExporterIFCUtils.GetRoomBoundaryAsCurveLoopArray(roomWrapper.Room, GeometryOptions.OptionsByCenter, true));

            // Все кривые контура помещения по осям границ
            var allCurvesByCenter = roomBoundaryByCenter.SelectMany(l => l).ToList();

            // The plane of the first centre loop; the opening helpers project onto it.
            var plane = roomBoundaryByCenter.First().GetPlane();

            List<OpeningInfo> currentRoomOpeningInfos = new List<OpeningInfo>();
            List<Solid> cuttedSolids = new List<Solid>();

            // Тело по контуру чистовой отделки помещения
            Solid boundaryExtrusion = GeometryCreationUtilities.CreateExtrusionGeometry(
                roomBoundaryByFinish, XYZ.BasisZ, 10.0);

            // 1. Поиск проёмов в граничных стенах помещения
            foreach (var item in roomWrapper.BoundaryWalls)
            {
                // Mullion geometry is collected when door solids are cut or when the lead stops at
                // the door leaf.
                bool includeMullions = configurationItem.CutDoorSolids || leadIntoDoorType == LeadIntoDoorType.DoorLeaf;
                // Remembers where this wall's openings start in the shared list, so only the newly
                // found ones go to ProcessFindWallBoundaries.
                var start = currentRoomOpeningInfos.Count;
                if (OpeningUtils.TryFindOpeningInfos(
                        currentRoomOpeningInfos, 
                        item, 
                        includeMullions, 
                        configurationItem.ShouldProcessFrenchWindows))
                {
                    OpeningUtils.ProcessFindWallBoundaries(
                        currentRoomOpeningInfos.Skip(start).ToList(),
                        item,
                        boundaryExtrusion,
                        plane);
                }

                // Mullion solids of curtain walls are kept and subtracted from the outline after
                // all openings are handled.
                if (item.IsCurtain)
                    cuttedSolids.Add(item.GetMullionsSolid());
            }

            // 2. Подготовка контуров проёмов
            if (currentRoomOpeningInfos.Any())
                currentRoomOpeningInfos = OpeningUtils
                    .GetPreparedOpeningContours(
                        currentRoomOpeningInfos,
                        allCurvesByCenter, 
                        plane,
                        _resultService)
                    .Where(o => o.CurveLoop != null)
                    .ToList();

            // 3. Обработка расчётных проёмов
            if (currentRoomOpeningInfos.Any() || cuttedSolids.Any())
            {
                foreach (OpeningInfo openingInfo in currentRoomOpeningInfos)
                {
                    try
                    {
                        // Вектор направления из проёма в помещение
                        XYZ direction = null;

                        // Толщина отделки смежного помещения
                        double nextRoomFinishingWidth = 0.0;
                        Room openingFromRoom = null;
                        Room openingToRoom = null;

                        var curveLoop = openingInfo.CurveLoop;

                        // Тело проёма
                        var openingSolid = GeometryCreationUtilities.CreateExtrusionGeometry(
                            new List<CurveLoop> { curveLoop }, XYZ.BasisZ, 10.0);

                        // Центр расчётного проёма
                        var openingCenter = openingSolid.ComputeCentroid();

                        // No lead and the opening has wall depth inside the room: the prism is cut
                        // out of the solid. The continue skips host-wall registration for this
                        // opening.
                        if (leadIntoDoorType == LeadIntoDoorType.None && openingInfo.WallWidthInsideRoom > 0)
                        {
                            // Без завода в проём - тело проёма вычитается из контура
                            boundaryExtrusion = BooleanOperationsUtils.ExecuteBooleanOperation(boundaryExtrusion, openingSolid, BooleanOperationsType.Difference);

                            continue;
                        }

                        var openingElement = openingInfo.Wall.Document.GetElement(openingInfo.ElementId);

                        // Определение помещений по обе стороны проёма
                        bool openingHasTwoRooms;
                        // For linked openings, and for families with neither room set, the rooms
                        // are found by sampling one wall width on each side of the centre. With a
                        // 0.5 ft wall, the points are 0.5 ft along and against
                        // PerpendicularVector. There are two rooms only when both points hit
                        // different rooms.
                        if (openingInfo.IsFromLink
                            || (openingElement is FamilyInstance instanceWithoutRooms
                                && instanceWithoutRooms.FromRoom == null
                                && instanceWithoutRooms.ToRoom == null))
                        {
                            // Проёмы из связи, а также загруженные семейства, в которых не указаны помещения.
                            XYZ roomLookupPoint = openingCenter + openingInfo.PerpendicularVector * openingInfo.WallWidth;
                            XYZ pointInAnotherRoom = openingCenter - openingInfo.PerpendicularVector * openingInfo.WallWidth;
                            openingFromRoom = RevitUtils.GetRoomAtPointAnyPhase(_doc, roomLookupPoint);
                            openingToRoom = RevitUtils.GetRoomAtPointAnyPhase(_doc, pointInAnotherRoom);
                            openingHasTwoRooms = openingFromRoom != null
                                                 && openingToRoom != null
                                                 && openingFromRoom.Id != openingToRoom.Id;
                        }
                        else
                        {
                            // Otherwise the opening's own flag is used, with the rooms read from
                            // the family instance when there is one.
                            openingHasTwoRooms = openingInfo.HasTwoRooms;
                            var familyInstance = openingElement as FamilyInstance;
                            if (familyInstance != null)
                            {
                                openingFromRoom = familyInstance.FromRoom;
                                openingToRoom = familyInstance.ToRoom;
                            }
                        }

                        // For full-width lead through a two-room opening, a 10 ft probe line
                        // across the centre is clipped by GetInsideLine. The direction runs from
                        // the clipped line's end nearest the centre toward the centre.
                        if (leadIntoDoorType == LeadIntoDoorType.FullWidth
                            && openingInfo.FaceOrientation != null
                            && openingHasTwoRooms)
                        {
                            // Линия через центр проёма
                            Line l = Line.CreateBound(
                                openingCenter - openingInfo.PerpendicularVector * 5.0,
                                openingCenter + openingInfo.PerpendicularVector * 5.0);
                            l = boundaryExtrusion.GetInsideLine(l);
                            XYZ np = l.GetNearestEndTo(openingCenter);
                            direction = (openingCenter - np).Normalize();
                        }

                        // The lead into the other room is half the wall width in Center mode and
                        // the converted LeadIntoDoorValue otherwise. For example, a 0.8 ft wall in
                        // Center mode gives 0.4 ft.
                        var antoherRoomLeadValue = leadIntoDoorType == LeadIntoDoorType.Center
                            ? (openingInfo.WallWidth / 2.0)
                            : leadIntoDoorValue.MmToFt();

                        // When French windows are processed, windows skip all trimming and lead
                        // logic; they only get their solids subtracted and the prism added.
                        if (!openingInfo.IsWindow || !configurationItem.ShouldProcessFrenchWindows)
                        {
                            double intersectionParameter = 0.0;

                            // The same probe is used with 1000 ft half-lengths when no direction
                            // was set above.
                            if (direction == null)
                            {
                                // линия через центр проема
                                Line l = Line.CreateBound(
                                    openingCenter - openingInfo.PerpendicularVector * 1000.0,
                                    openingCenter + openingInfo.PerpendicularVector * 1000.0);
                                l = boundaryExtrusion.GetInsideLine(l);
                                XYZ np = l.GetNearestEndTo(openingCenter);
                                direction = (openingCenter - np).Normalize();
                            }

                            // The loop corner with the smallest projection on the direction; the
                            // cut planes below are measured from it.
                            XYZ minP = curveLoop.GetEndPoints().ToList().GetPointWithMinProjection(direction);

                            // With wall finishing enabled, the opening depth grows by the
                            // finishing layers of this room and of the adjacent room.
                            if (conditionItem.WallGroupBoxVisible)
                            {
                                // Учёт отделки стен текущего помещения
                                if (openingInfo.IsFromLink || includeCreatedWalls)
                                {
                                    foreach (var wallType in GetFinishingWallTypes(conditionItem, dataCache, openingInfo.Wall, openingInfo.WallName))
                                    {
                                        openingInfo.WallWidthInsideRoom += wallType.Width;
                                        openingInfo.WallWidth += wallType.Width;
                                    }
                                }

                                // Учёт отделки стен смежного помещения
                                if (openingHasTwoRooms)
                                {
                                    // The adjacent room is whichever side is not the current room.
                                    var nextRoomId = openingToRoom.Id != roomWrapper.Id ? openingToRoom.Id : openingFromRoom.Id;
                                    var nextRoom = allRooms.FirstOrDefault(r => r.Id == nextRoomId)?.Room;
                                    if (nextRoom != null || isUpdate || openingInfo.IsFromLink)
                                    {
                                        ConditionItem nextRoomCondition;
                                        // On update, or for a linked opening whose adjacent room
                                        // is outside the processed list, the adjacent room's
                                        // condition comes from its stored build history. Otherwise
                                        // it is assumed to share the current condition.
                                        if (isUpdate || (nextRoom == null && openingInfo.IsFromLink))
                                        {
                                            nextRoom = _doc.GetElement(nextRoomId) as Room;
                                            nextRoomCondition = GetFirstWallConditionFromBuildHistory(nextRoom);
                                        }
                                        else
                                        {
                                            nextRoomCondition = conditionItem;
                                        }

                                        if (nextRoomCondition != null
                                            && nextRoom != null
                                            && ShouldAddNextRoomFinishing(openingInfo, nextRoom, includeCreatedWalls))
                                        {
                                            // The wall whose type selects the adjacent room's
                                            // finishing layers.
                                            var baseWall = GetOpeningBaseWall(openingInfo, openingElement, roomWrapper.Room);
                                            foreach (var wallType in GetFinishingWallTypes(nextRoomCondition, dataCache, baseWall, baseWall.WallType.Name))
                                            {
                                                nextRoomFinishingWidth += wallType.Width;
                                                openingInfo.WallWidth += wallType.Width;
                                                // In Center mode, half of each layer is added to the
                                                // lead so the cut stays mid-depth. For example, a
                                                // 0.8 ft wall with a 0.1 ft layer gives a depth of
                                                // 0.9 ft and a lead of 0.4 + 0.05 = 0.45 ft.
                                                if (leadIntoDoorType == LeadIntoDoorType.Center)
                                                    antoherRoomLeadValue += wallType.Width / 2.0;
                                            }
                                        }
                                    }
                                }
                            }

                            // With depth inside the room, the contour is cut at
                            // WallWidthInsideRoom from minP. The side is reversed when finishing
                            // is counted or the opening is linked. The rebuilt polygon's prism is
                            // subtracted from the solid, and minP is recomputed from the new
                            // contour.
                            if (openingInfo.WallWidthInsideRoom > 0)
                            {
                                var facing = (conditionItem.WallGroupBoxVisible || openingInfo.IsFromLink)
                                    ? direction.Negate()
                                    : direction;
                                var cutPlane = Plane.CreateByNormalAndOrigin(direction, minP + facing * openingInfo.WallWidthInsideRoom);

                                var lines = curveLoop.OfType<Line>().ToList();
                                // Cuts only when a contour line parallel to the plane is found.
                                // The contour is rebuilt only when at least two intersection
                                // points come back.
                                if (GeometryHelper.TryGetClosestParallelLine(cutPlane, lines, out var closestLine))
                                {
                                    var pts = new List<XYZ>();
                                    foreach (var line in closestLine.GetConnectedLines(lines))
                                    {
                                        var p = line.GetLinePlaneIntersection(cutPlane, out intersectionParameter);
                                        pts.Add(p);
                                    }

                                    if (pts.Count > 1)
                                    {
                                        pts.AddRange(curveLoop.GetEndPoints());
                                        curveLoop = GeometryHelper.CreatePolygonFromPoints(pts, curveLoop.GetPlane().Normal);

                                        openingSolid = GeometryCreationUtilities.CreateExtrusionGeometry(
                                            new List<CurveLoop> { curveLoop }, XYZ.BasisZ, 10.0);
                                        boundaryExtrusion = BooleanOperationsUtils.ExecuteBooleanOperation(boundaryExtrusion, openingSolid, BooleanOperationsType.Difference);

                                        // пересчитаем minP
                                        minP = curveLoop.GetEndPoints().ToList().GetPointWithMinProjection(direction);
                                        // In Center mode with finishing counted or a linked
                                        // opening, half of the inside depth is also added to the
                                        // lead.
                                        if (leadIntoDoorType == LeadIntoDoorType.Center && (conditionItem.WallGroupBoxVisible || openingInfo.IsFromLink))
                                            antoherRoomLeadValue += (openingInfo.WallWidthInsideRoom / 2.0);
                                    }
                                }
                            }

                            // With no lead, the prism is not trimmed further, not added to the
                            // outline, and its host wall is not recorded.
                            if (leadIntoDoorType == LeadIntoDoorType.None)
                                continue;

                            // Обрезка проёма по отделке смежного помещения
                            if (nextRoomFinishingWidth > 0)
                            {
                                var point = curveLoop.GetEndPoints().ToList().GetPointWithMinProjection(direction.Negate());
                                var cutPlane = Plane.CreateByNormalAndOrigin(direction.Negate(), point + direction * nextRoomFinishingWidth);
                                var lines = curveLoop.OfType<Line>().ToList();
                                if (GeometryHelper.TryGetClosestParallelLine(cutPlane, lines, out var closestLine))
                                {
                                    var pts = new List<XYZ>();
                                    foreach (var line in closestLine.GetConnectedLines(lines))
                                    {
                                        var p = line.GetLinePlaneIntersection(cutPlane, out intersectionParameter);
                                        pts.Add(p);
                                    }

                                    if (pts.Count > 1)
                                    {
                                        pts.AddRange(curveLoop.GetEndPoints());
                                        var plPts = GeometryHelper.CreatePolygonFromPoints(pts, curveLoop.GetPlane().Normal);

                                        openingSolid = GeometryCreationUtilities.CreateExtrusionGeometry(
                                            new List<CurveLoop> { plPts }, XYZ.BasisZ, 10.0);
                                    }
                                }
                            }

                            // With full-width lead, only one of the two rooms gets the opening.
                            // Exit mode keeps it when FaceOrientation matches the direction (dot
                            // product within 0.0001 of 1); Entrance mode keeps it otherwise. A
                            // door seen with a dot of 1 from one room gives -1 from the other.
                            if (openingHasTwoRooms
                                && leadIntoDoorType == LeadIntoDoorType.FullWidth
                                && (!openingInfo.IsWindow || !configurationItem.ShouldProcessFrenchWindows))
                            {
                                if (configurationItem.MainRoomDeterminate == MainRoom.IfDoorLeadsToExit)
                                {
                                    if (Math.Abs(openingInfo.FaceOrientation.DotProduct(direction) - 1) > 0.0001)
                                        continue;
                                }
                                else if (configurationItem.MainRoomDeterminate == MainRoom.IfDoorLeadsToEntrance)
                                {
                                    if (Math.Abs(openingInfo.FaceOrientation.DotProduct(direction) - 1) < 0.0001)
                                        continue;
                                }
                                else
                                {
                                    throw new ArgumentOutOfRangeException("MainRoomDeterminate"); // never
                                }
                            }

                            // If the lead reaches the wall width, the whole prism is kept.
                            // Otherwise the half-space cut keeps the part from minP up to the lead
                            // distance. For example, a 0.8 ft wall with a 0.4 ft lead keeps the
                            // 0.4 ft on the room side.
                            if (leadIntoDoorType == LeadIntoDoorType.Center || leadIntoDoorType == LeadIntoDoorType.Value)
                            {
                                if (antoherRoomLeadValue >= openingInfo.WallWidth) { continue; }
                                Plane cutPlane = Plane.CreateByNormalAndOrigin(direction.Negate(), minP + direction * antoherRoomLeadValue);
                                openingSolid = BooleanOperationsUtils.CutWithHalfSpace(openingSolid, cutPlane);
                            }
                            else if (openingElement is FamilyInstance &&
                                     leadIntoDoorType == LeadIntoDoorType.DoorLeaf)
                            {
                                // The plane comes from the door leaf. If none is found, the prism
                                // stays uncut.
                                Plane cutPlane = openingInfo.GetDoorLeafPlane(direction.Negate());
                                if (cutPlane != null)
                                    openingSolid = BooleanOperationsUtils.CutWithHalfSpace(openingSolid, cutPlane);
                            }
                        }

                        // Вычитаются обрабатываемые двери
                        if (configurationItem.CutDoorSolids ||
                            (openingInfo.IsWindow && configurationItem.ShouldProcessFrenchWindows))
                        {
                            foreach (var solid in openingInfo.Solids)
                            {
                                openingSolid = BooleanOperationsUtils.ExecuteBooleanOperation(openingSolid, solid, BooleanOperationsType.Difference);
                            }
                        }

                        // Добавляется откорректированный проём
                        boundaryExtrusion = BooleanOperationsUtils.ExecuteBooleanOperation(boundaryExtrusion, openingSolid, BooleanOperationsType.Union);

                        if (!openingInfo.IsFromLink)
                        {
                            // Only walls in this document are recorded, once each, matched by id;
                            // hosts of linked openings are never joined.
                            var hostWall = ((openingElement as FamilyInstance)?.Host ?? (openingElement as Opening)?.Host) as Wall;
                            if (hostWall != null && openingHostWalls.All(w => w.Id != hostWall.Id))
                            {
                                openingHostWalls.Add(hostWall);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // The error is reported against the opening's id, and the remaining
                        // openings are still processed.
                        _resultService.Add(string.Format(Language.GetItem("msg8"), exception.Message), openingInfo.ElementId.ToString(), ResultItemType.Error);
                    }
                }

                // Вычитание тел импостов витражей
                if (leadIntoDoorType != LeadIntoDoorType.None)
                {
                    // Each mullion solid is subtracted on its own. A Boolean failure skips that
                    // solid and keeps the previous outline.
                    foreach (var solid in cuttedSolids)
                    {
                        try
                        {
                            boundaryExtrusion =
                                BooleanOperationsUtils.ExecuteBooleanOperation(boundaryExtrusion, solid, BooleanOperationsType.Difference);
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                }

                if (boundaryExtrusion != null)
                {
                    // Поиск грани - основания тела
                    PlanarFace topPlanarFace = boundaryExtrusion.Faces.OfType<PlanarFace>()
                        .FirstOrDefault(f => Math.Abs(f.FaceNormal.DotProduct(XYZ.BasisZ.Negate()) - 1) < 0.0001);
                    if (topPlanarFace != null)
                        return GetValidCurveLoops(topPlanarFace);
                }
            }

            // возвращаем контур, построенный по линиям чистовой отделки
            return roomBoundaryByFinish;
        }

        /// <summary>
        /// Получение типов стен отделки, заданных в условии для указанной стены основы
        /// </summary>
        /// <param name="condition">Условие</param>
        /// <param name="dataCache">Кэшированные данные</param>
        /// <param name="baseWall">Стена основы</param>
        /// <param name="baseWallTypeName">Имя типа стены основы</param>
        private IEnumerable<WallType> GetFinishingWallTypes(
            ConditionItem condition, DataCache dataCache, Wall baseWall, string baseWallTypeName)
        {
            // Layers are gathered by the condition's base selection mode. ForAllTypeBases takes
            // the border-room layers of the first base item. SelectBases takes the items whose
            // selected type names include the base wall's type name. Filter takes the items whose
            // filter matches the wall. Any other mode yields nothing.
            var layers = new List<FinishingLayerItem>();
            switch (condition.BaseSelectionMode)
            {
                case BaseSelectionMode.ForAllTypeBases:
                    layers.AddRange(condition.WallTypeBaseItems.First().Layers.Where(l => l.IsBorderRoom));
                    break;
                case BaseSelectionMode.SelectBases:
                    foreach (var wallTypeBaseItem in condition.WallTypeBaseItems)
                    {
                        var wallTypeNames = dataCache.GetWallTypeNames(
                            _doc, name => wallTypeBaseItem.SelectedBaseTypeNameItems.Any(x => x.DisplayName == name));
                        if (wallTypeNames.Any(x => x == baseWallTypeName))
                            layers.AddRange(wallTypeBaseItem.Layers);
                    }

                    break;
                case BaseSelectionMode.Filter:
                    foreach (var wallTypeBaseItem in condition.WallTypeBaseItems)
                    {
                        if (wallTypeBaseItem.BasisFilterWalls.IsMatch(baseWall))
                            layers.AddRange(wallTypeBaseItem.Layers);
                    }

                    break;
            }

            // Each layer resolves to the wall type of its first part; names that cannot be
            // resolved are dropped. The caller sums the widths.
            return layers
                .Select(l => dataCache.GetWallType(_doc, l.Parts.First().FinishingTypeNameItem))
                .Where(wallType => wallType != null)
                .ToList();
        }

        private void JoinWithOpeningHostWalls(Floor floor, IEnumerable<Wall> openingHostWalls)
        {
            // Runs inside the caller's open transaction; each wall is joined separately.
            foreach (var wall in openingHostWalls)
            {
                JoinWithWall(floor, wall);
            }
        }

        /// <summary>
        /// Объединене стены и покрытия
        /// </summary>
        /// <param name="floor">Покрытие</param>
        /// <param name="wall">Стена</param>
        private void JoinWithWall(Floor floor, Wall wall)
        {
            try
            {
                // Already joined pairs are skipped, and a Revit failure is reported with both ids
                // instead of being thrown. This keeps one failed join from aborting the
                // surrounding transaction.
                if (!JoinGeometryUtils.AreElementsJoined(_doc, floor, wall))
                    JoinGeometryUtils.JoinGeometry(_doc, floor, wall);
            }
            catch (ApplicationException)
            {
                _resultService.Add(string.Format(Language.GetItem("msg40"), floor.Id, wall.Id), ResultItemType.Error);
            }
        }

        /// <summary>
        /// Получение всех покрытий созданных для указанного помещения
        /// </summary>
        /// <param name="roomWrapper">Помещение</param>
        private IEnumerable<Floor> GetFinishingFloors(RoomWrapper roomWrapper) =>
            ExtensibleStorageService.GetElementIdsInExtStorage(roomWrapper.Room, BuildingElementType.FloorUnderWalls)
                .Concat(ExtensibleStorageService.GetElementIdsInExtStorage(roomWrapper.Room, BuildingElementType.FloorAboveWalls))
                .Select(id => _doc.GetElement(id))
                .OfType<Floor>();

        /// <summary>
        /// Получение всех объединённых стен того же направления
        /// </summary>
        /// <param name="wall">Стена</param>
        private List<Wall> GetWallsAlong(Wall wall)
        {
            // The list grows while it is being iterated, so each newly added wall is examined in
            // turn. Every candidate is compared with the starting wall's curve, not with its
            // neighbour's.
            List<Wall> walls = new List<Wall> { wall };

            // A wall without a location curve has no direction to compare, so it is returned
            // alone.
            if (!(wall.Location is LocationCurve wallLocation))
                return walls;

            for (int i = 0; i < walls.Count; i++)
            {
                // A wall joins the run only if it is not already in the list, so cycles of joins
                // end.
                var joinedWalls = GetJoinedElements<Wall>(walls[i])
                    .Where(joinedWall =>
                        walls.All(w => w.Id != joinedWall.Id) &&
                        joinedWall.Location is LocationCurve location &&
                        GeometryHelper.IsSameDirection(wallLocation.Curve, location.Curve))
                    .ToList();
                walls.AddRange(joinedWalls);
            }

            return walls;
        }

        private IEnumerable<T> GetJoinedElements<T>(Element element) where T : Element
        {
            // Joined ids are resolved in this document and filtered to the requested element type.
            return JoinGeometryUtils.GetJoinedElements(_doc, element)
                .Select(id => _doc.GetElement(id))
                .OfType<T>();
        }

        /// <summary>
        /// Получение первого условия с отделкой стен из истории построения
        /// </summary>
        /// <param name="room">Помещение</param>
        private static ConditionItem GetFirstWallConditionFromBuildHistory(Room room)
        {
            // Returns null both for a missing room and when no stored step has a condition with
            // wall finishing.
            if (room == null)
                return null;

            // Steps are ordered by run time, then by build order. The first step whose
            // configuration has a wall-finishing condition supplies it.
            return ExtensibleStorageService
                .GetFinishingBuildHistoryFromExtStorage(room, "ModPlus_renreRa_finishingBuildHistory")
                .OrderBy(step => step.BuildRunTicks)
                .ThenBy(step => step.BuildOrder)
                .Select(step => step.Configuration?.Conditions.FirstOrDefault(condition => condition.WallGroupBoxVisible))
                .FirstOrDefault(condition => condition != null);
        }

        private bool ShouldAddNextRoomFinishing(OpeningInfo openingInfo, Room nextRoom, bool includeCreatedWalls)
        {
            // Linked openings always count the adjacent room's finishing.
            if (openingInfo.IsFromLink)
                return true;

            // Adds the adjacent finishing only when none of the opening's walls are walls recorded
            // for the next room. If created walls are excluded, all of those recorded walls must
            // also be gone from the model.
            var wallIdsInNextRoom = ExtensibleStorageService.GetElementIdsInExtStorage(nextRoom, BuildingElementType.Wall);
            return !wallIdsInNextRoom.Any(openingInfo.WallIds.Contains)
                   && (includeCreatedWalls || wallIdsInNextRoom.All(id => _doc.GetElement(id) == null));
        }

        private static Wall GetOpeningBaseWall(OpeningInfo openingInfo, Element opening, Room room)
        {
            // For a linked opening, or when the opening's wall is not a recorded finishing wall of
            // this room, that wall is the base.
            if (openingInfo.IsFromLink
                || !ExtensibleStorageService.GetElementIdsInExtStorage(room, BuildingElementType.Wall)
                    .Contains(openingInfo.Wall.Id))
            {
                return openingInfo.Wall;
            }

            // Otherwise the opening sits in a finishing wall, and its host is used when it is a
            // wall.
            var hostWall = (opening as FamilyInstance)?.Host ?? (opening as Opening)?.Host;
            return hostWall as Wall ?? openingInfo.Wall;
        }

        private IList<CurveLoop> GetValidCurveLoops(PlanarFace planarFace)
        {
            // Collinear edges are merged first; a single loop is returned as is.
            List<CurveLoop> curveLoops = ((Face)planarFace).GetEdgesAsCurveLoops().MergeCollinearCurves();
            if (curveLoops.Count == 1)
                return curveLoops;

            // The loop with the longest perimeter is taken as the outer boundary.
            var outerCurve = curveLoops.OrderByDescending(cl => cl.GetExactLength()).FirstOrDefault();
            if (outerCurve is null)
                return curveLoops;

            var result = new List<CurveLoop> { outerCurve };
            foreach (var curveLoop in curveLoops)
            {
                if (curveLoop == outerCurve)
                    continue;

                var point = curveLoop.GetEndPoints().First();
                // A loop is kept as an inner opening only if its first endpoint lies inside the
                // outer loop. Separate islands outside it are dropped, so a room split into two
                // areas keeps only the larger perimeter.
                if (GeometryHelper.IsPointInsideCurveLoop(point, outerCurve))
                {
                    result.Add(curveLoop);
                }
            }

            return result;
        }
    }
}
