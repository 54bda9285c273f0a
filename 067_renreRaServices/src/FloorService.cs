/*
 * Builds finishing floors for rooms in the active Revit document and brings floors from earlier
 * runs up to date. Create handles one room at a time. It first gets an outline from GetCurveLoops,
 * which starts from the room's finish boundary and adds or removes door and window openings by
 * boolean operations on an extruded solid. For each floor type, Create then either edits the
 * sketch of a stored floor with the same type and height, or creates a new floor. All of a room's
 * changes happen in one transaction. Floor ids are kept in the room's extensible storage, and each
 * created floor is tagged with its parent room and step id. JoinWithFinishingWalls later relies on
 * that tag to join these floors with finishing walls that run along them.
 */
namespace renreRa.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.DB.IFC;
    using Autodesk.Revit.Exceptions;
    using RenbeRia;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Services;
    using renreRa.Enums;
    using renreRa.Helpers;
    using renreRa.Models;
    using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;
    using Line = Autodesk.Revit.DB.Line;
    using Plane = Autodesk.Revit.DB.Plane;
    using Transaction = Autodesk.Revit.DB.Transaction;

    /// <summary>
    /// Сервис создания полов чистовой отделки
    /// </summary>
    public class FloorService
    {
        /// <summary>
        /// Tolerance in feet (Revit internal units) for deciding whether a stored floor's height
        /// above level equals the offset computed by GetLevelOffset.
        /// </summary>
        private readonly double _tolerance = 0.0001;
        private readonly ResultService _resultService;
        private readonly BuildProgressService _buildProgressService;
        private readonly Document _doc;
        private readonly EditeSketchService _editeSketchService;

        /// <summary>
        /// Инициализурет новый объект <see cref="FloorService"/>
        /// </summary>
        /// <param name="resultService">Сервис результатов построения</param>
        /// <param name="buildProgressService">Отображение прогресса построения</param>
        public FloorService(ResultService resultService, BuildProgressService buildProgressService)
        {
            _resultService = resultService;
            _buildProgressService = buildProgressService;
            // The document is fixed at construction from the UI document active at that moment.
            // Every later lookup, deletion and transaction runs against it, even if the user
            // switches documents afterwards.
            _doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            // The sketch editor shares this document and result service, so its messages go to the
            // same result list as this class's messages.
            _editeSketchService = new EditeSketchService(_doc, _resultService);
        }

        /// <summary>
        /// Создание полов для помещений с коррекцией под двери и окна
        /// </summary>
        /// <param name="finishingBuildStep">Шаг построения чистовой отделки</param>
        /// <param name="floorTypeItems">Список типов полов</param>
        /// <param name="rooms">Помещения для создания полов</param>
        /// <param name="allRooms">Список всех помещений для проекта</param>
        /// <param name="dataCache">Кэш данных</param>
        /// <param name="includeCreatedWalls">Индикатор, должны ли учитываться созданные стены</param>
        /// <param name="isUpdate">True - если необходимо обновление созданных элементов</param>
        public void Create(
            FinishingBuildStepItem finishingBuildStep,
            List<FloorTypeItem> floorTypeItems,
            IList<RoomWrapper> rooms,
            IList<RoomWrapper> allRooms,
            DataCache dataCache,
            bool includeCreatedWalls,
            bool isUpdate = false)
        {
            // The storage key depends on includeCreatedWalls, and stored ids are both read and
            // written under this key. Floors built in one mode are therefore neither reused nor
            // removed by a run in the other mode.
            var buildingElement = includeCreatedWalls ? BuildingElementType.FloorUnderWalls : BuildingElementType.FloorAboveWalls;

            var configurationItem = finishingBuildStep.Configuration;

            // Only the first condition of the configuration is used. Its lead-in settings and
            // parameter rules apply to every floor type in every room, both here and in
            // GetCurveLoops.
            var conditionItem = configurationItem.Conditions.FirstOrDefault();

            foreach (var roomWrapper in rooms)
            {
                // The progress step comes before the try block, so a room that throws still
                // advances the progress display.
                _buildProgressService.Step();

                try
                {
                    // Fills roomWrapper.BoundaryWalls, which GetCurveLoops iterates to find
                    // openings. Without this call, openings would not be found and the plain
                    // finish boundary would be used.
                    roomWrapper.FillBoundaryWalls(dataCache);

                    // The outline is computed once per room and shared by every floor type, both
                    // for sketch edits and for new floors. openingHostWalls receives the host
                    // walls of the openings that were worked into it.
                    var curveLoops = GetCurveLoops(
                        configurationItem,
                        roomWrapper,
                        allRooms,
                        conditionItem,
                        dataCache,
                        includeCreatedWalls,
                        isUpdate,
                        out var openingHostWalls);

                    var createdFloors = new List<FloorTypeItem>();

                    // Ids stored on the room under this build key by earlier runs. These are the
                    // only floors considered for reuse, deletion or removal in this room.
                    var oldFloorIds = ExtensibleStorageService.GetElementIdsInExtStorage(roomWrapper.Room, buildingElement);

                    // Old floors whose sketch was handled. They are never removed as leftovers,
                    // and they get the current step id and wall joins inside the transaction.
                    var processedElementIds = new List<ElementId>();

                    // Old floors whose sketch EditeSketch reported as not existing. They are
                    // deleted and unregistered at the start of the room transaction.
                    var toDeleteFloorIds = new List<ElementId>();

                    foreach (var floorTypeItem in floorTypeItems)
                    {
                        // An invalid type item is only reported, and is neither matched nor
                        // created. The warning names the type when a display name is available and
                        // uses a generic text otherwise.
                        if (!floorTypeItem.IsValid)
                        {
                            if (floorTypeItem.FloorTypeName?.DisplayName == null)
                            {
                                _resultService.Add(
                                    Language.GetItem("msg3"),
                                    roomWrapper.Id.ToString(),
                                    ResultItemType.Warning);
                            }
                            else
                            {
                                _resultService.Add(
                                    string.Format(Language.GetItem("msg4"), floorTypeItem.FloorTypeName.DisplayName),
                                    roomWrapper.Id.ToString(),
                                    ResultItemType.Warning);
                            }

                            continue;
                        }

                        var processed = false;

                        // When the type cannot be resolved, floorType is null. No stored floor can
                        // then match, so the item falls through to the creation list.
                        var floorType = dataCache.GetFloorType(_doc, floorTypeItem.FloorTypeName);

                        // The first stored floor with the same type id and a height within
                        // _tolerance is reused. For example, a stored height of 0.06562 ft and a
                        // computed 0.06565 ft differ by 0.00003 and match. With 0.0656 ft against
                        // 0.1312 ft there is no match, so a new floor is created.
                        foreach (var oldFloorId in oldFloorIds)
                        {
                            if (!(_doc.GetElement(oldFloorId) is Floor floor))
                                continue;

                            if (floorType == null || floor.GetTypeId() != floorType.Id)
                                continue;

                            if (Math.Abs(floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).AsDouble() - GetLevelOffset(configurationItem, roomWrapper, floorTypeItem)) >= _tolerance)
                                continue;

                            // If the floor's sketch no longer exists, the floor is queued for
                            // deletion and the loop stops without setting processed. The same
                            // floor type is then created anew from the current outline.
                            var isEdited = _editeSketchService.EditeSketch(floor.Id, floor.SketchId, curveLoops, out var notExist);
                            if (notExist)
                            {
                                toDeleteFloorIds.Add(oldFloorId);
                                break;
                            }

                            // Parameter rules are applied again only when the sketch actually
                            // changed and at least one copy or value rule is valid. isEdited then
                            // becomes the commit result, so a failed commit also suppresses the
                            // success message.
                            if (isEdited && (conditionItem.FloorTypeParameterCopyRules.Any(r => r.Valid) ||
                                             conditionItem.FloorTypeParameterValueRules.Any(r => r.Valid)))
                            {
                                using (var t = new Transaction(_doc, "Update parameters floors"))
                                {
                                    t.Start();
                                    CopyParameterValueHelper.CopyParameterValues(roomWrapper.Room, floor, conditionItem.FloorTypeParameterCopyRules, _resultService);
                                    CopyParameterValueHelper.SetParameterValues(floor, conditionItem.FloorTypeParameterValueRules, _resultService);
                                    isEdited = t.Commit() == TransactionStatus.Committed;
                                }
                            }

                            // The floor is recorded even when isEdited is false. An unchanged
                            // floor is therefore kept rather than recreated or removed.
                            processedElementIds.Add(oldFloorId);
                            processed = true;

                            if (isEdited)
                            {
                                _resultService.Add(
                                    string.Format(Language.GetItem("msg23"), floor.Name),
                                    roomWrapper.Id.ToString(),
                                    ResultItemType.SuccessfulCompleted);
                            }

                            break;
                        }

                        if (processed)
                            continue;

                        createdFloors.Add(floorTypeItem);
                    }

                    // One transaction covers deletions, new floors, tagging and joins for this
                    // room. Success messages are collected in warnings and reported only after the
                    // commit succeeds. If an exception leaves the transaction uncommitted,
                    // disposing it rolls the room's changes back.
                    using (var t = new Transaction(_doc, "Create floors in room"))
                    {
                        var warnings = new List<string>();

                        // Failures raised during commit go to the shared FailureProcessor
                        // preprocessor with modal handling forced, and failure messages are
                        // cleared if the transaction rolls back.
                        var failureHandlingOptions = t.GetFailureHandlingOptions();
                        failureHandlingOptions.SetClearAfterRollback(true);
                        failureHandlingOptions.SetForcedModalHandling(true);
                        failureHandlingOptions.SetFailuresPreprocessor(FailureProcessor.Instance);
                        t.SetFailureHandlingOptions(failureHandlingOptions);

                        t.Start();

                        foreach (var oldFloorId in toDeleteFloorIds)
                        {
                            var element = _doc.GetElement(oldFloorId);
                            if (element != null)
                                _doc.Delete(element.Id);

                            ExtensibleStorageService.RemoveElementId(roomWrapper.Room, buildingElement, oldFloorId);
                        }

                        // Leftover removal happens only when the configuration asks for it. For
                        // example, with stored ids A, B and C, where A was reused and B was queued
                        // for deletion, only C is deleted here. Without the option, leftovers stay
                        // in the model and stay registered.
                        if (configurationItem.RemoveCreatedFinishingElements)
                        {
                            if (oldFloorIds.Any())
                            {
                                foreach (var oldFloorId in oldFloorIds)
                                {
                                    if (processedElementIds.Contains(oldFloorId))
                                        continue;

                                    if (toDeleteFloorIds.Contains(oldFloorId))
                                        continue;

                                    var element = _doc.GetElement(oldFloorId);
                                    if (element != null)
                                    {
                                        _doc.Delete(element.Id);
                                        ExtensibleStorageService.RemoveElementId(roomWrapper.Room, buildingElement, oldFloorId);
                                    }
                                }
                            }
                        }
                        
                        // Each new floor gets its own subtransaction. A floor whose subtransaction
                        // does not commit is skipped without a join or success message, while the
                        // other floors continue.
                        foreach (var floorTypeItem in createdFloors)
                        {
                            FloorType floorType;
                            Floor createdFloor;
                            using (var st = new SubTransaction(_doc))
                            {
                                st.Start();
                                floorType = dataCache.GetFloorType(_doc, floorTypeItem.FloorTypeName);
                                var levelId = roomWrapper.Room.LevelId;
                                // The floor is created on the room's level from the shared
                                // outline. Its height offset is set afterwards rather than passed
                                // in here.
                                createdFloor = Floor.Create(_doc, curveLoops, floorType.Id, levelId);
                                // The link goes both ways. The room stores the floor id under the
                                // build key so later runs can find the floor again. The floor
                                // stores its parent room id, which JoinWithFinishingWalls filters
                                // on, and the step id.
                                ExtensibleStorageService.AddElementIdInExtStorage(roomWrapper.Room, buildingElement, createdFloor.Id);
                                ExtensibleStorageService.SetElementIdInExtStorage(createdFloor, "ModPlus_renreRa_ParentRoomId", roomWrapper.Id);
                                ExtensibleStorageService.SetStringValueInExtStorage(
                                    createdFloor,
                                    "ModPlus_renreRa_StepId",
                                    finishingBuildStep.StepId);

                                // This is the same value that the matching step compares against,
                                // so a later run finds this floor again as long as the offset
                                // settings do not change.
                                var levelOffset = GetLevelOffset(configurationItem, roomWrapper, floorTypeItem);
                                createdFloor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM)
                                    .Set(levelOffset);

                                // Every created floor is made non-structural.
                                createdFloor.get_Parameter(BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL).Set(0);

                                // Copy rules take values from the room, and value rules then set
                                // fixed values. Running value rules second lets them override a
                                // copied value on the same parameter.
                                CopyParameterValueHelper.CopyParameterValues(roomWrapper.Room, createdFloor, conditionItem.FloorTypeParameterCopyRules, _resultService);
                                CopyParameterValueHelper.SetParameterValues(createdFloor, conditionItem.FloorTypeParameterValueRules, _resultService);
                                // The continue inside the using block still disposes the
                                // subtransaction. When the commit fails, the join and success
                                // message for this floor are skipped.
                                if (st.Commit() != TransactionStatus.Committed)
                                    continue;
                            }

                            // Joins the new floor with the host walls of the openings it was
                            // extended into, so the floor and those walls are joined geometry.
                            JoinWithOpeningHostWalls(createdFloor, openingHostWalls);
                            warnings.Add(string.Format(Language.GetItem("msg5"), floorType.Name));
                        }

                        // Reused floors are stamped with the current step id and joined with the
                        // opening host walls. Ids that no longer resolve to a Floor are dropped by
                        // OfType.
                        foreach (var floor in processedElementIds.Select(id => _doc.GetElement(id)).OfType<Floor>())
                        {
                            ExtensibleStorageService.SetStringValueInExtStorage(floor, "ModPlus_renreRa_StepId", finishingBuildStep.StepId);
                            JoinWithOpeningHostWalls(floor, openingHostWalls);
                        }

                        if (t.Commit() == TransactionStatus.Committed)
                        {
                            foreach (var warning in warnings)
                            {
                                _resultService.Add(
                                    warning,
                                    roomWrapper.Id.ToString(),
                                    ResultItemType.SuccessfulCompleted);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // The Revit error text for loops that cannot form a boundary is replaced by a
                    // localized message, and any other exception shows its own text. Either way
                    // the whole room is reported as an error and the loop moves on to the next
                    // room.
                    var msg = exception.Message.Contains("The input curve loops cannot compose a valid boundary")
                        ? Language.GetItem("msg7")
                        : exception.Message;
                    _resultService.Add(
                        Language.GetItem("msg6") + ": " + msg,
                        roomWrapper.Id.ToString(),
                        ResultItemType.Error);
                }
            }
        }

        /// <summary>
        /// Соединение пола чистовой отделки со стенами чистовой отделки
        /// </summary>
        /// <param name="rooms">Коллекция помещений, для которых создавались полы чистовой отделки с рамками кривых</param>
        /// <param name="createdWalls">Коллекцию созданных стен чистовой отделки в помещениях</param>
        public void JoinWithFinishingWalls(IEnumerable<RoomWrapper> rooms, IEnumerable<WallWrapper> createdWalls)
        {
            // Candidate walls are walls already joined to any stored finishing floor of the given
            // rooms, plus created walls that still exist. Duplicates are possible here and are
            // filtered out by processedWalls.
            IEnumerable<Wall> walls = rooms.SelectMany(GetFinishingFloors)
                .SelectMany(floor => GetJoinedElements<Wall>(floor))
                .Concat(createdWalls.Select(w => _doc.GetElement(w.Id)).OfType<Wall>());

            var processedWalls = new HashSet<ElementId>();
            var floorIdToWallMap = new List<(Floor, Wall)>();

            foreach (var finishingWall in walls)
            {
                if (processedWalls.Contains(finishingWall.Id))
                    continue;

                // Each chain of joined, same-direction walls is handled once. Marking every wall
                // in the chain as processed stops later members of the same chain from being
                // evaluated again.
                var wallsAlong = GetWallsAlong(finishingWall);
                processedWalls.UnionWith(wallsAlong.Select(w => w.Id));
                // Only floors tagged with a parent room id are used, which means floors created by
                // Create. A floor joined to several walls in the chain is kept once through
                // grouping by id.
                var floors = wallsAlong.SelectMany(GetJoinedElements<Floor>)
                    .Where(floor => !string.IsNullOrEmpty(floor.GetExtParameter("ModPlus_renreRa_ParentRoomId")))
                    .GroupBy(floor => floor.Id)
                    .Select(group => group.First());

                foreach (var floor in floors)
                {
                    var intersectsFloorFilter = new ElementIntersectsElementFilter(floor);
                    // A pair is queued only if the floor and wall are not joined yet and the wall
                    // actually intersects the floor. Pairs are collected first so that the model
                    // is changed in a single transaction.
                    floorIdToWallMap.AddRange(wallsAlong
                        .Where(wall => !JoinGeometryUtils.AreElementsJoined(_doc, floor, wall) && intersectsFloorFilter.PassesFilter(wall))
                        .Select(wall => (floor, wall)));
                }
            }

            // No transaction is opened when there is nothing to join.
            if (!floorIdToWallMap.Any()) return;

            using (var t = new Transaction(_doc, "Join floors with finishing walls"))
            {
                var failureHandlingOptions = t.GetFailureHandlingOptions();
                failureHandlingOptions.SetClearAfterRollback(true);
                failureHandlingOptions.SetForcedModalHandling(true);
                failureHandlingOptions.SetFailuresPreprocessor(FailureProcessor.Instance);

                t.SetFailureHandlingOptions(failureHandlingOptions);
                t.Start();
                // A failing pair is caught and reported inside JoinWithWall, so the remaining
                // pairs are still joined.
                foreach ((Floor floor, Wall wall) in floorIdToWallMap)
                {
                    JoinWithWall(floor, wall);
                }

                // The commit status is not checked, so failures are visible only through
                // FailureProcessor and warnings from JoinWithWall.
                t.Commit();
            }
        }

        /// <summary>
        /// Floor height above the level. When the offset is not from the room level, the room's base
        /// offset is added. For example, 20 mm with a 0.5 ft base offset gives about 0.5656 ft.
        /// </summary>
        private static double GetLevelOffset(ConfigurationItem configurationItem, RoomWrapper roomWrapper, FloorTypeItem floorTypeItem)
        {
            return configurationItem.IsBottomOffsetRoomLevel
                ? floorTypeItem.LevelOffset.MmToFt()
                : floorTypeItem.LevelOffset.MmToFt() + roomWrapper.Room.BaseOffset;
        }

        /// <summary>
        /// Получение контуров пола по параметрам
        /// </summary>
        /// <param name="configurationItem">Конфигурация построения</param>
        /// <param name="roomWrapper">Помещение</param>
        /// <param name="allRooms">Все помещения проекта</param>
        /// <param name="conditionItem">Условия построения для пола</param>
        /// <param name="dataCache">Кэш данных</param>
        /// <param name="includeCreatedWalls">Индикатор, должны ли учитываться созданные стены</param>
        /// <param name="isUpdate">True - если необходимо обновление созданных элементов</param>
        /// <param name="openingHostWalls">Коллекция стен, проемы которых пересекаются с контурами, для соединения с полом</param>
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
            // Receives the intersection parameter from GetLinePlaneIntersection. The walls list
            // starts empty so the caller gets an empty list when no opening is processed.
            var lineParameter = 0.0;
            openingHostWalls = new List<Wall>();

            var leadIntoDoorType = conditionItem.LeadIntoDoorType;
            var leadIntoDoorValue = conditionItem.LeadIntoDoorValue;

            // Finish-face boundary with collinear pieces merged. It is the base of the cutter
            // solid and also the result whenever there are no openings or mullions, or the cutter
            // has no bottom face.
            var finishingCurveLoops = GeometryHelper.MergeCollinearCurves(
                ExporterIFCUtils.GetRoomBoundaryAsCurveLoopArray(roomWrapper.Room, GeometryOptions.OptionsByFinish, true));

            // The center-line boundary is used only for opening intersection checks and for the
            // room plane, not for the floor outline.
            var centerCurveLoops = GeometryHelper.ReCreate(
                ExporterIFCUtils.GetRoomBoundaryAsCurveLoopArray(roomWrapper.Room, GeometryOptions.OptionsByCenter, true));

            // контуры для проверки пересечения
            var centerCurves = centerCurveLoops.SelectMany(l => l.ToList()).ToList();

            // плоскость помещения
            var plane = centerCurveLoops.First().GetPlane();

            // информация о проемах в стенах
            var openingInfos = new List<OpeningInfo>();

            // тело по контуру помещения
            var cutter = GeometryCreationUtilities.CreateExtrusionGeometry(
                finishingCurveLoops,
                XYZ.BasisZ,
                10);

            // солиды импостов витражей
            var mullionsSolids = new List<Solid>();

            // Doors are gathered when door solids are cut or the lead-in follows the door leaf.
            // infosCount marks where this wall's new entries begin, so ProcessFindWallBoundaries
            // only sees openings found in this wall.
            foreach (var wallWrapper in roomWrapper.BoundaryWalls)
            {
                var shouldProcessDoors = configurationItem.CutDoorSolids || leadIntoDoorType == LeadIntoDoorType.DoorLeaf;
                var infosCount = openingInfos.Count;
                if (OpeningUtils.TryFindOpeningInfos(openingInfos, wallWrapper, shouldProcessDoors, configurationItem.ShouldProcessFrenchWindows))
                {
                    OpeningUtils.ProcessFindWallBoundaries(
                        openingInfos.Skip(infosCount).ToList(),
                        wallWrapper,
                        cutter,
                        plane);
                }

                // Curtain walls add the solid of their mullions, which is subtracted from the
                // floor later when a lead-in is used.
                if (wallWrapper.IsCurtain)
                    mullionsSolids.Add(wallWrapper.GetMullionsSolid());
            }

            // Contours are prepared against the center boundary, and openings whose contour could
            // not be built (null CurveLoop) are dropped.
            if (openingInfos.Any())
                openingInfos = OpeningUtils
                    .GetPreparedOpeningContours(openingInfos, centerCurves, plane, _resultService)
                    .Where(o => o.CurveLoop != null).ToList();

            // With neither openings nor mullions, the block is skipped and the finish boundary is
            // returned unchanged.
            if (openingInfos.Any() || mullionsSolids.Any())
            {
                foreach (var openingInfo in openingInfos)
                {
                    try
                    {
                        XYZ faceOrt = null;
                        var wallInsideWidth = 0.0;
                        Room roomInside = null;
                        Room roomOutside = null;

                        // базовый контур проема
                        var openingCurveLoop = openingInfo.CurveLoop;

                        // тело по контуру проема
                        var openingCutter = GeometryCreationUtilities.CreateExtrusionGeometry(
                            new List<CurveLoop> { openingCurveLoop },
                            XYZ.BasisZ,
                            10);

                        // The centroid of the extruded opening contour is the point from which
                        // room probes and direction probes are measured.
                        var openingCenter = openingCutter.ComputeCentroid();

                        // если не вести в проем
                        if (leadIntoDoorType == LeadIntoDoorType.None && openingInfo.WallWidthInsideRoom > 0)
                        {
                            // вычитаем из общего контура
                            cutter = BooleanOperationsUtils.ExecuteBooleanOperation(cutter, openingCutter, BooleanOperationsType.Difference);
                            // Without a lead-in, the opening volume is only subtracted from the
                            // room solid, so the floor stops short of the opening. No union is
                            // done and no host wall is collected.
                            continue;
                        }

                        // The element is looked up in the opening wall's own document, which
                        // differs from _doc for openings in linked models.
                        var createdElement = openingInfo.Wall.Document.GetElement(openingInfo.ElementId);

                        bool hasTwoRooms;
                        // For linked openings, or family instances with neither FromRoom nor
                        // ToRoom, rooms are found by probing points one wall width to either side
                        // of the centroid along the perpendicular, in any phase. Two rooms count
                        // only when both probes find a room and the ids differ.
                        var isDoorsHasRooms = openingInfo.IsFromLink ||
                                              (createdElement is FamilyInstance familyInstance &&
                                               familyInstance.FromRoom == null &&
                                               familyInstance.ToRoom == null);
                        if (isDoorsHasRooms)
                        {
                            var outsidePoint = openingCenter + openingInfo.PerpendicularVector * openingInfo.WallWidth;
                            var insidePoint = openingCenter - openingInfo.PerpendicularVector * openingInfo.WallWidth;

                            roomInside = RevitUtils.GetRoomAtPointAnyPhase(_doc, outsidePoint);
                            roomOutside = RevitUtils.GetRoomAtPointAnyPhase(_doc, insidePoint);

                            hasTwoRooms = roomInside != null && roomOutside != null && roomInside.Id != roomOutside.Id;
                        }
                        else
                        {
                            // Otherwise the opening's own HasTwoRooms flag is used, and the rooms
                            // come from the instance's FromRoom and ToRoom.
                            hasTwoRooms = openingInfo.HasTwoRooms;

                            if (createdElement is FamilyInstance fi)
                            {
                                roomInside = fi.FromRoom;
                                roomOutside = fi.ToRoom;
                            }
                        }

                        // For a full-width lead-in between two rooms, a probe line through the
                        // centroid is clipped to the room solid. faceOrt is the unit vector from
                        // the nearer clipped end toward the centroid, and it is later compared
                        // with the door's face orientation.
                        if (leadIntoDoorType == LeadIntoDoorType.FullWidth &&
                            openingInfo.FaceOrientation != null && hasTwoRooms)
                        {
                            // создаем линию как дополнение
                            var additionalLine = Line.CreateBound(
                                openingCenter - openingInfo.PerpendicularVector * 5,
                                openingCenter + openingInfo.PerpendicularVector * 5);

                            // обрезаем, если не хватает до контура
                            additionalLine = cutter.GetInsideLine(additionalLine);

                            var additionalPoint = additionalLine.GetNearestEndTo(openingCenter);

                            var ort1 = (openingCenter - additionalPoint).Normalize();

                            faceOrt = ort1;
                        }

                        // Depth of the lead-in from the opening edge. For Center it is half the
                        // wall width, so a 0.6 ft wall gives 0.3 ft. Otherwise the configured
                        // millimetres are converted, so 100 mm gives about 0.328 ft.
                        var offsetOpenings = leadIntoDoorType == LeadIntoDoorType.Center
                            ? openingInfo.WallWidth.GetHalf()
                            : leadIntoDoorValue.MmToFt();

                        // для обрабатываемых французских окон смещение не учитывается
                        if (!openingInfo.IsWindow || !configurationItem.ShouldProcessFrenchWindows)
                        {
                            XYZ openingFaceOrt;
                            // When the full-width step set no direction, it is derived the same
                            // way with a longer probe line clipped to the room solid.
                            if (faceOrt == null)
                            {
                                var additionalLine = Line.CreateBound(
                                    openingCenter - openingInfo.PerpendicularVector * 1000,
                                    openingCenter + openingInfo.PerpendicularVector * 1000);

                                // обрезаем, если не хватает до контура
                                additionalLine = cutter.GetInsideLine(additionalLine);

                                var additionalPoint = additionalLine.GetNearestEndTo(openingCenter);

                                var ort1 = (openingCenter - additionalPoint).Normalize();

                                openingFaceOrt = ort1;
                            }
                            else
                            {
                                openingFaceOrt = faceOrt;
                            }

                            // The contour end point with the smallest projection on
                            // openingFaceOrt. Plane offsets for trimming and lead-in depth are
                            // measured from this point.
                            var openingPoint = GeometryHelper.GetPointWithMinProjection(
                                openingCurveLoop.GetEndPoints().ToList(),
                                openingFaceOrt);

                            // With finishing walls enabled, the opening is widened on this room's
                            // side by the widths of the finishing wall types that apply. This is
                            // done for linked openings, or when created walls are included.
                            if (conditionItem.WallGroupBoxVisible)
                            {
                                // создаем в любом случае 
                                if (openingInfo.IsFromLink || includeCreatedWalls)
                                {
                                    // ForAllTypeBases uses only the border-room layers of the
                                    // first base item. For example, two layers of 0.05 ft each
                                    // raise both WallWidthInsideRoom and WallWidth by 0.1 ft.
                                    // Types that cannot be resolved are skipped.
                                    if (conditionItem.BaseSelectionMode == BaseSelectionMode.ForAllTypeBases)
                                    {
                                        var wallName = conditionItem.WallTypeBaseItems.First().Layers
                                            .Where(l => l.IsBorderRoom).Select(l => l.Parts.First().FinishingTypeNameItem);
                                        foreach (var name in wallName)
                                        {
                                            var wallType = dataCache.GetWallType(_doc, name);
                                            if (wallType == null)
                                                continue;

                                            openingInfo.WallWidthInsideRoom += wallType.Width;
                                            openingInfo.WallWidth += wallType.Width;
                                        }
                                    }
                                    else if (conditionItem.BaseSelectionMode == BaseSelectionMode.SelectBases)
                                    {
                                        // Only base items whose selected base type names include
                                        // the opening wall's name contribute, and they contribute
                                        // all of their layers, not just border-room ones.
                                        foreach (var wallTypeBaseItem in conditionItem.WallTypeBaseItems)
                                        {
                                            var baseWallNames = dataCache.GetWallTypeNames(_doc, name =>
                                                wallTypeBaseItem.SelectedBaseTypeNameItems.Any(x => x.DisplayName == name));

                                            if (baseWallNames.Any(x => x == openingInfo.WallName))
                                            {
                                                var wallName = wallTypeBaseItem.Layers
                                                    .Select(l => l.Parts.First().FinishingTypeNameItem);
                                                foreach (var name in wallName)
                                                {
                                                    var wallType = dataCache.GetWallType(_doc, name);
                                                    if (wallType == null)
                                                        continue;
                                                    openingInfo.WallWidthInsideRoom += wallType.Width;
                                                    openingInfo.WallWidth += wallType.Width;
                                                }
                                            }
                                        }
                                    }
                                    else if (conditionItem.BaseSelectionMode == BaseSelectionMode.Filter)
                                    {
                                        // Here the base item's wall filter decides whether its
                                        // layers apply to the opening's wall.
                                        foreach (var wallTypeBaseItem in conditionItem.WallTypeBaseItems)
                                        {
                                            if (wallTypeBaseItem.BasisFilterWalls.IsMatch(openingInfo.Wall))
                                            {
                                                var wallName = wallTypeBaseItem.Layers
                                                    .Select(l => l.Parts.First().FinishingTypeNameItem);
                                                foreach (var name in wallName)
                                                {
                                                    var wallType = dataCache.GetWallType(_doc, name);
                                                    if (wallType == null)
                                                        continue;
                                                    openingInfo.WallWidthInsideRoom += wallType.Width;
                                                    openingInfo.WallWidth += wallType.Width;
                                                }
                                            }
                                        }
                                    }
                                }

                                // расчет со следующим помещением
                                if (hasTwoRooms)
                                {
                                    // The neighbouring room is whichever of the two rooms is not
                                    // the current one.
                                    var nextRoomId = roomOutside.Id != roomWrapper.Id
                                        ? roomOutside.Id
                                        : roomInside.Id;

                                    // The neighbour is first searched in the rooms of this build.
                                    // During an update, or for a linked opening whose neighbour is
                                    // not in that list, it is taken from the document and its
                                    // condition comes from its build history. Otherwise the
                                    // current condition is reused.
                                    var nextRoom = allRooms.FirstOrDefault(r => r.Id == nextRoomId)?.Room;

                                    if (nextRoom != null || isUpdate || openingInfo.IsFromLink)
                                    {
                                        ConditionItem nextRoomConditionItem;
                                        if (isUpdate ||
                                            (nextRoom == null && openingInfo.IsFromLink))
                                        {
                                            nextRoom = _doc.GetElement(nextRoomId) as Room;
                                            nextRoomConditionItem = GetFirstWallConditionFromBuildHistory(nextRoom);
                                        }
                                        else
                                        {
                                            nextRoomConditionItem = conditionItem;
                                        }

                                        // Widths from the neighbour's finishing go into
                                        // wallInsideWidth and WallWidth. For Center, half of each
                                        // width is also added to the depth. For example, a 0.6 ft
                                        // wall with a 0.1 ft layer next door gives a depth of 0.35
                                        // ft out of 0.7 ft, still the middle.
                                        if (nextRoomConditionItem != null && nextRoom != null && ShouldAddNextRoomFinishing(
                                                openingInfo,
                                                nextRoom,
                                                includeCreatedWalls))
                                        {
                                            // The base wall supplies the type name for SelectBases
                                            // and the element for Filter matching in the
                                            // neighbour's condition.
                                            var baseWall = GetOpeningBaseWall(openingInfo, createdElement, roomWrapper.Room);
                                            if (nextRoomConditionItem.BaseSelectionMode == BaseSelectionMode.ForAllTypeBases)
                                            {
                                                var wallName = nextRoomConditionItem.WallTypeBaseItems.First().Layers
                                                    .Where(l => l.IsBorderRoom).Select(l => l.Parts.First().FinishingTypeNameItem);

                                                foreach (var name in wallName)
                                                {
                                                    var wallType = dataCache.GetWallType(_doc, name);
                                                    if (wallType == null)
                                                        continue;
                                                    wallInsideWidth += wallType.Width;
                                                    openingInfo.WallWidth += wallType.Width;
                                                    if (leadIntoDoorType == LeadIntoDoorType.Center)
                                                    {
                                                        offsetOpenings += wallType.Width.GetHalf();
                                                    }
                                                }
                                            }
                                            else if (nextRoomConditionItem.BaseSelectionMode == BaseSelectionMode.SelectBases)
                                            {
                                                foreach (var wallTypeBaseItem in nextRoomConditionItem.WallTypeBaseItems)
                                                {
                                                    var baseWallNames = dataCache.GetWallTypeNames(_doc, name =>
                                                        wallTypeBaseItem.SelectedBaseTypeNameItems.Any(x =>
                                                            x.DisplayName == name));

                                                    if (baseWallNames.Any(x => x == baseWall.WallType.Name))
                                                    {
                                                        var wallName = wallTypeBaseItem.Layers
                                                            .Select(l => l.Parts.First().FinishingTypeNameItem);
                                                        foreach (var name in wallName)
                                                        {
                                                            var wallType = dataCache.GetWallType(_doc, name);
                                                            if (wallType == null)
                                                                continue;
                                                            wallInsideWidth += wallType.Width;
                                                            openingInfo.WallWidth += wallType.Width;
                                                            if (leadIntoDoorType == LeadIntoDoorType.Center)
                                                            {
                                                                offsetOpenings += wallType.Width.GetHalf();
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else if (nextRoomConditionItem.BaseSelectionMode == BaseSelectionMode.Filter)
                                            {
                                                foreach (var wallTypeBaseItem in nextRoomConditionItem.WallTypeBaseItems)
                                                {
                                                    if (wallTypeBaseItem.BasisFilterWalls.IsMatch(baseWall))
                                                    {
                                                        var wallName = wallTypeBaseItem.Layers
                                                            .Select(l => l.Parts.First().FinishingTypeNameItem);
                                                        foreach (var name in wallName)
                                                        {
                                                            var wallType = dataCache.GetWallType(_doc, name);
                                                            if (wallType == null)
                                                                continue;
                                                            wallInsideWidth += wallType.Width;
                                                            openingInfo.WallWidth += wallType.Width;
                                                            if (leadIntoDoorType == LeadIntoDoorType.Center)
                                                            {
                                                                offsetOpenings += wallType.Width.GetHalf();
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Trims the opening on this room's side. A plane facing openingFaceOrt
                            // is placed WallWidthInsideRoom away from openingPoint, in the
                            // reversed direction when finishing walls are enabled or the opening
                            // is linked. The closest parallel contour line's neighbours are cut by
                            // that plane.
                            if (openingInfo.WallWidthInsideRoom > 0)
                            {
                                var direction = conditionItem.WallGroupBoxVisible || openingInfo.IsFromLink
                                    ? openingFaceOrt.Negate()
                                    : openingFaceOrt;

                                var plInside = Plane.CreateByNormalAndOrigin(
                                    openingFaceOrt,
                                    openingPoint + direction * openingInfo.WallWidthInsideRoom);

                                // обрезка под ближайшую стену
                                var boundaryLinesInside = openingCurveLoop.OfType<Line>().ToList();

                                if (GeometryHelper.TryGetClosestParallelLine(plInside, boundaryLinesInside, out var closestLine))
                                {
                                    var pointConnect = new List<XYZ>();
                                    var connectedLines = GeometryHelper.GetConnectedLines(closestLine, boundaryLinesInside);

                                    foreach (var line in connectedLines)
                                    {
                                        var point = line.GetLinePlaneIntersection(plInside, out lineParameter);
                                        pointConnect.Add(point);
                                    }

                                    // At least two cut points are needed to rebuild the contour.
                                    // The rebuilt contour replaces the opening loop, is
                                    // re-extruded and subtracted from the room solid, and
                                    // openingPoint is recomputed from the new loop.
                                    if (pointConnect.Count > 1)
                                    {
                                        pointConnect.AddRange(openingCurveLoop.GetEndPoints());

                                        openingCurveLoop = GeometryHelper.CreatePolygonFromPoints(
                                            pointConnect,
                                            openingCurveLoop.GetPlane().Normal);

                                        openingCutter = GeometryCreationUtilities.CreateExtrusionGeometry(
                                            new List<CurveLoop>() { openingCurveLoop },
                                            XYZ.BasisZ,
                                            10);

                                        cutter = BooleanOperationsUtils.ExecuteBooleanOperation(
                                            cutter,
                                            openingCutter,
                                            BooleanOperationsType.Difference);

                                        openingPoint = GeometryHelper.GetPointWithMinProjection(
                                            openingCurveLoop.GetEndPoints().ToList(),
                                            openingFaceOrt);

                                        // With a Center lead-in and finishing on this side, half
                                        // of that finishing width is added, keeping the depth at
                                        // the middle of the thicker opening.
                                        if (leadIntoDoorType == LeadIntoDoorType.Center && (conditionItem.WallGroupBoxVisible || openingInfo.IsFromLink))
                                        {
                                            offsetOpenings += openingInfo.WallWidthInsideRoom.GetHalf();
                                        }
                                    }
                                }
                            }

                            // Without a lead-in, processing ends after the trimming. The opening
                            // is not unioned into the floor and its host wall is not collected.
                            if (leadIntoDoorType == LeadIntoDoorType.None)
                            {
                                continue;
                            }

                            // второй расчет
                            if (wallInsideWidth > 0)
                            {
                                // обрезка под ближайшую стену
                                var boundaryLinesInside = openingCurveLoop.OfType<Line>().ToList();
                                // Second trim, for the neighbour's finishing. It starts from the
                                // opposite extreme point, and its result replaces only the opening
                                // solid, not the contour loop or the room solid.
                                var openingPoint2 = GeometryHelper.GetPointWithMinProjection(
                                    openingCurveLoop.GetEndPoints().ToList(),
                                    openingFaceOrt.Negate());

                                var plInside = Plane.CreateByNormalAndOrigin(
                                    openingFaceOrt.Negate(),
                                    openingPoint2 + openingFaceOrt * wallInsideWidth);

                                if (GeometryHelper.TryGetClosestParallelLine(plInside, boundaryLinesInside, out var closestLine))
                                {
                                    var pointConnect = new List<XYZ>();
                                    var connectedLines = GeometryHelper.GetConnectedLines(closestLine, boundaryLinesInside);

                                    foreach (var line in connectedLines)
                                    {
                                        var point = line.GetLinePlaneIntersection(plInside, out lineParameter);
                                        pointConnect.Add(point);
                                    }

                                    if (pointConnect.Count > 1)
                                    {
                                        pointConnect.AddRange(openingCurveLoop.GetEndPoints());

                                        var loop = GeometryHelper.CreatePolygonFromPoints(
                                            pointConnect,
                                            openingCurveLoop.GetPlane().Normal);

                                        openingCutter = GeometryCreationUtilities.CreateExtrusionGeometry(
                                            new List<CurveLoop>() { loop },
                                            XYZ.BasisZ,
                                            10);
                                    }
                                }
                            }

                            // определение главного помещения по направлению проема
                            if (hasTwoRooms && leadIntoDoorType == LeadIntoDoorType.FullWidth &&
                                (!openingInfo.IsWindow || !configurationItem.ShouldProcessFrenchWindows))
                            {
                                // Decides whether this room takes the lead-in. The dot product
                                // equals 1 within 0.0001 only when the door's face orientation
                                // matches openingFaceOrt, and the configured rule skips the
                                // opening on a match or on a mismatch. Any other setting throws,
                                // and the per-opening catch reports it as a warning.
                                if (configurationItem.MainRoomDeterminate == MainRoom.IfDoorLeadsToExit)
                                {
                                    if (Math.Abs(openingInfo.FaceOrientation.DotProduct(openingFaceOrt) - 1) > 0.0001)
                                    {
                                        continue;
                                    }
                                }
                                else if (configurationItem.MainRoomDeterminate == MainRoom.IfDoorLeadsToEntrance)
                                {
                                    if (Math.Abs(openingInfo.FaceOrientation.DotProduct(openingFaceOrt) - 1) < 0.0001)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    throw new System.ArgumentOutOfRangeException(nameof(configurationItem.MainRoomDeterminate));
                                }
                            }

                            // определение, как создать проем в чистовом полу
                            switch (leadIntoDoorType)
                            {
                                // For Center and Value, a depth that reaches the full opening wall
                                // width skips the opening entirely. Otherwise the opening solid is
                                // cut by a plane at openingPoint plus the depth along
                                // openingFaceOrt.
                                case LeadIntoDoorType.Center:
                                case LeadIntoDoorType.Value:
                                    if (offsetOpenings >= openingInfo.WallWidth)
                                        continue;

                                    var pl = Plane.CreateByNormalAndOrigin(openingFaceOrt.Negate(), openingPoint + openingFaceOrt * offsetOpenings);

                                    openingCutter = BooleanOperationsUtils.CutWithHalfSpace(openingCutter, pl);

                                    break;
                                default:
                                    // отрезаем полуплоскостью по ближайшей плоскости полотна для дверного выреза со створкой
                                    if (createdElement is FamilyInstance && leadIntoDoorType == LeadIntoDoorType.DoorLeaf)
                                    {
                                        // A door leaf plane is looked up facing away from
                                        // openingFaceOrt. When none is found, the opening solid is
                                        // left untrimmed.
                                        var doorLeafPlane = openingInfo.GetDoorLeafPlane(openingFaceOrt.Negate());

                                        if (doorLeafPlane != null)
                                            openingCutter = BooleanOperationsUtils.CutWithHalfSpace(openingCutter, doorLeafPlane);
                                    }

                                    break;
                            }
                        }

                        // вычитаем солиды проема
                        if (configurationItem.CutDoorSolids ||
                            (openingInfo.IsWindow && configurationItem.ShouldProcessFrenchWindows))
                        {
                            // Door or window solids are removed from the opening volume, so the
                            // floor does not fill the frame of the element itself.
                            foreach (var solid in openingInfo.Solids)
                            {
                                openingCutter = BooleanOperationsUtils.ExecuteBooleanOperation(
                                    openingCutter,
                                    solid,
                                    BooleanOperationsType.Difference);
                            }
                        }

                        // Union with the room solid extends the floor into the remaining opening
                        // volume.
                        cutter = BooleanOperationsUtils.ExecuteBooleanOperation(cutter, openingCutter, BooleanOperationsType.Union);

                        // Host walls of non-linked doors, windows and openings are collected once
                        // each, so Create can join the floor with them.
                        if (!openingInfo.IsFromLink)
                        {
                            var hostWall = createdElement is FamilyInstance fInstance
                                ? fInstance.Host
                                : createdElement is Autodesk.Revit.DB.Opening opening
                                    ? opening.Host
                                    : null;

                            if (hostWall is Wall wall && openingHostWalls.All(w => w.Id != wall.Id))
                            {
                                openingHostWalls.Add(wall);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in one opening is reported as a warning against that opening's
                        // element id, and the remaining openings are still processed. Changes
                        // already made to cutter before the failure are kept.
                        _resultService.Add(
                            string.Format(Language.GetItem("msg8"), ex.Message),
                            openingInfo.ElementId.ToString(),
                            ResultItemType.Warning);
                    }
                }

                // вырезаем солиды импостов витражей
                if (leadIntoDoorType != LeadIntoDoorType.None)
                {
                    // Mullion solids are subtracted only when a lead-in is used. A failed
                    // subtraction is ignored and leaves the solid as it was.
                    foreach (var mullionsSolid in mullionsSolids)
                    {
                        try
                        {
                            cutter = BooleanOperationsUtils.ExecuteBooleanOperation(cutter, mullionsSolid, BooleanOperationsType.Difference);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }

                // The outline comes from the face whose normal points down (-Z) within 0.0001.
                // Without such a face, the code falls back to the finish boundary.
                if (cutter != null)
                {
                    var bottomFace = cutter.Faces.OfType<PlanarFace>()
                        .FirstOrDefault(
                            f => Math.Abs(f.FaceNormal.DotProduct(XYZ.BasisZ.Negate()) - 1) < 0.0001);
                    if (bottomFace != null)
                        return GetValidCurveLoops(bottomFace);
                }
            }

            return finishingCurveLoops;
        }

        /// <summary>
        /// Joins a floor with each listed wall. Needs an open transaction, and each wall's failure
        /// is reported separately by JoinWithWall.
        /// </summary>
        private void JoinWithOpeningHostWalls(Floor floor, IEnumerable<Wall> openingHostWalls)
        {
            foreach (var wall in openingHostWalls)
            {
                JoinWithWall(floor, wall);
            }
        }

        /// <summary>
        /// Walls already joined are left as they are. A Revit failure while joining becomes a
        /// warning naming both element ids instead of ending the caller's loop.
        /// </summary>
        private void JoinWithWall(Floor floor, Wall wall)
        {
            try
            {
                if (!JoinGeometryUtils.AreElementsJoined(_doc, floor, wall))
                    JoinGeometryUtils.JoinGeometry(_doc, floor, wall);
            }
            catch (ApplicationException)
            {
                _resultService.Add(
                    string.Format(Language.GetItem("msg40"), floor.Id, wall.Id),
                    ResultItemType.Warning);
            }
        }

        /// <summary>
        /// Collects floors stored on the room under both build keys. Ids that no longer resolve to
        /// a Floor are dropped.
        /// </summary>
        private IEnumerable<Floor> GetFinishingFloors(RoomWrapper roomWrapper)
        {
            return ExtensibleStorageService.GetElementIdsInExtStorage(roomWrapper.Room, BuildingElementType.FloorUnderWalls)
                .Concat(ExtensibleStorageService.GetElementIdsInExtStorage(roomWrapper.Room, BuildingElementType.FloorAboveWalls))
                .Select(id => _doc.GetElement(id)).OfType<Floor>();
        }

        /// <summary>
        /// Grows a chain of walls joined to one another that run in the same direction as the
        /// starting wall. The list grows while the index loop reads its Count, so newly added walls
        /// are searched too. A wall without a location curve gives a chain of just itself.
        /// </summary>
        private List<Wall> GetWallsAlong(Wall wall)
        {
            var walls = new List<Wall> { wall };
            if (!(wall.Location is LocationCurve wallLocation))
                return walls;

            // получение стен соединенных с текущей, но параллельных ей
            for (var i = 0; i < walls.Count; i++)
            {
                var joinedParallelWalls = GetJoinedElements<Wall>(walls[i])
                    .Where(joinedWall => walls.All(w => w.Id != joinedWall.Id)
                                         && joinedWall.Location is LocationCurve joinedWallLocation &&
                                         wallLocation.Curve.IsSameDirection(joinedWallLocation.Curve)).ToList();
                walls.AddRange(joinedParallelWalls);
            }

            return walls;
        }

        /// <summary>
        /// Resolves the ids joined to the element in _doc and keeps only elements of type T.
        /// </summary>
        private IEnumerable<T> GetJoinedElements<T>(Element element) where T : Element
        {
            return JoinGeometryUtils.GetJoinedElements(_doc, element).Select(id => _doc.GetElement(id)).OfType<T>();
        }

        /// <summary>
        /// Sorts the room's build history by run ticks, then build order, and returns the first
        /// step's condition with finishing walls enabled. Returns null when the room is null or no
        /// such condition exists.
        /// </summary>
        private static ConditionItem GetFirstWallConditionFromBuildHistory(Room room)
        {
            if (room == null)
                return null;
            return ExtensibleStorageService.GetFinishingBuildHistoryFromExtStorage(room, "ModPlus_renreRa_finishingBuildHistory")
                .OrderBy(step => step.BuildRunTicks)
                .ThenBy(step => step.BuildOrder)
                .Select(step => step.Configuration?.Conditions.FirstOrDefault(condition => condition.WallGroupBoxVisible))
                .FirstOrDefault(condition => condition != null);
        }

        /// <summary>
        /// Linked openings always count. A neighbour whose stored finishing walls include any of
        /// the opening's walls does not count. Otherwise the neighbour counts when created walls
        /// are included or none of its stored walls still exist, which is also true when it has
        /// none stored.
        /// </summary>
        private bool ShouldAddNextRoomFinishing(OpeningInfo openingInfo, Room nextRoom, bool includeCreatedWalls)
        {
            if (openingInfo.IsFromLink)
                return true;

            var nextRoomWallIds = ExtensibleStorageService.GetElementIdsInExtStorage(nextRoom, BuildingElementType.Wall);

            if (nextRoomWallIds.Any(noWallId => openingInfo.WallIds.Contains(noWallId)))
                return false;

            return includeCreatedWalls ||
                   nextRoomWallIds.All(id => _doc.GetElement(id) == null);
        }

        /// <summary>
        /// For a linked opening, or a wall that is not among the room's stored finishing walls, the
        /// opening's wall is the base. Otherwise the opening's host is used if it is a Wall,
        /// falling back to the opening's wall.
        /// </summary>
        private static Wall GetOpeningBaseWall(OpeningInfo openingInfo, Element opening, Room room)
        {
            if (openingInfo.IsFromLink || !ExtensibleStorageService.GetElementIdsInExtStorage(room, BuildingElementType.Wall)
                    .Contains(openingInfo.Wall.Id))
                return openingInfo.Wall;

            var openingHost = opening is FamilyInstance familyInstance
                ? familyInstance.Host
                : opening is Autodesk.Revit.DB.Opening opening1
                    ? opening1.Host
                    : null;

            return openingHost as Wall ?? openingInfo.Wall;
        }

        /// <summary>
        /// Keeps the longest loop as the outer boundary, plus any loop whose first end point lies
        /// inside it. Loops outside it are dropped. For example, loops of length 40, 4 and 3 with
        /// only the 4 inside give a result of 40 and 4.
        /// </summary>
        private IList<CurveLoop> GetValidCurveLoops(PlanarFace planarFace)
        {
            // объединяем коллинеарные кривые
            var loops = GeometryHelper.MergeCollinearCurves(planarFace.GetEdgesAsCurveLoops());

            if (loops.Count == 1)
                return loops;

            var firstCurveLoop = loops.OrderByDescending(cl => cl.GetExactLength()).FirstOrDefault();
            if (firstCurveLoop == null)
                return loops;

            var result = new List<CurveLoop> { firstCurveLoop };

            foreach (var curveLoop in loops)
            {
                if (curveLoop == firstCurveLoop)
                    continue;
                var start = curveLoop.GetEndPoints().First();
                if (start.IsPointInsideCurveLoop(firstCurveLoop))
                {
                    result.Add(curveLoop);
                }
            }

            return result;
        }
    }
}
