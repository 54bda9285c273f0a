/*
 * Creates, replays and refreshes room finishing (floors under and above walls, walls, ceilings and
 * baseboards) in the active Revit document for a fixed list of room wrappers. Create turns each
 * configuration condition that matches rooms into a build step with a new step id, totals the
 * progress steps, runs every step inside one transaction group and stores each room's build
 * history in extensible storage. Update reads that stored history, keeps only steps whose ids
 * still appear on elements in the room, removes walls and baseboards, then replays the surviving
 * steps in their original order. Both paths run each step through BuildConfiguration, while
 * CountSteps follows the same stages to size the progress bar. The result and progress services
 * are shared with every sub-service, and room wrappers have their transient state reset after each
 * step.
 */
namespace renreRa.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Enums;
    using Helpers;
    using RenbeRia;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Services;
    using ModPlusAPI.Windows;
    using Models;

    /// <summary>
    /// Сервис-менеджер создания отделки
    /// </summary>
    public partial class FinishingService
    {
        /// <summary>
        /// Rooms this instance works on, fixed at construction; Create filters them per condition,
        /// while Update and the history helpers keep only those whose Document equals _doc.
        /// </summary>
        private readonly IList<RoomWrapper> _allRooms;
        private readonly FloorService _floorService;
        private readonly WallsCreateService _wallCreateService;
        private readonly BaseboardCreateService _baseboardCreateService;
        /// <summary>
        /// Collects messages from this class and from every sub-service it is handed to; shown once
        /// at the end of a successful Create or Update.
        /// </summary>
        private readonly ResultService _resultService;
        /// <summary>
        /// Progress tracker shared by the floor, wall, baseboard and ceiling services; Start is
        /// called before any stage or step, and it is disposed in the finally block of Create and
        /// Update.
        /// </summary>
        private readonly BuildProgressService _buildProgressService;
        private readonly Document _doc;
        private readonly JoinWallsService _joinWallsService;
        private readonly EditeSketchService _editeSketchService;
        private readonly CeilingService _ceilingService;
        /// <summary>
        /// Element kinds that HasAutoCreatedFinishing looks for to detect finishing in a room that
        /// has no stored build history.
        /// </summary>
        private static readonly BuildingElementType[] AutoCreatedElementTypes =
        {
            BuildingElementType.Floor,
            BuildingElementType.FloorUnderWalls,
            BuildingElementType.FloorAboveWalls,
            BuildingElementType.Wall,
            BuildingElementType.Ceiling,
            BuildingElementType.Baseboard
        };

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="FinishingService"/>
        /// </summary>
        /// <param name="allRooms">Все помещения</param>
        public FinishingService(IList<RoomWrapper> allRooms)
        {
            // The document is captured once; rooms whose Document differs from it get no history
            // read or written.
            _doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            _allRooms = allRooms;
            _resultService = new ResultService();
            _buildProgressService = new BuildProgressService();
            // Construction order matters: the result and progress services must exist before the
            // services that receive them, and the ceiling service needs the sketch editor built on
            // the line before it.
            _floorService = new FloorService(_resultService, _buildProgressService);
            _wallCreateService = new WallsCreateService(_resultService, _buildProgressService);
            _baseboardCreateService = new BaseboardCreateService(_resultService, _buildProgressService);
            _joinWallsService = new JoinWallsService(_doc);
            _editeSketchService = new EditeSketchService(_doc, _resultService);
            _ceilingService = new CeilingService(_resultService, _editeSketchService, _buildProgressService);
        }

        /// <summary>
        /// Создать отделку
        /// </summary>
        /// <param name="dataCache">Данные о кэше в данный момент</param>
        /// <param name="configurationItem">Основная конфигурация</param>
        public void Create(DataCache dataCache, ConfigurationItem configurationItem)
        {
            SafeExecute.Execute(() =>
            {
                #region Комбинации, к обработке
                // One timestamp for the whole run, stored on every step as BuildRunTicks so that
                // GetReplaySteps can order steps from different runs chronologically, with
                // BuildOrder ordering steps inside one run.
                var buildRunTicks = DateTime.UtcNow.Ticks;
                // buildOrder advances only for conditions that yield a step, conditionOrder for
                // every condition; with three conditions where the second matches no rooms, the
                // steps get BuildOrder 0 and 1 but condition numbers 1 and 3.
                var buildOrder = 0;
                var conditionOrder = 0;
                var buildingSteps = new List<(int ConditionNumber, IList<RoomWrapper> Rooms, FinishingBuildStepItem BuildStep)>();

                foreach (var conditionItem in configurationItem.Conditions)
                {
                    conditionOrder++;

                    // A condition whose filter has no equality parameters applies to every room;
                    // otherwise only rooms the filter matches are kept.
                    var rooms = conditionItem.RoomFilter.EqualityParameters.Any()
                        ? _allRooms
                            .Where(r => conditionItem.RoomFilter.IsMatch(r.Room))
                            .ToList()
                        : _allRooms.ToList();

                    // With no matching rooms no step is created, so nothing is built or recorded;
                    // an error is reported only when the condition would have built at least one
                    // kind of element.
                    if (!rooms.Any())
                    {
                        if (HasVisibleFinishingGroups(conditionItem))
                            _resultService.Add(
                                string.Format(Language.GetItem("msg2"), conditionItem.RoomFilter.EqualityParametersString),
                                ResultItemType.Error);

                        continue;
                    }

                    var buildStep = CreateBuildStep(configurationItem, conditionItem, buildRunTicks, buildOrder++);

                    buildingSteps.Add((conditionOrder, rooms, buildStep));
                }

                // The total is computed before anything is built, with isUpdate false and no
                // step-id maps, so every matched room counts for each active stage of its step.
                var totalSteps = buildingSteps.Sum(b => CountSteps(b.BuildStep, b.Rooms, false, null, null, null, null));

                // The second argument is the number of all configured conditions, including those
                // skipped for having no rooms.
                _buildProgressService.Start(totalSteps, configurationItem.Conditions.Count);
                #endregion

                try
                {
                    // Every transaction of the run sits in this group and Assimilate merges them
                    // into one undo entry; if an exception leaves the block before Assimilate,
                    // disposing the started group rolls the whole run back.
                    using (var buildTransactionGroup = new TransactionGroup(
                               ModPlus.UiApplication.ActiveUIDocument.Document,
                               Language.GetPluginLocalName(ModPlusConnector.Instance)))
                    {
                        buildTransactionGroup.Start();
                        // History is loaded before any step runs so UpdateBuildHistory can drop
                        // older steps that a new removing step overlaps; every active-document
                        // room gets an entry, possibly empty.
                        var buildHistoryByRoom = GetBuildHistoryByRoom();
                        // Only rooms of steps that finished without throwing are collected, and
                        // only their history is written back.
                        var touchedRoomIds = new HashSet<ElementId>();

                        foreach (var (conditionNumber, rooms, buildStep) in buildingSteps)
                        {
                            try
                            {
                                // If BuildConfiguration throws, the history update and room
                                // collection for that step are skipped, the finally block still
                                // runs, and the exception leaves the loop, so later steps do not
                                // run.
                                BuildConfiguration(buildStep, rooms, dataCache, conditionNumber);
                                UpdateBuildHistory(buildHistoryByRoom, rooms, buildStep);
                                foreach (var room in rooms)
                                    touchedRoomIds.Add(room.Id);
                            }
                            finally
                            {
                                // Reset runs even on failure because the same wrappers can be
                                // matched by several conditions and must not carry state into the
                                // next step.
                                ResetTransientState(rooms);
                            }
                        }

                        // The history write is its own transaction inside the group, after all
                        // steps, so undoing the run also undoes the stored history.
                        SaveFinishingSettings(buildHistoryByRoom, touchedRoomIds);

                        buildTransactionGroup.Assimilate();
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation ends the run without showing results; the finally block still
                    // disposes the progress service and the unassimilated group has already been
                    // rolled back.
                    return;
                }
                finally
                {
                    _buildProgressService.Dispose();
                }

                _resultService.Show(ModPlus.GetRevitWindowHandle());
            });
        }

        /// <summary>
        /// Обновить отделку
        /// </summary>
        /// <param name="dataCache">Данные о кэше в данный момент</param>
        public void Update(DataCache dataCache)
        {
            SafeExecute.Execute(() =>
            {
                var buildHistoryByRoom = new Dictionary<ElementId, List<FinishingBuildStepItem>>();
                // Only active-document rooms are kept; ToDictionary throws if two wrappers share a
                // room id.
                var roomsById = _allRooms
                    .Where(r => _doc.Equals(r.Document))
                    .ToDictionary(r => r.Id, r => r);
                var rooms = roomsById.Values.ToList();
                // Collects, per room, the step ids found on elements of all six finishing kinds;
                // GetActualBuildHistory uses it to keep a history step if any element in the room
                // still carries its id.
                var floorStepIdsByRoom = GetStepIdsByRoom(
                    rooms,
                    BuildingElementType.Floor,
                    BuildingElementType.FloorUnderWalls,
                    BuildingElementType.FloorAboveWalls,
                    BuildingElementType.Ceiling,
                    BuildingElementType.Wall,
                    BuildingElementType.Baseboard);
                // Used as the floor map during replay and covers only floors under and above
                // walls, so the floor stages target rooms that still have one of those two kinds
                // from the step.
                var floorOnlyStepIdsByRoom = GetStepIdsByRoom(
                    rooms,
                    BuildingElementType.FloorUnderWalls,
                    BuildingElementType.FloorAboveWalls);
                // These maps are built before anything is removed, so the wall and baseboard maps
                // still list rooms whose elements of that kind are deleted below.
                var ceilingStepIdsByRoom = GetStepIdsByRoom(rooms, BuildingElementType.Ceiling);
                var wallStepIdsByRoom = GetStepIdsByRoom(rooms, BuildingElementType.Wall);
                var baseboardStepIdsByRoom = GetStepIdsByRoom(rooms, BuildingElementType.Baseboard);
                // Rooms whose history shrank; only these are written back by SaveBuildHistory.
                var changedBuildHistoryRoomIds = new HashSet<ElementId>();
                try
                {
                    using (var buildTransactionGroup = new TransactionGroup(
                               ModPlus.UiApplication.ActiveUIDocument.Document,
                               Language.GetPluginLocalName(ModPlusConnector.Instance)))
                    {
                        buildTransactionGroup.Start();
                        #region Комбинации, к обработке
                        foreach (var room in roomsById.Values)
                        {
                            var roomBuildHistory = ExtensibleStorageService.GetFinishingBuildHistoryFromExtStorage(
                                room.Room,
                                "ModPlus_renreRa_finishingBuildHistory");

                            // A room without stored history is skipped; an error is added only
                            // when auto-created finishing elements are found in it.
                            if (!roomBuildHistory.Any())
                            {
                                if (HasAutoCreatedFinishing(room.Room))
                                    _resultService.Add(Language.GetItem("msg33"), room.Id.ToString(), ResultItemType.Error);
                                continue;
                            }

                            // Example: stored steps A, B and C, with elements in the room carrying
                            // ids A and C only, give history A and C, and the room is marked
                            // changed; if no element carries any id, the history becomes empty.
                            var actualBuildHistory = GetActualBuildHistory(roomBuildHistory, floorStepIdsByRoom, room.Id);
                            if (actualBuildHistory.Count != roomBuildHistory.Count)
                            {
                                changedBuildHistoryRoomIds.Add(room.Id);
                                roomBuildHistory = actualBuildHistory;
                            }

                            // A room whose history became empty is not replayed, but it stays in
                            // the changed set and is saved with an empty history.
                            if (!roomBuildHistory.Any())
                                continue;

                            buildHistoryByRoom[room.Id] = roomBuildHistory;
                        }

                        var roomsToReplay = rooms.Where(room => buildHistoryByRoom.ContainsKey(room.Id)).ToList();
                        // Steps are merged across rooms by StepId, ordered by run and then by
                        // order, and each is paired with the selected rooms whose history contains
                        // it.
                        var replaySteps = GetReplaySteps(buildHistoryByRoom)
                            .Select(buildStep => (BuildStep: buildStep, Rooms: GetTargetRooms(buildStep, buildHistoryByRoom, roomsById)))
                            .Where(replayStep => replayStep.Rooms.Any())
                            .ToList();
                        // One progress step per replayed room for the removal stage, plus each
                        // replay step counted in update mode, which skips the removal count and
                        // limits each stage to rooms that carry the step's id.
                        var totalProgressSteps = roomsToReplay.Count +
                                                 replaySteps.Sum(replayStep => CountSteps(
                                                     replayStep.BuildStep,
                                                     replayStep.Rooms,
                                                     true,
                                                     floorOnlyStepIdsByRoom,
                                                     ceilingStepIdsByRoom,
                                                     wallStepIdsByRoom,
                                                     baseboardStepIdsByRoom));
                        _buildProgressService.Start(totalProgressSteps, replaySteps.Count);
                        _buildProgressService.BeginStage(Language.GetItem("t115"), roomsToReplay.Count);
                        // Walls and baseboards of every replayed room are removed before any step
                        // runs; floors and ceilings are left in place and their services get
                        // isUpdate true instead.
                        foreach (var room in roomsToReplay)
                        {
                            _buildProgressService.Step();
                            RemoveCreatedElements(
                                room,
                                new HashSet<BuildingElementType>
                                {
                                    BuildingElementType.Wall,
                                    BuildingElementType.Baseboard
                                });
                        }

                        for (var replayStepIndex = 0; replayStepIndex < replaySteps.Count; replayStepIndex++)
                        {
                            var (buildStep, stepRooms) = replaySteps[replayStepIndex];
                            try
                            {
                                // All selected rooms are passed as the wider room set, and the
                                // condition number is the 1-based replay position rather than the
                                // original condition index.
                                BuildConfiguration(
                                    buildStep,
                                    stepRooms,
                                    rooms,
                                    dataCache,
                                    replayStepIndex + 1,
                                    true,
                                    floorOnlyStepIdsByRoom,
                                    ceilingStepIdsByRoom,
                                    wallStepIdsByRoom,
                                    baseboardStepIdsByRoom);
                            }
                            finally
                            {
                                ResetTransientState(stepRooms);
                            }
                        }

                        #endregion

                        // Rooms whose history did not change keep their stored history untouched.
                        SaveBuildHistory(buildHistoryByRoom, changedBuildHistoryRoomIds, roomsById);

                        buildTransactionGroup.Assimilate();
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                finally
                {
                    _buildProgressService.Dispose();
                }

                _resultService.Show(ModPlus.GetRevitWindowHandle());
            });
        }

        /// <summary>
        /// Обновить параметры
        /// </summary>
        /// <param name="configurationItem">Основная конфигурация</param>
        public void UpdateParameters(ConfigurationItem configurationItem)
        {
            SafeExecute.Execute(() =>
            {
                // With no rooms the user sees a message and nothing is changed.
                if (!_allRooms.Any())
                {
                    MessageBox.Show(Language.GetItem("msg1"), MessageBoxIcon.Close);
                    return;
                }

                var rooms = _allRooms.Select(r => r.Room).ToList();
                using (var transactionGroup = new TransactionGroup(ModPlus.UiApplication.ActiveUIDocument.Document, Language.GetPluginLocalName(ModPlusConnector.Instance)))
                {
                    transactionGroup.Start();

                    // Messages go to the result service but are not shown by this method.
                    CopyParameterValueHelper.UpdateParameters(rooms, configurationItem, _resultService);

                    transactionGroup.Assimilate();
                }
            });
        }

        /// <summary>
        /// Removes one floor kind from each room; used when the floor group is visible but has no
        /// types for that layer, and takes no progress steps, matching CountSteps, which counts
        /// floors only when types exist.
        /// </summary>
        private void RemoveCreatedFloors(IList<RoomWrapper> rooms, BuildingElementType kindFloor)
        {
            foreach (var room in rooms)
            {
                RemoveCreatedElements(room, new HashSet<BuildingElementType> { kindFloor });
            }
        }

        /// <summary>
        /// One progress step per room, matching the rooms.Count that CountSteps adds for removal;
        /// the kinds removed follow the condition's visible groups and can be walls, baseboards,
        /// both or none.
        /// </summary>
        private void RemoveCreatedWallsAndBaseboards(IList<RoomWrapper> rooms, ConditionItem conditionItem)
        {
            foreach (var room in rooms)
            {
                _buildProgressService.Step();
                RemoveCreatedElements(room, GetRemovableElementTypes(conditionItem));
            }
        }

        /// <summary>
        /// Create-path overload: the target rooms double as the wider room set and no step-id maps
        /// are passed, so every room takes every active stage.
        /// </summary>
        private void BuildConfiguration(FinishingBuildStepItem buildStep, IList<RoomWrapper> rooms, DataCache dataCache, int conditionNumber)
        {
            BuildConfiguration(
                buildStep,
                rooms,
                rooms,
                dataCache,
                conditionNumber,
                false,
                null,
                null,
                null,
                null);
        }

        /// <summary>
        /// Stages run in a fixed order: removal (create only), floors under walls, walls, floors
        /// above walls, ceilings, baseboards with joins, a wall offset and bounding transaction,
        /// per-room sketch edits and wall joins, then floor-to-wall joins. A null step-id map means
        /// that stage targets all rooms.
        /// </summary>
        private void BuildConfiguration(
            FinishingBuildStepItem buildStep,
            IList<RoomWrapper> rooms,
            IList<RoomWrapper> allRooms,
            DataCache dataCache,
            int conditionNumber,
            bool isUpdate,
            IReadOnlyDictionary<ElementId, HashSet<string>> floorStepIdsByRoom = null,
            IReadOnlyDictionary<ElementId, HashSet<string>> ceilingStepIdsByRoom = null,
            IReadOnlyDictionary<ElementId, HashSet<string>> wallStepIdsByRoom = null,
            IReadOnlyDictionary<ElementId, HashSet<string>> baseboardStepIdsByRoom = null)
        {
            var configurationItem = buildStep.Configuration;
            // A step's configuration carries exactly one condition, placed there by
            // CreateBuildStepConfiguration; without one, or without rooms, nothing is done.
            var conditionItem = configurationItem.Conditions
                .FirstOrDefault();
            if (conditionItem == null || !rooms.Any())
                return;

            _buildProgressService.BeginCondition(conditionNumber);

            // With null maps all four lists contain every room; with maps each holds only rooms
            // whose elements of that kind carry this step's id.
            var floorRooms = GetRoomsWithStepId(rooms, floorStepIdsByRoom, buildStep.StepId);
            var ceilingRooms = GetRoomsWithStepId(rooms, ceilingStepIdsByRoom, buildStep.StepId);
            var wallRooms = GetRoomsWithStepId(rooms, wallStepIdsByRoom, buildStep.StepId);
            var baseboardRooms = GetRoomsWithStepId(rooms, baseboardStepIdsByRoom, buildStep.StepId);

            // Removal happens here only when creating; in update the caller has already removed
            // walls and baseboards.
            if (!isUpdate && configurationItem.RemoveCreatedFinishingElements)
            {
                _buildProgressService.BeginStage(Language.GetItem("t115"), rooms.Count);
                RemoveCreatedWallsAndBaseboards(rooms, conditionItem);
            }

            List<WallWrapper> resultWalls = null;
            if (conditionItem.FloorGroupBoxVisible)
            {
                // Floors under walls are created before the walls themselves; with no types for
                // this layer, existing floors of that kind are removed instead.
                var floorTypes = conditionItem.GetFloorTypeItemsUnderWalls();
                if (floorTypes.Any())
                {
                    _buildProgressService.BeginStage(Language.GetItem("t2"), floorRooms.Count);
                    _floorService.Create(buildStep, floorTypes, floorRooms, allRooms, dataCache, true, isUpdate);
                }
                else
                {
                    RemoveCreatedFloors(floorRooms, BuildingElementType.FloorUnderWalls);
                }
            }

            if (conditionItem.WallGroupBoxVisible && wallRooms.Any())
            {
                _buildProgressService.BeginStage(Language.GetItem("t10"), wallRooms.Count);
                resultWalls = _wallCreateService.Create(buildStep, wallRooms, dataCache);
            }

            // Rooms whose sketch was edited for the floors above walls, so the baseboard stage
            // does not edit them again.
            var editedSketchRoomIds = new HashSet<ElementId>();

            if (conditionItem.FloorGroupBoxVisible)
            {
                var floorTypes = conditionItem.GetFloorTypeItemsAboveWalls();
                if (floorTypes.Any())
                {
                    foreach (var room in floorRooms)
                    {
                        // Only rooms with a link boundary wall get their sketch edited before the
                        // floors above walls are created.
                        if (room.HasLinkBoundaryWall)
                        {
                            _editeSketchService.EditeSketchForFinishingWalls(room);
                            editedSketchRoomIds.Add(room.Id);
                        }
                    }

                    _buildProgressService.BeginStage(Language.GetItem("t2"), floorRooms.Count);
                    _floorService.Create(buildStep, floorTypes, floorRooms, allRooms, dataCache, false, isUpdate);
                }
                else
                {
                    RemoveCreatedFloors(floorRooms, BuildingElementType.FloorAboveWalls);
                }
            }

            if (conditionItem.CeilingGroupBoxVisible)
            {
                _buildProgressService.BeginStage(Language.GetItem("t9"), ceilingRooms.Count);
                _ceilingService.Create(buildStep, ceilingRooms, dataCache);
            }

            // Baseboards also need a valid selected baseboard; CountSteps checks the same two
            // flags, and an empty room list adds nothing there.
            if (conditionItem.BaseboardGroupBoxVisible && conditionItem.SelectedBaseboard.IsValid && baseboardRooms.Any())
            {
                // Плинтус может создаваться в помещении без чистового пола
                foreach (var room in baseboardRooms.Where(room => !editedSketchRoomIds.Contains(room.Id)))
                {
                    if (room.HasLinkBoundaryWall)
                        _editeSketchService.EditeSketchForFinishingWalls(room);
                }

                _buildProgressService.BeginStage(Language.GetItem("t54"), baseboardRooms.Count);
                _baseboardCreateService.Create(buildStep, baseboardRooms, dataCache);

                // Joins run only after all baseboards in the step exist.
                foreach (var room in baseboardRooms)
                {
                    _joinWallsService.JoinBaseboards(room.BoundarySegmentsForJoinsBaseboards);
                }
            }

            // В данном месте мы создали полы, стены и плинтуса
            // Теперь я хочу настроить стены. Сделать так, чтобы их нижняя граница была относительно уровня помещения и пометить их как 'ограничивающий элемент'

            if (resultWalls is not null && resultWalls.Any())
            {
                // A separate transaction whose failures go to FailureProcessor.Instance with
                // forced modal handling, and are cleared if it rolls back.
                using (var wallsTransaction = new Transaction(_doc, "Set wall offset and border room"))
                {
                    var failureHandlingOptions = wallsTransaction.GetFailureHandlingOptions();
                    failureHandlingOptions.SetClearAfterRollback(true);
                    failureHandlingOptions.SetForcedModalHandling(true);

                    failureHandlingOptions.SetFailuresPreprocessor(FailureProcessor.Instance);
                    wallsTransaction.SetFailureHandlingOptions(failureHandlingOptions);
                    wallsTransaction.Start();

                    foreach (var wall in resultWalls.Where(w => w.IsBottomWall))
                    {
                        wall.SetOffset(configurationItem.IsBottomOffsetRoomLevel);
                    }

                    foreach (var wall in resultWalls.Where(w => !w.IsBorderRoom))
                    {
                        wall.SetBorderRoom();
                    }

                    wallsTransaction.Commit();
                }
            }

            // Runs whenever the wall group is visible, even when no walls were created; this is
            // the second of the two wall steps per room that CountSteps counts.
            if (conditionItem.WallGroupBoxVisible)
            {
                _buildProgressService.BeginStage(Language.GetItem("t10"), wallRooms.Count);
                foreach (var room in wallRooms)
                {
                    _buildProgressService.Step();
                    // Every wall room has its sketch edited here, including rooms already edited
                    // for floors or baseboards.
                    _editeSketchService.EditeSketchForFinishingWalls(room);

                    if (configurationItem.JoinFinishingWalls)
                        _joinWallsService.JoinWalls(
                            room.BoundarySegmentsForJoinsWalls,
                            configurationItem.AttachingFinishingToBase);
                }
            }

            // Called even without new walls, with an empty list in that case.
            _floorService.JoinWithFinishingWalls(floorRooms, resultWalls ?? new List<WallWrapper>());
        }

        /// <summary>
        /// Follows BuildConfiguration stage by stage. Example in create mode with removal on and 5
        /// rooms, both floor layers typed, and walls, ceiling and a valid baseboard active: 5 + 5 +
        /// 5 + 10 + 5 + 5 = 35 steps.
        /// </summary>
        private static int CountSteps(
            FinishingBuildStepItem buildStep,
            IList<RoomWrapper> rooms,
            bool isUpdate,
            IReadOnlyDictionary<ElementId, HashSet<string>> floorStepIdsByRoom = null,
            IReadOnlyDictionary<ElementId, HashSet<string>> ceilingStepIdsByRoom = null,
            IReadOnlyDictionary<ElementId, HashSet<string>> wallStepIdsByRoom = null,
            IReadOnlyDictionary<ElementId, HashSet<string>> baseboardStepIdsByRoom = null)
        {
            var configurationItem = buildStep.Configuration;
            var conditionItem = configurationItem.Conditions
                .FirstOrDefault();
            if (conditionItem == null || !rooms.Any())
                return 0;

            var steps = 0;
            if (!isUpdate && configurationItem.RemoveCreatedFinishingElements)
                steps += rooms.Count;

            if (conditionItem.FloorGroupBoxVisible)
            {
                var floorRoomsCount = GetRoomsWithStepId(rooms, floorStepIdsByRoom, buildStep.StepId).Count;
                if (conditionItem.GetFloorTypeItemsUnderWalls().Any())
                    steps += floorRoomsCount;
                if (conditionItem.GetFloorTypeItemsAboveWalls().Any())
                    steps += floorRoomsCount;
            }

            if (conditionItem.WallGroupBoxVisible)
                steps += GetRoomsWithStepId(rooms, wallStepIdsByRoom, buildStep.StepId).Count * 2;

            if (conditionItem.CeilingGroupBoxVisible)
                steps += GetRoomsWithStepId(rooms, ceilingStepIdsByRoom, buildStep.StepId).Count;

            if (conditionItem.BaseboardGroupBoxVisible && conditionItem.SelectedBaseboard.IsValid)
                steps += GetRoomsWithStepId(rooms, baseboardStepIdsByRoom, buildStep.StepId).Count;

            return steps;
        }

        /// <summary>
        /// Every active-document room gets an entry, empty when the room has no stored history.
        /// </summary>
        private Dictionary<ElementId, List<FinishingBuildStepItem>> GetBuildHistoryByRoom()
        {
            var buildHistoryByRoom = new Dictionary<ElementId, List<FinishingBuildStepItem>>();

            foreach (var room in _allRooms.Where(r => _doc.Equals(r.Document)))
            {
                buildHistoryByRoom[room.Id] = ExtensibleStorageService.GetFinishingBuildHistoryFromExtStorage(
                    room.Room,
                    "ModPlus_renreRa_finishingBuildHistory");
            }

            return buildHistoryByRoom;
        }

        /// <summary>
        /// The id is a new GUID in "N" format (32 hex digits, no hyphens); GetStepIdsByRoom later
        /// compares it with the step id parameter read from elements.
        /// </summary>
        private static FinishingBuildStepItem CreateBuildStep(
            ConfigurationItem configurationItem,
            ConditionItem conditionItem,
            long buildRunTicks,
            int buildOrder)
        {
            var buildStepConfiguration = CreateBuildStepConfiguration(configurationItem, conditionItem);

            return new FinishingBuildStepItem
            {
                StepId = Guid.NewGuid().ToString("N"),
                BuildRunTicks = buildRunTicks,
                BuildOrder = buildOrder,
                Configuration = buildStepConfiguration
            };
        }

        private static ConfigurationItem CreateBuildStepConfiguration(
            ConfigurationItem configurationItem,
            ConditionItem conditionItem)
        {
            // The configuration is rebuilt from its DTO and its conditions are replaced by this
            // one condition rebuilt the same way, so each step holds a single condition.
            var buildStepConfiguration = Factories.ConfigurationDtoItemFactory.CreateFromDto(
                Factories.ConfigurationDtoItemFactory.ToDto(configurationItem),
                configurationItem.Name);
            buildStepConfiguration.Conditions.Clear();
            buildStepConfiguration.Conditions.Add(
                Factories.ConditionDtoItemFactory.CreateFromDto(Factories.ConditionDtoItemFactory.ToDto(conditionItem)));
            return buildStepConfiguration;
        }

        private void UpdateBuildHistory(
            IDictionary<ElementId, List<FinishingBuildStepItem>> buildHistoryByRoom,
            IEnumerable<RoomWrapper> rooms,
            FinishingBuildStepItem buildStep)
        {
            // Rooms from other documents are skipped; a room without an entry gets a new list.
            foreach (var room in rooms.Where(r => _doc.Equals(r.Document)))
            {
                if (!buildHistoryByRoom.TryGetValue(room.Id, out var buildHistory))
                {
                    buildHistory = new List<FinishingBuildStepItem>();
                    buildHistoryByRoom[room.Id] = buildHistory;
                }

                // When a step removes earlier finishing, older steps whose visible element groups
                // are all visible in the new step are dropped from the room's history, since their
                // elements are gone.
                if (buildStep.Configuration.RemoveCreatedFinishingElements)
                {
                    buildHistory.RemoveAll(existingStep => IsOverlappingBuildStep(existingStep, buildStep));
                }

                // The new step is added last, keeping each room's history in build order.
                buildHistory.Add(buildStep);
            }
        }

        /// <summary>
        /// Writes only touched rooms; a room without an entry is written with an empty history.
        /// </summary>
        private void SaveFinishingSettings(
            IDictionary<ElementId, List<FinishingBuildStepItem>> buildHistoryByRoom,
            ICollection<ElementId> touchedRoomIds)
        {
            // Nothing is written, and no transaction opened, when no step completed.
            if (!touchedRoomIds.Any())
                return;

            using (var extTransaction = new Transaction(_doc, "Set settings"))
            {
                extTransaction.Start();
                foreach (var room in _allRooms.Where(r => _doc.Equals(r.Document) && touchedRoomIds.Contains(r.Id)))
                {
                    ExtensibleStorageService.SetFinishingBuildHistoryInExtStorage(
                        room.Room,
                        "ModPlus_renreRa_finishingBuildHistory",
                        buildHistoryByRoom.TryGetValue(room.Id, out var buildHistory)
                            ? buildHistory
                            : new List<FinishingBuildStepItem>());
                }

                extTransaction.Commit();
            }
        }

        private void SaveBuildHistory(
            IDictionary<ElementId, List<FinishingBuildStepItem>> buildHistoryByRoom,
            IEnumerable<ElementId> roomIds,
            IReadOnlyDictionary<ElementId, RoomWrapper> roomsById)
        {
            // Duplicates are dropped and ids without a selected room are ignored; an empty result
            // opens no transaction.
            var uniqueRoomIds = roomIds
                .Distinct()
                .Where(roomsById.ContainsKey)
                .ToList();
            if (!uniqueRoomIds.Any())
                return;

            using (var extTransaction = new Transaction(_doc, "Set finishing build history"))
            {
                extTransaction.Start();
                foreach (var roomId in uniqueRoomIds)
                {
                    ExtensibleStorageService.SetFinishingBuildHistoryInExtStorage(
                        roomsById[roomId].Room,
                        "ModPlus_renreRa_finishingBuildHistory",
                        buildHistoryByRoom.TryGetValue(roomId, out var buildHistory)
                            ? buildHistory
                            : new List<FinishingBuildStepItem>());
                }

                extTransaction.Commit();
            }
        }

        /// <summary>
        /// An existing step is overlapped when every element group visible in it is also visible
        /// in the new step; a step with no condition never overlaps.
        /// </summary>
        private static bool IsOverlappingBuildStep(FinishingBuildStepItem existingStep, FinishingBuildStepItem newStep)
        {
            var existingCondition = existingStep.Configuration.Conditions.FirstOrDefault();
            var newCondition = newStep.Configuration.Conditions.FirstOrDefault();
            if (existingCondition == null || newCondition == null)
                return false;

            // Example: an existing floors-only step is overlapped by a new floors-and-walls step,
            // but an existing walls-and-ceiling step is not overlapped by a new walls-only step.
            return (!existingCondition.FloorGroupBoxVisible || newCondition.FloorGroupBoxVisible) &&
                   (!existingCondition.WallGroupBoxVisible || newCondition.WallGroupBoxVisible) &&
                   (!existingCondition.CeilingGroupBoxVisible || newCondition.CeilingGroupBoxVisible) &&
                   (!existingCondition.BaseboardGroupBoxVisible || newCondition.BaseboardGroupBoxVisible);
        }

        /// <summary>
        /// Returns each distinct StepId once, keeping the first copy met, sorted by BuildRunTicks
        /// and then BuildOrder.
        /// </summary>
        private static List<FinishingBuildStepItem> GetReplaySteps(
            IDictionary<ElementId, List<FinishingBuildStepItem>> buildHistoryByRoom)
        {
            var replayStepsById = new Dictionary<string, FinishingBuildStepItem>();
            foreach (var buildStep in buildHistoryByRoom.Values.SelectMany(history => history))
            {
                if (!replayStepsById.ContainsKey(buildStep.StepId))
                {
                    replayStepsById.Add(buildStep.StepId, buildStep);
                }
            }

            return replayStepsById.Values
                .OrderBy(step => step.BuildRunTicks)
                .ThenBy(step => step.BuildOrder)
                .ToList();
        }

        private static IList<RoomWrapper> GetTargetRooms(
            FinishingBuildStepItem buildStep,
            IDictionary<ElementId, List<FinishingBuildStepItem>> buildHistoryByRoom,
            IReadOnlyDictionary<ElementId, RoomWrapper> selectedRoomsById)
        {
            // Rooms whose history contains this step's id, limited to the selected rooms.
            return buildHistoryByRoom
                .Where(pair => pair.Value.Any(step => step.StepId == buildStep.StepId))
                .Select(pair => pair.Key)
                .Where(selectedRoomsById.ContainsKey)
                .Select(roomId => selectedRoomsById[roomId])
                .ToList();
        }

        /// <summary>
        /// Keeps history steps whose id is found in the room, in their stored order; a room missing
        /// from the map or with no ids gives an empty history.
        /// </summary>
        private static List<FinishingBuildStepItem> GetActualBuildHistory(
            IEnumerable<FinishingBuildStepItem> buildHistory,
            IReadOnlyDictionary<ElementId, HashSet<string>> stepIdsByRoom,
            ElementId roomId)
        {
            if (!stepIdsByRoom.TryGetValue(roomId, out var stepIds) || !stepIds.Any())
                return new List<FinishingBuildStepItem>();

            return buildHistory.Where(step => stepIds.Contains(step.StepId)).ToList();
        }

        /// <summary>
        /// For each room, reads the step id parameter from every element of the given kinds,
        /// skipping null elements and blank ids; repeated ids collapse in the set, and ToDictionary
        /// throws on duplicate room ids.
        /// </summary>
        private Dictionary<ElementId, HashSet<string>> GetStepIdsByRoom(
            IEnumerable<RoomWrapper> rooms,
            params BuildingElementType[] elementTypes)
        {
            return rooms.ToDictionary(
                room => room.Id,
                room => CreateCollectorForElementTypes(room.Room, elementTypes)
                    .ToElements()
                    .Where(element => element != null)
                    .Select(element => element.GetExtParameter("ModPlus_renreRa_StepId"))
                    .Where(stepId => !string.IsNullOrWhiteSpace(stepId))
                    .ToHashSet());
        }

        private static IList<RoomWrapper> GetRoomsWithStepId(
            IEnumerable<RoomWrapper> rooms,
            IReadOnlyDictionary<ElementId, HashSet<string>> stepIdsByRoom,
            string stepId)
        {
            // A null map means no filtering: a copy of all rooms is returned.
            if (stepIdsByRoom == null)
                return rooms.ToList();

            return rooms.Where(room =>
                    stepIdsByRoom.TryGetValue(room.Id, out var roomStepIds) &&
                    roomStepIds.Contains(stepId))
                .ToList();
        }

        /// <summary>
        /// True when the condition shows at least one of the wall, floor, ceiling or baseboard
        /// groups.
        /// </summary>
        private static bool HasVisibleFinishingGroups(ConditionItem conditionItem)
        {
            return conditionItem.WallGroupBoxVisible ||
                   conditionItem.FloorGroupBoxVisible ||
                   conditionItem.CeilingGroupBoxVisible ||
                   conditionItem.BaseboardGroupBoxVisible;
        }

        private static void ResetTransientState(IEnumerable<RoomWrapper> rooms)
        {
            foreach (var room in rooms)
            {
                room.ResetTransientState();
            }
        }

        /// <summary>
        /// Lazily yields walls and then baseboards according to the visible groups; yields nothing
        /// when neither group is visible.
        /// </summary>
        private static IEnumerable<BuildingElementType> GetRemovableElementTypes(ConditionItem conditionItem)
        {
            if (conditionItem.WallGroupBoxVisible)
                yield return BuildingElementType.Wall;
            if (conditionItem.BaseboardGroupBoxVisible)
                yield return BuildingElementType.Baseboard;
        }

        /// <summary>
        /// True when the collector for the auto-created kinds in this room returns an id other than
        /// InvalidElementId.
        /// </summary>
        private bool HasAutoCreatedFinishing(Room room)
        {
            var collector = CreateCollectorForElementTypes(room, AutoCreatedElementTypes);
            return collector.GetElementId() != ElementId.InvalidElementId;
        }

        private bool ElementExists(ElementId elementId) => _doc.GetElement(elementId) != null;
    }
}
