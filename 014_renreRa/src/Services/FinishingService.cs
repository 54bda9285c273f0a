/*
 * Drives the creation of room finishing in the active Revit document. Create turns each condition
 * of a configuration into a build step that has its own single-condition configuration and its
 * matching rooms, sizes the progress bar from those steps, and runs every step inside one
 * transaction group. For each step, BuildConfiguration can first clear earlier walls and
 * baseboards. It then builds floors under walls, walls, floors above walls and baseboards through
 * the shared creation services, sets wall offsets and border rooms, and joins the new elements.
 * Each room keeps a build history in extensible storage, which is loaded once per run, updated
 * after each finished step and written back for the rooms touched. The remaining helpers read step
 * ids from elements, select rooms by step id and order stored steps for replay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RenbeRia;
using RenbeRia.Models;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using renreRa.Enums;
using renreRa.Factories;
using renreRa.Helpers;
using renreRa.Models;
using Language = ModPlusAPI.Language;

namespace renreRa.Services
{
    /// <summary>Контроллер сервиса создания</summary>
    public partial class FinishingService
    {
        /// <summary>
        /// Wrappers for every room the service may build in. Create filters this list per
        /// condition, and the same wrapper can therefore appear in several build steps.
        /// </summary>
        private readonly IList<RoomWrapper> _allRooms;
        private readonly FloorService _floorService;
        private readonly WallsCreateService _wallCreateService;
        private readonly BaseboardCreateService _baseboardCreateService;
        private readonly ResultService _resultService;
        private readonly BuildProgressService _buildProgressService;
        /// <summary>
        /// Active document captured at construction. History reads and writes, element lookups and
        /// the wall-offset transaction all use it, and rooms whose Document differs are skipped for
        /// history.
        /// </summary>
        private readonly Document _doc;
        private readonly JoinWallsService _joinWallsService;

        /// <summary>Initializes a new instance of the <see cref="FinishingService"/> class.</summary>
        /// <param name="allRooms">All rooms</param>
        public FinishingService(IList<RoomWrapper> allRooms)
        {
            _doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            _allRooms = allRooms;
            // The floor, wall and baseboard services all receive this single result service and
            // this single progress service, so their messages and progress steps accumulate in one
            // place that Create shows and disposes.
            _resultService = new ResultService();
            _buildProgressService = new BuildProgressService();
            _floorService = new FloorService(_resultService, _buildProgressService);
            _wallCreateService = new WallsCreateService(_resultService, _buildProgressService);
            _baseboardCreateService = new BaseboardCreateService(_resultService, _buildProgressService);
            _joinWallsService = new JoinWallsService(_doc);
        }

        /// <summary>Создание по заданным настройкам</summary>
        /// <param name="dataCache">Служба кеширования</param>
        /// <param name="configurationItem">Выбранный элемент конфигурации</param>
        public void Create(DataCache dataCache, ConfigurationItem configurationItem)
        {
            SafeExecute.Execute(() =>
            {
                // One tick value is shared by every step of this run. Together with buildOrder, it
                // gives GetReplaySteps a total order across runs.
                var buildRunTicks = DateTime.UtcNow.Ticks;
                var buildOrder = 0;
                // conditionNumber counts every condition, including skipped ones, while buildOrder
                // only advances for steps actually built. For conditions A (no rooms), B and C,
                // the steps get condition numbers 2 and 3 and build orders 0 and 1.
                var conditionNumber = 0;
                var buildSteps = new List<(int ConditionNumber, IList<RoomWrapper> Rooms, FinishingBuildStepItem BuildStep)>();

                foreach (var conditionItem in configurationItem.Conditions)
                {
                    conditionNumber++;
                    // A filter with no equality parameters matches every room. Otherwise only
                    // rooms passing IsMatch are taken.
                    var rooms = conditionItem.RoomFilter.EqualityParameters.Any()
                        ? _allRooms.Where(r => conditionItem.RoomFilter.IsMatch(r.Room)).ToList()
                        : _allRooms.ToList();
                    if (!rooms.Any())
                    {
                        // A condition with no matching rooms produces a warning only when it would
                        // build something, meaning at least one finishing group is visible. In
                        // both cases it produces no step.
                        if (HasVisibleFinishingGroups(conditionItem))
                        {
                            _resultService.Add(
                                string.Format(
                                    Language.GetItem("msg2"),
                                    conditionItem.RoomFilter.EqualityParametersString),
                                ResultItemType.Warning);
                        }

                        continue;
                    }

                    var buildStep = CreateBuildStep(configurationItem, conditionItem, buildRunTicks, buildOrder++);
                    buildSteps.Add((conditionNumber, rooms, buildStep));
                }

                // The total is the sum of CountSteps over the collected steps, which mirrors the
                // Step calls that BuildConfiguration and its services make. The second argument is
                // the full condition count, including skipped conditions, because conditionNumber
                // was taken from that full range.
                _buildProgressService.Start(
                    buildSteps.Sum(b => CountSteps(b.BuildStep, b.Rooms, false)),
                    configurationItem.Conditions.Count);

                try
                {
                    // All transactions of the run are nested in this group, and Assimilate merges
                    // them into one undo entry. If cancellation escapes before Assimilate,
                    // disposing the still-started group rolls the whole run back.
                    using (var group = new TransactionGroup(
                               ModPlus.UiApplication.ActiveUIDocument.Document,
                               Language.GetPluginLocalName(ModPlusConnector.Instance)))
                    {
                        group.Start();

                        // History is loaded once before any step runs and then changed in memory.
                        // Each step only records its rooms after BuildConfiguration returns, so a
                        // throwing step leaves its rooms' history unchanged.
                        var buildHistoryByRoom = GetBuildHistoryByRoom();
                        var touchedRoomIds = new HashSet<ElementId>();
                        foreach (var (buildConditionNumber, rooms, buildStep) in buildSteps)
                        {
                            try
                            {
                                BuildConfiguration(buildStep, rooms, dataCache, buildConditionNumber);
                                UpdateBuildHistory(buildHistoryByRoom, rooms, buildStep);
                                foreach (var room in rooms)
                                {
                                    touchedRoomIds.Add(room.Id);
                                }
                            }
                            finally
                            {
                                // Runs even when the step throws or is cancelled. This matters
                                // because the same room wrappers can be reused by a later step.
                                ResetTransientState(rooms);
                            }
                        }

                        // History is written only for rooms that took part in at least one
                        // completed step, inside the same group, so it is undone together with the
                        // geometry.
                        SaveFinishingSettings(buildHistoryByRoom, touchedRoomIds);

                        group.Assimilate();
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation returns before the results window, so nothing is shown for a
                    // cancelled run. The finally block still disposes the progress service.
                    return;
                }
                finally
                {
                    _buildProgressService.Dispose();
                }

                _resultService.Show(ModPlus.GetRevitWindowHandle(), null, "; ");
            });
        }

        /// <summary>Обновление параметров помещений при изменении в конфигурации</summary>
        /// <param name="configurationItem">Выбранный элемент конфигурации</param>
        public void UpdateParameters(ConfigurationItem configurationItem)
        {
            SafeExecute.Execute(() =>
            {
                // With no rooms, the user gets an alert and no transaction group is opened.
                if (!_allRooms.Any())
                {
                    MessageBox.Show(Language.GetItem("msg1"), MessageBoxIcon.Alert);
                    return;
                }

                var selectedRooms = _allRooms.Select(r => r.Room).ToList();
                // All parameter copies for the rooms run inside one transaction group that is
                // assimilated into a single undo entry.
                using (var group = new TransactionGroup(
                           ModPlus.UiApplication.ActiveUIDocument.Document,
                           Language.GetPluginLocalName(ModPlusConnector.Instance)))
                {
                    group.Start();

                    CopyParameterValueHelper.UpdateParameters(selectedRooms, configurationItem, _resultService);

                    group.Assimilate();
                }
            });
        }

        /// <summary>
        /// Floor removal makes no progress Step call, matching CountSteps, which counts nothing for
        /// it.
        /// </summary>
        private void RemoveCreatedFloors(IList<RoomWrapper> rooms, BuildingElementType kindFloor)
        {
            foreach (var room in rooms)
            {
                RemoveCreatedElements(room, new[] { kindFloor });
            }
        }

        /// <summary>
        /// One progress step per room matches the rooms.Count that CountSteps adds when removal is
        /// on. Only the wall and baseboard kinds visible in the condition are removed.
        /// </summary>
        private void RemoveCreatedWallsAndBaseboards(IList<RoomWrapper> rooms, ConditionItem conditionItem)
        {
            foreach (var room in rooms)
            {
                _buildProgressService.Step();
                RemoveCreatedElements(room, GetRemovableElementTypes(conditionItem));
            }
        }

        private void BuildConfiguration(
            FinishingBuildStepItem buildStep,
            IList<RoomWrapper> rooms,
            DataCache dataCache,
            int conditionNumber)
        {
            // The plain build path passes the same list as both target rooms and all rooms. It
            // also passes no step-id maps, so GetRoomsWithStepId returns every room for each kind.
            BuildConfiguration(
                buildStep,
                rooms,
                rooms,
                dataCache,
                conditionNumber,
                false);
        }

        /// <summary>
        /// Builds one step in a fixed order: removal, floors under walls, walls, floors above
        /// walls, baseboards, wall offsets and border rooms, wall joins, then floor-to-wall joins.
        /// When step-id maps are given, each kind is built only in rooms whose existing elements
        /// carry this step's id.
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
            // get all value from building configuration
            var configuration = buildStep.Configuration;
            // Step configurations hold a single condition, as built by
            // CreateBuildStepConfiguration, so only the first is read.
            var condition = configuration.Conditions.FirstOrDefault();
            if (condition == null || !rooms.Any())
                return;

            _buildProgressService.BeginCondition(conditionNumber);

            var floorRooms = GetRoomsWithStepId(rooms, floorStepIdsByRoom, buildStep.StepId);
            var wallRooms = GetRoomsWithStepId(rooms, wallStepIdsByRoom, buildStep.StepId);
            var baseboardRooms = GetRoomsWithStepId(rooms, baseboardStepIdsByRoom, buildStep.StepId);

            // Removal happens only on a fresh build, not on an update, and it precedes all
            // creation. As a result, walls and baseboards built later by this same step are not
            // removed.
            if (!isUpdate && configuration.RemoveCreatedFinishingElements)
            {
                _buildProgressService.BeginStage(Language.GetItem("t115"), rooms.Count);
                RemoveCreatedWallsAndBaseboards(rooms, condition);
            }

            List<WallWrapper> wallsCreated = null;

            // create for bottom floor
            if (condition.FloorGroupBoxVisible)
            {
                // The floor pass before the walls only uses floor types meant to sit under walls.
                // When there are none, floors of that kind created earlier are removed instead.
                var floorTypeItems = condition.GetFloorTypeItemsUnderWalls();
                if (floorTypeItems.Any())
                {
                    _buildProgressService.BeginStage(Language.GetItem("t2"), floorRooms.Count);
                    _floorService.Create(
                        buildStep,
                        floorTypeItems,
                        floorRooms,
                        allRooms,
                        dataCache,
                        true,
                        isUpdate);
                }
                else
                {
                    RemoveCreatedFloors(floorRooms, BuildingElementType.FloorUnderWalls);
                }
            }

            if (condition.WallGroupBoxVisible && wallRooms.Any())
            {
                _buildProgressService.BeginStage(Language.GetItem("t10"), wallRooms.Count);
                // wallsCreated stays null when walls are hidden or no room qualifies, which skips
                // the offset transaction below.
                wallsCreated = _wallCreateService.Create(buildStep, wallRooms, dataCache);
            }

            // create for top floor
            if (condition.FloorGroupBoxVisible)
            {
                // The second floor pass runs after the walls for the types meant to sit above
                // walls, and it removes that kind when none are configured.
                var floorTypeItems = condition.GetFloorTypeItemsAboveWalls();
                if (floorTypeItems.Any())
                {
                    _buildProgressService.BeginStage(Language.GetItem("t2"), floorRooms.Count);
                    _floorService.Create(
                        buildStep,
                        floorTypeItems,
                        floorRooms,
                        allRooms,
                        dataCache,
                        false,
                        isUpdate);
                }
                else
                {
                    RemoveCreatedFloors(floorRooms, BuildingElementType.FloorAboveWalls);
                }
            }

            // create for baseboards
            if (condition.BaseboardGroupBoxVisible && condition.SelectedBaseboard.IsValid && baseboardRooms.Any())
            {
                _buildProgressService.BeginStage(Language.GetItem("t54"), baseboardRooms.Count);
                _baseboardCreateService.Create(buildStep, baseboardRooms, dataCache);
                foreach (var room in baseboardRooms)
                {
                    // Baseboards are joined per room right after creation, using the room's
                    // boundary segments prepared for baseboard joins.
                    _joinWallsService.JoinBaseboards(room.BoundarySegmentsForJoinsBaseboards);
                }
            }

            if (wallsCreated is not null && wallsCreated.Any())
            {
                // Invoke set offset and border room
                using (Transaction t = new Transaction(_doc, "Set wall offset and border room"))
                {
                    // Failures raised while committing go to the shared preprocessor with forced
                    // modal handling, and failure messages are cleared if the transaction rolls
                    // back.
                    FailureHandlingOptions options = t.GetFailureHandlingOptions();
                    options.SetClearAfterRollback(true);
                    options.SetForcedModalHandling(true);
                    options.SetFailuresPreprocessor(FailureProcessor.Instance);
                    t.SetFailureHandlingOptions(options);
                    t.Start();
                    // Only walls flagged as bottom walls get an offset, based on whether the
                    // bottom offset is taken from the room level.
                    foreach (var wallWrapper in wallsCreated.Where(w => w.IsBottomWall))
                    {
                        // обязательно первым делом выставить offset иначе будет неправильный contextPoint для json
                        wallWrapper.SetOffset(configuration.IsBottomOffsetRoomLevel);
                    }

                    // Border rooms are assigned only to walls not already marked as border-room
                    // walls, after every offset has been set.
                    foreach (var wallWrapper in wallsCreated.Where(w => !w.IsBorderRoom))
                    {
                        wallWrapper.SetBorderRoom();
                    }

                    t.Commit();
                }
            }

            if (condition.WallGroupBoxVisible)
            {
                // This second wall stage makes one Step per wall room even when joining is off,
                // which is why CountSteps counts wall rooms twice.
                _buildProgressService.BeginStage(Language.GetItem("t10"), wallRooms.Count);
                foreach (var room in wallRooms)
                {
                    _buildProgressService.Step();
                    if (configuration.JoinFinishingWalls)
                        _joinWallsService.JoinWalls(room.BoundarySegmentsForJoinsWalls, configuration.AttachingFinishingToBase);
                }
            }

            // Floors are joined with the walls created in this step. An empty list is passed when
            // no walls were made.
            _floorService.JoinWithFinishingWalls(floorRooms, wallsCreated ?? new List<WallWrapper>());
        }

        /// <summary>
        /// Predicts how many progress steps BuildConfiguration will make for a step, with the same
        /// conditions and room filters. For example, with removal on, both floor kinds configured,
        /// walls and a valid baseboard, and 3 rooms, the result is 3 + 3 + 3 + 3×2 + 3 = 18.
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
            var configuration = buildStep.Configuration;
            var condition = configuration.Conditions.FirstOrDefault();
            if (condition is null || !rooms.Any())
                return 0;

            var steps = 0;
            if (!isUpdate && configuration.RemoveCreatedFinishingElements)
                steps += rooms.Count;

            if (condition.FloorGroupBoxVisible)
            {
                var floorRooms = GetRoomsWithStepId(rooms, floorStepIdsByRoom, buildStep.StepId);
                if (condition.GetFloorTypeItemsUnderWalls().Any())
                    steps += floorRooms.Count;

                if (condition.GetFloorTypeItemsAboveWalls().Any())
                    steps += floorRooms.Count;
            }

            if (condition.WallGroupBoxVisible)
                steps += GetRoomsWithStepId(rooms, wallStepIdsByRoom, buildStep.StepId).Count * 2;

            if (condition.BaseboardGroupBoxVisible && condition.SelectedBaseboard.IsValid)
                steps += GetRoomsWithStepId(rooms, baseboardStepIdsByRoom, buildStep.StepId).Count;

            return steps;
        }

        /// <summary>
        /// Lists six element kinds that the finishing build creates.
        /// </summary>
        private static readonly BuildingElementType[] AutoCreatedElementTypes = new[]
        {
            BuildingElementType.Floor,
            BuildingElementType.FloorUnderWalls,
            BuildingElementType.FloorAboveWalls,
            BuildingElementType.Wall,
            BuildingElementType.Ceiling,
            BuildingElementType.Baseboard
        };

        private Dictionary<ElementId, List<FinishingBuildStepItem>> GetBuildHistoryByRoom()
        {
            var buildHistoryByRoom = new Dictionary<ElementId, List<FinishingBuildStepItem>>();
            // Only rooms of the active document get a history entry. Rooms from other documents
            // are left out, and later lookups treat them as having none.
            foreach (var room in _allRooms.Where(r => _doc.Equals(r.Document)))
            {
                buildHistoryByRoom[room.Id] = ExtensibleStorageService.GetFinishingBuildHistoryFromExtStorage(
                    room.Room,
                    "ModPlus_renreRa_finishingBuildHistory");
            }

            return buildHistoryByRoom;
        }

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
            // The configuration is rebuilt through the DTO factories, and its condition list is
            // then replaced by the single rebuilt condition. BuildConfiguration and CountSteps
            // rely on that first condition.
            var configuration = ConfigurationDtoItemFactory.CreateFromDto(
                ConfigurationDtoItemFactory.ToDto(configurationItem),
                configurationItem.Name);
            configuration.Conditions.Clear();
            configuration.Conditions.Add(
                ConditionDtoItemFactory.CreateFromDto(
                    ConditionDtoItemFactory.ToDto(conditionItem)));
            return configuration;
        }

        /// <summary>
        /// Rooms from other documents are skipped. When removal is on, earlier steps whose every
        /// finishing kind is also built by the new step are dropped, so the history keeps only the
        /// steps whose elements may still exist.
        /// </summary>
        private void UpdateBuildHistory(
            IDictionary<ElementId, List<FinishingBuildStepItem>> buildHistoryByRoom,
            IEnumerable<RoomWrapper> rooms,
            FinishingBuildStepItem buildStep)
        {
            foreach (var room in rooms.Where(r => _doc.Equals(r.Document)))
            {
                // A room with no entry starts an empty history, so the new step is still recorded.
                if (!buildHistoryByRoom.TryGetValue(room.Id, out var stepHistory))
                {
                    stepHistory = new List<FinishingBuildStepItem>();
                    buildHistoryByRoom[room.Id] = stepHistory;
                }

                if (buildStep.Configuration.RemoveCreatedFinishingElements)
                {
                    // Overlap removal happens before the add, so the new step is never tested
                    // against itself.
                    stepHistory.RemoveAll(existingStep => IsOverlappingBuildStep(existingStep, buildStep));
                }

                stepHistory.Add(buildStep);
            }
        }

        private void SaveFinishingSettings(
            IDictionary<ElementId, List<FinishingBuildStepItem>> buildHistoryByRoom,
            ICollection<ElementId> touchedRoomIds)
        {
            // No transaction is opened when no room completed a step.
            if (!touchedRoomIds.Any())
                return;

            using (var t = new Transaction(_doc, "Set settings"))
            {
                t.Start();
                // Rooms missing from the history map are written with an empty list, which stores
                // an empty history for them.
                foreach (var room in _allRooms.Where(r => _doc.Equals(r.Document) && touchedRoomIds.Contains(r.Id)))
                {
                    ExtensibleStorageService.SetFinishingBuildHistoryInExtStorage(
                        room.Room,
                        "ModPlus_renreRa_finishingBuildHistory",
                        buildHistoryByRoom.TryGetValue(room.Id, out var stepHistory)
                            ? stepHistory
                            : new List<FinishingBuildStepItem>());
                }

                t.Commit();
            }
        }

        private void SaveBuildHistory(
            IDictionary<ElementId, List<FinishingBuildStepItem>> buildHistoryByRoom,
            IEnumerable<ElementId> roomIds,
            IReadOnlyDictionary<ElementId, RoomWrapper> roomsById)
        {
            // Ids are de-duplicated and limited to rooms known in roomsById, so each room is
            // written once and unknown ids are ignored. If nothing remains, no transaction is
            // started.
            var roomIdsToUpdate = roomIds
                .Distinct()
                .Where(roomsById.ContainsKey)
                .ToList();
            if (!roomIdsToUpdate.Any())
                return;

            using (var t = new Transaction(_doc, "Set finishing build history"))
            {
                t.Start();
                foreach (var roomId in roomIdsToUpdate)
                {
                    ExtensibleStorageService.SetFinishingBuildHistoryInExtStorage(
                        roomsById[roomId].Room,
                        "ModPlus_renreRa_finishingBuildHistory",
                        buildHistoryByRoom.TryGetValue(roomId, out var stepHistory)
                            ? stepHistory
                            : new List<FinishingBuildStepItem>());
                }

                t.Commit();
            }
        }

        /// <summary>
        /// An earlier step overlaps when every finishing group visible in it is also visible in the
        /// new step; a step with no condition or no visible group never overlaps.
        /// </summary>
        private static bool IsOverlappingBuildStep(FinishingBuildStepItem existingStep, FinishingBuildStepItem newStep)
        {
            var existingCondition = existingStep.Configuration.Conditions.FirstOrDefault();
            var newCondition = newStep.Configuration.Conditions.FirstOrDefault();
            if (existingCondition is null || newCondition is null)
                return false;

            return HasVisibleFinishingGroups(existingCondition) &&
                   (!existingCondition.FloorGroupBoxVisible || newCondition.FloorGroupBoxVisible) &&
                   (!existingCondition.WallGroupBoxVisible || newCondition.WallGroupBoxVisible) &&
                   (!existingCondition.CeilingGroupBoxVisible || newCondition.CeilingGroupBoxVisible) &&
                   (!existingCondition.BaseboardGroupBoxVisible || newCondition.BaseboardGroupBoxVisible);
        }

        private static List<FinishingBuildStepItem> GetReplaySteps(
            IDictionary<ElementId, List<FinishingBuildStepItem>> buildHistoryByRoom)
        {
            // A step shared by many rooms appears once, keyed by StepId, and the first occurrence
            // wins.
            var steps = new Dictionary<string, FinishingBuildStepItem>();
            foreach (var step in buildHistoryByRoom.Values.SelectMany(history => history))
            {
                if (!steps.ContainsKey(step.StepId))
                {
                    steps.Add(step.StepId, step);
                }
            }

            // Steps are ordered by run first and by position within the run second. Steps from run
            // T1 with orders 0 and 1, and from run T2 with order 0, replay as T1/0, T1/1, T2/0.
            var replaySteps = steps.Values
                .OrderBy(step => step.BuildRunTicks)
                .ThenBy(step => step.BuildOrder)
                .ToList();
            return replaySteps;
        }

        private static IList<RoomWrapper> GetTargetRooms(
            FinishingBuildStepItem buildStep,
            IDictionary<ElementId, List<FinishingBuildStepItem>> buildHistoryByRoom,
            IReadOnlyDictionary<ElementId, RoomWrapper> selectedRoomsById)
        {
            // Returns the selected rooms whose stored history contains this step. Rooms not in the
            // selection are dropped, even if their history lists the step.
            return buildHistoryByRoom
                .Where(pair => pair.Value.Any(step => step.StepId == buildStep.StepId))
                .Select(pair => pair.Key)
                .Where(selectedRoomsById.ContainsKey)
                .Select(roomId => selectedRoomsById[roomId])
                .ToList();
        }

        private static List<FinishingBuildStepItem> GetActualBuildHistory(
            IEnumerable<FinishingBuildStepItem> buildHistory,
            IReadOnlyDictionary<ElementId, HashSet<string>> stepIdsByRoom,
            ElementId roomId)
        {
            // A room with no entry or an empty id set gets an empty history. Otherwise only steps
            // whose ids still appear on its elements are kept, in the input order.
            if (!stepIdsByRoom.TryGetValue(roomId, out var stepIds) || !stepIds.Any())
                return new List<FinishingBuildStepItem>();

            return buildHistory.Where(step => stepIds.Contains(step.StepId)).ToList();
        }

        private Dictionary<ElementId, HashSet<string>> GetStepIdsByRoom(
            IEnumerable<RoomWrapper> rooms,
            params BuildingElementType[] elementTypes)
        {
            // For each room, this collects the step ids found on its elements of the given kinds.
            // Ids that no longer resolve in the document and blank parameter values are skipped.
            // ToDictionary throws if two rooms share an id.
            return rooms.ToDictionary(
                room => room.Id,
                room => new HashSet<string>(
                    elementTypes.SelectMany(elementType => GetElementIds(room, elementType))
                        .Select(id => _doc.GetElement(id))
                        .Where(element => element is not null)
                        .Select(element => element.GetExtParameter("ModPlus_renreRa_StepId"))
                        .Where(stepId => !string.IsNullOrWhiteSpace(stepId))));
        }

        private bool HasElement(ElementId elementId)
        {
            return _doc.GetElement(elementId) is not null;
        }

        private static IList<RoomWrapper> GetRoomsWithStepId(
            IEnumerable<RoomWrapper> rooms,
            IReadOnlyDictionary<ElementId, HashSet<string>> stepIdsByRoom,
            string stepId)
        {
            // A null map means no filtering, and the result is a new list of all rooms. With a
            // map, a room without an entry is excluded.
            if (stepIdsByRoom is null)
                return rooms.ToList();

            return rooms
                .Where(room => stepIdsByRoom.TryGetValue(room.Id, out var stepIds) && stepIds.Contains(stepId))
                .ToList();
        }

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
        /// Only walls and baseboards are yielded. Floors are removed separately through
        /// RemoveCreatedFloors, and ceilings are never removed here.
        /// </summary>
        private static IEnumerable<BuildingElementType> GetRemovableElementTypes(ConditionItem conditionItem)
        {
            if (conditionItem.WallGroupBoxVisible)
                yield return BuildingElementType.Wall;

            if (conditionItem.BaseboardGroupBoxVisible)
                yield return BuildingElementType.Baseboard;
        }
    }
}
