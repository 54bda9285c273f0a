/*
 * Builds and edits a tree of flats, grouped first by level and then by functional purpose, and
 * runs bulk commands on the flats and rooms the user has checked in that tree. Collect rebuilds
 * the tree from the model and subscribes to each flat and its rooms. From then on, IsChecked
 * changes rebuild CheckedFlats and CheckedRooms, and CheckedFlats feeds the area summaries. The
 * tree is the only source of these lists. So each command that changes the tree (merge, delete,
 * remove room) first edits the tree, then calls CollectDataOfCheckedFlats and RefreshCheckedRooms,
 * and most of them then register the change with MainContext. Revit edits run inside Revit
 * transactions, and most commands are sent through RevitInterop.RevitEvent.
 */
namespace dorsaNix.Contexts.Parts
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using RenbeRia.Models;
    using static RenbeRia.ModPlus;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Exceptions;
    using ModPlusAPI.IO;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Services;
    using ModPlusAPI.Windows;
    using ModPlusStyle.Controls.Dialogs;
    using Enums;
    using Models;
    using Services;
    using Utils;

    internal class FlatEditorContext : FlatsPartContext
    {
        /// <summary>
        /// Backing fields for the summary properties, written only through their setters so that
        /// change notification is raised once per real change.
        /// </summary>
        private string _functionalPurpose;
        private string _summaryLivingArea;
        private string _summaryFlatArea;
        private string _summaryTotalArea;
        private string _summaryTotalAreaWithoutFactor;
        private string _summaryUnheatedRoomsArea;
        private string _summaryUnheatedRoomsAreaWithFactor;

        public FlatEditorContext(MainContext mainContext)
            : base(mainContext)
        {
            // The collections are created once and never replaced, so bindings and the handlers
            // attached below stay valid across Reset and Collect, which only clear and refill
            // them.
            LevelContainers = new ObservableCollection<LevelContainer>();
            CheckedFlats = new ObservableCollection<Flat>();
            // The enablement flags are computed from the collections and have no setters of their
            // own, so a collection change must raise their notification by hand.
            CheckedFlats.CollectionChanged += (_, _) => OnPropertyChanged(nameof(IsEnabledDataEdit));
            CheckedRooms = new ObservableCollection<RoomWrapper>();
            CheckedRooms.CollectionChanged += (_, _) => OnPropertyChanged(nameof(IsEnabledRoomsDataEdit));
        }

        public ObservableCollection<LevelContainer> LevelContainers { get; }

        /// <summary>
        /// Expands every level node and every functional-purpose node under it; it can run only
        /// while the tree has at least one level.
        /// </summary>
        public ICommand ExpandAllCommand =>
            new RelayCommand(
                () =>
                {
                    foreach (var levelContainer in LevelContainers)
                    {
                        levelContainer.IsExpanded = true;
                        foreach (var funcContainer in levelContainer.FunctionalPurposeContainers)
                        {
                            funcContainer.IsExpanded = true;
                        }
                    }
                },
                _ => LevelContainers.Count > 0);

        /// <summary>
        /// Mirror of ExpandAllCommand: collapses every level node and every functional-purpose node
        /// under it.
        /// </summary>
        public ICommand CollapseAllCommand =>
            new RelayCommand(
                () =>
                {
                    foreach (var levelContainer in LevelContainers)
                    {
                        levelContainer.IsExpanded = false;
                        foreach (var funcContainer in levelContainer.FunctionalPurposeContainers)
                        {
                            funcContainer.IsExpanded = false;
                        }
                    }
                },
                _ => LevelContainers.Count > 0);

        /// <summary>
        /// Clearing goes through SafeExecute, so an exception in Reset is handled there rather than
        /// thrown back to the command source.
        /// </summary>
        public ICommand ClearCommand =>
            new RelayCommand(
                () => SafeExecute.Execute(Reset),
                _ => LevelContainers.Any());

        // Checked flats
        public ObservableCollection<Flat> CheckedFlats { get; }

        public ObservableCollection<RoomWrapper> CheckedRooms { get; }

        public bool IsEnabledDataEdit => CheckedFlats.Any();

        public bool IsEnabledRoomsDataEdit => CheckedRooms.Any();

        /// <summary>
        /// Shows the shared functional purpose of the checked flats, or the localized "different"
        /// text. Only CollectDataOfCheckedFlats sets it, through the private setter.
        /// </summary>
        public string FunctionalPurpose
        {
            get => _functionalPurpose;
            private set
            {
                if (value == _functionalPurpose)
                    return;
                _functionalPurpose = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Summary strings hold the value shared by all checked flats, the "different" text, or an
        /// empty string when nothing is checked. Their public setters allow outside edits, and
        /// WriteChangedAreasCommand parses whatever text is present back into numbers.
        /// </summary>
        public string SummaryLivingArea
        {
            get => _summaryLivingArea;
            set
            {
                if (_summaryLivingArea == value)
                    return;
                _summaryLivingArea = value;
                OnPropertyChanged();
            }
        }

        public string SummaryFlatArea
        {
            get => _summaryFlatArea;
            set
            {
                if (_summaryFlatArea == value)
                    return;
                _summaryFlatArea = value;
                OnPropertyChanged();
            }
        }

        public string SummaryTotalArea
        {
            get => _summaryTotalArea;
            set
            {
                if (_summaryTotalArea == value)
                    return;
                _summaryTotalArea = value;
                OnPropertyChanged();
            }
        }

        public string SummaryTotalAreaWithoutFactor
        {
            get => _summaryTotalAreaWithoutFactor;
            set
            {
                if (_summaryTotalAreaWithoutFactor == value)
                    return;
                _summaryTotalAreaWithoutFactor = value;
                OnPropertyChanged();
            }
        }

        public string SummaryUnheatedRoomsArea
        {
            get => _summaryUnheatedRoomsArea;
            set
            {
                if (_summaryUnheatedRoomsArea == value)
                    return;
                _summaryUnheatedRoomsArea = value;
                OnPropertyChanged();
            }
        }

        public string SummaryUnheatedRoomsAreaWithFactor
        {
            get => _summaryUnheatedRoomsAreaWithFactor;
            set
            {
                if (_summaryUnheatedRoomsAreaWithFactor == value)
                    return;
                _summaryUnheatedRoomsAreaWithFactor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Handlers are detached before the tree is cleared, so the dropped flats and rooms stop
        /// calling back into this context. The final rebuild leaves every summary empty, because no
        /// checked flats remain.
        /// </summary>
        public void Reset()
        {
            // The tree is copied to a list first, so the loop does not run a lazy query over
            // collections that the next lines clear.
            foreach (var flat in GetTreeFlats().ToList())
            {
                UnsubscribeFlat(flat);
            }

            LevelContainers.Clear();
            CheckedFlats.Clear();
            CheckedRooms.Clear();
            Flats.Clear();

            CollectDataOfCheckedFlats();
            MarkActual();
        }

        /// <summary>
        /// Collect wraps its own body in SafeExecute, so the command needs no extra error handling.
        /// </summary>
        public ICommand CollectCommand => new RelayCommand(Collect);

        public void Collect() => SafeExecute.Execute(() =>
        {
            // Each collect starts from an empty tree with no subscriptions, so running it twice
            // does not duplicate nodes.
            Reset();

            var levelContainers = new List<LevelContainer>();

            // Flats with no level are dropped, because the tree needs a level node for each flat.
            // Ordering by Id fixes the order of flats inside each functional-purpose node.
            foreach (Flat flat in CollectFlats(null, ViewOrModel.Model, true, MainContext.Configuration.Settings.FlatEditorRoomParameterFilter, true, true)
                         .Where(f => f.Level != null)
                         .OrderBy(f => f.Id))
            {
                // The check is cleared before SubscribeFlat attaches FlatOnPropertyChanged, so
                // every collected flat starts unchecked.
                flat.IsChecked = false;
                SubscribeFlat(flat);
                // Level nodes are matched by level Id and purpose nodes by purpose string, so
                // flats on the same level with the same purpose share one node.
                var levelContainer = levelContainers.FirstOrDefault(l => l.Level.Id == flat.Level.Id);
                if (levelContainer == null)
                {
                    levelContainer = new LevelContainer(flat.Level.Level);
                    levelContainers.Add(levelContainer);
                }

                var functionalPurposeContainer = levelContainer.FunctionalPurposeContainers
                    .FirstOrDefault(c => c.FunctionalPurpose == flat.FunctionalPurpose);
                if (functionalPurposeContainer == null)
                {
                    functionalPurposeContainer = new FunctionalPurposeContainer(flat.FunctionalPurpose);
                    levelContainer.FunctionalPurposeContainers.Add(functionalPurposeContainer);
                }

                functionalPurposeContainer.Flats.Add(flat);
            }

            // Despite its name, the flag applies to every level node. With one or two levels all
            // are expanded; with three or more all start collapsed.
            var expandFirstLevel = levelContainers.Count < 3;
            // Levels are ordered by elevation in millimetres, and levels at the same elevation are
            // ordered by name with the ordinal comparer.
            foreach (var levelContainer in levelContainers
                         .OrderBy(l => l.ElevationMm)
                         .ThenBy(l => l.Level.Name, new OrdinalStringComparer()))
            {
                levelContainer.IsExpanded = expandFirstLevel;
                LevelContainers.Add(levelContainer);
            }

            // Locked flats are recollected after the tree is rebuilt, so both views reflect the
            // same collect.
            MainContext.LockedFlatsContext.CollectLockedFlatsCommand.Execute(null);

            CollectDataOfCheckedFlats();
            RefreshCheckedRooms();
        });

        /// <summary>
        /// Rebuilds CheckedFlats from the tree, then reduces each area of the checked flats to one
        /// shared value. NegativeInfinity means no flat has been seen yet, and NaN means the flats
        /// differ.
        /// </summary>
        public void CollectDataOfCheckedFlats()
        {
            CheckedFlats.Clear();
            foreach (var flat in GetTreeFlats().Where(f => f.IsChecked))
            {
                CheckedFlats.Add(flat);
            }

            var functionalPurposes = new HashSet<string>();
            var summaryLivingArea = double.NegativeInfinity;
            var summaryFlatArea = double.NegativeInfinity;
            var summaryTotalArea = double.NegativeInfinity;
            var summaryTotalAreaWithoutFactor = double.NegativeInfinity;
            var summaryUnheatedRoomsArea = double.NegativeInfinity;
            var summaryUnheatedRoomsAreaWithFactor = double.NegativeInfinity;
            foreach (var checkedFlat in CheckedFlats)
            {
                functionalPurposes.Add(checkedFlat.FunctionalPurpose);
                // The first checked flat seeds the value. Each later flat is compared with that
                // first value, not with the previous flat. For example, 45.2 then 45.2005 keeps
                // 45.2, but 45.2 then 46.0 gives NaN. Once the value is NaN, the difference is NaN
                // and the comparison is false, so it stays NaN.
                if (double.IsNegativeInfinity(summaryLivingArea))
                    summaryLivingArea = checkedFlat.LivingArea;
                else
                {
                    if (Math.Abs(summaryLivingArea - checkedFlat.LivingArea) > 0.001)
                        summaryLivingArea = double.NaN;
                }

                if (double.IsNegativeInfinity(summaryFlatArea))
                    summaryFlatArea = checkedFlat.FlatArea;
                else
                {
                    if (Math.Abs(summaryFlatArea - checkedFlat.FlatArea) > 0.001)
                        summaryFlatArea = double.NaN;
                }

                if (double.IsNegativeInfinity(summaryTotalArea))
                    summaryTotalArea = checkedFlat.TotalArea;
                else
                {
                    if (Math.Abs(summaryTotalArea - checkedFlat.TotalArea) > 0.001)
                        summaryTotalArea = double.NaN;
                }

                if (double.IsNegativeInfinity(summaryTotalAreaWithoutFactor))
                    summaryTotalAreaWithoutFactor = checkedFlat.TotalAreaWithoutFactor;
                else
                {
                    if (Math.Abs(summaryTotalAreaWithoutFactor - checkedFlat.TotalAreaWithoutFactor) > 0.001)
                        summaryTotalAreaWithoutFactor = double.NaN;
                }

                if (double.IsNegativeInfinity(summaryUnheatedRoomsArea))
                    summaryUnheatedRoomsArea = checkedFlat.UnheatedRoomsArea;
                else
                {
                    if (Math.Abs(summaryUnheatedRoomsArea - checkedFlat.UnheatedRoomsArea) > 0.001)
                        summaryUnheatedRoomsArea = double.NaN;
                }

                if (double.IsNegativeInfinity(summaryUnheatedRoomsAreaWithFactor))
                    summaryUnheatedRoomsAreaWithFactor = checkedFlat.UnheatedRoomsAreaWithFactor;
                else
                {
                    if (Math.Abs(summaryUnheatedRoomsAreaWithFactor - checkedFlat.UnheatedRoomsAreaWithFactor) > 0.001)
                        summaryUnheatedRoomsAreaWithFactor = double.NaN;
                }
            }

            // A single purpose, or none, is shown as it is (a null purpose becomes an empty
            // string); two or more purposes, including null plus a value, show the "different"
            // text.
            var different = Language.GetItem("h143");
            FunctionalPurpose = functionalPurposes.Count <= 1 ? functionalPurposes.FirstOrDefault() ?? string.Empty : different;
            SummaryLivingArea = ToSummaryString(summaryLivingArea, different);
            SummaryFlatArea = ToSummaryString(summaryFlatArea, different);
            SummaryTotalArea = ToSummaryString(summaryTotalArea, different);
            SummaryTotalAreaWithoutFactor = ToSummaryString(summaryTotalAreaWithoutFactor, different);
            SummaryUnheatedRoomsArea = ToSummaryString(summaryUnheatedRoomsArea, different);
            SummaryUnheatedRoomsAreaWithFactor = ToSummaryString(summaryUnheatedRoomsAreaWithFactor, different);
        }

        /// <summary>
        /// Removes every tree entry with the given Id, wherever it sits in the tree, and detaches
        /// its handlers. It returns false and skips all rebuilding when nothing matched.
        /// </summary>
        public override bool TryRemoveFlat(int flatId)
        {
            var result = false;
            foreach (LevelContainer lvlContainer in LevelContainers)
            {
                foreach (FunctionalPurposeContainer functionalContainer in lvlContainer.FunctionalPurposeContainers)
                {
                    // The loop runs backwards, so RemoveAt does not shift a flat that has not yet
                    // been visited.
                    for (int i = functionalContainer.Flats.Count - 1; i >= 0; i--)
                    {
                        Flat flat = functionalContainer.Flats[i];
                        if (flat.Id != flatId)
                            continue;

                        UnsubscribeFlat(flat);
                        functionalContainer.Flats.RemoveAt(i);
                        result = true;
                    }
                }
            }

            if (!result)
                return false;

            // Empty nodes are pruned before the checked lists are rebuilt, so no empty purpose
            // node or level node stays in the tree.
            RemoveEmptyContainers();
            CollectDataOfCheckedFlats();
            RefreshCheckedRooms();
            return true;
        }

        protected override IEnumerable<Flat> GetDisplayedFlats() => GetTreeFlats();

        protected override void OnValuesRefreshed() => CollectDataOfCheckedFlats();

        protected override void OnStructureOutdated() => Collect();

        /// <summary>
        /// Joins checked flats on different levels into multilevel flats. The flats are grouped
        /// first, then each group is merged in its own transaction inside a single transaction
        /// group, and every outcome is reported through ResultService.
        /// </summary>
        public ICommand MergeAsMultiLevelCommand => new RelayCommand(
            () => RevitInterop.RevitEvent.Run(() => SafeExecute.Execute(() =>
            {
                var resultService = new ResultService();
                var groupedFlats = new List<List<Flat>>();
                var merged = false;
                // Greedy grouping: flats are taken from the lowest level upward, and each one
                // joins the first group that CanMergeAsMultilevel accepts, or else starts a new
                // group.
                foreach (var checkedFlat in CheckedFlats.Where(f => f.Level != null).OrderBy(f => f.Level.Elevation))
                {
                    bool added = false;
                    foreach (List<Flat> group in groupedFlats)
                    {
                        if (CanMergeAsMultilevel(group, checkedFlat))
                        {
                            group.Add(checkedFlat);
                            added = true;
                            break;
                        }
                    }

                    if (!added)
                        groupedFlats.Add(new List<Flat> { checkedFlat });
                }

                // Assimilate at the end folds all per-group transactions into one undo step, named
                // by the plugin name and a localized title.
                using (var transactionGroup = new TransactionGroup(RevitInterop.Document, Language.GetPluginLocalName(ModPlusConnector.Instance) + ": " + Language.GetItem("h150")))
                {
                    transactionGroup.Start();
                    var flatComputeService = new FlatComputeService(MainContext.Configuration.Settings);
                    foreach (List<Flat> group in groupedFlats)
                    {
                        // A group with only one flat found no partner and is reported, not merged.
                        if (group.Count == 1)
                        {
                            resultService.Add(Language.GetItem("msg69"), group.First().Id.ToString(), ResultItemType.OtherException);
                            continue;
                        }

                        // The merged flat reuses the Id of the lowest flat in the group. It is
                        // created checked, so it stays in CheckedFlats after the rebuild.
                        int assimilateFlatId = group.First().Id;
                        Flat assimilatedFlat = null;
                        var success = true;
                        try
                        {
                            using (var t = new Transaction(RevitInterop.Document, "Merge multilevel apartments"))
                            {
                                t.Start();
                                WarningSwallower.Set(t);
                                assimilatedFlat = new Flat { Id = assimilateFlatId, IsChecked = true };
                                foreach (var collectedFlat in group)
                                {
                                    // The rooms of all group members are added to the new flat,
                                    // which gives it rooms on several levels.
                                    assimilatedFlat.AddRange(collectedFlat.GetRooms());
                                }

                                assimilatedFlat.SetParameterValue(ParameterKeyName.FlatId, assimilateFlatId);
                                // The levels count and all computed values are written inside the
                                // same transaction, so a failure in any step rolls back the whole
                                // group.
                                assimilatedFlat.SetParameterValue(ParameterKeyName.LevelsCount, GetLevelsCount(assimilatedFlat));
                                flatComputeService.FillByMatrix(assimilatedFlat, MainContext.Configuration.CurrentRoomMatrix.Entries);
                                // A false result from ComputeAreas does not stop the merge. It is
                                // reported later from the flat's FlatCompute problem messages.
                                success = flatComputeService.ComputeAreas(assimilatedFlat, false);
                                flatComputeService.SetType(assimilatedFlat, MainContext.Configuration.CurrentFlatTypeTable.Entries);
                                t.Commit();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Восстанавливаем ссылку на квартиру в помещениях
                            foreach (Flat flatGroup in group)
                            {
                                foreach (RoomWrapper roomWrapper in flatGroup.GetRooms())
                                {
                                    roomWrapper.Flat = flatGroup;
                                }
                            }

                            // On failure the uncommitted transaction is disposed and so rolled
                            // back. Every member of the group is reported with the exception text,
                            // and the tree is left as it was.
                            foreach (Flat g in group)
                            {
                                resultService.Add(Language.GetItem("msg38") + ": " + ex.Message, g.Id.ToString(), ResultItemType.OtherException);
                            }

                            continue;
                        }

                        // The tree is updated only after a successful commit. All members except
                        // the first are removed, and the first is replaced in place by the merged
                        // flat.
                        foreach (var flat in group.Skip(1))
                        {
                            TryRemoveFlat(flat.Id);
                        }

                        ReplaceFlatInTree(assimilatedFlat);
                        merged = true;

                        // Each member gets the success message, formatted with the group size and
                        // the Id of the merged flat.
                        foreach (var g in group)
                        {
                            resultService.Add(string.Format(Language.GetItem("msg37"), group.Count, assimilateFlatId), g.Id.ToString(), ResultItemType.UserCanceled);
                        }

                        if (!success)
                        {
                            foreach (var problemMessage in assimilatedFlat.ProblemMessages.Where(p => p.Type == ProblemMessageType.FlatCompute))
                            {
                                resultService.Add(problemMessage.Message, assimilateFlatId.ToString(), ResultItemType.SystemException);
                            }
                        }
                    }

                    transactionGroup.Assimilate();
                }

                // Rebuilding here picks up the merged, checked flat and the rooms it now holds.
                CollectDataOfCheckedFlats();
                RefreshCheckedRooms();

                if (merged)
                    MainContext.RegisterFlatsChange(true, this);

                resultService.Show(MainContext.MainWindow, null, "; ");
            })),
            _ => CheckedFlats.Where(f => f.Level != null).Select(f => f.Level.Id).Distinct().Count() > 1);

        /// <summary>
        /// Only flats that are not yet locked are passed to the base LockFlats.
        /// </summary>
        public ICommand LockCheckedFlatsCommand =>
            new RelayCommand(() => LockFlats(CheckedFlats.Where(f => !f.Locked).ToList(), true));

        public ICommand UnlockCheckedFlatsCommand =>
            new RelayCommand(() => SafeExecute.Execute(() =>
            {
                // Unlocking is handed to the locked-flats context. Its command takes the locked
                // checked flats as a list of objects.
                MainContext.LockedFlatsContext.UnlockSelectedFlatsCommand
                    .Execute(CheckedFlats.Where(f => f.Locked).Select<Flat, object>(f => f).ToList());
            }));

        public ICommand CalculateCheckedFlatsCommand => new RelayCommand(() =>
            SafeExecute.ExecuteAsync(async () =>
            {
                // If any checked flat does not have a flat functional purpose, the user confirms
                // first, and answering no cancels the calculation.
                if (CheckedFlats.Any(f => f.IsFlatFunctionalPurpose(MainContext.Configuration.Settings) == false))
                {
                    var result = await DialogManager.ShowMessageAsync(
                        MainContext.MainWindow,
                        null,
                        Language.GetItem("msg53"),
                        MessageDialogStyle.AffirmativeAndNegative,
                        new MetroDialogSettings
                        {
                            AffirmativeButtonText = Language.GetCommonItem("yes"),
                            NegativeButtonText = Language.GetCommonItem("no")
                        });
                    if (result == MessageDialogResult.Negative)
                        return;
                }

                if (!await IsAllowInitialCheck())
                    return;

                // The calculation gets every room of the checked flats; the callback shows the
                // completion message.
                MainContext.FlatsComputeContext.CalculateFlats(
                    CheckedFlats.SelectMany(f => f.Rooms).ToList(),
                    null,
                    () =>
                    {
                        DialogManager.ShowMessageAsync(MainContext.MainWindow, Language.GetItem("msg35"), string.Empty);
                    });
            }));

        /// <summary>
        /// Writes the summary areas, parsed back from their strings, to every checked flat in one
        /// transaction.
        /// </summary>
        public ICommand WriteChangedAreasCommand => new RelayCommand(() =>
        {
            // The try block catches only errors thrown while the action is handed to RevitEvent;
            // errors inside the action are handled by SafeExecute.
            try
            {
                RevitInterop.RevitEvent.Run(() => SafeExecute.Execute(() =>
                {
                    if (!CheckedFlats.Any())
                        return;

                    using (var t = new Transaction(RevitInterop.Document, Language.GetPluginLocalName(ModPlusConnector.Instance) + ": " + Language.GetItem("h149")))
                    {
                        t.Start();
                        // Text that does not parse in the current culture, such as the "different"
                        // text or an empty string, becomes NaN before it is passed to SetAreas.
                        var summaryFlatArea = GetAsDouble(SummaryFlatArea);
                        var summaryLivingArea = GetAsDouble(SummaryLivingArea);
                        var summaryTotalArea = GetAsDouble(SummaryTotalArea);
                        var summaryTotalAreaWithoutFactor = GetAsDouble(SummaryTotalAreaWithoutFactor);
                        var summaryUnheatedRoomsArea = GetAsDouble(SummaryUnheatedRoomsArea);
                        var summaryUnheatedRoomsAreaWithFactor = GetAsDouble(SummaryUnheatedRoomsAreaWithFactor);
                        foreach (var changedFlat in CheckedFlats)
                        {
                            changedFlat.SetAreas(
                                summaryFlatArea,
                                summaryLivingArea,
                                summaryTotalArea,
                                summaryTotalAreaWithoutFactor,
                                summaryUnheatedRoomsArea,
                                summaryUnheatedRoomsAreaWithFactor,
                                false);
                        }

                        t.Commit();
                    }

                    MainContext.RegisterFlatsChange(false);

                    DialogManager.ShowMessageAsync(MainContext.MainWindow, Language.GetItem("msg35"), string.Empty);
                }));
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        });

        public ICommand ShowCheckedFlatsCommand => new RelayCommand(
            () =>
            {
                try
                {
                    // Selects all rooms of the checked flats in Revit and brings them into view;
                    // any error is shown as a user exception.
                    var showingRoomIds = CheckedFlats.SelectMany(f => f.GetRooms()).Select(r => r.Id).ToList();
                    RevitInterop.UiDocument.Selection.SetElementIds(showingRoomIds);
                    RevitInterop.UiDocument.ShowElements(showingRoomIds);
                }
                catch (Exception exception)
                {
                    ExceptionBox.ShowInExceptionBox(new UserException(exception.Message, true));
                }
            },
            _ => CheckedFlats.Any());

        /// <summary>
        /// Clears the lock mark and the parameters of every room of the checked flats in one
        /// transaction, then removes those flats from the tree.
        /// </summary>
        public ICommand DeleteCheckedFlatsCommand => new RelayCommand(
            () => RevitInterop.RevitEvent.Run(() => SafeExecute.Execute(() =>
            {
                // A snapshot is needed, because TryRemoveFlat rebuilds CheckedFlats while the loop
                // below is running.
                var flats = CheckedFlats.ToList();
                if (!flats.Any())
                    return;

                // This setting is passed to ClearParameters for every room, so the same choice
                // applies to all deleted flats.
                var clearParameters = MainContext.Configuration.Settings.UseBuiltinParameterForRoomNumber;

                using (var t = new Transaction(RevitInterop.Document, Language.GetPluginLocalName(ModPlusConnector.Instance) + ": " + Language.GetItem("h194")))
                {
                    t.Start();

                    foreach (var flat in flats)
                    {
                        foreach (var roomWrapper in flat.Rooms)
                        {
                            roomWrapper.DeleteLockMark();
                            roomWrapper.ClearParameters(clearParameters);
                        }
                    }

                    t.Commit();
                }

                // Tree changes happen after the commit, so they are skipped if the transaction
                // throws.
                foreach (var flat in flats)
                {
                    foreach (var roomWrapper in flat.Rooms)
                    {
                        roomWrapper.IsChecked = false;
                    }

                    TryRemoveFlat(flat.Id);
                }

                CollectDataOfCheckedFlats();
                RefreshCheckedRooms();

                MainContext.RegisterFlatsChange(true, this);
            })));

        /// <summary>
        /// Removes one room from its flat. The room's lock mark and parameters are cleared in
        /// Revit, and a flat left with no rooms is dropped from the tree.
        /// </summary>
        public ICommand RemoveRoomCommand => new RelayCommand<RoomWrapper>(
            room => RevitInterop.RevitEvent.Run(() => SafeExecute.Execute(() =>
            {
                if (room == null)
                    return;

                // The owning flat is looked up in the tree first; the room's own Flat reference is
                // used only when no tree flat contains the room.
                var parentFlat = GetTreeFlats().FirstOrDefault(f => f.GetRooms().Contains(room)) ?? room.Flat;
                if (parentFlat == null)
                    return;

                using (var t = new Transaction(RevitInterop.Document, Language.GetPluginLocalName(ModPlusConnector.Instance) + ": " + Language.GetItem("h192")))
                {
                    t.Start();
                    room.DeleteLockMark();
                    room.ClearParameters(MainContext.Configuration.Settings.UseBuiltinParameterForRoomNumber);
                    t.Commit();
                }

                // The handler is detached before the check is cleared, so that change does not
                // refresh CheckedRooms for a room that is leaving the tree.
                room.PropertyChanged -= RoomOnPropertyChanged;
                room.IsChecked = false;
                parentFlat.RemoveRooms(new[] { room });
                parentFlat.RoomsCountDecreased = true;
                if (parentFlat.Rooms.Count == 0)
                {
                    TryRemoveFlat(parentFlat.Id);
                }

                CollectDataOfCheckedFlats();
                RefreshCheckedRooms();

                MainContext.RegisterFlatsChange(true, this);
            })));

        /// <summary>
        /// Lazy query over the current tree, which the rest of the class treats as the single list
        /// of displayed flats.
        /// </summary>
        private IEnumerable<Flat> GetTreeFlats() => LevelContainers
            .SelectMany(l => l.FunctionalPurposeContainers)
            .SelectMany(c => c.Flats);

        /// <summary>
        /// Walks backwards at both levels so RemoveAt is safe. Empty purpose nodes are removed
        /// first, then any level node left without children.
        /// </summary>
        private void RemoveEmptyContainers()
        {
            for (int l = LevelContainers.Count - 1;
                 l >= 0;
                 l--)
            {
                LevelContainer lvlContainer = LevelContainers[l];
                for (int i = lvlContainer.FunctionalPurposeContainers.Count - 1; i >= 0; i--)
                {
                    if (lvlContainer.FunctionalPurposeContainers[i].Flats.Count == 0)
                        lvlContainer.FunctionalPurposeContainers.RemoveAt(i);
                }

                if (lvlContainer.FunctionalPurposeContainers.Count == 0)
                    LevelContainers.RemoveAt(l);
            }
        }

        /// <summary>
        /// Puts newFlat in place of any flat with the same Id, keeping its position in its node,
        /// and moves the handlers from the old object to the new one. The instance check keeps the
        /// same object from being replaced with itself.
        /// </summary>
        private void ReplaceFlatInTree(Flat newFlat)
        {
            foreach (LevelContainer lvlContainer in LevelContainers)
            {
                foreach (FunctionalPurposeContainer functionalContainer in lvlContainer.FunctionalPurposeContainers)
                {
                    for (int i = 0;
                         i < functionalContainer.Flats.Count;
                         i++)
                    {
                        var flat = functionalContainer.Flats[i];
                        if (flat.Id != newFlat.Id || flat == newFlat)
                            continue;

                        UnsubscribeFlat(flat);
                        SubscribeFlat(newFlat);
                        functionalContainer.Flats[i] = newFlat;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds CheckedRooms from the rooms of the tree flats; callers run it after every
        /// change to the tree.
        /// </summary>
        private void RefreshCheckedRooms()
        {
            CheckedRooms.Clear();
            foreach (var roomWrapper in GetTreeFlats().SelectMany(f => f.Rooms)
                         .Where(r => r.IsChecked))
            {
                CheckedRooms.Add(roomWrapper);
            }
        }

        /// <summary>
        /// Removing a handler first makes repeated subscription harmless. A C# event ignores
        /// removal of a handler that is not attached, and the pair leaves at most one copy
        /// attached.
        /// </summary>
        private void SubscribeFlat(Flat flat)
        {
            flat.PropertyChanged -= FlatOnPropertyChanged;
            flat.PropertyChanged += FlatOnPropertyChanged;

            foreach (var roomWrapper in flat.Rooms)
            {
                roomWrapper.PropertyChanged -= RoomOnPropertyChanged;
                roomWrapper.PropertyChanged += RoomOnPropertyChanged;
            }
        }

        /// <summary>
        /// Only the flat's current Rooms are detached, so rooms removed from the flat earlier must
        /// be detached by the caller, as RemoveRoomCommand does.
        /// </summary>
        private void UnsubscribeFlat(Flat flat)
        {
            flat.PropertyChanged -= FlatOnPropertyChanged;

            foreach (var roomWrapper in flat.Rooms)
            {
                roomWrapper.PropertyChanged -= RoomOnPropertyChanged;
            }
        }

        /// <summary>
        /// Only IsChecked changes matter here. Area changes are picked up through OnValuesRefreshed
        /// instead.
        /// </summary>
        private void FlatOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Flat.IsChecked))
            {
                CollectDataOfCheckedFlats();
            }
        }

        private void RoomOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RoomWrapper.IsChecked))
            {
                RefreshCheckedRooms();
            }
        }

        #region SelectionMonitor

        /// <summary>
        /// Each call adds the handler again, so subscribe and unsubscribe calls must be paired.
        /// </summary>
        public void SubscribeSelectionMonitor() => SelectionMonitor.OnSelectionChanged += SelectionMonitorOnOnSelectionChanged;

        public void UnsubscribeSelectionMonitor() => SelectionMonitor.OnSelectionChanged -= SelectionMonitorOnOnSelectionChanged;

        /// <summary>
        /// Marks the tree flats whose Id matches the flat Id parameter of the rooms selected in
        /// Revit, and clears the mark on all other flats.
        /// </summary>
        private void SelectionMonitorOnOnSelectionChanged(object sender, ElementSelectionChangedEventArgs e)
        {
            var list = new HashSet<int>();
            foreach (var room in e.SelectedElementIds.Select(e.Document.GetElement).OfType<Room>())
            {
                // The parameter is read as a double and truncated to an int. Ids of zero or below
                // mean the room has no flat and are ignored.
                var flatId = (int)room.GetParameterDoubleValue(ParameterKeyName.FlatId);
                if (flatId > 0)
                    list.Add(flatId);
            }

            foreach (var levelContainer in LevelContainers)
            {
                foreach (FunctionalPurposeContainer functionalContainer in levelContainer.FunctionalPurposeContainers)
                {
                    foreach (Flat flat in functionalContainer.Flats)
                    {
                        flat.IsSelected = list.Contains(flat.Id);
                    }

                    // Nodes are expanded but never collapsed here. A level node also opens when
                    // any of its purpose nodes is already expanded, even one with no selected
                    // flat.
                    if (functionalContainer.Flats.Any(f => f.IsSelected))
                    {
                        functionalContainer.IsExpanded = true;
                    }
                }

                if (levelContainer.FunctionalPurposeContainers.Any(c => c.IsExpanded))
                    levelContainer.IsExpanded = true;
            }
        }

        #endregion

        #region Mezzanine

        public ICommand MarkCheckedRoomsAsMezzanineCommand => new RelayCommand(() => RevitInterop.RevitEvent.Run(() => SafeExecute.Execute(() => SetMezzanine(true))));

        public ICommand UnmarkCheckedRoomsAsMezzanineCommand => new RelayCommand(() => RevitInterop.RevitEvent.Run(() => SafeExecute.Execute(() => SetMezzanine(false))));

        /// <summary>
        /// Sets or clears the mezzanine flag on all checked rooms in one transaction. If any
        /// checked room lacks the mezzanine parameter, a message is shown and no room is changed.
        /// </summary>
        private void SetMezzanine(bool isMezzanine)
        {
            var checkedRooms = CheckedRooms.ToList();

            if (checkedRooms.Any(r => !r.HasParameter(ParameterKeyName.Additional_Mezzanine)))
            {
                DialogManager.ShowMessageAsync(MainContext.MainWindow, Language.GetItem("msg56"), null);
                return;
            }

            using (var t = new Transaction(RevitInterop.Document, Language.GetPluginLocalName(ModPlusConnector.Instance) + ": " + Language.GetItem(isMezzanine ? "h200" : "h201")))
            {
                t.Start();

                foreach (var roomWrapper in checkedRooms)
                {
                    roomWrapper.IsMezzanine = isMezzanine;
                }

                t.Commit();
            }
        }

        #endregion

        /// <summary>
        /// Counts distinct levels among rooms that have a level, with a minimum of 1. Rooms on
        /// levels A, A and B give 2, and rooms with no level give 1.
        /// </summary>
        private static int GetLevelsCount(Flat flat)
        {
            return Math.Max(1, flat.GetRooms().Where(r => r.Level != null).Select(r => r.Level.Id).Distinct().Count());
        }

        /// <summary>
        /// NaN maps to the "different" text, and NegativeInfinity, meaning no flat was checked,
        /// maps to an empty string. Any other value is formatted in the current culture.
        /// </summary>
        private static string ToSummaryString(double value, string different)
        {
            if (double.IsNaN(value))
                return different;
            if (double.IsNegativeInfinity(value))
                return string.Empty;
            return value.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Parses with the current culture, the same culture ToSummaryString uses, so a shown value
        /// round-trips; unparsable text returns NaN.
        /// </summary>
        private static double GetAsDouble(string s)
        {
            return double.TryParse(s, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out var value) ? value : double.NaN;
        }

        /// <summary>
        /// A flat can join a group if it shares the functional purpose of some group member and the
        /// two are vertically aligned. A vertical line through one flat's room location point,
        /// running 1000 internal units (feet in Revit) up and down, must cross a closed shell solid
        /// of a room of the other flat.
        /// </summary>
        private bool CanMergeAsMultilevel(List<Flat> flats, Flat checkFlat)
        {
            foreach (var commonFlat in flats)
            {
                if (commonFlat.FunctionalPurpose != checkFlat.FunctionalPurpose)
                    continue;

                foreach (var roomWrapper in checkFlat.GetRooms().Where(r => r.Location != null))
                {
                    var line = Line.CreateBound(
                        roomWrapper.Location.Point - 1000 * XYZ.BasisZ,
                        roomWrapper.Location.Point + 1000 * XYZ.BasisZ);
                    foreach (RoomWrapper commonRoom in commonFlat.GetRooms().Where(r => r.ClosedShellSolid != null))
                    {
                        if (line.IsIntersectSolid(commonRoom.ClosedShellSolid))
                        {
                            return true;
                        }
                    }
                }

                // The test is repeated in the other direction, because a room point of the group
                // member may fall inside the candidate's rooms when the reverse test finds
                // nothing.
                foreach (var roomWrapper in commonFlat.GetRooms().Where(r => r.Location != null))
                {
                    var line = Line.CreateBound(
                        roomWrapper.Location.Point - 1000 * XYZ.BasisZ,
                        roomWrapper.Location.Point + 1000 * XYZ.BasisZ);
                    foreach (RoomWrapper checkRoom in checkFlat.GetRooms().Where(r => r.ClosedShellSolid != null))
                    {
                        if (line.IsIntersectSolid(checkRoom.ClosedShellSolid))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
