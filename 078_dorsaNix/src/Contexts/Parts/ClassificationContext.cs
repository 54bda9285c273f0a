/*
 * Classifies flats built from Revit rooms by running user-edited condition tables, then writes
 * each table's matching value into a target parameter on every room of the flat. Commands edit the
 * table list and start a run. Classify queues ClassifyInternal through RevitInterop.RevitEvent and
 * wraps it in one transaction group. ClassifyInternal collects and sorts the flats, runs every
 * checked table on each one, fills Flats, and rebuilds the grid's result columns. Errors go into a
 * ResultService that each run creates anew, and ShowLogCommand displays it. A selection handler
 * mirrors the rooms selected in Revit onto the flats' IsSelected flags while it is subscribed.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using dorsaNix.Enums;
using dorsaNix.Models;
using dorsaNix.Models.ConditionTableColumns;
using dorsaNix.Services;
using dorsaNix.Utils;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls.Dialogs;
using RenbeRia;
using RenbeRia.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace dorsaNix.Contexts.Parts
{
    /// <summary>
    /// Relies on Flats, CollectFlats, MarkActual and IsVisibleFlatsEndMessage, which are not
    /// declared in this class and so come from its FlatsPartContext base.
    /// </summary>
    internal class ClassificationContext : FlatsPartContext
    {
        /// <summary>
        /// Replaced at the start of every ClassifyInternal run, so the log shows only the errors of
        /// the latest run.
        /// </summary>
        private ResultService _resultService;
        private ViewOrModel _CollectFlatsIn;
        private bool _hasErrors;

        public ClassificationContext(MainContext mainContext) : base(mainContext)
        {
            // Built once, when the context is constructed, from the room parameters filtered by
            // ConditionalRoomParameters.WriteString.
            RoomParameters = ElementSelectorService.GetRoomParameters(ConditionalRoomParameters.WriteString).ToList();
        }

        public ViewOrModel CollectFlatsIn
        {
            get => _CollectFlatsIn;
            set
            {
                // The equality guard skips PropertyChanged when the value is unchanged, so bound
                // controls are not refreshed for nothing.
                if (_CollectFlatsIn == value)
                    return;
                _CollectFlatsIn = value;
                OnPropertyChanged(nameof(CollectFlatsIn));
            }
        }

        public bool HasErrors
        {
            get => _hasErrors;
            set
            {
                if (_hasErrors == value)
                    return;
                _hasErrors = value;
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        public List<CategoryParameterNamesItem> RoomParameters { get; }

        #region Condition tables commands

        public ICommand CreateNewConditionTableCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // The new name is the localized base text plus the lowest free number from 1. For
            // example, with "X 1" and "X 2" present the loop tests 1 and 2 and picks "X 3". With
            // only "X 2" present it picks "X 1".
            var tn = Language.GetItem("h202");
            var i = 1;
            var name = $"{tn} {i}";

            while (MainContext.Configuration.ConditionTables.Any(t => t.Name == name))
            {
                i++;
                name = $"{tn} {i}";
            }
            
            MainContext.Configuration.ConditionTables.Add(new ConditionTable{ Name = name});
        }));

        public ICommand RenameConditionTableCommand => new RelayCommand<ConditionTable>(table => SafeExecute.ExecuteAsync(async () =>
        {
            string result = await DialogManager.ShowInputAsync(MainContext.MainWindow, Language.GetItem("h204"), null,
                new MetroDialogSettings
                {
                    AffirmativeButtonText = Language.GetCommonItem("accept"),
                    NegativeButtonText = Language.GetCommonItem("cancel"),
                    DefaultText = table.Name
                });

            // An empty or null result leaves the name unchanged. Any other text, including
            // duplicates of other table names, is accepted as typed.
            if (!string.IsNullOrEmpty(result))
            {
                table.Name = result;
            }
        }));

        public ICommand CheckAllConditionTablesCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            foreach (var conditionTable in MainContext.Configuration.ConditionTables)
            {
                conditionTable.IsChecked = true;
            }
        }));

        public ICommand UncheckAllConditionTablesCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            foreach (var conditionTable in MainContext.Configuration.ConditionTables)
            {
                conditionTable.IsChecked = false;
            }
        }));

        public ICommand RemoveConditionTableCommand => new RelayCommand<ConditionTable>(
            table => SafeExecute.Execute(() => MainContext.Configuration.ConditionTables.Remove(table)));

        public ICommand RemoveAllConditionTablesCommand => new RelayCommand(() => SafeExecute.ExecuteAsync(async () =>
        {
            var dialogResult = await DialogManager.ShowMessageAsync(
                MainContext.MainWindow,
                Language.GetItem("msg57"),
                Language.GetItem("msg58"), MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings
                {
                    AffirmativeButtonText = Language.GetCommonItem("yes"),
                    NegativeButtonText = Language.GetCommonItem("no")
                });

            // Only an explicit "yes" clears all tables; any other dialog result cancels.
            if (dialogResult != MessageDialogResult.Affirmative)
                return;

            MainContext.Configuration.ConditionTables.Clear();
        }));

        #endregion

        #region Classification

        /// <summary>
        /// Enabled only while at least one table is checked. The null argument means no
        /// pre-selected rooms, so flats are gathered from the CollectFlatsIn scope.
        /// </summary>
        public ICommand ClassifyCommand => new RelayCommand<DataGrid>(dg => SafeExecute.Execute(() => Classify(null, dg))
            , _ => MainContext.Configuration.ConditionTables.Any(t => t.IsChecked));

        public ICommand ClassifyBySelectedRoomsCommand => new RelayCommand<DataGrid>(
            dg => SafeExecute.Execute(() =>
            {
                var selectedRooms = new List<RoomWrapper>();
                try
                {
                    // The window is hidden so the user can pick rooms in the Revit view. Every
                    // exit path below shows it again modelessly.
                    Command.Win.Hide();

                    var roomReferences = RevitInterop.UiDocument.Selection.PickObjects(
                        Autodesk.Revit.UI.Selection.ObjectType.Element,
                        new RoomSelectionFilter(null));
                    // References that do not resolve to a Room are skipped without any message.
                    foreach (var reference in roomReferences)
                    {
                        if (RevitInterop.Document.GetElement(reference) is Room room)
                            selectedRooms.Add(new RoomWrapper(room));
                    }

                    ModPlus.ShowModeless(Command.Win);
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    ModPlus.ShowModeless(Command.Win);
                    return;
                }
                catch (Exception exception)
                {
                    // After other errors the command goes on, so any rooms gathered before the
                    // failure are still classified.
                    ExceptionBox.ShowInExceptionBox(exception);
                    ModPlus.ShowModeless(Command.Win);
                }

                if (selectedRooms.Any())
                {
                    // Switches the scope to View before classifying, and the setting stays on View
                    // for later runs.
                    CollectFlatsIn = ViewOrModel.View;
                    Classify(selectedRooms, dg);
                }
            }), _ => MainContext.Configuration.ConditionTables.Any(t => t.IsChecked));

        public ICommand ShowLogCommand => new RelayCommand(() => SafeExecute.Execute(() =>
            _resultService.Show(MainContext.MainWindow, null, "; ")));
        #endregion

        public void SubscribeSelectionMonitor()
        {
            ModPlus.SelectionMonitor.OnSelectionChanged += SelectionMonitorOnOnSelectionChanged;
        }

        public void UnsubscribeSelectionMonitor()
        {
            ModPlus.SelectionMonitor.OnSelectionChanged -= SelectionMonitorOnOnSelectionChanged;
        }

        private void SelectionMonitorOnOnSelectionChanged(object sender, ElementSelectionChangedEventArgs e)
        {
            // Gathers the FlatId values of the selected rooms. A value of zero or less, after
            // truncation to int, is ignored. Then every flat's IsSelected is set from that set.
            // For example, if the selected rooms have FlatId 5, 5 and 0, the set is {5}, so only
            // flat 5 is marked and all other flats are cleared.
            var roomFlatIds = new HashSet<int>();
            foreach (var room in e.SelectedElementIds.Select(e.Document.GetElement).OfType<Room>())
            {
                var flatId = (int)room.GetParameterDoubleValue(ParameterKeyName.FlatId);
                if (flatId > 0)
                    roomFlatIds.Add(flatId);
            }

            foreach (var flat in Flats)
            {
                flat.IsSelected = roomFlatIds.Contains(flat.Id);
            }
        }

        private void Classify(IReadOnlyCollection<RoomWrapper> preSelectedRooms, DataGrid dataGrid)
        {
            // The work runs inside the RevitEvent callback rather than directly in the command
            // handler. MarkActual and RegisterFlatsChange run only after the transaction group has
            // closed, and SafeExecute catches any exception.
            RevitInterop.RevitEvent.Run(() =>
            {
                SafeExecute.Execute(() =>
                {
                    InvokeInTransactionGroup(() => ClassifyInternal(preSelectedRooms, dataGrid));
                    MarkActual();
                    MainContext.RegisterFlatsChange(false, this);
                });
            });
        }

        private void ClassifyInternal(IReadOnlyCollection<RoomWrapper> preSelectedRooms, DataGrid dataGrid)
        {
            // Resets the log, error flag, end message and flat list, so nothing from a previous
            // run survives.
            _resultService = new ResultService();
            IsVisibleFlatsEndMessage = false;
            HasErrors = false;
            Flats.Clear();

            var roomsToClassificate = CollectFlats(preSelectedRooms, CollectFlatsIn, true, null, 
                MainContext.Configuration.Settings.ClassificateAllFunctionalPurpose,
                MainContext.Configuration.Settings.ClassificateLockedFlats).ToList();

            // When nothing was collected, the end message is shown and the grid columns are left
            // as they were.
            if (!roomsToClassificate.Any())
            {
                IsVisibleFlatsEndMessage = true;
                return;
            }

            // Flats are sorted by level name with OrdinalStringComparer and then by Id. Flats
            // keeps that order, and so does the grid.
            foreach (var flat in roomsToClassificate.OrderBy(f => f.Level.Name, new OrdinalStringComparer()).ThenBy(f => f.Id))
            {
                flat.ClassificationResults.Clear();
                Classify(flat);
                Flats.Add(flat);
            }

            // Result columns come from the first flat's result keys only. If a table was skipped
            // for that flat because its first room lacks the parameter, the table gets no column.
            if (Flats.Any())
                AddColumnsToDataGrid(Flats.First(), dataGrid);
        }

        private void Classify(Flat flat)
        {
            // Every checked table is evaluated on its own. Each table writes its own target
            // parameter and records the outcome under that parameter's name.
            foreach (var table in MainContext.Configuration.ConditionTables.Where(t => t.IsChecked))
            {
                var targetP = table.TargetParameter;
                // Only the flat's first room is checked for the target parameter. When it is
                // missing, an error is logged and this table is skipped for the flat.
                if (!flat.Rooms.First().HasParameter(targetP))
                {
                    AddError($"{Language.GetCommonItem("table")}: {table.Name}: " +
                             string.Format(Language.GetItem("msg59"), targetP));

                    continue;
                }

                // If no row matches, the empty string is written, which replaces any earlier value
                // of the parameter.
                var resultOfClassification = string.Empty;

                var tableWithError = false;
                try
                {
                    // Every row is scanned, and a later match overwrites an earlier one, so the
                    // last matching row wins. For example, if rows 1 and 3 match, row 3's
                    // TargetCCol value is used.
                    foreach (DataRow dataRow in table.DataTable.Rows)
                    {
                        var isMatch = true;
                        foreach (DataColumn dataColumn in table.DataTable.Columns)
                        {
                            // The target and error columns are not conditions. A row whose other
                            // cells are all skipped this way keeps isMatch true and matches every
                            // flat.
                            switch (dataColumn.ColumnName)
                            {
                                case nameof(TargetCCol):
                                case "ErrorDataColumn":
                                    continue;
                            }

                            var value = dataRow[dataColumn];
                            if (!IsMatch(dataColumn, flat, value))
                            {
                                isMatch = false;
                                break;
                            }
                        }

                        if (isMatch)
                        {
                            resultOfClassification = dataRow[nameof(TargetCCol)].ToString();
                        }
                    }
                }
                catch (Exception exception)
                {
                    AddError($"{Language.GetCommonItem("table")} {table.Name}. {Language.GetItem("msg60")}: " +
                             $"{exception.Message}");
                    tableWithError = true;
                }

                if (!tableWithError)
                {
                    foreach (var room in flat.Rooms)
                    {
                        try
                        {
                            // Each room is written in its own transaction inside the surrounding
                            // group, so one room's failure does not undo the rooms already
                            // written.
                            using (var t = new Transaction(RevitInterop.Document, "Set parameter"))
                            {
                                t.Start();
                                room.SetParameterValue(targetP, resultOfClassification);
                                t.Commit();
                            }
                        }
                        catch (Exception exception)
                        {
                            // The error is logged with the flat's id. Rooms already updated keep
                            // the new value, but the recorded result becomes empty.
                            AddError(exception.Message, flat.Id.ToString());
                            tableWithError = true;
                        }
                    }
                }

                // Results are keyed by target parameter. Two checked tables with the same target
                // leave only the later table's result.
                flat.ClassificationResults[targetP] = tableWithError ? string.Empty : resultOfClassification;
            }
        }

        private bool IsMatch(DataColumn dataColumn, Flat flat, object value)
        {
            // The condition kind is resolved from the column name. A cell that fails to parse for
            // its kind falls through to the final false.
            var column = ConditionTableColumnsFactory.Get(dataColumn.ColumnName, null);
            if (column is LivingRoomsCountCCol && int.TryParse(value.ToString(), out var i))
            {
                // The living-room count is read from the flat's first room and truncated to int
                // before the exact comparison.
                var fi = (int)flat.Rooms.First().GetParameterDoubleValue(ParameterKeyName.LivingRoomsCount);
                return fi == i;
            }

            if (column is ContainsRoomsCCol)
            {
                var c = value.ToString();
                return ContainRoomCondition.MatchContainRoomConditions(flat, c);
            }

            if (column is NotContainsRoomsCCol)
            {
                var c = value.ToString();
                return ContainRoomCondition.MatchNotContainRoomConditions(flat, c);
            }

            if (column is AreaMinCCol && ModPlusAPI.IO.String.TryToDouble(value.ToString(), out var minValue))
            {
                // The area is read from the first room's parameter named by the column Caption and
                // converted with ToM2. For example, a minimum of 50 with an area of 52.3 passes. A
                // NaN reading falls through and ends as false.
                var fm = flat.Rooms.First().GetParameterDoubleValue(dataColumn.Caption);
                if (!double.IsNaN(fm))
                {
                    fm = fm.ToM2();
                    return fm >= minValue;
                }
            }

            if (column is AreaMaxCCol && ModPlusAPI.IO.String.TryToDouble(value.ToString(), out var maxValue))
            {
                var fx = flat.Rooms.First().GetParameterDoubleValue(dataColumn.Caption);
                if (!double.IsNaN(fx))
                {
                    fx = fx.ToM2();
                    return fx <= maxValue;
                }
            }

            if (column is ParameterEqualCCol)
            {
                // Every room of the flat must match. An empty room collection would make All
                // return true.
                return flat.Rooms.All(r => MatchParameter(r, dataColumn.Caption, value));
            }

            return false;
        }

        private bool MatchParameter(RoomWrapper room, string parameterName, object value)
        {
            var rp = room.GetParameter(parameterName);
            if (rp == null)
                return false;

            // String values are compared case-insensitively. A null string falls past the other
            // storage-type checks and yields false.
            if (rp.StorageType == StorageType.String && rp.AsString() is var s && s != null)
            {
                return s.Equals(value.ToString(), StringComparison.OrdinalIgnoreCase);
            }

            if (rp.StorageType == StorageType.ElementId)
            {
                // Element ids are compared by their display text from AsValueString, not by the
                // numeric id.
                return rp.AsValueString().Equals(value.ToString(), StringComparison.OrdinalIgnoreCase);
            }

            if (rp.StorageType == StorageType.Integer)
            {
                // The workset parameter stores a workset id, so the workset's name is looked up in
                // the document and compared instead.
                if (rp.Definition is InternalDefinition id && id.BuiltInParameter == BuiltInParameter.ELEM_PARTITION_PARAM)
                {
                    var worksetId = new WorksetId(rp.AsInteger());
                    var worksetName = rp.Element.Document.GetWorksetTable().GetWorkset(worksetId).Name;
                    return worksetName.Equals(value.ToString(), StringComparison.OrdinalIgnoreCase);
                }

                // A numeric cell compares the raw integer. Any other text is compared with the
                // parameter's display text.
                if (int.TryParse(value.ToString(), out var i))
                    return rp.AsInteger() == i;

                return rp.AsValueString().Equals(value.ToString(), StringComparison.OrdinalIgnoreCase);
            }

            if (rp.StorageType == StorageType.Double && double.TryParse(value.ToString(), out var d))
            {
                // The value is converted from internal units to the parameter's own unit, rounded
                // to 6 places, and compared within 0.001. For example, a length shown as 2.5 m
                // matches a cell of 2.5005 because the difference is 0.0005. The cell is parsed
                // with double.TryParse, which uses the current culture.
                var rpDouble = Math.Round(Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(rp.AsDouble(), rp.GetUnitTypeId()), 6);
                return Math.Abs(rpDouble - d) < 0.001;
            }

            return false;
        }

        private void AddColumnsToDataGrid(Flat flat, DataGrid dataGrid)
        {
            // The first four grid columns are fixed and kept. Removing from the end means removals
            // do not shift the indexes still to be visited.
            for (var i = dataGrid.Columns.Count - 1; i >= 4; i--)
            {
                dataGrid.Columns.RemoveAt(i);
            }

            foreach (var item in flat.ClassificationResults)
            {
                dataGrid.Columns.Add(UiBuildHelper.GetClassificationResultColumn(item.Key));
            }
        }

        private void AddError(string message, string id = null)
        {
            // Any logged error also raises HasErrors, so the UI can show the error state.
            _resultService.Add(message, id, ResultItemType.Error);
            HasErrors = true;
        }

        private void InvokeInTransactionGroup(Action action)
        {
            // The group is named after the plugin and a localized tab caption. Assimilate merges
            // all inner per-room transactions into one undo entry under that name.
            using (var transactionGroup = new TransactionGroup(RevitInterop.Document, $"{Language.GetPluginLocalName((IModPlusPluginGeneral)ModPlusConnector.Instance)}: {Language.GetItem("tab11")}"))
            {
                transactionGroup.Start();
                action.Invoke();
                transactionGroup.Assimilate();
            }
        }
    }
}
