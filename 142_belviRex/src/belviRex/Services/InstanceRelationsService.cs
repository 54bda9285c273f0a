/*
 * Builds parent and child relations between wrapped Revit elements according to the enabled
 * strategies, and adds the related elements it finds to the same collection. Define first expands
 * the collection by unpacking parent, nested and truss families, then makes one pass over all
 * wrappers that fills host, room, space, mass, in-solid, system, part, boundary, opening,
 * finishing, level and view relations, and finally runs a separate pairwise solid-touch search.
 * Candidate lists, category gates and spatial lookups are prepared once before the pass and shared
 * by every element. Per-relation statistics, slowest-item trackers and a once-a-minute heartbeat
 * write progress and diagnostics to the logs.
 */
namespace belviRex.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Enums;
    using Models;
    using Models.Collections;
    using Models.Wrappers;
    using RenbeRia;
    using RenbeRia.Enums;
    using RenbeRia.Utils;
    using ModPlusAPI;

    /// <summary>
    /// Определение связей между элементами
    /// </summary>
    internal class InstanceRelationsService
    {
        /// <summary>
        /// Strategies chosen for this run; Define picks the first one of each StrategyType, and a
        /// missing type switches that relation off.
        /// </summary>
        private readonly List<Strategy> _strategies;
        /// <summary>
        /// Document mode uses the collected rooms and spaces as they are, while Pick mode also
        /// pulls in hosts, system elements and all placed spatial elements.
        /// </summary>
        private readonly SelectionMode _selectionMode;
        /// <summary>
        /// When true, link elements are compared with link candidates too, and the touch search
        /// does not skip link elements as the outer element of a pair.
        /// </summary>
        private readonly bool _checkState;

        /// <summary>
        /// Допуск для проверки касания по габаритам, добавляемый к допуску самого касания, в футах
        /// </summary>
        private const double TouchBoundingBoxMargin = 0.01;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="InstanceRelationsService"/>.
        /// </summary>
        /// <param name="strategies">Список стратегий</param>
        /// <param name="selectionMode">Режим выбора</param>
        /// <param name="checkState">Сравнение с обработанным состоянием</param>
        public InstanceRelationsService(List<Strategy> strategies, SelectionMode selectionMode, bool checkState)
        {
            // Stored as given; each Define call searches this list again.
            _strategies = strategies;
            _selectionMode = selectionMode;
            _checkState = checkState;
        }

        /// <summary>
        /// Определить связи
        /// </summary>
        /// <param name="instanceCollection">Коллекция</param>
        /// <param name="progressWindow">Окно прогресса</param>
        public void Define(InstanceCollection instanceCollection, IProcessingProgress progressWindow)
        {
            // Define must run in this order: unpack, relations pass, touch search, because later
            // steps read relations and collection members that earlier steps add.
            ProcessLog.Info(Language.GetItem("msg5"));

            // Measures the whole method; the heartbeat reads the same stopwatch, so its first
            // message can appear only after a minute of total run time.
            Stopwatch relationsTimer = Stopwatch.StartNew();
            var heartbeat = new Heartbeat(relationsTimer);

            // FirstOrDefault keeps only the first strategy of each type for the on/off checks
            // below, while CategoryGate.Build takes into account every strategy of the type.
            var hostStrategy = _strategies.FirstOrDefault(d => d.StrategyType == StrategyType.InHost);
            var spatialStrategy = _strategies.FirstOrDefault(d => d.StrategyType == StrategyType.InRoom);
            var inSpaceStrategy = _strategies.FirstOrDefault(d => d.StrategyType == StrategyType.InSpace);
            var inMassStrategy = _strategies.FirstOrDefault(d => d.StrategyType == StrategyType.InMass);
            var inSolidStrategy = _strategies.FirstOrDefault(d => d.StrategyType == StrategyType.InSolid);
            var touchStrategy = _strategies.FirstOrDefault(d => d.StrategyType == StrategyType.SolidTouch);
            var rebarSystemStrategy = _strategies.FirstOrDefault(d => d.StrategyType == StrategyType.RebarInSystem);
            var mepSystemStrategy = _strategies.FirstOrDefault(d => d.StrategyType == StrategyType.InMEPSystem);
            var partsStrategy = _strategies.FirstOrDefault(d => d.StrategyType == StrategyType.Parts);
            var roomBoundariesStrategy = _strategies.FirstOrDefault(d => d.StrategyType == StrategyType.RoomBoundaries);
            var roomOpeningsStrategy = _strategies.FirstOrDefault(d => d.StrategyType == StrategyType.RoomOpenings);
            var roomFinishingStrategy = _strategies.FirstOrDefault(d => d.StrategyType == StrategyType.RoomFinishing);
            var viewSpecificStrategy = _strategies.FirstOrDefault(d => d.StrategyType == StrategyType.ViewSpecific);
            var onLevelStrategy = _strategies.FirstOrDefault(d => d.StrategyType == StrategyType.OnLevel);
            var levelViewsStrategy = _strategies.FirstOrDefault(d => d.StrategyType == StrategyType.LevelViews);

            // Read once so that every geometry check in this run uses the same algorithm and
            // point-only setting.
            var solidIntersectionAlgorithm = Interop.CurrentConfiguration.SolidIntersectionAlgorithm;
            var familiesByCalculationPointOnly = Interop.CurrentConfiguration.FamiliesByCalculationPointOnly;
            LogDiagnostic(
                $"Настройки поиска: алгоритм {solidIntersectionAlgorithm}, " +
                $"семейства только по точке расчёта {familiesByCalculationPointOnly}, режим проверки {_checkState}");

            // Gates limit by category which elements are checked; the true/false argument picks
            // target or source filters, and the in-solid and touch relations need both sides.
            var roomGate = CategoryGate.Build(_strategies, StrategyType.InRoom, true);
            var spaceGate = CategoryGate.Build(_strategies, StrategyType.InSpace, true);
            var massGate = CategoryGate.Build(_strategies, StrategyType.InMass, true);
            var inSolidTargetGate = CategoryGate.Build(_strategies, StrategyType.InSolid, true);
            var inSolidSourceGate = CategoryGate.Build(_strategies, StrategyType.InSolid, false);
            var touchTargetGate = CategoryGate.Build(_strategies, StrategyType.SolidTouch, true);
            var touchSourceGate = CategoryGate.Build(_strategies, StrategyType.SolidTouch, false);

            LogGate(spatialStrategy, roomGate, true);
            LogGate(inSpaceStrategy, spaceGate, true);
            LogGate(inMassStrategy, massGate, true);
            LogGate(inSolidStrategy, inSolidSourceGate, false);
            LogGate(inSolidStrategy, inSolidTargetGate, true);
            LogGate(touchStrategy, touchSourceGate, false);
            LogGate(touchStrategy, touchTargetGate, true);

            // The primary bar counts stages: unpacking, relations pass, and the touch search when
            // that strategy exists.
            progressWindow.SetPrimaryProgressMaximum(touchStrategy != null ? 3 : 2);

            // Levels are added before unpacking so they pass through the same loops as every other
            // element.
            if (levelViewsStrategy is not null)
                instanceCollection.AddRange(SelectionService.GetLevelsForProcessing(_selectionMode));

            List<ElementWrapper> wrappers = instanceCollection.ToElementWrapperList();
            // Kept because the collection grows during unpacking; progress and the final message
            // compare the count before and after.
            int wrappersCountBeforeUnpacking = wrappers.Count;
            LogDocumentBreakdown("Состав коллекции до распаковки", wrappers);

            // Распаковка родительских семейств
            Stopwatch unpackTimer = Stopwatch.StartNew();
            // A progress step keeps UI updates sparse: with 300 wrappers the step is 50, so the
            // bar moves at 0, 50, 100, 150, 200, 250 and at the last item 299.
            progressWindow.SetSecondaryProgressMaximum(wrappersCountBeforeUnpacking);
            int i = 0;
            int step = GetProgressStep(wrappersCountBeforeUnpacking);
            // Unpacking adds new members to instanceCollection, not to this list, which is why the
            // list is taken again after the loop.
            foreach (ElementWrapper wrapper in wrappers)
            {
                // Cancellation is checked before each element so a long unpack can be stopped
                // between elements.
                progressWindow.ThrowIfCancellationRequested();
                if (i == 0 || i % step == 0 || i == wrappersCountBeforeUnpacking - 1)
                {
                    progressWindow.SetSecondaryProgressValue(i);
                    progressWindow.SetSecondaryText($"{i}/{wrappersCountBeforeUnpacking}");
                }

                i++;
                // Parent families must be unpacked before nested families and trusses, because the
                // second loop works on the list taken again after this one.
                wrapper.UnpackParentFamilies(instanceCollection);

                // In Pick mode the user's selection may lack hosts and systems that the host and
                // MEP relations need, so they are added here; Document mode is expected to have
                // them already.
                if (_selectionMode == SelectionMode.Pick)
                {
                    // При выборе элементов необходимо добавить их основы и элементы систем
                    instanceCollection.AddRange(wrapper.GetHostElements());
                    if (mepSystemStrategy != null)
                        instanceCollection.AddRange(wrapper.GetMEPSystemElements());
                }
            }

            // Taken again so that the second unpacking loop also visits the parent families added
            // above.
            wrappers = instanceCollection.ToElementWrapperList();
            LogDiagnostic(
                $"Распаковка родительских семейств: {FormatTime(unpackTimer.Elapsed)}, " +
                $"элементов стало {wrappers.Count} (было {wrappersCountBeforeUnpacking})");

            // Saved before nested unpacking so the log can show how much this second stage added.
            int wrappersCountBeforeSecondaryUnpacking = wrappers.Count;
            unpackTimer.Restart();

            // Распаковка вложенных семейств и ферм
            foreach (ElementWrapper wrapper in wrappers)
            {
                progressWindow.ThrowIfCancellationRequested();
                // Nested families and truss members of every element, including those just added,
                // join the collection before relations are searched.
                wrapper.UnpackNestedFamilies(instanceCollection);
                wrapper.UnpackTrussMembers(instanceCollection);
            }

            // This final list is the set of elements the relations pass iterates; elements added
            // to the collection during the pass are not visited by it.
            wrappers = instanceCollection.ToElementWrapperList();
            LogDiagnostic(
                $"Распаковка вложенных семейств и ферм: {FormatTime(unpackTimer.Elapsed)}, " +
                $"элементов стало {wrappers.Count} (было {wrappersCountBeforeSecondaryUnpacking})");
            LogDocumentBreakdown("Состав коллекции после распаковки", wrappers);

            ProcessLog.Info(
                string.Format(Language.GetItem("msg124"), wrappersCountBeforeUnpacking, wrappers.Count));
            // Stage one of the primary progress is done.
            progressWindow.SetPrimaryProgressValue(1);

            /*ЗАПОЛНЕНИЕ СВЯЗЕЙ*/
            wrappersCountBeforeUnpacking = wrappers.Count;
            // The variable is reused: it now holds the count after unpacking and drives the
            // progress of the relations pass.
            progressWindow.SetSecondaryProgressMaximum(wrappersCountBeforeUnpacking);
            i = 0;
            step = GetProgressStep(wrappersCountBeforeUnpacking);

            // Элементы-основы по Id
            Dictionary<ElementId, ElementWrapper> bySpecialId = null;
            // Host lookup covers only HostObjects of the collection, keyed by ElementId; an
            // element whose host is not in that list gets no host relation.
            if (hostStrategy is not null)
            {
                bySpecialId = new Dictionary<ElementId, ElementWrapper>();
                foreach (ElementWrapper wrapper in instanceCollection.HostObjects)
                    bySpecialId[wrapper.Id] = wrapper;
            }

            // Кандидаты для поиска помещений, пространств и формообразующих
            IReadOnlyList<ElementWrapper> roomInstances = spatialStrategy is not null
                ? GetSpatialCandidates(instanceCollection.Rooms, BuiltInCategory.OST_Rooms)
                : null;
            // Spaces, like rooms, get extra placed candidates in Pick mode; masses below are used
            // only as collected.
            IReadOnlyList<ElementWrapper> spaceInstances = inSpaceStrategy is not null
                ? GetSpatialCandidates(instanceCollection.Spaces, BuiltInCategory.OST_MEPSpaces)
                : null;
            // Stays null without a mass strategy; the mass block also tests this for null before
            // use.
            IReadOnlyList<ElementWrapper> massInstances = inMassStrategy is not null
                ? instanceCollection.Masses
                : null;

            // Список элементов, в которых необходимо определить, находятся ли другие элементы
            List<ElementWrapper> inSolidTargets = inSolidStrategy is not null
                ? inSolidSourceGate.Filter(wrappers)
                : null;

            // Наборы кандидатов подготавливаются один раз для всей модели
            var roomCandidates = CandidateSet.Create(roomInstances, true);
            // The true flag builds the SpecialId map and per-document sources needed for
            // calculation-point search; masses and in-solid containers only get a bounding-box
            // index.
            var spaceCandidates = CandidateSet.Create(spaceInstances, true);
            var massCandidates = CandidateSet.Create(massInstances, false);
            var sourceCandidates = CandidateSet.Create(inSolidTargets, false);

            // Для элементов из связей из проверки исключаются кандидаты из связей - координаты
            // связей и текущего файла не совпадают
            // В режиме сравнения с обработанным состоянием кандидаты не ограничиваются
            CandidateSet roomCandidatesForLinks = _checkState ? roomCandidates : roomCandidates.WithoutLinks();
            // With check mode on, all and forLinks are the same instance, which SelectCandidates
            // detects by reference so no link element is counted as limited.
            CandidateSet spaceCandidatesForLinks = _checkState ? spaceCandidates : spaceCandidates.WithoutLinks();
            CandidateSet massCandidatesForLinks = _checkState ? massCandidates : massCandidates.WithoutLinks();
            CandidateSet sourceCandidatesForLinks = _checkState ? sourceCandidates : sourceCandidates.WithoutLinks();

            // Candidate logging only runs for enabled strategies, so disabled relations leave no
            // diagnostic line.
            if (spatialStrategy is not null)
                LogCandidates("помещения", roomInstances);
            if (inSpaceStrategy is not null)
                LogCandidates("пространства", spaceInstances);
            if (inMassStrategy is not null)
                LogCandidates("формообразующие", massInstances);
            if (inSolidStrategy is not null)
                LogCandidates("элементы-солиды", inSolidTargets);

            // Калькулятор геометрии помещений для границ и отверстий помещений
            Autodesk.Revit.DB.Document automaticSpatialDocument = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
            // The calculator is created only when boundaries or openings are needed, uses the
            // active document, and is disposed in the finally block whatever the outcome.
            SpatialElementGeometryCalculator automaticSpatialCalculator =
                roomBoundariesStrategy is not null || roomOpeningsStrategy is not null
                    ? CreateSpatialElementGeometryCalculator(automaticSpatialDocument)
                    : null;

            try
            {
                // One service instance is reused for every spatial element in the pass.
                RoomOpeningsService roomOpeningsService =
                    roomOpeningsStrategy is not null
                        ? new RoomOpeningsService(automaticSpatialDocument)
                        : null;

                // Tracks (document, level) pairs already handled, so each level is looked up once
                // per document even though many elements share it.
                HashSet<(Autodesk.Revit.DB.Document Document, ElementId Level)> handledLevels = onLevelStrategy is not null
                    ? new HashSet<(Autodesk.Revit.DB.Document Document, ElementId Level)>()
                    : null;

                // Each relation type keeps its own counters; Begin and End bracket the work on one
                // element so time and found counts can be attributed to it.
                var roomStats = new RelationStats();
                var spaceStats = new RelationStats();
                var massStats = new RelationStats();
                var solidStats = new RelationStats();
                // Every wrapper goes through all enabled relation blocks in this fixed order; one
                // exception aborts the whole pass after being wrapped with the element's
                // description.
                foreach (ElementWrapper wrapper in wrappers)
                {
                    progressWindow.ThrowIfCancellationRequested();

                    try
                    {
                        // Same sparse update rule as the unpacking loop, here for the relations
                        // pass.
                        if (i == 0 || i % step == 0 || i == wrappersCountBeforeUnpacking - 1)
                        {
                            progressWindow.SetSecondaryProgressValue(i);
                            progressWindow.SetSecondaryText($"{i}/{wrappersCountBeforeUnpacking}");
                        }

                        i++;
                        // Writes a progress line at most once a minute, using the shared
                        // stopwatch.
                        heartbeat.Tick("msg133", i, wrappersCountBeforeUnpacking);

                        /*ОСНОВА*/
                        if (bySpecialId is not null)
                        {
                            // A host is linked only when it is valid, present among host objects
                            // and not the element itself, which prevents an element becoming its
                            // own host.
                            ElementId hostId = wrapper.HostId;
                            if (hostId is not null && hostId != ElementId.InvalidElementId
                                                   && bySpecialId.TryGetValue(hostId, out ElementWrapper hostWrapper)
                                                   && !hostWrapper.Equals(wrapper))
                            {
                                wrapper.Parents.ParentHost = hostWrapper;
                                hostWrapper.Children.HostChildren.Add(wrapper);
                            }
                        }

                        /*ПОМЕЩЕНИЯ*/
                        if (spatialStrategy is not null && roomGate.Passes(wrapper))
                        {
                            // Begin records found counts so FoundSinceBegin below can tell whether
                            // this element got any room.
                            roomStats.Begin();
                            // An element from a link is limited to current-file rooms unless check
                            // mode is on.
                            CandidateSet roomSet = SelectCandidates(wrapper, roomCandidates, roomCandidatesForLinks, roomStats);

                            /*ПО ТОЧКЕ РАСЧЁТА*/
                            ElementWrapper room = null;
                            // BySpecialId is null when there are no candidates, so the point
                            // search is skipped for an empty room list.
                            if (roomSet.BySpecialId is not null && wrapper.IsFamilyInstance)
                            {
                                room = FindAtCalculationPoint(
                                    wrapper,
                                    roomSet.Sources,
                                    roomSet.BySpecialId,
                                    (document, point) => document.GetRoomAtPoint(point));
                                // A room found at the calculation point is also added to the
                                // collection if it was not there, so later stages see it.
                                if (room is not null)
                                {
                                    wrapper.Parents.ParentRoom = room;
                                    room.Children.RoomChildren.Add(wrapper);
                                    AddRelatedIfMissing(instanceCollection, room);
                                    roomStats.FoundByPoint++;
                                }
                            }

                            /*ПО ГЕОМЕТРИИ*/
                            if (room is not null && familiesByCalculationPointOnly)
                            {
                                // ничего не делаем, так как искать по габаритам больше не будем
                            }
                            else if (roomSet.Items is not null)
                            {
                                // The geometry path runs unless a point match was found and the
                                // point-only setting is on; non-family elements always take it.
                                roomStats.CheckedByGeometry++;
                                if (wrapper.BoundingBox is null)
                                    roomStats.WithoutBoundingBox++;
                                // Query returns the rooms whose boxes intersect the element's box,
                                // or all rooms where no box comparison is possible.
                                IEnumerable<ElementWrapper> geometryCandidates = roomSet.Query(wrapper);
                                foreach (ElementWrapper source in geometryCandidates)
                                {
                                    // Существует вероятность выборки, когда элемент входит в себя
                                    if (source.Equals(wrapper) || source.Equals(room))
                                        continue;

                                    roomStats.GeometryChecks++;
                                    // Every matching room becomes a parent in turn, so ParentRoom
                                    // ends as the last match while each matching room lists the
                                    // element as a child.
                                    if (IsInRoomByGeometry(wrapper, source, solidIntersectionAlgorithm))
                                    {
                                        wrapper.Parents.ParentRoom = source;
                                        source.Children.RoomChildren.Add(wrapper);
                                        AddRelatedIfMissing(instanceCollection, source);
                                        roomStats.FoundByGeometry++;
                                    }
                                }
                            }

                            // End adds this element's time and geometry-check count to the slowest
                            // list before the found flag is read.
                            roomStats.End(wrapper);
                            if (!roomStats.FoundSinceBegin)
                            {
                                // Only misses are described; the two delegates let the same
                                // diagnostic code query rooms with and without a phase.
                                LogSpatialMiss(
                                    "Поиск помещений",
                                    wrapper,
                                    roomSet,
                                    (document, point) => document.GetRoomAtPoint(point),
                                    (document, point, phase) => document.GetRoomAtPoint(point, phase),
                                    solidIntersectionAlgorithm,
                                    roomStats);
                            }
                        }

                        /*ПРОСТРАНСТВА*/
                        if (inSpaceStrategy is not null && spaceGate.Passes(wrapper))
                        {
                            // The space block mirrors the room block step for step, with space
                            // lookups and ParentSpace in place of rooms.
                            spaceStats.Begin();
                            CandidateSet spaceSet = SelectCandidates(wrapper, spaceCandidates, spaceCandidatesForLinks, spaceStats);

                            /*ПО ТОЧКЕ РАСЧЁТА*/
                            ElementWrapper space = null;
                            // Point search needs the SpecialId map, which exists only for a
                            // non-empty spatial candidate set.
                            if (spaceSet.BySpecialId is not null && wrapper.IsFamilyInstance)
                            {
                                space = FindAtCalculationPoint(
                                    wrapper,
                                    spaceSet.Sources,
                                    spaceSet.BySpecialId,
                                    (document, point) => document.GetSpaceAtPoint(point));
                                if (space is not null)
                                {
                                    wrapper.Parents.ParentSpace = space;
                                    space.Children.SpaceChildren.Add(wrapper);
                                    AddRelatedIfMissing(instanceCollection, space);
                                    spaceStats.FoundByPoint++;
                                }
                            }

                            /*ПО ГЕОМЕТРИИ*/
                            if (space is not null && familiesByCalculationPointOnly)
                            {
                                // ничего не делаем, так как искать по габаритам больше не будем
                            }
                            else if (spaceSet.Items is not null)
                            {
                                // As for rooms, geometry checks run unless a point match plus the
                                // point-only setting already settled the space.
                                spaceStats.CheckedByGeometry++;
                                if (wrapper.BoundingBox is null)
                                    spaceStats.WithoutBoundingBox++;
                                IEnumerable<ElementWrapper> geometryCandidates = spaceSet.Query(wrapper);
                                foreach (ElementWrapper source in geometryCandidates)
                                {
                                    // Существует вероятность выборки, когда элемент входит в себя
                                    if (source.Equals(wrapper) || source.Equals(space))
                                        continue;

                                    spaceStats.GeometryChecks++;
                                    // Space containment uses the same box, solid and 2D rules as
                                    // rooms, via IsInSpaceByGeometry.
                                    if (IsInSpaceByGeometry(wrapper, source, solidIntersectionAlgorithm))
                                    {
                                        wrapper.Parents.ParentSpace = source;
                                        source.Children.SpaceChildren.Add(wrapper);
                                        AddRelatedIfMissing(instanceCollection, source);
                                        spaceStats.FoundByGeometry++;
                                    }
                                }
                            }

                            // Timing is closed before the miss check so the slowest list includes
                            // elements that found no space.
                            spaceStats.End(wrapper);
                            if (!spaceStats.FoundSinceBegin)
                            {
                                LogSpatialMiss(
                                    "Поиск пространств",
                                    wrapper,
                                    spaceSet,
                                    (document, point) => document.GetSpaceAtPoint(point),
                                    (document, point, phase) => document.GetSpaceAtPoint(point, phase),
                                    solidIntersectionAlgorithm,
                                    spaceStats);
                            }
                        }

                        /*ФОРМООБРАЗУЮЩИЕ*/
                        if (inMassStrategy is not null && massInstances is not null && massGate.Passes(wrapper))
                        {
                            // Masses have no calculation-point step; the relation is found by
                            // geometry only, and found masses are not added to the collection.
                            massStats.Begin();
                            CandidateSet massSet = SelectCandidates(wrapper, massCandidates, massCandidatesForLinks, massStats);
                            massStats.CheckedByGeometry++;
                            if (wrapper.BoundingBox is null)
                                massStats.WithoutBoundingBox++;
                            IEnumerable<ElementWrapper> geometryCandidates = massSet.Query(wrapper);
                            foreach (ElementWrapper mass in geometryCandidates)
                            {
                                // Существует вероятность выборки, когда элемент входит в себя
                                if (mass.Equals(wrapper))
                                    continue;

                                massStats.GeometryChecks++;
                                // IsInSolid also requires the mass solid to have a larger volume
                                // than the element.
                                if (IsInSolid(wrapper, mass, solidIntersectionAlgorithm))
                                {
                                    wrapper.Parents.ParentMass = mass;
                                    mass.Children.MassChildren.Add(wrapper);
                                    massStats.FoundByGeometry++;
                                }
                            }

                            massStats.End(wrapper);
                        }

                        // Containers come from inSolidTargets, the list filtered by the source
                        // gate, while the element tested must pass the target gate.
                        if (inSolidStrategy is not null && inSolidTargets is not null
                                                        && inSolidTargetGate.Passes(wrapper))
                        {
                            // Unlike rooms, no miss is logged for in-solid or mass searches; only
                            // totals and slowest elements are reported.
                            solidStats.Begin();
                            solidStats.CheckedByGeometry++;
                            if (wrapper.BoundingBox is null)
                                solidStats.WithoutBoundingBox++;
                            IEnumerable<ElementWrapper> geometryCandidates =
                                SelectCandidates(wrapper, sourceCandidates, sourceCandidatesForLinks, solidStats)
                                    .Query(wrapper);
                            foreach (ElementWrapper source in geometryCandidates)
                            {
                                // Существует вероятность выборки, когда элемент входит в себя
                                if (source.Equals(wrapper))
                                    continue;

                                // Counted before the check, so GeometryChecks includes negative
                                // results.
                                solidStats.GeometryChecks++;
                                // Входит в солид
                                if (IsInSolid(wrapper, source, solidIntersectionAlgorithm))
                                {
                                    wrapper.Parents.ParentSolidElement = source;
                                    source.Children.SolidChildren.Add(wrapper);
                                    solidStats.FoundByGeometry++;
                                }
                            }

                            solidStats.End(wrapper);
                        }

                        /*СИСТЕМА*/
                        if (rebarSystemStrategy is not null)
                        {
                            // The wrapper is treated both as a possible rebar-in-system and as a
                            // possible rebar system; both lookups run for every element.
                            ElementId reinforcementId = wrapper.GetParentReinforcementSystemId();
                            Autodesk.Revit.DB.Element reinforcementElement = wrapper.Document.GetElement(reinforcementId);

                            // An existing wrapper for the system is reused; otherwise a new
                            // related wrapper is made and added, so the system appears once in the
                            // collection.
                            if (instanceCollection[Utils.GetSpecialId(reinforcementElement)] is ElementWrapper data)
                            {
                                wrapper.Parents.RebarSystem = data;
                            }
                            else if (reinforcementElement is not null)
                            {
                                data = wrapper.WrapRelated(reinforcementElement);
                                wrapper.Parents.RebarSystem = data;
                                instanceCollection.Add(data);
                            }

                            // For a rebar system, each rebar it contains gets this wrapper as its
                            // RebarSystem, wrapped and added if missing.
                            var inReinforcements = wrapper.GetRebarInSystemIds();
                            foreach (ElementId id in inReinforcements)
                            {
                                Autodesk.Revit.DB.Element inReinforcementElement = wrapper.Document.GetElement(id);

                                if (instanceCollection[Utils.GetSpecialId(inReinforcementElement)] is ElementWrapper innerData)
                                {
                                    innerData.Parents.RebarSystem = wrapper;
                                }
                                else if (inReinforcementElement is not null)
                                {
                                    innerData = wrapper.WrapRelated(inReinforcementElement);
                                    innerData.Parents.RebarSystem = wrapper;
                                    instanceCollection.Add(innerData);
                                }
                            }
                        }

                        if (mepSystemStrategy is not null)
                        {
                            // An element can belong to several MEP systems; each link is recorded
                            // on both sides.
                            var mepSystems = wrapper.GetMEPSystems();
                            foreach (MEPSystem mepSystem in mepSystems)
                            {
                                // The system wrapper is looked up by SpecialId first so that
                                // repeated elements of one system share a single system wrapper.
                                if (instanceCollection[Utils.GetSpecialId(mepSystem)] is ElementWrapper data)
                                {
                                    data.Children.ElementsInMepSystem.Add(wrapper);
                                    wrapper.Parents.MEPSystems.Add(data);
                                }
                                else
                                {
                                    data = wrapper.WrapRelated(mepSystem);
                                    data.Children.ElementsInMepSystem.Add(wrapper);
                                    wrapper.Parents.MEPSystems.Add(data);
                                    instanceCollection.Add(data);
                                }
                            }
                        }

                        /*PARTS*/
                        if (partsStrategy is not null)
                        {
                            // Only parts have source elements; other elements skip this block.
                            if (wrapper.IsPart)
                            {
                                var sources = wrapper.GetSourceElements();
                                foreach (ElementWrapper exInstanceData in sources)
                                {
                                    // A source already in the collection is used in place of the
                                    // freshly returned wrapper so that relations gather on one
                                    // object.
                                    if (instanceCollection[exInstanceData.SpecialId] is ElementWrapper data)
                                    {
                                        data.Children.Parts.Add(wrapper);
                                        wrapper.Parents.SourceElements.Add(data);
                                    }
                                    else
                                    {
                                        exInstanceData.Children.Parts.Add(wrapper);
                                        wrapper.Parents.SourceElements.Add(exInstanceData);
                                        instanceCollection.Add(exInstanceData);
                                    }
                                }
                            }
                        }

                        /*BOUNDARIES OF SPATIAL ELEMENTS*/
                        if (roomBoundariesStrategy is not null && wrapper.IsSpatialElement)
                        {
                            // Boundary, opening and finishing elements are added to the collection
                            // as children of the spatial element without any duplicate check here.
                            var boundaries = wrapper.GetRoomBoundaries(automaticSpatialCalculator);
                            foreach (var boundary in boundaries)
                            {
                                wrapper.Children.RoomBoundaries.Add(boundary);
                                instanceCollection.Add(boundary);
                            }
                        }

                        /*ROOM OPENINGS*/
                        if (roomOpeningsService is not null && wrapper.IsSpatialElement)
                        {
                            // Openings use the same geometry calculator as boundaries, created
                            // from the active document.
                            var openings = roomOpeningsService.GetRoomOpenings(wrapper, automaticSpatialCalculator);
                            foreach (var opening in openings)
                            {
                                wrapper.Children.RoomOpenings.Add(opening);
                                instanceCollection.Add(opening);
                            }
                        }

                        /*ROOM FINISHING*/
                        if (roomFinishingStrategy is not null && wrapper.IsSpatialElement)
                        {
                            // Finishing needs no calculator, only the spatial element itself.
                            var finishingElements = wrapper.GetRoomFinishing();
                            foreach (var finishingElement in finishingElements)
                            {
                                wrapper.Children.RoomFinishing.Add(finishingElement);
                                instanceCollection.Add(finishingElement);
                            }
                        }

                        /*LEVEL OF THE ELEMENT*/
                        if (onLevelStrategy is not null)
                        {
                            // Уровень добавляется один раз для каждого документа
                            ElementId sourceLevelId = wrapper.GetLevelId();
                            // HashSet.Add returns false for a pair already seen, so the level
                            // element is fetched and added only the first time.
                            if (sourceLevelId != ElementId.InvalidElementId
                                && handledLevels.Add((wrapper.Document, sourceLevelId)))
                            {
                                // The level is added only if the collection does not hold it yet;
                                // no parent link to the element is stored.
                                ElementWrapper level = wrapper.GetLevelElement();
                                if (level is not null && instanceCollection[level.SpecialId] is null)
                                {
                                    instanceCollection.Add(level);
                                }
                            }
                        }

                        /*VIEW SPECIFIC FOR THE ELEMENT*/
                        if (viewSpecificStrategy is not null && wrapper.OwnerViewId != ElementId.InvalidElementId)
                        {
                            // The cast yields null when the owner is not a view, and such elements
                            // get no owner relation.
                            Autodesk.Revit.DB.View viewElement = wrapper.Document.GetElement(wrapper.OwnerViewId) as Autodesk.Revit.DB.View;

                            if (viewElement is not null)
                            {
                                // As with systems, an existing view wrapper is reused so all
                                // view-specific elements gather under one object.
                                if (instanceCollection[Utils.GetSpecialId(viewElement)] is ElementWrapper data)
                                {
                                    data.Children.ViewSpecificElements.Add(wrapper);
                                    wrapper.Parents.OwnerView = data;
                                }
                                else
                                {
                                    data = wrapper.WrapRelated(viewElement);
                                    data.Children.ViewSpecificElements.Add(wrapper);
                                    wrapper.Parents.OwnerView = data;
                                    instanceCollection.Add(data);
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // Wrapping keeps the original as the inner exception and adds which
                        // element failed, which the plain message would not show.
                        throw new Exception(
                            string.Format(Language.GetItem("err129"), GetElementDescription(wrapper), exception.Message),
                            exception);
                    }
                }

                // Помещения
                if (spatialStrategy is not null)
                {
                    // Totals are logged only for enabled searches; roomInstances may be null, so 0
                    // is used for the count in that case.
                    ProcessLog.Info(string.Format(
                        Language.GetItem("msg128"),
                        roomStats.Checked,
                        roomInstances?.Count ?? 0,
                        roomStats.FoundByPoint,
                        roomStats.FoundByGeometry,
                        roomStats.CheckedByGeometry,
                        roomStats.WithoutBoundingBox,
                        roomStats.GeometryChecks,
                        FormatTime(roomStats.Elapsed)));
                }

                // Пространства
                if (inSpaceStrategy is not null)
                {
                    // Same summary for spaces, including point and geometry counts.
                    ProcessLog.Info(string.Format(
                        Language.GetItem("msg129"),
                        spaceStats.Checked,
                        spaceInstances?.Count ?? 0,
                        spaceStats.FoundByPoint,
                        spaceStats.FoundByGeometry,
                        spaceStats.CheckedByGeometry,
                        spaceStats.WithoutBoundingBox,
                        spaceStats.GeometryChecks,
                        FormatTime(spaceStats.Elapsed)));
                }

                // Формообразующие
                if (inMassStrategy is not null)
                {
                    // Mass summary has no point counter because masses are found by geometry only.
                    ProcessLog.Info(string.Format(
                        Language.GetItem("msg130"),
                        massStats.Checked,
                        massInstances?.Count ?? 0,
                        massStats.FoundByGeometry,
                        massStats.WithoutBoundingBox,
                        massStats.GeometryChecks,
                        FormatTime(massStats.Elapsed)));
                }

                // Солиды
                if (inSolidStrategy is not null)
                {
                    // Target count here is the number of container elements, not the number of
                    // elements tested.
                    ProcessLog.Info(string.Format(
                        Language.GetItem("msg131"),
                        solidStats.Checked,
                        inSolidTargets?.Count ?? 0,
                        solidStats.FoundByGeometry,
                        solidStats.WithoutBoundingBox,
                        solidStats.GeometryChecks,
                        FormatTime(solidStats.Elapsed)));
                }

                // Slowest and not-found lists are logged after the totals; masses and solids log
                // no not-found list because their misses are not counted.
                if (spatialStrategy is not null)
                {
                    roomStats.LogSlowest("Поиск помещений");
                    roomStats.LogNotFound("Поиск помещений");
                }

                if (inSpaceStrategy is not null)
                {
                    spaceStats.LogSlowest("Поиск пространств");
                    spaceStats.LogNotFound("Поиск пространств");
                }

                if (inMassStrategy is not null)
                    massStats.LogSlowest("Поиск формообразующих");
                if (inSolidStrategy is not null)
                    solidStats.LogSlowest("Поиск вхождения в солид");

                /*SOLID'S TOUCH*/
                progressWindow.SetPrimaryProgressValue(2);
                // Runs after the relations pass because it skips pairs already linked by the
                // in-solid relation, and returns at once without a touch strategy.
                DefineSolidTouch(
                    touchStrategy,
                    wrappers,
                    touchSourceGate,
                    touchTargetGate,
                    _checkState,
                    progressWindow);

                // Stage three is reported only when the touch stage exists, matching the maximum
                // set earlier.
                if (touchStrategy is not null)
                    progressWindow.SetPrimaryProgressValue(3);

                // The final count includes every element added during unpacking and the relations
                // pass.
                ProcessLog.Info(string.Format(
                    Language.GetItem("msg135"),
                    FormatTime(relationsTimer.Elapsed),
                    instanceCollection.Count()));
            }
            finally
            {
                // Disposal in finally releases the calculator even when cancellation or an error
                // ends the pass.
                automaticSpatialCalculator?.Dispose();
            }
        }

        /// <summary>
        /// Writes one line per gate of an enabled strategy, naming its categories or the
        /// unrestricted text; a null strategy writes nothing.
        /// </summary>
        private static void LogGate(Strategy strategy, CategoryGate gate, bool isTarget)
        {
            if (strategy is null)
                return;

            var gateDescription = gate.IsUnrestricted
                ? Language.GetItem("msg127")
                : gate.ToString();
            ProcessLog.Info(string.Format(Language.GetItem(isTarget ? "msg125" : "msg126"), strategy.StrategyType, gateDescription));
        }

        /// <summary>
        /// Длительность в формате 00:00:00.000
        /// </summary>
        private static string FormatTime(TimeSpan time)
            => $"{(int)time.TotalHours:00}:{time.Minutes:00}:{time.Seconds:00}.{time.Milliseconds:000}";

        /// <summary>
        /// Every diagnostic helper goes through here, so it can be called inside catch blocks and
        /// loops without risking a second exception.
        /// </summary>
        private static void LogDiagnostic(string message)
        {
            try
            {
                App.Logger.LogInfo(message, nameof(LogDiagnostic));
            }
            catch
            {
                // Диагностика не должна влиять на работу команды
            }
        }

        /// <summary>
        /// Состав коллекции по документам - текущий документ и связи
        /// </summary>
        private static void LogDocumentBreakdown(string title, List<ElementWrapper> instances)
        {
            // Elements are grouped by document; the link or current label is taken from the first
            // element of each group.
            try
            {
                var groups = instances
                    .GroupBy(i => i.Document)
                    .Select(g => $"{(g.First().IsFromLink ? "связь" : "текущий")} \"{g.Key.Title}\" - {g.Count()}");
                LogDiagnostic($"{title}: {string.Join("; ", groups)}");
            }
            catch (Exception exception)
            {
                // Any failure while describing documents becomes a log line instead of stopping
                // the command.
                LogDiagnostic($"{title}: не удалось получить ({exception.Message})");
            }
        }

        /// <summary>
        /// Сведения о кандидатах для поиска связей
        /// </summary>
        private static void LogCandidates(string name, IReadOnlyList<ElementWrapper> candidates)
        {
            // A null list means the strategy produced no candidates and is logged as such.
            if (candidates is null)
            {
                LogDiagnostic($"Кандидаты ({name}): нет");
                return;
            }

            LogDiagnostic(
                $"Кандидаты ({name}): всего {candidates.Count}, " +
                $"из связей {candidates.Count(c => c.IsFromLink)}, " +
                $"без габаритов (проверяются с каждым элементом) {candidates.Count(c => c.BoundingBox is null)}");
        }

        /// <summary>
        /// Определить касания
        /// </summary>
        /// <param name="solidTouchData">Данные о типе поиска для касания солидов</param>
        /// <param name="allInstances">Все обработанные экземпляры</param>
        /// <param name="sourceGate">Предварительный отбор проверяемых элементов стратегии</param>
        /// <param name="targetGate">Предварительный отбор кандидатов стратегии</param>
        /// <param name="checkState">Сравнение с обработанным состоянием</param>
        /// <param name="progressWindow">Окно прогресса</param>
        private static void DefineSolidTouch(
            Strategy solidTouchData,
            List<ElementWrapper> allInstances,
            CategoryGate sourceGate,
            CategoryGate targetGate,
            bool checkState,
            IProcessingProgress progressWindow)
        {
            // The touch search is a separate stage; without its strategy nothing is computed or
            // logged.
            if (solidTouchData is null)
                return;

            // If either gate is unrestricted every element may take part; otherwise only elements
            // passing one of the gates are kept, since any pair needs one source and one target.
            List<ElementWrapper> touchInstances = sourceGate.IsUnrestricted || targetGate.IsUnrestricted
                ? allInstances
                : allInstances.Where(i => sourceGate.Passes(i) || targetGate.Passes(i)).ToList();
            // At least two elements are needed to form a pair.
            if (touchInstances.Count < 2)
                return;

            Stopwatch touchTimer = Stopwatch.StartNew();
            var heartbeat = new Heartbeat(touchTimer);
            long processedPairs = 0;
            long touchedPairs = 0;
            // Counters below feed the summary and the detailed diagnostic line; none of them
            // changes the result.
            int fromLinks = touchInstances.Count(i => i.IsFromLink);
            int linkTargetsSkipped = 0;
            long candidatesChecked = 0;
            long rejectedByGate = 0;
            long alreadyResolved = 0;
            long boundingBoxesMissing = 0;

            var slowestPairs = new SlowestTracker<(ElementWrapper Source, ElementWrapper Candidate)>();

            // Касание пары достаточно определить один раз - связь дополняется с двух сторон
            // Габарит для отбора кандидатов расширяется на величину допуска касания
            double touchTolerance = GetSolidTouchTolerance();
            // Boxes are inflated by the tolerance plus a small margin so elements that almost
            // touch still come out of the index; with a 1 mm tolerance (about 0.00328 ft) the
            // margin is about 0.01328 ft.
            double touchMargin = touchTolerance + TouchBoundingBoxMargin;
            // Elements with no bounding box give a null key to the index, and their own queries
            // fall back to the full list.
            var index = new Range3DIndex<ElementWrapper>(touchInstances, e => e.BoundingBox?.GetInflated(touchMargin));
            // Each element goes into processed after its pass; later elements skip it as a
            // candidate, so each pair is tested once and the relation is written on both sides.
            HashSet<ElementWrapper> processed = new HashSet<ElementWrapper>();

            int count = touchInstances.Count;
            progressWindow.SetSecondaryProgressMaximum(count);
            int i = 0;
            int step = GetProgressStep(count);
            // Outer loop over all touch elements; each one queries the index for nearby
            // candidates.
            foreach (ElementWrapper element in touchInstances)
            {
                progressWindow.ThrowIfCancellationRequested();
                // Holds the candidate under test so the error text can name both elements of the
                // failing pair.
                ElementWrapper candidateForError = null;
                try
                {
                    if (i == 0 || i % step == 0 || i == count - 1)
                    {
                        progressWindow.SetSecondaryProgressValue(i);
                        progressWindow.SetSecondaryText($"{i}/{count}");
                    }

                    i++;
                    heartbeat.Tick("msg134", i, count);

                    // Without check mode link elements are never the outer element and never enter
                    // processed, so they are checked only as candidates of current-file elements
                    // and link-link pairs are never tested.
                    if (!checkState && element.IsFromLink)
                    {
                        linkTargetsSkipped++;
                        continue;
                    }

                    foreach (ElementWrapper candidate in index.QueryOrAll(element.BoundingBox?.GetInflated(touchMargin), touchInstances))
                    {
                        // A candidate that has already been the outer element already tested its
                        // pair with this element.
                        if (processed.Contains(candidate))
                            continue;

                        if (element.Equals(candidate))
                            continue;

                        candidatesChecked++;
                        // The pair is kept if either direction fits: candidate as source with
                        // element as target, or the reverse.
                        if (!(sourceGate.Passes(candidate) && targetGate.Passes(element))
                            && !(sourceGate.Passes(element) && targetGate.Passes(candidate)))
                        {
                            rejectedByGate++;
                            continue;
                        }

                        // Pairs already linked by the in-solid relation are not tested for
                        // touching.
                        if (element.Children.SolidChildren.Contains(candidate) ||
                            candidate.Children.SolidChildren.Contains(element))
                        {
                            alreadyResolved++;
                            continue;
                        }

                        candidateForError = candidate;
                        processedPairs++;
                        // Pairs with a missing box got no fast box rejection and are counted for
                        // the diagnostic line.
                        if (element.BoundingBox is null || candidate.BoundingBox is null)
                            boundingBoxesMissing++;

                        var pairTimer = Stopwatch.GetTimestamp();
                        // Touching is symmetric here: both elements add each other to TouchWith.
                        if (element.SolidTouch(candidate, touchTolerance))
                        {
                            element.Parents.TouchWith.Add(candidate);
                            candidate.Parents.TouchWith.Add(element);
                            touchedPairs++;
                        }

                        // Raw timestamp ticks are kept; SlowestTracker converts them to time with
                        // Stopwatch.Frequency when describing.
                        slowestPairs.Add(
                            Stopwatch.GetTimestamp() - pairTimer,
                            (element, candidate));
                    }

                    // Added only after all candidates were tested; an exception in the loop leaves
                    // the element out and is rethrown with context.
                    processed.Add(element);
                }
                catch (Exception exception)
                {
                    // err130 names both elements when a pair failed; err129 names only the element
                    // when the failure came before any pair.
                    var description = candidateForError is not null
                        ? string.Format(Language.GetItem("err130"), GetElementDescription(element), GetElementDescription(candidateForError), exception.Message)
                        : string.Format(Language.GetItem("err129"), GetElementDescription(element), exception.Message);
                    throw new Exception(description, exception);
                }
            }

            ProcessLog.Info(string.Format(
                Language.GetItem("msg132"),
                count,
                processedPairs,
                touchedPairs,
                FormatTime(touchTimer.Elapsed)));
            LogDiagnostic(
                $"Поиск касаний, подробно: режим проверки {checkState}; элементов из связей {fromLinks} " +
                $"из {count}, пропущено как target (пары связь-связь) {linkTargetsSkipped}; " +
                $"перебрано кандидатов {candidatesChecked}, отсеяно по категориям {rejectedByGate}, " +
                $"по вхождению в солид {alreadyResolved}; проверено пар {processedPairs}, " +
                $"из них без габаритов (без быстрого отсева) {boundingBoxesMissing}");
            LogDiagnostic(
                "Поиск касаний, самые долгие пары: " +
                slowestPairs.Describe(p => $"{GetElementDescription(p.Item1)} и {GetElementDescription(p.Item2)}"));
        }

        /// <summary>
        /// Допуск касания в футах - настройка указывается в миллиметрах
        /// </summary>
        internal static double GetSolidTouchTolerance()
        {
            // A setting of 0 falls back to 0.0001 ft; other values are millimetres, so 2 mm
            // becomes about 0.00656 ft.
            return Interop.CurrentConfiguration.SolidTouchDistanceTolerance == 0
                ? 0.0001
                : Interop.CurrentConfiguration.SolidTouchDistanceTolerance.MmToFt();
        }

        /// <summary>
        /// The calculator follows the document's room boundary location setting, so boundaries and
        /// openings use the same face location as the model's room volumes.
        /// </summary>
        private static SpatialElementGeometryCalculator CreateSpatialElementGeometryCalculator(
            Autodesk.Revit.DB.Document document)
        {
            SpatialElementBoundaryLocation location =
                AreaVolumeSettings.GetAreaVolumeSettings(document)
                    .GetSpatialElementBoundaryLocation(SpatialElementType.Room);

            // Free boundary faces are not stored.
            return new SpatialElementGeometryCalculator(
                document,
                new SpatialElementBoundaryOptions
                {
                    SpatialElementBoundaryLocation = location,
                    StoreFreeBoundaryFaces = false
                });
        }

        /// <summary>
        /// Chooses how often the progress bar is updated: 1 for 50 items or fewer, then steps of
        /// 50, 100, 500, 1000 and 5000 as counts grow, so large runs do not flood the UI.
        /// </summary>
        private static int GetProgressStep(int count)
        {
            return count switch
            {
                > 50 and < 500 => 50,
                > 500 and < 1000 => 100,
                > 1000 and < 5000 => 500,
                > 5000 and < 10000 => 1000,
                > 10000 => 5000,
                _ => 1
            };
        }

        /// <summary>
        /// Кандидаты для поиска помещения / пространства - при выборе элементов собранный список
        /// дополняется размещёнными элементами указанной категории
        /// </summary>
        private IReadOnlyList<ElementWrapper> GetSpatialCandidates(
            IReadOnlyList<ElementWrapper> collected,
            BuiltInCategory category)
        {
            // The collected list is returned unchanged in Document mode; in other modes a new list
            // is returned and the input is never modified.
            IReadOnlyList<ElementWrapper> candidates;
            if (_selectionMode == SelectionMode.Document)
            {
                candidates = collected;
            }
            else
            {
                // Копия исходного списка
                var list = new List<ElementWrapper>(collected);
                // SpecialId set keeps placed elements from being added twice when they were
                // already collected.
                var existing = new HashSet<string>(collected.Select(c => c.SpecialId));
                foreach (ElementWrapper placed in SelectionService.GetPlacedSpatialElements(category))
                {
                    if (existing.Add(placed.SpecialId))
                        list.Add(placed);
                }

                candidates = list;
            }

            return candidates;
        }

        /// <summary>
        /// Adds a related element only if no member with its SpecialId exists, so shared rooms and
        /// spaces appear once.
        /// </summary>
        private static void AddRelatedIfMissing(InstanceCollection instanceCollection, ElementWrapper related)
        {
            if (instanceCollection[related.SpecialId] is null)
                instanceCollection.Add(related);
        }

        /// <summary>
        /// Кандидаты по SpecialId для точного поиска по точке расчёта
        /// </summary>
        private static Dictionary<string, ElementWrapper> BuildBySpecialIdMap(
            IReadOnlyList<ElementWrapper> candidates)
        {
            // Null for no candidates, which the callers use to skip the calculation-point search;
            // a repeated SpecialId keeps the last wrapper.
            if (candidates is null || candidates.Count == 0)
                return null;

            var result = new Dictionary<string, ElementWrapper>();
            foreach (ElementWrapper candidate in candidates)
                result[candidate.SpecialId] = candidate;
            return result;
        }

        /// <summary>
        /// One source per document of the candidates, with the inverse of that document's link
        /// transform, so a point in common coordinates can be mapped into the document before a
        /// lookup.
        /// </summary>
        private static List<SpatialSource> BuildSpatialSources(IReadOnlyList<ElementWrapper> candidates)
        {
            if (candidates is null || candidates.Count == 0)
                return null;

            // Документы кандидатов с обратным преобразованием координат - по одному на документ
            var result = new List<SpatialSource>();
            var documents = new HashSet<Autodesk.Revit.DB.Document>();
            foreach (ElementWrapper candidate in candidates)
            {
                // Only the first candidate of each document supplies the transform, so all
                // candidates of a document are taken to share one.
                if (documents.Add(candidate.Document))
                    result.Add(new SpatialSource(candidate.Document, candidate.LinkTransform.Inverse));
            }

            return result;
        }

        /// <summary>
        /// Finds the room or space at a family instance's calculation point and returns its wrapper
        /// only if it is among the candidates; non-family elements and families without the point
        /// give null.
        /// </summary>
        private static ElementWrapper FindAtCalculationPoint(
            ElementWrapper instance,
            List<SpatialSource> sources,
            Dictionary<string, ElementWrapper> bySpecialId,
            Func<Autodesk.Revit.DB.Document, XYZ, SpatialElement> getAtPoint)
        {
            if (instance.Element is not FamilyInstance familyInstance)
                return null;

            try
            {
                if (!familyInstance.HasSpatialElementCalculationPoint)
                    return null;

                XYZ point = familyInstance.GetSpatialElementCalculationPoint();
                if (point is null)
                    return null;

                // The point is in the element's own document coordinates, so its document can be
                // queried directly.
                var document = familyInstance.Document;

                // Сначала поиск в документе самого элемента
                foreach (SpatialSource source in sources)
                {
                    // Tried first because no coordinate conversion is needed and a match there
                    // ends the search.
                    if (source.Document.Equals(document) && TryCandidate(
                            instance,
                            bySpecialId,
                            getAtPoint(document, point),
                            out ElementWrapper sameDocumentCandidate))
                        return sameDocumentCandidate;
                }

                // Затем в других документах - точка пересчитывается в координаты документа кандидатов
                var commonPoint = instance.LinkTransform.OfPoint(point);
                foreach (SpatialSource source in sources)
                {
                    if (source.Document.Equals(document))
                        continue;

                    XYZ sourcePoint = source.FromModel.OfPoint(commonPoint);
                    if (TryCandidate(instance, bySpecialId, getAtPoint(source.Document, sourcePoint), out ElementWrapper crossCandidate))
                        return crossCandidate;
                }

                // Null when no document has a spatial element there, or when what it has is not a
                // candidate.
                return null;
            }
            catch (Exception exception)
            {
                // Ошибка стадии означает, что помещение в точке не найдено
                if (exception.Message.Contains("The target instance does not exist in the given phase"))
                    return null;
                // Any other failure is rethrown and ends the relations pass with the element's
                // description.
                throw;
            }
        }

        /// <summary>
        /// Кандидаты, по которым необходимо выполнять проверку, - для элемента из текущего файла ограничений
        /// нет, элемент из связи сравнивается только с кандидатами, полученными из текущего файла,
        /// так как координаты его собственной модели связи и текущего файла различаются
        /// </summary>
        private static CandidateSet SelectCandidates(
            ElementWrapper instance,
            CandidateSet all,
            CandidateSet forLinks,
            RelationStats stats)
        {
            // Reference comparison: when forLinks is the same instance as all (check mode, or no
            // link candidates), nothing is limited and nothing is counted.
            if (!instance.IsFromLink || all == forLinks)
                return all;

            // Counted so the slowest-element log can report how many link elements got the reduced
            // set.
            stats.LinkTargetsLimited++;
            return forLinks;
        }

        /// <summary>
        /// Cheapest test first: separate boxes rule out containment; elements without a solid fall
        /// back to 2D geometry and location tests.
        /// </summary>
        private static bool IsInRoomByGeometry(ElementWrapper element, ElementWrapper room, SolidIntersectionAlgorithm algorithm)
        {
            if (element.BoundingBox is not null && room.BoundingBox is not null && !element.BoundingBox.Intersects(room.BoundingBox))
                return false;

            // A room without a solid can never contain anything.
            if (room.Solid is null)
                return false;

            if (element.Solid is not null)
            {
                // Only the configured algorithm runs; the other term is false because its
                // algorithm check fails.
                return (algorithm == SolidIntersectionAlgorithm.ByRays && element.Solid.IsInsideSolidByRays(room.Solid, true))
                       || (algorithm == SolidIntersectionAlgorithm.BySolids && element.Solid.IsIntersectSolidByBooleanOperation(room.Solid));
            }

            return IsInSolidBy2DGeometry(element, room);
        }

        /// <summary>
        /// Same logic as IsInRoomByGeometry, kept separate for spaces.
        /// </summary>
        private static bool IsInSpaceByGeometry(ElementWrapper element, ElementWrapper space, SolidIntersectionAlgorithm algorithm)
        {
            if (element.BoundingBox is not null && space.BoundingBox is not null && !element.BoundingBox.Intersects(space.BoundingBox))
                return false;

            if (space.Solid is null)
                return false;

            if (element.Solid is not null)
            {
                return (algorithm == SolidIntersectionAlgorithm.ByRays && element.Solid.IsInsideSolidByRays(space.Solid, true))
                       || (algorithm == SolidIntersectionAlgorithm.BySolids && element.Solid.IsIntersectSolidByBooleanOperation(space.Solid));
            }

            return IsInSolidBy2DGeometry(element, space);
        }

        /// <summary>
        /// Containment test for masses and solid elements; unlike rooms, the container must have
        /// the larger volume and the ray test is called with false.
        /// </summary>
        private static bool IsInSolid(ElementWrapper element, ElementWrapper solidElement, SolidIntersectionAlgorithm algorithm)
        {
            if (solidElement.BoundingBox is not null && element.BoundingBox is not null && !solidElement.BoundingBox.Intersects(element.BoundingBox))
                return false;

            if (solidElement.Solid is null)
                return false;

            if (element.Solid is not null)
            {
                // Volume check rejects containers that are equal to or smaller than the element,
                // which also rejects an element of the same size in the same place.
                if (!(solidElement.Solid.Volume > element.Solid.Volume))
                    return false;

                if (algorithm == SolidIntersectionAlgorithm.ByRays && element.Solid.IsInsideSolidByRays(solidElement.Solid, false))
                    return true;

                if (algorithm == SolidIntersectionAlgorithm.BySolids && element.Solid.IsIntersectSolidByBooleanOperation(solidElement.Solid))
                    return true;

                // Reached when the configured algorithm reports no containment.
                return false;
            }

            // Without an element solid, 2D geometry, location point or curve decide.
            return IsInSolidBy2DGeometry(element, solidElement);
        }

        /// <summary>
        /// Набор кандидатов с однократно подготовленными объектами поиска -
        /// индексом по габаритам и картой по Id для точного поиска
        /// </summary>
        private sealed class CandidateSet
        {
            /// <summary>
            /// Shared empty set returned for null lists, so callers can query it without null
            /// checks.
            /// </summary>
            private static readonly CandidateSet Empty = new CandidateSet(null, false);
            /// <summary>
            /// Kept so WithoutLinks can build a filtered set of the same kind.
            /// </summary>
            private readonly bool _isSpatial;

            /// <summary>
            /// Index is built only for a non-empty list; spatial sets also get the SpecialId map
            /// and document sources, which stay null for an empty list.
            /// </summary>
            private CandidateSet(IReadOnlyList<ElementWrapper> items, bool isSpatial)
            {
                _isSpatial = isSpatial;
                Items = items;
                if (items is { Count: > 0 })
                    Index = new Range3DIndex<ElementWrapper>(items, i => i.BoundingBox);
                if (isSpatial)
                {
                    BySpecialId = BuildBySpecialIdMap(items);
                    Sources = BuildSpatialSources(items);
                }
            }

            /// <summary>
            /// Null only for the shared empty set; a list without items is kept as is.
            /// </summary>
            public IReadOnlyList<ElementWrapper> Items { get; }
            public Range3DIndex<ElementWrapper> Index { get; }
            public Dictionary<string, ElementWrapper> BySpecialId { get; }
            public List<SpatialSource> Sources { get; }

            /// <summary>
            /// Null input gives the shared empty set rather than a new object.
            /// </summary>
            public static CandidateSet Create(IReadOnlyList<ElementWrapper> items, bool isSpatial)
            {
                return items is null ? Empty : new CandidateSet(items, isSpatial);
            }

            /// <summary>
            /// Кандидаты только из текущего файла - для проверки элементов из связей,
            /// так как координаты связей и текущего файла различаются
            /// </summary>
            public CandidateSet WithoutLinks()
            {
                // Returns this same instance when nothing would be removed, which SelectCandidates
                // relies on to detect that no limitation happened.
                if (Items is null || !Items.Any(i => i.IsFromLink))
                    return this;

                // A new set is built with its own index and maps over current-file items only.
                return new CandidateSet(Items.Where(i => !i.IsFromLink).ToList(), _isSpatial);
            }

            /// <summary>
            /// Null items give nothing; an empty list has no index and returns itself; otherwise
            /// the index yields items whose boxes fit the element's box or everything for a
            /// box-less element.
            /// </summary>
            public IEnumerable<ElementWrapper> Query(ElementWrapper instance)
            {
                return Items is null
                    ? Enumerable.Empty<ElementWrapper>()
                    : Index?.QueryOrAll(instance.BoundingBox, Items) ?? Items;
            }
        }

        /// <summary>
        /// Документ кандидатов и преобразование общих координат в координаты этого документа
        /// </summary>
        private sealed class SpatialSource
        {
            /// <summary>
            /// Pairs a document with the transform from common coordinates into it.
            /// </summary>
            public SpatialSource(Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.Transform fromModel)
            {
                Document = document;
                FromModel = fromModel;
            }

            /// <summary>
            /// Compared with the element's document to decide whether a point needs converting.
            /// </summary>
            public Autodesk.Revit.DB.Document Document { get; }

            /// <summary>
            /// Inverse of the candidates' link transform, taken from the first candidate of that
            /// document.
            /// </summary>
            public Autodesk.Revit.DB.Transform FromModel { get; }
        }

        /// <summary>
        /// Предварительный отбор элементов по категориям, заданным в фильтрах стратегий
        /// </summary>
        private sealed class CategoryGate
        {
            /// <summary>
            /// Shared gate with no category set that lets every element pass.
            /// </summary>
            private static readonly CategoryGate Unrestricted = new CategoryGate(null);

            /// <summary>
            /// Null means no restriction; an empty set is a gate that is not unrestricted.
            /// </summary>
            private readonly HashSet<BuiltInCategory> _categories;

            /// <summary>
            /// Private so gates come only from Build or the shared Unrestricted instance.
            /// </summary>
            private CategoryGate(HashSet<BuiltInCategory> categories)
            {
                _categories = categories;
            }

            /// <summary>
            /// Callers use this to skip filtering and to log a special text instead of a category
            /// list.
            /// </summary>
            public bool IsUnrestricted => _categories is null;

            /// <summary>
            /// Объединение категорий из фильтров включённых правил стратегий данного типа -
            /// если хотя бы для одного правила категории не определены, ограничение отсутствует
            /// </summary>
            public static CategoryGate Build(IEnumerable<Strategy> strategies, StrategyType strategyType, bool isTarget)
            {
                // Result starts empty; if no checked rule of the type exists, the gate stays
                // restricted with no categories.
                var categories = new HashSet<BuiltInCategory>();
                foreach (Strategy strategy in strategies.Where(s => s.StrategyType == strategyType))
                {
                    // Strategy pre-filter categories are read once per strategy and combined with
                    // each rule.
                    var strategyCategories = GetRequiredCategories(isTarget
                        ? strategy.TargetElementPreFilter
                        : strategy.SourceElementPreFilter);
                    // Unchecked rules are ignored entirely.
                    foreach (Rule rule in strategy.Rules.Where(r => r.IsChecked))
                    {
                        var ruleCategories = GetRequiredCategories(isTarget
                            ? rule.GetTargetElementFilter(strategy)
                            : rule.GetSourceElementFilter(strategy));
                        // Для стратегии и правила - пересечение категорий, для итога - объединение
                        HashSet<BuiltInCategory> combined;
                        // Example: pre-filter {Walls, Doors} with rule {Doors, Windows} gives
                        // {Doors}; if only one side has categories, that side is used.
                        if (strategyCategories is null)
                            combined = ruleCategories;
                        else if (ruleCategories is null)
                            combined = strategyCategories;
                        else
                        {
                            combined = new HashSet<BuiltInCategory>(strategyCategories);
                            combined.IntersectWith(ruleCategories);
                        }

                        // One rule with no category limit on either side makes the whole gate
                        // unrestricted.
                        if (combined is null)
                            return Unrestricted;

                        // Union across rules and strategies: an element is let through if any rule
                        // could apply to it.
                        categories.UnionWith(combined);
                    }
                }

                return new CategoryGate(categories);
            }

            /// <summary>
            /// Elements without a Revit element or without a category never pass a restricted gate.
            /// </summary>
            public bool Passes(ElementWrapper wrapper)
            {
                if (_categories is null)
                    return true;

                Autodesk.Revit.DB.Element element = wrapper.Element;
                return element is not null && element.Category is not null
                                           && element.IsAnyOf(_categories);
            }

            /// <summary>
            /// Sorted so the logged list has a stable order.
            /// </summary>
            public override string ToString() =>
                _categories is null
                    ? string.Empty
                    : string.Join(", ", _categories.OrderBy(c => c.ToString()));

            /// <summary>
            /// Unrestricted returns the input list itself; otherwise a new filtered list.
            /// </summary>
            public List<ElementWrapper> Filter(List<ElementWrapper> wrappers) =>
                _categories is null ? wrappers : wrappers.Where(Passes).ToList();

            private static HashSet<BuiltInCategory> GetRequiredCategories(ElementApplyFilter filter)
            {
                // No filter, an empty filter or no categories means the filter sets no category
                // limit.
                if (filter is null || filter.IsEmpty() || filter.Categories.Count == 0)
                    return null;

                // При объединении условий по "ИЛИ" отбор по параметрам добавляет элементы других категорий,
                // поэтому общий набор категорий определить нельзя
                if (filter.EqualityParameters.Count > 0 && filter.AndOr != AndOr.And)
                    return null;

                // Under AND joining, or with no parameter conditions, the filter's categories
                // bound the elements it can select.
                return new HashSet<BuiltInCategory>(filter.Categories.Select(c => c.SourceBuiltInCategory));
            }
        }

        /// <summary>
        /// Запись в журнал причины, по которой связь не найдена; число подробных записей ограничено
        /// </summary>
        private static void LogSpatialMiss(
            string title,
            ElementWrapper instance,
            CandidateSet set,
            Func<Autodesk.Revit.DB.Document, XYZ, SpatialElement> getAtPoint,
            Func<Autodesk.Revit.DB.Document, XYZ, Autodesk.Revit.DB.Phase, SpatialElement> getAtPointInPhase,
            SolidIntersectionAlgorithm algorithm,
            RelationStats stats)
        {
            // Every miss is counted, but only the first NotFoundDetailsLimit get a detailed
            // description.
            stats.NotFound++;
            if (stats.NotFound > RelationStats.NotFoundDetailsLimit)
                return;

            string reason;
            try
            {
                // Describing a miss queries the model again and can fail; the failure text is
                // logged in place of the reason.
                reason = DescribeSpatialMiss(instance, set, getAtPoint, getAtPointInPhase, algorithm);
            }
            catch (Exception exception)
            {
                reason = $"диагностика прервана ошибкой ({exception.Message})";
            }

            LogDiagnostic($"{title}: связь не найдена - {GetElementDescription(instance)}. {reason}");
        }

        /// <summary>
        /// Builds a readable list of reasons joined by ". ", covering the link limit, candidate
        /// count, calculation point, box centre, solid presence and box-intersecting candidates.
        /// </summary>
        private static string DescribeSpatialMiss(
            ElementWrapper instance,
            CandidateSet set,
            Func<Autodesk.Revit.DB.Document, XYZ, SpatialElement> getAtPoint,
            Func<Autodesk.Revit.DB.Document, XYZ, Autodesk.Revit.DB.Phase, SpatialElement> getAtPointInPhase,
            SolidIntersectionAlgorithm algorithm)
        {
            var reasons = new List<string>();
            if (instance.IsFromLink)
                reasons.Add("элемент из связи, сравнивается только с кандидатами текущего файла");

            // No candidates makes every other check pointless, so the description stops here.
            if (set.Items is not { Count: > 0 })
            {
                reasons.Add("кандидатов нет");
                return string.Join(". ", reasons);
            }

            reasons.Add($"кандидатов {set.Items.Count}");

            // Calculation point details mirror the checks in FindAtCalculationPoint, so the log
            // shows which step stopped the point search.
            if (instance.Element is not FamilyInstance familyInstance)
            {
                reasons.Add("точка расчёта: не экземпляр семейства");
            }
            else if (!familyInstance.HasSpatialElementCalculationPoint)
            {
                reasons.Add("точка расчёта: в семействе не включена");
            }
            else
            {
                XYZ point = familyInstance.GetSpatialElementCalculationPoint();
                if (point is null)
                {
                    reasons.Add("точка расчёта: не получена");
                }
                else
                {
                    // The point is shown in common coordinates, while DescribeAtPoint receives the
                    // local one.
                    reasons.Add(
                        $"точка расчёта {FormatPoint(instance.LinkTransform.OfPoint(point))}: " +
                        DescribeAtPoint(instance, point, set, getAtPoint, getAtPointInPhase));
                }
            }

            BoundingBoxWrapper boundingBox = instance.BoundingBox;
            if (boundingBox is null)
            {
                reasons.Add("габаритов нет, элемент сравнивается со всеми кандидатами");
            }
            else
            {
                // The box centre is tried as a second probe point when the calculation point is
                // missing or misses.
                XYZ middle = (boundingBox.Min + boundingBox.Max) / 2;
                reasons.Add($"габариты по Z {FormatRangeZ(boundingBox)}");
                reasons.Add(
                    $"центр габаритов {FormatPoint(middle)}: " +
                    DescribeAtPoint(instance, middle, set, getAtPoint, getAtPointInPhase));
            }

            reasons.Add(instance.Solid is not null ? "тело элемента есть" : "тела нет, проверка по 2D-геометрии и точке вставки");

            // Same candidate query as the real search, without the element itself.
            var intersecting = set
                .Query(instance)
                .Where(c => !c.Equals(instance))
                .ToList();
            if (intersecting.Count == 0)
            {
                reasons.Add("по габаритам не пересекается ни с одним кандидатом");
            }
            else
            {
                // At most five candidates are described to keep the line short; the rest are only
                // counted.
                IEnumerable<string> checks = intersecting
                    .Take(5)
                    .Select(c => DescribeGeometryCheck(instance, c, algorithm));
                string more = intersecting.Count > 5 ? $"; и ещё {intersecting.Count - 5}" : string.Empty;
                reasons.Add($"пересекаются по габаритам {intersecting.Count}: {string.Join("; ", checks)}{more}");
            }

            // Кандидаты, которые совпадают в плане, но не пересекаются по высоте
            if (boundingBox is not null)
            {
                // Candidates whose boxes overlap in X and Y but lie fully above or below in Z, a
                // hint that the element sits at another height.
                var zMismatch = set.Items
                    .Where(c => c.BoundingBox is { } b
                                && b.MinX <= boundingBox.MaxX && b.MaxX >= boundingBox.MinX
                                && b.MinY <= boundingBox.MaxY && b.MaxY >= boundingBox.MinY
                                && (b.MinZ > boundingBox.MaxZ || b.MaxZ < boundingBox.MinZ))
                    .Take(5)
                    .Select(c => $"{c.Id} по Z {FormatRangeZ(c.BoundingBox)}")
                    .ToList();
                if (zMismatch.Count > 0)
                    reasons.Add($"в плане совпадают, но не по высоте: {string.Join("; ", zMismatch)}");
            }

            return string.Join(". ", reasons);
        }

        /// <summary>
        /// Reports, for each candidate document, what spatial element lies at the point and whether
        /// it is a candidate; errors are written per document instead of thrown.
        /// </summary>
        private static string DescribeAtPoint(
            ElementWrapper instance,
            XYZ localPoint,
            CandidateSet set,
            Func<Autodesk.Revit.DB.Document, XYZ, SpatialElement> getAtPoint,
            Func<Autodesk.Revit.DB.Document, XYZ, Autodesk.Revit.DB.Phase, SpatialElement> getAtPointInPhase)
        {
            var document = instance.Document;
            var commonPoint = instance.LinkTransform.OfPoint(localPoint);
            var results = new List<string>();
            foreach (SpatialSource source in set.Sources)
            {
                bool sameDocument = source.Document.Equals(document);
                // Same conversion as FindAtCalculationPoint: local point for the element's own
                // document, common-to-document transform for others.
                XYZ sourcePoint = sameDocument ? localPoint : source.FromModel.OfPoint(commonPoint);
                string result;
                try
                {
                    SpatialElement spatialElement = getAtPoint(source.Document, sourcePoint);
                    if (spatialElement is not null)
                    {
                        // A found element outside the SpecialId map is marked as not a candidate,
                        // showing why the search rejected it.
                        result = set.BySpecialId.ContainsKey(Utils.GetSpecialId(spatialElement))
                            ? spatialElement.Id.ToString()
                            : $"{spatialElement.Id} (нет среди кандидатов)";
                    }
                    else if (sameDocument
                             && document.GetElement(instance.Element.CreatedPhaseId) is Autodesk.Revit.DB.Phase phase
                             && getAtPointInPhase(document, sourcePoint, phase) is { } inPhase)
                    {
                        // Поиск в стадии создания элемента
                        result = $"ничего, но в стадии элемента \"{phase.Name}\" - {inPhase.Id}";
                    }
                    else
                    {
                        // Phase retry is done only in the element's own document, where the
                        // element's creation phase exists.
                        result = "ничего";
                    }
                }
                catch (Exception exception)
                {
                    result = $"ошибка ({exception.Message})";
                }

                results.Add($"в \"{source.Document.Title}\" {result}");
            }

            return string.Join(", ", results);
        }

        /// <summary>
        /// Почему пересечение по габаритам кандидата не привело к связи вхождением
        /// </summary>
        private static string DescribeGeometryCheck(
            ElementWrapper element,
            ElementWrapper candidate,
            SolidIntersectionAlgorithm algorithm)
        {
            // Both algorithms are run here whatever the configuration, so the log shows whether
            // switching the algorithm would change the result.
            string description = candidate.BoundingBox is { } b
                ? $"{candidate.Id} по Z {FormatRangeZ(b)}"
                : $"{candidate.Id} без габаритов";

            if (candidate.Solid is null)
                return description + " - тело не получено";

            if (element.Solid is null)
                return description + " - по 2D-геометрии " + (IsInSolidBy2DGeometry(element, candidate) ? "внутри" : "снаружи");

            bool rays = element.Solid.IsInsideSolidByRays(candidate.Solid, true);
            bool intersection = element.Solid.IsIntersectSolidByBooleanOperation(candidate.Solid);
            string algorithmName = algorithm == SolidIntersectionAlgorithm.ByRays ? "лучи" : "пересечение тел";
            return $"{description} - лучи: {(rays ? "да" : "нет")} ({element.Solid.DescribeInsideByRays(candidate.Solid)}), пересечение тел: {(intersection ? "да" : "нет")}, текущий алгоритм - {algorithmName}";
        }

        /// <summary>
        /// Coordinates are shown in whole millimetres.
        /// </summary>
        private static string FormatPoint(XYZ point) => $"({ToMm(point.X)}; {ToMm(point.Y)}; {ToMm(point.Z)}) мм";

        /// <summary>
        /// Z range formatted in millimetres, used to compare heights of element and candidates.
        /// </summary>
        private static string FormatRangeZ(BoundingBoxWrapper boundingBox) =>
            $"{ToMm(boundingBox.MinZ)}…{ToMm(boundingBox.MaxZ)} мм";

        /// <summary>
        /// Feet to millimetres with invariant culture: 1.5 ft gives 457.2 mm, printed as 457.
        /// </summary>
        private static string ToMm(double feet) => (feet * 304.8).ToString("F0", CultureInfo.InvariantCulture);

        /// <summary>
        /// Вхождение по 2D-геометрии, точке или линии размещения - когда у элемента нет тела
        /// </summary>
        private static bool IsInSolidBy2DGeometry(ElementWrapper element, ElementWrapper solidElement)
        {
            // Every piece of 2D geometry must be inside; one piece outside means the element is
            // not contained.
            if (element.TwoDGeometry.Any())
            {
                return element.TwoDGeometry.All(solidElement.Solid.IsInside);
            }

            // Location point is the next fallback, then the location curve.
            if (element.LocationPoint is not null)
            {
                return solidElement.Solid.IsInside(element.LocationPoint);
            }

            if (element.LocationCurve is not null)
            {
                return solidElement.Solid.IsInside(element.LocationCurve);
            }

            // An element with no solid, no 2D geometry and no location is never contained.
            return false;
        }

        /// <summary>
        /// Used in error and log texts; if formatting fails, only the element Id is returned so
        /// error handling itself does not throw.
        /// </summary>
        private static string GetElementDescription(ElementWrapper element)
        {
            try
            {
                return string.Format(Language.GetItem("err131"), element.Id, element.Element?.Category?.Name, element.Document.Title);
            }
            catch
            {
                return element.Id?.ToString();
            }
        }

        /// <summary>
        /// Кандидат для помещения / пространства по найденному в точке элементу - ищется по SpecialId
        /// среди кандидатов, сам элемент кандидатом не считается
        /// </summary>
        private static bool TryCandidate(
            ElementWrapper instance,
            Dictionary<string, ElementWrapper> bySpecialId,
            SpatialElement spatialElement,
            out ElementWrapper candidate)
        {
            // A found spatial element counts only when its SpecialId is in the candidate map and
            // it is not the element being searched for.
            candidate = null;
            return spatialElement is not null
                   && bySpecialId.TryGetValue(Utils.GetSpecialId(spatialElement), out candidate)
                   && !candidate.Equals(instance);
        }

        /// <summary>
        /// Статистика поиска связей
        /// </summary>
        private sealed class RelationStats
        {
            /// <summary>
            /// Sum of timestamp ticks over all Begin/End pairs, turned into a TimeSpan by Elapsed.
            /// </summary>
            private long _elapsedTicks;
            private long _startedTimestamp;
            private long _geometryChecksAtStart;
            private int _foundAtStart;

            /// <summary>
            /// Лимит записей с подробной причиной отсутствия связи, чтобы диагностика не раздувала журнал
            /// </summary>
            public const int NotFoundDetailsLimit = 1000;

            /// <summary>
            /// Number of elements for which Begin was called.
            /// </summary>
            public int Checked { get; set; }

            public int FoundByPoint { get; set; }

            public int FoundByGeometry { get; set; }

            public int CheckedByGeometry { get; set; }

            public int WithoutBoundingBox { get; set; }

            public long GeometryChecks { get; set; }

            /// <summary>
            /// Converts raw timestamp ticks to seconds with Stopwatch.Frequency.
            /// </summary>
            public TimeSpan Elapsed => TimeSpan.FromSeconds((double)_elapsedTicks / Stopwatch.Frequency);

            public int LinkTargetsLimited { get; set; }

            /// <summary>
            /// Incremented by LogSpatialMiss, including misses beyond the detail limit.
            /// </summary>
            public int NotFound { get; set; }

            /// <summary>
            /// Найдена ли связь с момента последнего Begin()
            /// </summary>
            public bool FoundSinceBegin => FoundByPoint + FoundByGeometry > _foundAtStart;

            /// <summary>
            /// Must be called before each element's search and matched by End; it snapshots
            /// counters for FoundSinceBegin and the per-element check count.
            /// </summary>
            public void Begin()
            {
                Checked++;
                _geometryChecksAtStart = GeometryChecks;
                _foundAtStart = FoundByPoint + FoundByGeometry;
                _startedTimestamp = Stopwatch.GetTimestamp();
            }

            /// <summary>
            /// Records the element with its own time and the number of geometry checks it caused
            /// since Begin.
            /// </summary>
            public void End(ElementWrapper element)
            {
                long elapsed = Stopwatch.GetTimestamp() - _startedTimestamp;
                _elapsedTicks += elapsed;
                _slowest.Add(elapsed, (element, GeometryChecks - _geometryChecksAtStart));
            }

            // Самые долгие элементы и число элементов из связей с ограниченным набором кандидатов
            public void LogSlowest(string title)
                => LogDiagnostic(
                    $"{title}: элементов из связей, проверенных только с кандидатами текущего файла, " +
                    $"{LinkTargetsLimited}. Самые долгие элементы: " +
                    _slowest.Describe(i => $"{GetElementDescription(i.Item1)}, проверок геометрии {i.Item2}"));

            /// <summary>
            /// Example: 1200 misses with a limit of 1000 reports that details were not written for
            /// 200.
            /// </summary>
            public void LogNotFound(string title)
            {
                int unlogged = NotFound > NotFoundDetailsLimit ? NotFound - NotFoundDetailsLimit : 0;
                LogDiagnostic(
                    $"{title}: связь не найдена у {NotFound} элементов" +
                    (unlogged > 0 ? $", подробности не записаны для {unlogged} (ограничение {NotFoundDetailsLimit})" : string.Empty));
            }

            /// <summary>
            /// Holds the ten slowest elements with their geometry check counts.
            /// </summary>
            private readonly SlowestTracker<(ElementWrapper, long)> _slowest = new SlowestTracker<(ElementWrapper, long)>();
        }

        /// <summary>
        /// Самые долгие записи - хранится не более заданного числа, по убыванию длительности
        /// </summary>
        private sealed class SlowestTracker<T>
        {
            /// <summary>
            /// At most ten entries are kept.
            /// </summary>
            private const int Capacity = 10;

            /// <summary>
            /// One extra slot lets Add insert before trimming.
            /// </summary>
            private readonly List<(long Ticks, T Item)> _items = new List<(long, T)>(Capacity + 1);

            /// <summary>
            /// Keeps entries sorted by descending ticks; when full, a value not larger than the
            /// last is dropped at once.
            /// </summary>
            public void Add(long ticks, T item)
            {
                if (_items.Count == Capacity && ticks <= _items[_items.Count - 1].Ticks)
                    return;

                // Inserted before the first shorter entry, so equal times keep their arrival
                // order; a value smaller than all goes to the end.
                int index = _items.FindIndex(i => i.Ticks < ticks);
                if (index < 0)
                    index = _items.Count;
                _items.Insert(index, (ticks, item));
                if (_items.Count > Capacity)
                    _items.RemoveAt(_items.Count - 1);
            }

            /// <summary>
            /// Lists entries from slowest to fastest, or the word for none when empty.
            /// </summary>
            public string Describe(Func<T, string> describe)
            {
                return _items.Count == 0
                    ? "нет"
                    : string.Join("; ", _items.Select(i => $"{describe(i.Item2)} - {FormatTime(TimeSpan.FromSeconds((double)i.Ticks / Stopwatch.Frequency))}"));
            }
        }

        /// <summary>
        /// Периодическая запись в журнал о ходе долгих этапов
        /// </summary>
        private sealed class Heartbeat
        {
            /// <summary>
            /// Messages are spaced at least this far apart.
            /// </summary>
            private static readonly TimeSpan Interval = TimeSpan.FromMinutes(1);
            private readonly Stopwatch _timer;
            private TimeSpan _next;

            /// <summary>
            /// The stopwatch is shared with the caller, so the first message comes when its total
            /// time passes one minute.
            /// </summary>
            public Heartbeat(Stopwatch timer)
            {
                _timer = timer;
                _next = Interval;
            }

            /// <summary>
            /// Запись выполняется не чаще одного раза в минуту
            /// </summary>
            public void Tick(string messageKey, int processed, int total)
            {
                // Checked on every call, but a message is written only when the next due time is
                // reached.
                var elapsed = _timer.Elapsed;
                if (elapsed < _next)
                    return;
                // The next time is counted from now, so a long gap between calls does not cause
                // several messages in a row.
                _next = elapsed + Interval;

                ProcessLog.Info(string.Format(Language.GetItem(messageKey), processed, total, FormatTime(elapsed)));
            }
        }
    }
}
