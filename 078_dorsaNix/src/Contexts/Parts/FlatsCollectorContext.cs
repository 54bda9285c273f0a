/*
 * Groups Revit rooms into flats and writes each flat's number back to room parameters. UI commands
 * check preconditions on the window side, then send model edits through RevitInterop.RevitEvent
 * inside transactions. In a full or picked-room run, clearing old flat parameters and collecting
 * new flats are committed as two transactions in one transaction group, so they become a single
 * undo step. Collection picks rooms from the model, the view or a user selection and splits them
 * by functional purpose, and by typical floor when that setting is on. It then joins rooms through
 * doors, curtain-wall doors and room separators, and fills Flats with the results and ProblemRooms
 * with rooms left unassigned. Flats, ProblemRooms and _log are shared by all collection helpers,
 * and each run resets them first.
 */
namespace dorsaNix.Contexts.Parts
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using RenbeRia;
    using RenbeRia.Models;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Exceptions;
    using ModPlusAPI.IO;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Windows;
    using ModPlusStyle.Controls.Dialogs;
    using Models;
    using Services;
    using Utils;
    using Element = Autodesk.Revit.DB.Element;

    /// <summary>
    /// View model for the flats-collecting part of the main window; the Flats list, LockFlats,
    /// MarkActual and IsVisibleFlatsEndMessage come from FlatsPartContext.
    /// </summary>
    internal class FlatsCollectorContext : FlatsPartContext
    {
        /// <summary>
        /// Scope used when fetching rooms for clearing and collecting; picking rooms by hand forces
        /// it to View.
        /// </summary>
        private Enums.ViewOrModel _collectFlatsIn;
        private bool _isVisibleProblemRoomEndMessage;
        /// <summary>
        /// Starts as zero elapsed time in the same hh:mm:ss:ffff format that CollectFlatsInternal
        /// writes after each run.
        /// </summary>
        private string _collectTime = TimeSpan.FromSeconds(0).ToString(@"hh\:mm\:ss\:ffff");
        /// <summary>
        /// Replaced with a new instance at the start of each CollectFlats call; here it is only
        /// used to build text for rooms, openings and flats.
        /// </summary>
        private FlatsCollectorLog _log = new FlatsCollectorLog();
        public FlatsCollectorContext(MainContext mainContext)
            : base(mainContext)
        {
            ProblemRooms = new ObservableCollection<RoomWrapper>();
            // IsVisibleProblemRoomsList is computed from the collection and has no setter, so
            // every add, remove or clear raises its change notification here.
            ProblemRooms.CollectionChanged += (_, _) => OnPropertyChanged(nameof(IsVisibleProblemRoomsList));
        }

        public Enums.ViewOrModel CollectFlatsIn
        {
            get => _collectFlatsIn;
            set
            {
                if (_collectFlatsIn == value)
                    return;
                _collectFlatsIn = value;
                OnPropertyChanged(nameof(CollectFlatsIn));
                // Switching scope hides the end message, because the last result no longer matches
                // the chosen scope.
                IsVisibleFlatsEndMessage = false;
            }
        }

        /// <summary>
        /// A new RelayCommand is built on each property read. The filter is read on the window side
        /// before the Revit event runs, and clearing and collecting then run in the event.
        /// </summary>
        public ICommand CollectFlatsCommand => new RelayCommand(() => SafeExecute.ExecuteAsync(async () =>
        {
            if (!await IsAllowInitialCheck())
                return;

            ElementApplyFilter? filter = null;
            // A null filter means GetRooms and ClearFlats apply no room parameter filter.
            if (MainContext.Configuration.Settings.UseFilterInFlatsCollector)
                filter = MainContext.Configuration.Settings.FlatsCollectorRoomParameterFilter;

            RevitInterop.RevitEvent.Run(() => SafeExecute.Execute(() =>
            {
                // Clearing and collecting run in separate transactions, and Assimilate merges them
                // into one undo entry named after the plugin.
                using (var transactionGroup = new TransactionGroup(
                    RevitInterop.Document,
                    $"{Language.GetPluginLocalName((IModPlusPluginGeneral)ModPlusConnector.Instance)}: {Language.GetItem("h21")}"))
                {
                    transactionGroup.Start();

                    using (var tr = new Transaction(RevitInterop.Document, "Clear flat ids"))
                    {
                        tr.Start();

                        // Passing null makes ClearFlats work on all placed rooms in the
                        // CollectFlatsIn scope.
                        ClearFlats(null, filter);

                        tr.Commit();
                    }

                    // Collecting runs after the clear transaction, so rooms already have their old
                    // flat parameters reset when new ids are chosen and written.
                    using (var tr = new Transaction(RevitInterop.Document, "Collect flats"))
                    {
                        tr.Start();

                        CollectFlats(null, filter);

                        tr.Commit();
                    }

                    transactionGroup.Assimilate();
                }

                // Reports the change to the main context only after the transaction group has been
                // assimilated.
                MainContext.RegisterFlatsChange(true, this);
            }));
        }));

        /// <summary>
        /// Same pipeline as CollectFlatsCommand, but limited to rooms the user picks in Revit.
        /// </summary>
        public ICommand CollectFlatsBySelectedRoomsCommand => new RelayCommand(() => SafeExecute.ExecuteAsync(async () =>
        {
            if (!await IsAllowInitialCheck())
                return;

            List<RoomWrapper> rooms = new List<RoomWrapper>();
            ElementApplyFilter? filter = null;
            if (MainContext.Configuration.Settings.UseFilterInFlatsCollector)
                filter = MainContext.Configuration.Settings.FlatsCollectorRoomParameterFilter;
            try
            {
                // The window is hidden so the user can pick in the Revit view, and each catch
                // branch shows it again.
                Command.Win.Hide();
                // RoomSelectionFilter gets the same optional parameter filter, so picking is
                // limited the same way a full collection would be.
                var references = RevitInterop.UiDocument.Selection.PickObjects(
                    Autodesk.Revit.UI.Selection.ObjectType.Element,
                    new RoomSelectionFilter(filter));
                foreach (var reference in references)
                {
                    var element = RevitInterop.Document.GetElement(reference);
                    // Picked elements that are not rooms are ignored.
                    if (element is Room r)
                        rooms.Add(new RoomWrapper(r));
                }

                ModPlus.ShowModeless(Command.Win);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                ModPlus.ShowModeless(Command.Win);
                return;
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException ex)
            {
                ExceptionBox.ShowInExceptionBox(new UserException(ex.Message, true, false));
                ModPlus.ShowModeless(Command.Win);
            }
            catch (Exception ex)
            {
                ExceptionBox.ShowInExceptionBox(ex);
                ModPlus.ShowModeless(Command.Win);
            }

            if (rooms.Any())
            {
                // Forcing View makes CollectFlatsInternal take the typical-floor branch that
                // honours preSelectedRooms; the Model branch ignores them.
                CollectFlatsIn = Enums.ViewOrModel.View;
                RevitInterop.RevitEvent.Run(() =>
                {
                    // Errors in this event are shown in an exception box here instead of going
                    // through SafeExecute as in CollectFlatsCommand.
                    try
                    {
                        using (var transactionGroup = new TransactionGroup(
                            RevitInterop.Document,
                            $"{Language.GetPluginLocalName((IModPlusPluginGeneral)ModPlusConnector.Instance)}: {Language.GetItem("h21")}"))
                        {
                            transactionGroup.Start();

                            using (var tr = new Transaction(RevitInterop.Document, "Clear flat ids"))
                            {
                                tr.Start();

                                ClearFlats(rooms, filter);

                                tr.Commit();
                            }

                            using (var tr = new Transaction(RevitInterop.Document, "Collect flats"))
                            {
                                tr.Start();

                                CollectFlats(rooms, filter);

                                tr.Commit();
                            }

                            transactionGroup.Assimilate();
                        }

                        MainContext.RegisterFlatsChange(true, this);
                    }
                    catch (Exception ex)
                    {
                        ExceptionBox.ShowInExceptionBox(ex);
                    }
                });
            }
        }));

        /// <summary>
        /// Merges selected flats into the first one. First() requires at least one Flat among the
        /// selected objects.
        /// </summary>
        public ICommand MergeSelectedFlatsCommand => new RelayCommand<IList<object>>(objects => SafeExecute.Execute(() =>
        {
            var flats = objects.OfType<Flat>().ToList();
            var firstFlat = flats.First();

            // If the flats lie on more than one level the user must confirm, and answering no
            // leaves everything unchanged.
            if (flats.Select(f => f.Level.Id).Distinct().Count() > 1)
            {
                if (!MessageBox.ShowYesNo(Language.GetItem("msg68")))
                    return;
            }

            // Only flats with the same functional purpose as the first are merged. For example,
            // with A first, B of the same purpose and C of another purpose, B's rooms move into A
            // and B leaves Flats, while C stays as it was.
            for (int i = flats.Count - 1; i >= 0; i--)
            {
                var flat = flats[i];
                if (flat == firstFlat)
                    continue;
                if (flat.FunctionalPurpose != firstFlat.FunctionalPurpose)
                    continue;
                firstFlat.AddRange(flat.GetRooms());
                Flats.Remove(flat);
            }

            RevitInterop.RevitEvent.Run(() =>
            {
                using (var tr = new Transaction(
                    RevitInterop.Document,
                    $"{Language.GetPluginLocalName((IModPlusPluginGeneral)ModPlusConnector.Instance)}: {Language.GetItem("h141")}"))
                {
                    tr.Start();

                    // The model changes only through this parameter: the first flat's id is
                    // written to all its rooms, including the ones just moved in.
                    firstFlat.SetParameterValue(Enums.ParameterKeyName.FlatId, firstFlat.Id);

                    tr.Commit();
                }

                MainContext.RegisterFlatsChange(true, this);
            });
        }));

        /// <summary>
        /// Locking is delegated to the base class LockFlats with only the Flat items from the
        /// selection.
        /// </summary>
        public ICommand LockSelectedFlatsCommand => new RelayCommand<IList<object>>(objects =>
            LockFlats(objects.OfType<Flat>().ToList(), true));

        public ObservableCollection<RoomWrapper> ProblemRooms { get; }

        public bool IsVisibleProblemRoomsList => ProblemRooms.Any();

        public bool IsVisibleProblemRoomEndMessage
        {
            get => _isVisibleProblemRoomEndMessage;
            set
            {
                if (_isVisibleProblemRoomEndMessage == value)
                    return;
                _isVisibleProblemRoomEndMessage = value;
                OnPropertyChanged(nameof(IsVisibleProblemRoomEndMessage));
            }
        }

        /// <summary>
        /// Selects every problem room in Revit and zooms the view to them; failures are shown in an
        /// exception box.
        /// </summary>
        public ICommand SelectAllProblemRooms => new RelayCommand(() =>
        {
            try
            {
                var ids = ProblemRooms.Select(r => r.Id).ToList();
                RevitInterop.UiDocument.Selection.SetElementIds(ids);
                RevitInterop.UiDocument.ShowElements(ids);
            }
            catch (Exception ex)
            {
                ExceptionBox.ShowInExceptionBox(ex);
            }
        });

        public string CollectTime
        {
            get => _collectTime;
            set
            {
                if (_collectTime == value)
                    return;
                _collectTime = value;
                OnPropertyChanged(nameof(CollectTime));
            }
        }

        /// <summary>
        /// Adds picked problem rooms to a flat. Rooms on the flat's level are added only when their
        /// functional purpose matches; otherwise they stay as problem rooms. Rooms from other
        /// levels need the user's confirmation and are then added without the purpose check.
        /// </summary>
        public void AddProblemRoomsToSelectedFlatCommand(
            Flat flat,
            IList<RoomWrapper> rooms)
        {
            SafeExecute.ExecuteAsync(async () =>
            {
                var roomsToAdd = new List<RoomWrapper>();
                foreach (var room in rooms)
                {
                    // Levels are compared by element id, not by name or elevation.
                    if (room.Level.Id == flat.Level.Id)
                    {
                        if (flat.FunctionalPurpose != room.FunctionalPurpose)
                            continue;

                        flat.Add(room);
                        ProblemRooms.Remove(room);
                    }
                    else
                    {
                        roomsToAdd.Add(room);
                    }
                }

                if (roomsToAdd.Count > 0)
                {
                    // Each listed room reads "number - name", or only the name when the room has
                    // no number.
                    var roomNames = roomsToAdd.Select(r => string.IsNullOrEmpty(r.Number) ? r.Name : $"{r.Number} - {r.Name}");
                    var message = $"{Language.GetItem("msg50")}\n{string.Join("\n", roomNames)}\n{Language.GetItem("msg51")}";

                    var result = await DialogManager.ShowMessageAsync(
                        Command.Win,
                        null,
                        message,
                        MessageDialogStyle.AffirmativeAndNegative,
                        new MetroDialogSettings
                        {
                            AffirmativeButtonText = Language.GetCommonItem("yes"),
                            NegativeButtonText = Language.GetCommonItem("no")
                        });

                    if (result == MessageDialogResult.Affirmative)
                    {
                        foreach (var room in roomsToAdd)
                        {
                            flat.Add(room);
                            ProblemRooms.Remove(room);
                        }
                    }
                }

                // The flat id is written to the flat's rooms even when no room was added.
                RevitInterop.RevitEvent.Run(() =>
                {
                    using (Transaction tr = new Transaction(
                        RevitInterop.Document,
                        $"{Language.GetPluginLocalName((IModPlusPluginGeneral)ModPlusConnector.Instance)}: {Language.GetItem("h21")}"))
                    {
                        tr.Start();

                        flat.SetParameterValue(Enums.ParameterKeyName.FlatId, flat.Id);

                        tr.Commit();
                    }

                    MainContext.RegisterFlatsChange(true, this);
                });
            });
        }

        /// <summary>
        /// Calls must be paired with UnsubscribeSelectionMonitor; subscribing twice would run the
        /// handler twice for each selection change.
        /// </summary>
        public void SubscribeSelectionMonitor()
        {
            ModPlus.SelectionMonitor.OnSelectionChanged += SelectionMonitorOnOnSelectionChanged;
        }

        public void UnsubscribeSelectionMonitor()
        {
            ModPlus.SelectionMonitor.OnSelectionChanged -= SelectionMonitorOnOnSelectionChanged;
        }

        /// <summary>
        /// Mirrors the Revit selection in the lists: a problem room is marked when its own id is
        /// selected, and a flat is marked when any selected room carries its flat id.
        /// </summary>
        private void SelectionMonitorOnOnSelectionChanged(object sender, ElementSelectionChangedEventArgs e)
        {
            var flatIdsOfSelectedRooms = new HashSet<int>();
            foreach (var room in e.SelectedElementIds.Select(e.Document.GetElement).OfType<Room>())
            {
                // The stored value is read as a double and truncated, so 12.0 becomes 12. Values
                // of zero or below mean the room has no flat and are skipped.
                var flatId = (int)room.GetParameterDoubleValue(Enums.ParameterKeyName.FlatId);
                if (flatId > 0)
                    flatIdsOfSelectedRooms.Add(flatId);
            }

            foreach (var room in ProblemRooms)
            {
                room.IsSelected = e.SelectedElementIds.Contains(room.Id);
            }

            foreach (var flat in Flats)
            {
                flat.IsSelected = flatIdsOfSelectedRooms.Contains(flat.Id);
            }
        }

        /// <summary>
        /// Clears flat parameters before a collection. Nothing is done when the settings say
        /// NotClear. The ids returned by ClearFlatParameters are deduplicated, and every room still
        /// belonging to one of those flats has LevelsCount lowered by one.
        /// </summary>
        private void ClearFlats(List<RoomWrapper>? preSelectedRooms, ElementApplyFilter? filter)
        {
            Settings settings = MainContext.Configuration.Settings;
            if (settings.ClearFlatParametersVariant == Enums.ClearFlatParametersVariant.NotClear)
                return;

            List<int> flatsIds;
            // Picked rooms are cleared only when the list is non-empty; a null or empty list falls
            // back to every placed room in scope.
            if (preSelectedRooms != null && preSelectedRooms.Any())
            {
                flatsIds = ClearFlatParameters(preSelectedRooms, settings)
                    .Distinct()
                    .ToList();
            }
            else
            {
                flatsIds = ClearFlatParameters(GetPlacedRooms(), settings)
                    .Distinct()
                    .ToList();
            }

            foreach (var flatId in flatsIds)
            {
                var roomsOfFlat = ElementSelectorService.GetRoomsForFlat(flatId, new List<ElementId>());
                foreach (var room in roomsOfFlat)
                {
                    // LevelsCount is only lowered while above 1, so 3 becomes 2 and a value of 1
                    // is left as it is.
                    var levelsCount = room.GetParameterDoubleValue(Enums.ParameterKeyName.LevelsCount);
                    if (levelsCount > 1)
                        room.SetParameterValue(Enums.ParameterKeyName.LevelsCount, (int)levelsCount - 1);
                }
            }

            // Lazily enumerated, so the rooms are fetched with the current CollectFlatsIn and
            // filter only when ClearFlatParameters iterates them.
            IEnumerable<RoomWrapper> GetPlacedRooms()
            {
                return ElementSelectorService
                    .GetRooms(CollectFlatsIn, true, filter)
                    .Select(r => new RoomWrapper(r))
                    .Where(r => r.IsPlaced);
            }
        }

        /// <summary>
        /// Each collection starts with a fresh _log before the shared lists are rebuilt.
        /// </summary>
        private void CollectFlats(List<RoomWrapper>? preSelectedRooms, ElementApplyFilter? filter)
        {
            _log = new FlatsCollectorLog();
            try
            {
                CollectFlatsInternal(preSelectedRooms, filter);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rebuilds Flats and ProblemRooms from scratch. Both are cleared first, and one
        /// DoorsAndWindowsStorage is shared by every grouping call in the run. Elapsed time and the
        /// end-message flags are set at the end.
        /// </summary>
        private void CollectFlatsInternal(List<RoomWrapper>? preSelectedRooms, ElementApplyFilter? filter)
        {
            ProblemRooms.Clear();
            Flats.Clear();

            Stopwatch sw = Stopwatch.StartNew();

            bool takeIntoAccountTypicalFloors = MainContext.Configuration.Settings.TakeIntoAccountTypicalFloors;

            DoorsAndWindowsStorage doorsAndWindowsStorage = new DoorsAndWindowsStorage();

            // With typical floors on, rooms are split into rooms on levels mapped to a typical
            // floor, which copy their grouping vertically, and all other rooms, which are grouped
            // by connectivity.
            if (takeIntoAccountTypicalFloors)
            {
                var typicalFloorTable = MainContext.Configuration.CurrentTypicalFloorTable;
                // Only table entries without errors supply typical level names, with duplicates
                // removed.
                List<string> typicalLevelNames = typicalFloorTable.Entries
                    .Where(e => !e.HasError)
                    .Select(e => e.TypicalFloor)
                    .Distinct()
                    .ToList();
                List<RoomWrapper> typicalRooms = ElementSelectorService.GetTypicalFloorRooms(typicalLevelNames).ToList();
                // The Model branch ignores preSelectedRooms and also collects the typical floors
                // themselves.
                if (CollectFlatsIn == Enums.ViewOrModel.Model)
                {
                    // Rooms on typical floors are excluded by id so that they are not grouped
                    // twice.
                    List<RoomWrapper> roomsWithForceLinkingFunctionPurpose = ElementSelectorService
                        .GetRooms(CollectFlatsIn, true, filter)
                        .Select(r => new RoomWrapper(r))
                        .Where(r => r.IsPlaced && !r.Locked && typicalRooms.All(tr => tr.Id != r.Id))
                        .ToList();

                    List<RoomWrapper> roomsByTypicalFlat = new List<RoomWrapper>();
                    List<RoomWrapper> noneTypicalRooms = new List<RoomWrapper>();
                    foreach (var room in roomsWithForceLinkingFunctionPurpose)
                    {
                        // A room counts as mapped when its level matches the Floor of any
                        // error-free entry.
                        var typicalFloorEntry = typicalFloorTable.Entries
                            .Where(e => !e.HasError)
                            .FirstOrDefault(e => room.Level.IsMatch(e.Floor));
                        if (typicalFloorEntry != null)
                            roomsByTypicalFlat.Add(room);
                        else
                            noneTypicalRooms.Add(room);
                    }

                    List<Flat> collectedFlats = new List<Flat>();
                    List<RoomWrapper> allInvalidRooms = new List<RoomWrapper>();

                    // Typical floor rooms are grouped and numbered first, because
                    // CollectFlatsByTypicalFlats reads their FlatId parameter to decide which
                    // mapped rooms share a flat.
                    List<RoomWrapper> placedRooms = typicalRooms.Where(r => r.IsPlaced && !r.Locked).ToList();
                    List<RoomWrapper> placedValidRooms = GetRoomsWithAllowableFunctionPurpose(placedRooms, out var placedInvalidRooms);
                    allInvalidRooms.AddRange(placedInvalidRooms);
                    // allInvalidRooms is the same list object in each call, so this first call
                    // sees only invalid typical-floor rooms, while the later call sees all invalid
                    // rooms gathered so far.
                    collectedFlats.AddRange(CollectFlatsByRooms(placedValidRooms, false, allInvalidRooms, doorsAndWindowsStorage));

                    List<RoomWrapper> validRoomsByTypicalFlat = GetRoomsWithAllowableFunctionPurpose(roomsByTypicalFlat, out var invalidRoomsByTypicalFlat);
                    allInvalidRooms.AddRange(invalidRoomsByTypicalFlat);
                    collectedFlats.AddRange(CollectFlatsByTypicalFlats(validRoomsByTypicalFlat, typicalRooms, typicalFloorTable));

                    List<RoomWrapper> validNoneTypicalRooms = GetRoomsWithAllowableFunctionPurpose(noneTypicalRooms, out var invalidNoneTypicalRooms);
                    allInvalidRooms.AddRange(invalidNoneTypicalRooms);
                    collectedFlats.AddRange(CollectFlatsByRooms(validNoneTypicalRooms, false, allInvalidRooms, doorsAndWindowsStorage));

                    // Results are added to Flats ordered by level name with OrdinalStringComparer.
                    foreach (var flat in collectedFlats.OrderBy(f => f.Level.Name, new OrdinalStringComparer()))
                    {
                        Flats.Add(flat);
                    }
                }
                else
                {
                    // Picked rooms are only filtered by Locked here, while fetched rooms must also
                    // be placed.
                    List<RoomWrapper> rooms = preSelectedRooms != null ?
                        preSelectedRooms.Where(r => !r.Locked).ToList() :
                        ElementSelectorService
                            .GetRooms(CollectFlatsIn, true, filter)
                            .Select(r => new RoomWrapper(r))
                            .Where(r => r.IsPlaced && !r.Locked)
                            .ToList();

                    List<RoomWrapper> roomsByTypicalFlat = new List<RoomWrapper>();
                    List<RoomWrapper> noneTypicalRooms = new List<RoomWrapper>();
                    foreach (var room in rooms)
                    {
                        var typicalFloorEntry = typicalFloorTable.Entries
                            .Where(e => !e.HasError)
                            .FirstOrDefault(e => room.Level.IsMatch(e.Floor));
                        if (typicalFloorEntry != null)
                            roomsByTypicalFlat.Add(room);
                        else
                            noneTypicalRooms.Add(room);
                    }

                    List<Flat> collectedFlats = new List<Flat>();
                    List<RoomWrapper> allInvalidRooms = new List<RoomWrapper>();

                    // This branch does not regroup the typical floors, so mapped rooms rely on the
                    // FlatId values already stored on typical floor rooms.
                    List<RoomWrapper> validRoomsByTypicalFlat = GetRoomsWithAllowableFunctionPurpose(roomsByTypicalFlat, out var invalidRoomsByTypicalFlat);
                    allInvalidRooms.AddRange(invalidRoomsByTypicalFlat);
                    collectedFlats.AddRange(CollectFlatsByTypicalFlats(validRoomsByTypicalFlat, typicalRooms, typicalFloorTable));

                    List<RoomWrapper> validNoneTypicalRooms = GetRoomsWithAllowableFunctionPurpose(noneTypicalRooms, out var invalidNoneTypicalRooms);
                    allInvalidRooms.AddRange(invalidNoneTypicalRooms);
                    collectedFlats.AddRange(CollectFlatsByRooms(validNoneTypicalRooms, false, allInvalidRooms, doorsAndWindowsStorage));

                    foreach (var flat in collectedFlats.OrderBy(f => f.Level.Name, new OrdinalStringComparer()))
                    {
                        Flats.Add(flat);
                    }
                }
            }
            else
            {
                List<RoomWrapper> rooms;
                if (preSelectedRooms != null)
                {
                    rooms = preSelectedRooms.Where(r => !r.Locked).ToList();
                }
                else
                {
                    rooms = ElementSelectorService
                       .GetRooms(CollectFlatsIn, true, filter)
                       .Select(r => new RoomWrapper(r))
                       .Where(r => r.IsPlaced && !r.Locked)
                       .ToList();
                }

                // Rooms whose functional purpose is not a flat purpose are kept apart and only
                // used to check whether a door opens onto them.
                List<RoomWrapper> validRooms = GetRoomsWithAllowableFunctionPurpose(rooms, out var invalidRooms);

                // Passing true for picked rooms stops the missing-neighbour problem message from
                // being added in CollectFlatsByRooms.
                var collectedFlats = CollectFlatsByRooms(validRooms, preSelectedRooms != null, invalidRooms, doorsAndWindowsStorage);
                // Without typical floors, flats on the same level are further ordered by their new
                // id.
                foreach (var flat in collectedFlats.OrderBy(f => f.Level.Name, new OrdinalStringComparer()).ThenBy(f => f.Id))
                {
                    Flats.Add(flat);
                }
            }

            // Each end message shows only when its list came out empty.
            IsVisibleProblemRoomEndMessage = !IsVisibleProblemRoomsList;
            IsVisibleFlatsEndMessage = !IsVisibleFlatsList;
            CollectTime = sw.Elapsed.ToString(@"hh\:mm\:ss\:ffff");

            MarkActual();
        }

        /// <summary>
        /// Groups rooms into flats in stages: doors with FromRoom and ToRoom, doors matched by
        /// boundary, curtain-wall doors, room separators, and a final pass for rooms still
        /// unassigned. Any room left with a door then becomes a one-room flat. Problem rooms are
        /// reported, and ids not yet in use are written to the flats. The caller's rooms list is
        /// changed in place.
        /// </summary>
        private List<Flat> CollectFlatsByRooms(
            List<RoomWrapper> rooms,
            bool byPreSelectedRooms,
            List<RoomWrapper> invalidRooms,
            DoorsAndWindowsStorage doorsAndWindowsStorage)
        {
            List<Flat> flats = new List<Flat>();

            // Walks backwards so RemoveAt does not skip items. Rooms that already carry problem
            // messages are moved to ProblemRooms and take no part in grouping.
            for (int i = rooms.Count - 1; i >= 0; i--)
            {
                var roomWrapper = rooms[i];
                if (roomWrapper.ProblemMessages.Any())
                {
                    ProblemRooms.Add(roomWrapper);
                    rooms.RemoveAt(i);
                }
            }

            // The HashSet removes doors shared by two rooms, so each door is processed once.
            HashSet<OpeningWrapper> allBoundaryDoors = new HashSet<OpeningWrapper>();
            foreach (var room in rooms)
            {
                foreach (var opening in room.GetBoundaryOpenings(doorsAndWindowsStorage))
                {
                    if (!opening.IsDoor)
                        continue;
                    allBoundaryDoors.Add(opening);
                }
            }

            foreach (var opening in allBoundaryDoors)
            {
                // First pass: for every phase where the door records both FromRoom and ToRoom,
                // those two rooms are joined.
                foreach (var phaseRooms in opening.PhaseRooms.Values)
                {
                    if (HasFromToRooms(opening, phaseRooms))
                        CollectByFromToRooms(opening, phaseRooms, rooms, flats);
                }

                // Tracks, per door, the phases where a room was already joined through it, so
                // other rooms of the same phase skip this door.
                var processedPhases = new HashSet<ElementId>();

                foreach (var room1 in rooms)
                {
                    if (processedPhases.Contains(room1.PhaseId))
                        continue;

                    var phaseRooms = opening.GetPhaseRooms(room1.PhaseId);

                    // Phases with both FromRoom and ToRoom were handled by the first pass.
                    if (HasFromToRooms(opening, phaseRooms))
                    {
                        continue;
                    }

                    // Only rooms that have this door on their boundary are considered.
                    if (room1.GetBoundaryOpenings(doorsAndWindowsStorage).All(o => !o.Equals(opening)))
                    {
                        continue;
                    }

                    // An existing flat holding a compatible room on the same door is tried first.
                    // Only if none exists are free compatible rooms on the door joined.
                    bool found = FindIntersectFlat(room1, opening, flats, doorsAndWindowsStorage);
                    if (!found)
                    {
                        found = FindIntersectOtherRooms(room1, opening, rooms, flats, doorsAndWindowsStorage);
                    }

                    if (found)
                    {
                        processedPhases.Add(room1.PhaseId);
                        continue;
                    }

                    if (!byPreSelectedRooms)
                    {
                        // When no neighbour was found and the door records a room on only one
                        // side, the room gets a problem message. This happens only if no non-flat
                        // room of the same phase geometrically meets the door.
                        if (opening.IsDoor && !opening.IsFromLink && phaseRooms != null && phaseRooms.HasFromOrToRoom)
                        {
                            bool hasIntersect = false;
                            foreach (var invalidRoom in invalidRooms)
                            {
                                if (hasIntersect)
                                    break;

                                if (!Equals(invalidRoom.PhaseId, room1.PhaseId))
                                    continue;

                                hasIntersect = FlatGeometryUtils.IsIntersect(invalidRoom, opening);
                            }

                            // The room stays in the list; it reaches ProblemRooms only if it still
                            // has no flat at the end.
                            if (!hasIntersect)
                                room1.ProblemMessages.Add(new ProblemMessage(
                                    $"{Language.GetItem("msg8")} ({opening.Id})",
                                    Enums.ProblemMessageType.FlatCollect));
                        }
                    }
                }
            }

            // Moving rooms between flats can empty a flat, so empty flats are dropped before the
            // next stage.
            for (int i = flats.Count - 1; i >= 0; i--)
            {
                var flat = flats[i];
                if (flat.RoomCount == 0)
                    flats.RemoveAt(i);
            }

            // Doors in curtain walls are fetched separately from the storage for the current
            // scope, and windows among them are skipped.
            var allCurtainDoors = doorsAndWindowsStorage.GetDoorsAndWindowsOfCurtainWalls(
                CollectFlatsIn);
            foreach (var opening in allCurtainDoors)
            {
                if (!opening.IsDoor)
                    continue;
                foreach (var phaseRooms in opening.PhaseRooms.Values)
                {
                    CollectByCurtainWallOpening(opening, phaseRooms, rooms, flats);
                }
            }

            // Объединение квартир по разделителям помещений
            foreach (var room1 in rooms)
            {
                // Rooms that share a room separator are joined when a room2 boundary meets the
                // lines derived from the separator that cross room1.
                foreach (var smRoom1 in room1.RoomSeparators)
                {
                    foreach (var room2 in rooms)
                    {
                        // Pairs already in the same flat are skipped. The && binds tighter than
                        // ||, so a null room1.Flat simply skips that check.
                        if (ReferenceEquals(room1, room2) || room1.Flat != null && room1.Flat.HasRoom(room2))
                            continue;
                        if (room2.RoomSeparators.Select(s => s.Id).Contains(smRoom1.Id))
                        {
                            var helpLines = FlatGeometryUtils.GetHelpLines(smRoom1).ToList();
                            var intersectLines = FlatGeometryUtils.GetIntersectedLines(room1, helpLines);
                            if (FlatGeometryUtils.IsIntersectAnyLine(room2, intersectLines))
                                CollectInFlat(room1, room2, flats, $"разделитель помещений {smRoom1.Id}");
                        }
                    }
                }
            }

            // Drops flats emptied by the separator merges.
            for (int i = flats.Count - 1; i >= 0; i--)
            {
                var flat = flats[i];
                if (flat.RoomCount == 0)
                    flats.RemoveAt(i);
            }

            // Последняя проверка
            foreach (var room1 in rooms.Where(r => r.Flat == null))
            {
                // Final pass for rooms still without a flat. A room joins the first flat holding a
                // compatible room with an opening that either links both rooms by FromRoom and
                // ToRoom or geometrically meets the room.
                foreach (var flat in flats)
                {
                    bool hasIntersect = false;
                    foreach (var room2 in flat.GetRooms())
                    {
                        if (!IsCompatibleRooms(room1, room2))
                            continue;

                        foreach (var opening in room2.GetBoundaryOpenings(doorsAndWindowsStorage))
                        {
                            if (hasIntersect)
                                break;

                            var phaseRooms = opening.GetPhaseRooms(room2.PhaseId);
                            if (HasFromToRooms(opening, phaseRooms))
                            {
                                // A FromRoom/ToRoom opening counts only when it links exactly this
                                // pair of rooms.
                                if (!IsFromToRoom(phaseRooms!, room1) || !IsFromToRoom(phaseRooms!, room2))
                                {
                                    continue;
                                }

                                var msg = $"{_log.FormatOpening(opening)} по FromRoom/ToRoom соединяет помещения {_log.FormatRoom(room2)} и {_log.FormatRoom(room1)}";
                            }
                            else if (FlatGeometryUtils.IsIntersect(room1, opening))
                            {
                                var msg = $"{_log.FormatOpening(opening)} помещения {_log.FormatRoom(room2)} геометрически пересекает помещение {_log.FormatRoom(room1)}";
                            }
                            else
                            {
                                continue;
                            }

                            // After the first matching opening the search stops for this room,
                            // across every flat.
                            var added = flat.Add(room1);
                            hasIntersect = true;
                            break;
                        }

                        if (hasIntersect)
                            break;
                    }

                    if (hasIntersect)
                        break;
                }
            }

            // Drops flats emptied during the final pass.
            for (int i = flats.Count - 1; i >= 0; i--)
            {
                var flat = flats[i];
                if (flat.RoomCount == 0)
                    flats.RemoveAt(i);
            }

            // A room still unassigned becomes its own one-room flat if any of its boundary
            // openings is a door; a room with no door gets a problem message instead.
            foreach (var room in rooms.Where(r => r.Flat == null))
            {
                var doors = room.GetBoundaryOpenings(doorsAndWindowsStorage);
                if (doors.Any(o => o.IsDoor))
                {
                    var flat = new Flat();
                    flat.Add(room);
                    flats.Add(flat);
                }
                else
                {
                    room.ProblemMessages.Add(new ProblemMessage(Language.GetItem("msg9"), Enums.ProblemMessageType.FlatCollect));
                }
            }

            // Only rooms with problems and no flat are listed; a room that was flagged but later
            // joined a flat is not.
            foreach (var room in rooms.Where(r => r.ProblemMessages.Any() && r.Flat == null))
            {
                ProblemRooms.Add(room);
            }

            // Ids start at 1 and skip every value already in the used set, and each new id is
            // added to the set. For example, with used ids {1, 2, 4} the flats get 3, 5 and 6.
            // LevelsCount is reset to 1 for every flat.
            int flatIdCounter = 1;
            // The rooms of the flats being numbered are passed to GetUsedFlatIds.
            var referencesInRooms = flats.SelectMany(f => f.GetRooms().Select(r => r.Id)).ToList();
            var usedFlatIds = ElementSelectorService.GetUsedFlatIds(referencesInRooms);
            foreach (var flat in flats)
            {
                while (!usedFlatIds.Add(flatIdCounter))
                    flatIdCounter++;
                var id = flatIdCounter;
                flat.Id = id;
                flat.SetParameterValue(Enums.ParameterKeyName.FlatId, id);
                flat.SetParameterValue(Enums.ParameterKeyName.LevelsCount, 1);
                flatIdCounter++;
            }

            return flats;
        }

        /// <summary>
        /// Copies grouping from typical floors. For each room, a vertical line through its location
        /// point is tested against the closed shell solids of placed rooms on its mapped typical
        /// level, and the first hit decides the flat. Rooms with no hit get a problem message and
        /// go to ProblemRooms.
        /// </summary>
        private List<Flat> CollectFlatsByTypicalFlats(
            List<RoomWrapper> rooms,
            List<RoomWrapper> typicalFloorRooms,
            TypicalFloorTable typicalFloorTable)
        {
            Dictionary<string, Flat> dict = new Dictionary<string, Flat>();
            foreach (var room in rooms)
            {
                // The line extends 10000 internal units, which are feet in Revit, above and below
                // the point, so it crosses any level in the building.
                Line line = Line.CreateBound(
                    room.Location.Point - 10000 * XYZ.BasisZ,
                    room.Location.Point + 10000 * XYZ.BasisZ);
                // An entry whose Floor matches the room's level must exist; rooms passed here were
                // chosen because such an entry exists.
                var typicalFloorEntry = typicalFloorTable.Entries.First(e => room.Level.IsMatch(e.Floor));
                bool isSuccessAdded = false;
                foreach (var typicalFloorRoom in typicalFloorRooms)
                {
                    if (!typicalFloorRoom.IsPlaced)
                        continue;
                    if (!typicalFloorRoom.Level.IsMatch(typicalFloorEntry.TypicalFloor))
                        continue;
                    // Typical rooms without a closed shell solid cannot be tested and are skipped.
                    if (typicalFloorRoom.ClosedShellSolid == null)
                    {
                        continue;
                    }

                    if (GeometryUtils.IsIntersectSolid(line, typicalFloorRoom.ClosedShellSolid))
                    {
                        isSuccessAdded = true;

                        var flatIdStr = typicalFloorRoom.GetParameterValueString(Enums.ParameterKeyName.FlatId);
                        // The key pairs the typical room's flat id with this room's level. For
                        // example, flat id "7" on level 12345 gives "7_12345", so rooms above one
                        // typical flat on the same level end up in one flat.
                        var mainParameterKey = $"{flatIdStr}_{room.Level.Id}";
                        var reason = $"помещение {_log.FormatRoom(room)} (уровень «{room.Level?.Name}») по вертикали совпадает с помещением типового этажа {_log.FormatRoom(typicalFloorRoom)} (ID квартиры: {flatIdStr})";

                        if (dict.TryGetValue(mainParameterKey, out var flat) && flat.Level.Id == room.Level.Id)
                        {
                            flat.Add(room);
                        }
                        else
                        {
                            flat = new Flat();
                            flat.Add(room);
                            dict.Add(mainParameterKey, flat);
                        }

                        break;
                    }
                }

                if (!isSuccessAdded)
                {
                    room.ProblemMessages.Add(new ProblemMessage(string.Format(Language.GetItem("msg49"), typicalFloorEntry.TypicalFloor), Enums.ProblemMessageType.FlatCollect));
                    ProblemRooms.Add(room);
                }
            }

            // Flat order follows the dictionary's enumeration order. The new flats get fresh ids
            // using the same rule as CollectFlatsByRooms, not the typical flat's id.
            var flats = dict.Select(p => p.Value).ToList();

            int flatIdCounter = 1;
            // All input rooms are passed to GetUsedFlatIds, including rooms that found no typical
            // match.
            var referencesInRooms = rooms.Select(r => r.Id).ToList();
            var usedFlatIds = ElementSelectorService.GetUsedFlatIds(referencesInRooms);
            foreach (var flat in flats)
            {
                while (!usedFlatIds.Add(flatIdCounter))
                    flatIdCounter++;
                var id = flatIdCounter;
                flat.Id = id;
                flat.SetParameterValue(Enums.ParameterKeyName.FlatId, id);
                flat.SetParameterValue(Enums.ParameterKeyName.LevelsCount, 1);
                flatIdCounter++;
            }

            return flats;
        }

        // Разделяет помещения по функциональному назначению:
        // - rooms: помещения с допустимым ФН для дальнейшей привязки к квартире;
        // - invalidRooms: помещения с недопустимым ФН (для передачи в анализ пересечений).
        private List<RoomWrapper> GetRoomsWithAllowableFunctionPurpose(List<RoomWrapper> allRooms, out List<RoomWrapper> invalidRooms)
        {
            // Every input room lands in exactly one of the two lists, in its original order.
            List<RoomWrapper> rooms = new List<RoomWrapper>();
            invalidRooms = new List<RoomWrapper>();
            foreach (RoomWrapper room in allRooms)
            {
                if (room.IsFlatFunctionalPurpose(MainContext.Configuration.Settings))
                    rooms.Add(room);
                else
                    invalidRooms.Add(room);
            }

            return rooms;
        }

        /// <summary>
        /// Returns true when some flat already holds a compatible room on the same opening. room1
        /// then joins that flat; if room1 had a flat, every room that flat's Add accepts moves over
        /// and is removed from the old flat. Only the first match is used.
        /// </summary>
        private bool FindIntersectFlat(
            RoomWrapper room1,
            OpeningWrapper openingWrapper,
            List<Flat> flats,
            DoorsAndWindowsStorage doorsAndWindowsStorage)
        {
            bool result = false;
            foreach (var flat in flats)
            {
                foreach (var room in flat.GetRooms())
                {
                    if (!IsCompatibleRooms(room1, room))
                        continue;
                    if (room.GetBoundaryOpenings(doorsAndWindowsStorage).All(o => !o.Equals(openingWrapper)))
                    {
                        continue;
                    }

                    result = true;

                    var msg = $"{_log.FormatOpening(openingWrapper)}: {_log.FormatRoomInFlat(room1)} + {_log.FormatRoomInFlat(room)}";
                    if (room1.Flat != null)
                    {
                        var f = room1.Flat;
                        var added = new List<RoomWrapper>();
                        foreach (var roomOfOtherFlat in f.GetRooms())
                        {
                            // Add returns false for rooms it refuses, and those rooms stay in
                            // their old flat, which may later be pruned if it ends up empty.
                            if (flat.Add(roomOfOtherFlat))
                                added.Add(roomOfOtherFlat);
                        }

                        f.RemoveRooms(added);
                        var remaining = f.GetRooms().ToList();
                    }
                    else
                    {
                        var added = flat.Add(room1);
                    }

                    break;
                }

                if (result)
                    break;
            }

            return result;
        }

        /// <summary>
        /// Unlike FindIntersectFlat, this does not stop at the first match: room1 is joined with
        /// every compatible room that has the opening on its boundary.
        /// </summary>
        private bool FindIntersectOtherRooms(
            RoomWrapper room1,
            OpeningWrapper openingWrapper,
            List<RoomWrapper> rooms,
            List<Flat> flats,
            DoorsAndWindowsStorage doorsAndWindowsStorage)
        {
            bool result = false;
            foreach (var room2 in rooms)
            {
                if (!IsCompatibleRooms(room1, room2))
                    continue;
                if (room2.GetBoundaryOpenings(doorsAndWindowsStorage).All(o => !o.Equals(openingWrapper)))
                {
                    continue;
                }

                // room2 is passed first, so room2's flat, or a new flat built around room2, takes
                // in room1 or room1's flat.
                CollectInFlat(room2, room1, flats, _log.FormatOpening(openingWrapper));

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Puts room2 into room1's flat, creating that flat and adding it to flats when room1 has
        /// none. If room2 already has a flat, each room that flat1 accepts is moved and removed
        /// from the old flat. The msg text is only built here and not stored.
        /// </summary>
        private void CollectInFlat(RoomWrapper room1, RoomWrapper room2, List<Flat> flats, string reason)
        {
            var msg = $"{reason}: {_log.FormatRoomInFlat(room1)} + {_log.FormatRoomInFlat(room2)}";
            var flat1 = room1.Flat;
            if (flat1 == null)
            {
                flat1 = new Flat();
                flat1.Add(room1);
                flats.Add(flat1);
                msg += $" -> создана квартира {_log.FormatFlat(flat1)}";
            }

            if (room2.Flat != null)
            {
                var f = room2.Flat;
                var added = new List<RoomWrapper>();
                foreach (var roomOfOtherFlat in f.GetRooms())
                {
                    if (flat1.Add(roomOfOtherFlat))
                        added.Add(roomOfOtherFlat);
                }

                f.RemoveRooms(added);
                // When both rooms share one flat there is nothing to report as left behind.
                var remaining = ReferenceEquals(f, flat1) ? new List<RoomWrapper>() : f.GetRooms().ToList();
                msg = $"помещения из {_log.FormatFlat(f)} перенесены в {_log.FormatFlat(flat1)}: {_log.FormatRooms(added)}" + (remaining.Count > 0 ? $"; НЕ перенесены (не совпадает ФН): {_log.FormatRooms(remaining)}" : string.Empty);
            }
            else
            {
                msg = flat1.Add(room2) ?
                    $"{_log.FormatRoom(room2)} добавлено в {_log.FormatFlat(flat1)}" :
                    $"{_log.FormatRoom(room2)} НЕ добавлено в {_log.FormatFlat(flat1)} (не совпадает ФН)";
            }
        }

        /// <summary>
        /// Joins the two rooms a door records as FromRoom and ToRoom. Both must be in the working
        /// list, so placed, not locked, of flat purpose and without earlier problems. Pairs already
        /// in one flat or not compatible are left alone.
        /// </summary>
        private void CollectByFromToRooms(
            OpeningWrapper openingWrapper,
            OpeningPhaseRooms phaseRooms,
            List<RoomWrapper> rooms,
            List<Flat> flats)
        {
            var openingDescription = FormatOpeningOnPhase(openingWrapper, phaseRooms);
            var firstRoom = rooms.FirstOrDefault(r => r.Id == phaseRooms.FromRoom.Id);
            var secondRoom = rooms.FirstOrDefault(r => r.Id == phaseRooms.ToRoom.Id);

            if (firstRoom == null || secondRoom == null)
            {
                var missed = new List<ElementId>();
                if (firstRoom == null) missed.Add(phaseRooms.FromRoom.Id);
                if (secondRoom == null) missed.Add(phaseRooms.ToRoom.Id);
                return;
            }

            if (firstRoom.Flat != null && firstRoom.Flat == secondRoom.Flat)
            {
                return;
            }

            if (!IsCompatibleRooms(firstRoom, secondRoom))
            {
                return;
            }

            CollectInFlat(firstRoom, secondRoom, flats, openingDescription + " (по FromRoom/ToRoom)");
        }

        private void CollectByCurtainWallOpening(
            OpeningWrapper openingWrapper,
            OpeningPhaseRooms phaseRooms,
            List<RoomWrapper> rooms,
            List<Flat> flats)
        {
            // Handles three cases for a curtain-wall door: both sides known, only one side known,
            // or only a Room plus a host wall.
            var openingDescription = FormatOpeningOnPhase(openingWrapper, phaseRooms);

            // Витраж имеет и FromRoom, и ToRoom — стандартный случай как у обычной двери
            if (phaseRooms.HasFromAndToRooms)
            {
                var firstRoom = rooms.FirstOrDefault(r => r.Id == phaseRooms.FromRoom.Id);
                var secondRoom = rooms.FirstOrDefault(r => r.Id == phaseRooms.ToRoom.Id);
                // IsCompatibleRooms returns false for null rooms before firstRoom.Flat is read, so
                // a side missing from the list just ends the method.
                if (!IsCompatibleRooms(firstRoom, secondRoom) || firstRoom.Flat != null && firstRoom.Flat.HasRoom(secondRoom))
                {
                    return;
                }

                CollectInFlat(firstRoom, secondRoom, flats, openingDescription + " (витраж, FromRoom -> ToRoom)");
                return;
            }

            // A door with only one of FromRoom or ToRoom is not used for joining.
            if (phaseRooms.HasFromOrToRoom)
            {
                return;
            }

            // Поиск второго помещения, граничащего с основой витража
            if (phaseRooms.Room != null && openingWrapper.Host != null)
            {
                // With only Room known, the second room is the first compatible room whose
                // boundary elements include the door's host wall.
                var hostLevelRoom = rooms.FirstOrDefault(r => r.Id == phaseRooms.Room.Id);
                if (hostLevelRoom == null)
                {
                    return;
                }

                foreach (var candidateRoom in rooms.Where(r => r.BoundaryElements.Any(b => b.Id == openingWrapper.Host.Id)))
                {
                    if (!IsCompatibleRooms(hostLevelRoom, candidateRoom))
                        continue;
                    CollectInFlat(hostLevelRoom, candidateRoom, flats, openingDescription + " (витраж, Room + основа: второе помещение граничит с основой)");
                    break;
                }
            }
        }

        private string FormatOpeningOnPhase(OpeningWrapper openingWrapper, OpeningPhaseRooms phaseRooms)
        {
            // The phase name is appended only when there is one, so a null phaseRooms gives the
            // bare opening text.
            return string.IsNullOrEmpty(phaseRooms?.PhaseName)
                ? _log.FormatOpening(openingWrapper)
                : _log.FormatOpening(openingWrapper) + " (стадия \"" + phaseRooms.PhaseName + "\")";
        }

        private static bool HasFromToRooms(OpeningWrapper openingWrapper, OpeningPhaseRooms phaseRooms)
        {
            // Openings from linked models never count as FromRoom/ToRoom doors, even when both
            // rooms are set.
            return !openingWrapper.IsFromLink && phaseRooms != null && phaseRooms.HasFromAndToRooms;
        }

        private static bool IsFromToRoom(OpeningPhaseRooms phaseRooms, RoomWrapper room)
        {
            // Reads both FromRoom and ToRoom, so it is only called after HasFromToRooms has
            // returned true.
            return room.Id == phaseRooms.FromRoom.Id || room.Id == phaseRooms.ToRoom.Id;
        }

        /// <summary>
        /// Two rooms may be joined only if both exist, are different objects, are not already in
        /// one flat, share a phase, and have level elevations within 1000 mm (about 3.28 ft). For
        /// example, 0 ft and 3.0 ft pass, while 0 ft and 3.5 ft do not. The elevation check is
        /// skipped when either level is null.
        /// </summary>
        private static bool IsCompatibleRooms(RoomWrapper room1, RoomWrapper room2)
        {
            if (room1 == null || room2 == null)
                return false;

            if (ReferenceEquals(room1, room2))
                return false;

            if (room1.Flat != null && room2.Flat != null && ReferenceEquals(room1.Flat, room2.Flat))
                return false;

            if (!Equals(room1.PhaseId, room2.PhaseId))
                return false;

            if (room1.Level != null && room2.Level != null
                && Math.Abs(room1.Level.Elevation - room2.Level.Elevation) > NumericExtensions.MmToFt(1000))
                return false;

            return true;
        }
    }
}
