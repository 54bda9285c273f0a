/*
 * Manages three kinds of source tables kept in MainContext.Configuration: room matrices, flat type
 * tables and typical floor tables. Each kind has a current table, and the commands here add,
 * rename, remove, fill, export and import tables and their entries. Table-level commands change
 * Configuration's lists and its Current* pointers, while entry commands change only the current
 * table's Entries. Exports build ExcelSheetData through the Get*ForExcel helpers and hand it to
 * ExcelService.SaveData. Imports read a sheet with ExcelService.GetData, show a cell-address
 * dialog, then parse rows with the matching Import* method, using column numbers from
 * Configuration.Settings. The class also lists the model's room and level names, and can write a
 * functional-purpose value into rooms whose names suit the current room matrix, inside one Revit
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Microsoft.Win32;
using RenbeRia.Utils;
using dorsaNix.Enums;
using dorsaNix.Models;
using dorsaNix.Services;
using dorsaNix.Utils;
using dorsaNix.View;
using dorsaNix.View.Controls;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Models.Excel;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using ModPlusAPI.Windows.Controls;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;

namespace dorsaNix.Contexts.Parts
{
    /// <summary>
    /// All table state lives in MainContext.Configuration, which is reached through the base class.
    /// This class keeps only the two name lists built from the current model.
    /// </summary>
    internal class SourcesContext : BasePartContext
    {
        /// <summary>
        /// The constructor subscribes to both collections before filling them, so the first
        /// FillCurrentModelElementNames call already raises the HasRoomNames and HasLevelNames
        /// notifications. Filling first would leave bindings on those flags unaware of the initial
        /// items.
        /// </summary>
        public SourcesContext(MainContext mainContext)
            : base(mainContext)
        {
            CurrentModelRoomNames = new ObservableCollection<ListItem>();
            // The count-based flags have no setter, so each change to the collection must raise
            // the notification by hand. This covers the Clear call and every Add made by
            // FillCurrentModelElementNames.
            CurrentModelRoomNames.CollectionChanged += (_, _) =>
                OnPropertyChanged(nameof(HasRoomNames));
            CurrentModelLevelNames = new ObservableCollection<ListItem>();
            CurrentModelLevelNames.CollectionChanged += (_, _) =>
                OnPropertyChanged(nameof(HasLevelNames));
            FillCurrentModelElementNames();
        }

        /// <summary>
        /// Holds the distinct room names of the model, sorted ordinally and rebuilt by
        /// FillCurrentModelElementNames.
        /// </summary>
        public ObservableCollection<ListItem> CurrentModelRoomNames { get; }

        public bool HasRoomNames => CurrentModelRoomNames.Count > 0;

        /// <summary>
        /// Holds the model's levels ordered by elevation. Each item carries the level name and its
        /// rounded elevation as text.
        /// </summary>
        public ObservableCollection<ListItem> CurrentModelLevelNames { get; }

        public bool HasLevelNames => CurrentModelLevelNames.Count > 0;

        /// <summary>
        /// Every read of a command property builds a new RelayCommand, so a binding gets a fresh
        /// instance each time it reads one. The new matrix is named from the localized h14 item
        /// plus the list count + 1: with two matrices present, it gets the number 3.
        /// </summary>
        public ICommand AddNewRoomMatrixCommand =>
            new RelayCommand(() => SafeExecute.Execute(() =>
            {
                var item = new RoomMatrix
                {
                    Name = $"{Language.GetItem("h14")} {MainContext.Configuration.RoomMatrices.Count + 1}"
                };
                // The matrix is added to the list before it is made current. This keeps
                // CurrentRoomMatrix a member of RoomMatrices, which the remove command relies on
                // when it looks up the current index.
                MainContext.Configuration.RoomMatrices.Add(item);
                MainContext.Configuration.CurrentRoomMatrix = item;
            }));

        /// <summary>
        /// The command is enabled only while more than one matrix exists, so it never removes the
        /// last one. A non-empty list therefore remains for the index lookup after removal.
        /// </summary>
        public ICommand RemoveCurrentRoomMatrixCommand =>
            new RelayCommand<ModPlusWindow>(
                win => SafeExecute.ExecuteAsync(async () =>
                    {
                        var result = await DialogManager.ShowMessageAsync(
                            win,
                            Language.GetItem("msg33"),
                            string.Empty,
                            MessageDialogStyle.AffirmativeAndNegative,
                            new MetroDialogSettings
                            {
                                AffirmativeButtonText = Language.GetCommonItem("yes"),
                                NegativeButtonText = Language.GetCommonItem("no")
                            });
                        // Any answer other than the affirmative button leaves the list untouched.
                        if (result != MessageDialogResult.Affirmative)
                            return;

                        // The index is taken before removal so that a neighbour can be chosen
                        // afterwards. Removing index 2 of [A, B, C] selects B at index 1. Removing
                        // index 0 selects whatever moved into index 0, which exists because Count
                        // was above 1.
                        var current = MainContext.Configuration.RoomMatrices.IndexOf(MainContext.Configuration.CurrentRoomMatrix);
                        MainContext.Configuration.RoomMatrices.Remove(MainContext.Configuration.CurrentRoomMatrix);

                        MainContext.Configuration.CurrentRoomMatrix =
                            current > 0
                                ? MainContext.Configuration.RoomMatrices[current - 1]
                                : MainContext.Configuration.RoomMatrices[current];
                    }),
                _ => MainContext.Configuration.RoomMatrices.Count > 1);

        /// <summary>
        /// Shows an input dialog prefilled with the current name and checked by
        /// SourceTableNameValidationRule. A null or empty result keeps the old name, and the
        /// command is disabled while no matrix is current.
        /// </summary>
        public ICommand RenameCurrentRoomMatrixCommand =>
            new RelayCommand<ModPlusWindow>(
                win => SafeExecute.ExecuteAsync(
                    async () =>
                    {
                        var validationRule = new SourceTableNameValidationRule();
                        var result = await DialogManager.ShowInputAsync(
                            win,
                            Language.GetItem("h14"),
                            string.Empty,
                            new MetroDialogSettings
                            {
                                DefaultText = MainContext.Configuration.CurrentRoomMatrix.Name,
                                AffirmativeButtonText = Language.GetCommonItem("accept"),
                                NegativeButtonText = Language.GetCommonItem("cancel")
                            },
                            validationRule);

                        if (string.IsNullOrEmpty(result))
                            return;

                        MainContext.Configuration.CurrentRoomMatrix.Name = result;
                    }),
                _ => MainContext.Configuration.CurrentRoomMatrix != null);

        /// <summary>
        /// Follows the same scheme as adding a room matrix, applied to FlatTypeTables and
        /// CurrentFlatTypeTable, with the new name built from the h15 item and count + 1.
        /// </summary>
        public ICommand AddNewFlatTypeTableCommand =>
            new RelayCommand(() => SafeExecute.Execute(() =>
            {
                var item = new FlatTypeTable
                {
                    Name = $"{Language.GetItem("h15")} {MainContext.Configuration.FlatTypeTables.Count + 1}"
                };
                MainContext.Configuration.FlatTypeTables.Add(item);
                MainContext.Configuration.CurrentFlatTypeTable = item;
            }));

        /// <summary>
        /// Uses the same confirmation, the same Count &gt; 1 guard and the same neighbour selection
        /// as removing a room matrix, with msg34 as the question.
        /// </summary>
        public ICommand RemoveCurrentFlatTypeTableCommand =>
            new RelayCommand<ModPlusWindow>(
                win => SafeExecute.ExecuteAsync(async () =>
                    {
                        var result = await DialogManager.ShowMessageAsync(
                            win,
                            Language.GetItem("msg34"),
                            string.Empty,
                            MessageDialogStyle.AffirmativeAndNegative,
                            new MetroDialogSettings
                            {
                                AffirmativeButtonText = Language.GetCommonItem("yes"),
                                NegativeButtonText = Language.GetCommonItem("no")
                            });
                        if (result != MessageDialogResult.Affirmative)
                            return;

                        // With [T1, T2] and T1 current, current is 0: T1 is removed, and T2, now
                        // at index 0, becomes current.
                        var current = MainContext.Configuration.FlatTypeTables.IndexOf(MainContext.Configuration.CurrentFlatTypeTable);
                        MainContext.Configuration.FlatTypeTables.Remove(MainContext.Configuration.CurrentFlatTypeTable);

                        MainContext.Configuration.CurrentFlatTypeTable =
                            current > 0
                                ? MainContext.Configuration.FlatTypeTables[current - 1]
                                : MainContext.Configuration.FlatTypeTables[current];
                    }),
                _ => MainContext.Configuration.FlatTypeTables.Count > 1);

        /// <summary>
        /// Renames the current flat type table, with h15 as the dialog title and the same
        /// validation rule as for room matrices.
        /// </summary>
        public ICommand RenameCurrentFlatTypeTableCommand =>
            new RelayCommand<ModPlusWindow>(
                win => SafeExecute.ExecuteAsync(
                    async () =>
                    {
                        var validationRule = new SourceTableNameValidationRule();
                        var result = await DialogManager.ShowInputAsync(
                            win,
                            Language.GetItem("h15"),
                            string.Empty,
                            new MetroDialogSettings
                            {
                                DefaultText = MainContext.Configuration.CurrentFlatTypeTable.Name,
                                AffirmativeButtonText = Language.GetCommonItem("accept"),
                                NegativeButtonText = Language.GetCommonItem("cancel")
                            },
                            validationRule);

                        if (string.IsNullOrEmpty(result))
                            return;

                        MainContext.Configuration.CurrentFlatTypeTable.Name = result;
                    }),
                _ => MainContext.Configuration.CurrentFlatTypeTable != null);

        /// <summary>
        /// Adds a typical floor table named from the h175 item plus count + 1 and makes it current.
        /// </summary>
        public ICommand AddNewTypicalFloorTableCommand =>
            new RelayCommand(() => SafeExecute.Execute(() =>
            {
                var item = new TypicalFloorTable
                {
                    Name = $"{Language.GetItem("h175")} {MainContext.Configuration.TypicalFloorTables.Count + 1}"
                };
                MainContext.Configuration.TypicalFloorTables.Add(item);
                MainContext.Configuration.CurrentTypicalFloorTable = item;
            }));

        /// <summary>
        /// Uses the same confirmation and Count &gt; 1 guard for typical floor tables, with msg42
        /// as the question.
        /// </summary>
        public ICommand RemoveCurrentTypicalFloorTableCommand =>
            new RelayCommand<ModPlusWindow>(
                win => SafeExecute.ExecuteAsync(async () =>
                    {
                        var result = await DialogManager.ShowMessageAsync(
                            win,
                            Language.GetItem("msg42"),
                            string.Empty,
                            MessageDialogStyle.AffirmativeAndNegative,
                            new MetroDialogSettings
                            {
                                AffirmativeButtonText = Language.GetCommonItem("yes"),
                                NegativeButtonText = Language.GetCommonItem("no")
                            });
                        if (result != MessageDialogResult.Affirmative)
                            return;

                        // If the last of four tables (index 3) is removed, the table at index 2
                        // becomes current.
                        var current = MainContext.Configuration.TypicalFloorTables.IndexOf(MainContext.Configuration.CurrentTypicalFloorTable);
                        MainContext.Configuration.TypicalFloorTables.Remove(MainContext.Configuration.CurrentTypicalFloorTable);

                        MainContext.Configuration.CurrentTypicalFloorTable =
                            current > 0
                                ? MainContext.Configuration.TypicalFloorTables[current - 1]
                                : MainContext.Configuration.TypicalFloorTables[current];
                    }),
                _ => MainContext.Configuration.TypicalFloorTables.Count > 1);

        /// <summary>
        /// Unlike the two other rename commands, this one takes a MainWindow as its parameter
        /// rather than a ModPlusWindow. Its dialog uses h175 as the title and the same validation
        /// rule.
        /// </summary>
        public ICommand RenameCurrentTypicalFloorTableCommand =>
            new RelayCommand<MainWindow>(win => SafeExecute.ExecuteAsync(
                async () =>
                {
                    var validationRule = new SourceTableNameValidationRule();
                    var result = await DialogManager.ShowInputAsync(
                        win,
                        Language.GetItem("h175"),
                        string.Empty,
                        new MetroDialogSettings
                        {
                            DefaultText = MainContext.Configuration.CurrentTypicalFloorTable.Name,
                            AffirmativeButtonText = Language.GetCommonItem("accept"),
                            NegativeButtonText = Language.GetCommonItem("cancel")
                        },
                        validationRule);

                    if (string.IsNullOrEmpty(result))
                        return;

                    MainContext.Configuration.CurrentTypicalFloorTable.Name = result;
                }),
            _ => MainContext.Configuration.CurrentTypicalFloorTable != null);

        /// <summary>
        /// Appends a blank entry to the current room matrix. The command is disabled while no
        /// matrix is current, which keeps the Entries access away from a null table.
        /// </summary>
        public ICommand AddRoomMatrixEntryCommand =>
            new RelayCommand(
                () => SafeExecute.Execute(() => MainContext.Configuration.CurrentRoomMatrix.Entries.Add(
                    new RoomMatrixEntry())),
                _ => MainContext.Configuration.CurrentRoomMatrix != null);

        public ICommand AddFlatTypeEntryCommand =>
            new RelayCommand(
                () => SafeExecute.Execute(() => MainContext.Configuration.CurrentFlatTypeTable.Entries.Add(
                    new FlatTypeEntry())),
                _ => MainContext.Configuration.CurrentFlatTypeTable != null);

        /// <summary>
        /// Appends a blank row and then calls the table's Validate, so whatever Validate computes
        /// reflects the new row. The room matrix and flat type add commands have no such step.
        /// </summary>
        public ICommand AddTypicalFloorEntryCommand =>
            new RelayCommand(
                () => SafeExecute.Execute(() =>
                {
                    MainContext.Configuration.CurrentTypicalFloorTable.Entries.Add(
                        new TypicalFloorEntry());
                    MainContext.Configuration.CurrentTypicalFloorTable.Validate();
                }),
                _ => MainContext.Configuration.CurrentTypicalFloorTable != null);

        /// <summary>
        /// Walks Entries from the last index down to 0 so that RemoveAt never shifts an item that
        /// has not been visited yet. Example: with rows 0 to 3 and rows 1 and 2 checked, the loop
        /// visits 3, removes 2, removes 1 and keeps 0. A forward loop with the same step would skip
        /// the item after each removed one.
        /// </summary>
        public ICommand RemoveSelectedRoomMatrixEntries =>
            new RelayCommand(
                () => SafeExecute.Execute(() =>
                {
                    var ind = MainContext.Configuration.CurrentRoomMatrix.Entries.Count - 1;
                    while (ind >= 0)
                    {
                        if (MainContext.Configuration.CurrentRoomMatrix.Entries[ind].IsChecked)
                            MainContext.Configuration.CurrentRoomMatrix.Entries.RemoveAt(ind);

                        ind--;
                    }
                }),
                _ => MainContext.Configuration.CurrentRoomMatrix != null);

        /// <summary>
        /// Uses the same backward removal of checked rows as for room matrix entries, here on the
        /// current flat type table.
        /// </summary>
        public ICommand RemoveSelectedFlatTypeEntries =>
            new RelayCommand(
                () => SafeExecute.Execute(() =>
                {
                    var ind = MainContext.Configuration.CurrentFlatTypeTable.Entries.Count - 1;
                    while (ind >= 0)
                    {
                        if (MainContext.Configuration.CurrentFlatTypeTable.Entries[ind].IsChecked)
                            MainContext.Configuration.CurrentFlatTypeTable.Entries.RemoveAt(ind);

                        ind--;
                    }
                }),
                _ => MainContext.Configuration.CurrentFlatTypeTable != null);

        /// <summary>
        /// Uses the same backward removal of checked rows, followed by a single Validate call on
        /// the table.
        /// </summary>
        public ICommand RemoveSelectedTypicalFloorEntries =>
            new RelayCommand(
                () => SafeExecute.Execute(() =>
                {
                    var ind = MainContext.Configuration.CurrentTypicalFloorTable.Entries.Count - 1;
                    while (ind >= 0)
                    {
                        if (MainContext.Configuration.CurrentTypicalFloorTable.Entries[ind].IsChecked)
                            MainContext.Configuration.CurrentTypicalFloorTable.Entries.RemoveAt(ind);

                        ind--;
                    }

                    // Validate is called once after all removals, not once per removed row.
                    MainContext.Configuration.CurrentTypicalFloorTable.Validate();
                }),
                _ => MainContext.Configuration.CurrentTypicalFloorTable != null);

        /// <summary>
        /// Asks for a target path first, and cancelling ends the command before any data is built.
        /// The command is enabled only when a current matrix exists and has at least one entry, so
        /// the file always gets data rows beneath the two header rows.
        /// </summary>
        public ICommand ExportCurrentRoomMatrixCommand =>
            new RelayCommand(
                () => SafeExecute.Execute(() =>
                {
                    var saveFileDialog = new SaveFileDialog
                    {
                        AddExtension = true,
                        DefaultExt = ".xlsx",
                        FileName = Language.GetItem("h14") + ".xlsx",
                        Filter = Language.GetItem("h19")
                    };
                    // ShowDialog returns a nullable bool, so comparing it with true treats both
                    // false and null as a cancel.
                    if (saveFileDialog.ShowDialog() != true)
                        return;

                    // An empty matrix name is replaced by the localized h14 item as the sheet
                    // name, so the sheet is never nameless.
                    var name = MainContext.Configuration.CurrentRoomMatrix.Name;
                    if (string.IsNullOrEmpty(name))
                        name = Language.GetItem("h14");

                    var data = GetRoomMatrixForExcel(MainContext.Configuration.CurrentRoomMatrix, name);
                    ExcelService.SaveData(saveFileDialog.FileName, data, true);
                }),
                _ => MainContext.Configuration.CurrentRoomMatrix != null &&
                     MainContext.Configuration.CurrentRoomMatrix.Entries.Any());

        /// <summary>
        /// Exports the current flat type table the same way, falling back to the h15 item when the
        /// table has no name. The command is enabled only for a non-empty current table.
        /// </summary>
        public ICommand ExportCurrentFlatTypeTableCommand =>
            new RelayCommand(
                () => SafeExecute.Execute(() =>
                {
                    var saveFileDialog = new SaveFileDialog
                    {
                        AddExtension = true,
                        DefaultExt = ".xlsx",
                        FileName = Language.GetItem("h15") + ".xlsx",
                        Filter = Language.GetItem("h19")
                    };
                    if (saveFileDialog.ShowDialog() != true)
                        return;

                    var name = MainContext.Configuration.CurrentFlatTypeTable.Name;
                    if (string.IsNullOrEmpty(name))
                        name = Language.GetItem("h15");

                    var data = GetFlatTypeTableForExcel(MainContext.Configuration.CurrentFlatTypeTable, name);
                    ExcelService.SaveData(saveFileDialog.FileName, data, true);
                }),
                _ => MainContext.Configuration.CurrentFlatTypeTable != null &&
                     MainContext.Configuration.CurrentFlatTypeTable.Entries.Any());

        /// <summary>
        /// Exports the current typical floor table the same way, falling back to the h175 item when
        /// the table has no name.
        /// </summary>
        public ICommand ExportCurrentTypicalFloorTableCommand =>
            new RelayCommand(
                () => SafeExecute.Execute(() =>
                {
                    var saveFileDialog = new SaveFileDialog
                    {
                        AddExtension = true,
                        DefaultExt = ".xlsx",
                        FileName = Language.GetItem("h175") + ".xlsx",
                        Filter = Language.GetItem("h19")
                    };
                    if (saveFileDialog.ShowDialog() != true)
                        return;

                    var name = MainContext.Configuration.CurrentTypicalFloorTable.Name;
                    if (string.IsNullOrEmpty(name))
                        name = Language.GetItem("h175");

                    var data = GetTypicalFloorTableForExcel(
                        MainContext.Configuration.CurrentTypicalFloorTable,
                        name);
                    ExcelService.SaveData(saveFileDialog.FileName, data, true);
                }),
                _ => MainContext.Configuration.CurrentTypicalFloorTable != null &&
                     MainContext.Configuration.CurrentTypicalFloorTable.Entries.Any());

        /// <summary>
        /// The command is a chain of steps: read the sheet, open a cell-address dialog, and import
        /// only from the dialog's accept callback. CellAddressContext receives the accept callback,
        /// a cancel callback that just hides the dialog, and MainContext.
        /// </summary>
        public ICommand ImportCurrentRoomMatrixCommand =>
            new RelayCommand<ModPlusWindow>(
                win => SafeExecute.ExecuteAsync(async () =>
                {
                    // A null result ends the command with no message. Only a non-null sheet with
                    // no rows leads to the msg12 message.
                    var excelData = ExcelService.GetData();
                    if (excelData == null)
                        return;

                    if (!excelData.Any())
                    {
                        await DialogManager.ShowMessageAsync(
                            win,
                            Language.GetItem("msg12"),
                            null,
                            MessageDialogStyle.Affirmative);
                        return;
                    }

                    // The dialog object is created before the context so that both callbacks can
                    // capture it and hide it.
                    var dialog = new CustomDialog
                    {
                        Title = Language.GetItem("h37")
                    };
                    // The accept callback hides the dialog, then compares the sheet's row count
                    // with StartRow as read at that moment. Example: a sheet of 2 rows with
                    // StartRow 3 shows msg13 and imports nothing.
                    var contex = new CellAddressContext(
                        () =>
                        {
                            DialogManager.HideMetroDialogAsync(win, dialog);

                            // For room matrices, no row-count check runs before the dialog opens,
                            // so this is the only such check on this path.
                            if (excelData.RowCount < MainContext.Configuration.Settings.RoomMatrixImportSettings.StartRow)
                            {
                                DialogManager.ShowMessageAsync(
                                    win,
                                    Language.GetItem("msg13"),
                                    null,
                                    MessageDialogStyle.Affirmative);
                                return;
                            }

                            // SetTableNameBySheetName is also read inside the callback, so the
                            // import uses the setting as it stands when the dialog is accepted.
                            ImportCurrentRoomMatrix(
                                excelData,
                                MainContext.Configuration.Settings.RoomMatrixImportSettings.SetTableNameBySheetName);
                        },
                        () => DialogManager.HideMetroDialogAsync(win, dialog),
                        MainContext);

                    dialog.Content = new RoomMatrixCellAddressControl
                    {
                        DataContext = contex
                    };
                    // The import is started by the accept callback, not by code that follows this
                    // call.
                    await DialogManager.ShowMetroDialogAsync(win, dialog);
                }),
                _ => MainContext.Configuration.CurrentRoomMatrix != null);

        /// <summary>
        /// Follows the same flow as the room matrix import, with an extra row-count check against
        /// FlatTypesImportSettings.StartRow before the dialog opens.
        /// </summary>
        public ICommand ImportCurrentFlatTypeTableCommand =>
            new RelayCommand<ModPlusWindow>(
                win => SafeExecute.ExecuteAsync(async () =>
                {
                    var excelData = ExcelService.GetData();
                    if (excelData == null)
                        return;

                    if (!excelData.Any())
                    {
                        await DialogManager.ShowMessageAsync(
                            win,
                            Language.GetItem("msg12"),
                            null,
                            MessageDialogStyle.Affirmative);
                        return;
                    }

                    // A sheet that is too short is reported through a message box before any
                    // dialog is shown. The accept callback checks again, using the StartRow value
                    // current at that time.
                    if (excelData.RowCount < MainContext.Configuration.Settings.FlatTypesImportSettings.StartRow)
                    {
                        MessageBox.Show(
                            Language.GetItem("msg13"),
                            MessageBoxIcon.Alert);
                        return;
                    }

                    var dialog = new CustomDialog
                    {
                        Title = Language.GetItem("h37")
                    };
                    var contex = new CellAddressContext(
                        () =>
                        {
                            DialogManager.HideMetroDialogAsync(win, dialog);

                            if (excelData.RowCount < MainContext.Configuration.Settings.FlatTypesImportSettings.StartRow)
                            {
                                DialogManager.ShowMessageAsync(
                                    win,
                                    Language.GetItem("msg13"),
                                    null,
                                    MessageDialogStyle.Affirmative);
                                return;
                            }

                            ImportCurrentFlatTypeTable(
                                excelData,
                                MainContext.Configuration.Settings.FlatTypesImportSettings
                                    .SetTableNameBySheetName);
                        },
                        () => DialogManager.HideMetroDialogAsync(win, dialog),
                        MainContext);

                    dialog.Content = new FlatTypesCellAddressControl
                    {
                        DataContext = contex
                    };
                    await DialogManager.ShowMetroDialogAsync(win, dialog);
                }),
                _ => MainContext.Configuration.CurrentFlatTypeTable != null);

        /// <summary>
        /// Follows the same flow as the flat type import, using TypicalFloorImportSettings and the
        /// TypicalFloorCellAddressControl.
        /// </summary>
        public ICommand ImportCurrentTypicalFloorTableCommand =>
            new RelayCommand<ModPlusWindow>(
                win => SafeExecute.ExecuteAsync(async () =>
                {
                    var excelData = ExcelService.GetData();
                    if (excelData == null)
                        return;

                    if (!excelData.Any())
                    {
                        await DialogManager.ShowMessageAsync(
                            win,
                            Language.GetItem("msg12"),
                            null,
                            MessageDialogStyle.Affirmative);
                        return;
                    }

                    // This is the early row-count check against StartRow, reported through a
                    // message box. The accept callback repeats the check after the dialog closes.
                    if (excelData.RowCount < MainContext.Configuration.Settings.TypicalFloorImportSettings.StartRow)
                    {
                        MessageBox.Show(
                            Language.GetItem("msg13"),
                            MessageBoxIcon.Alert);
                        return;
                    }

                    var dialog = new CustomDialog
                    {
                        Title = Language.GetItem("h37")
                    };
                    var contex = new CellAddressContext(
                        () =>
                        {
                            DialogManager.HideMetroDialogAsync(win, dialog);

                            if (excelData.RowCount < MainContext.Configuration.Settings.TypicalFloorImportSettings.StartRow)
                            {
                                DialogManager.ShowMessageAsync(
                                    win,
                                    Language.GetItem("msg13"),
                                    null,
                                    MessageDialogStyle.Affirmative);
                                return;
                            }

                            ImportCurrentTypicalFloorTable(
                                excelData,
                                MainContext.Configuration.Settings.TypicalFloorImportSettings
                                    .SetTableNameBySheetName);
                        },
                        () => DialogManager.HideMetroDialogAsync(win, dialog),
                        MainContext);

                    dialog.Content = new TypicalFloorCellAddressControl
                    {
                        DataContext = contex
                    };
                    await DialogManager.ShowMetroDialogAsync(win, dialog);
                }),
                _ => MainContext.Configuration.CurrentTypicalFloorTable != null);

        /// <summary>
        /// Collects room names from the model, drops rooms whose ROOM_NAME parameter is missing or
        /// empty, and removes duplicates. A new entry is appended only for names the current matrix
        /// does not hold yet. Example: rooms named Kitchen, Kitchen and Hall, with Hall already
        /// present, add a single Kitchen entry.
        /// </summary>
        public ICommand AddToCurrentMatrixFromRoomsCommand =>
            new RelayCommand(() => SafeExecute.Execute(() =>
                {
                    foreach (var name in ElementSelectorService.GetRooms(ViewOrModel.Model, true)
                                 .Select(r => r.get_Parameter(BuiltInParameter.ROOM_NAME)?.AsString())
                                 .Where(s => !string.IsNullOrEmpty(s)).Distinct())
                    {
                        // Names are compared with ==, which is ordinal and case-sensitive, so two
                        // names that differ only in letter case produce two entries.
                        if (MainContext.Configuration.CurrentRoomMatrix.Entries.Any(e => e.Name == name))
                        {
                            // ignored
                        }
                        else
                        {
                            // Only Name is set; every other field keeps the RoomMatrixEntry
                            // defaults.
                            MainContext.Configuration.CurrentRoomMatrix.Entries.Add(
                                new RoomMatrixEntry { Name = name });
                        }
                    }
                }),
                _ => MainContext.Configuration.CurrentRoomMatrix != null);

        /// <summary>
        /// Writes the current room matrix, current flat type table and current typical floor table
        /// as three sheets of one workbook. The command has no CanExecute condition.
        /// </summary>
        public ICommand ExportCurrentSourcesCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                var saveFileDialog = new SaveFileDialog
                {
                    AddExtension = true,
                    DefaultExt = ".xlsx",
                    FileName = Language.GetItem("tab2") + ".xlsx",
                    Filter = Language.GetItem("h19")
                };
                if (saveFileDialog.ShowDialog() != true)
                    return;

                // An empty name falls back to the plain caption. Otherwise the caption's initials
                // and an underscore are put in front: a two-word caption with initials X and Y and
                // a matrix named Main give XY_Main.
                var matrixName = MainContext.Configuration.CurrentRoomMatrix.Name;
                matrixName = string.IsNullOrEmpty(matrixName)
                    ? Language.GetItem("h14")
                    : ToFirstLetters(Language.GetItem("h14")) + "_" + matrixName;

                // Flat type and typical floor names follow the same rule with their own captions,
                // which keeps the three sheet names apart even when the tables share a name.
                var flatTypeTableName = MainContext.Configuration.CurrentFlatTypeTable.Name;
                flatTypeTableName = string.IsNullOrEmpty(flatTypeTableName)
                    ? Language.GetItem("h15")
                    : ToFirstLetters(Language.GetItem("h15")) + "_" + flatTypeTableName;

                var typicalFloorTableName = MainContext.Configuration.CurrentTypicalFloorTable.Name;
                typicalFloorTableName = string.IsNullOrEmpty(typicalFloorTableName)
                    ? Language.GetItem("h175")
                    : ToFirstLetters(Language.GetItem("h175")) + "_" + typicalFloorTableName;

                // Sheet order in the workbook follows this list: room matrix, then flat types,
                // then typical floors.
                var forExcel = new List<ExcelSheetData>
                {
                    GetRoomMatrixForExcel(MainContext.Configuration.CurrentRoomMatrix, matrixName),
                    GetFlatTypeTableForExcel(MainContext.Configuration.CurrentFlatTypeTable, flatTypeTableName),
                    GetTypicalFloorTableForExcel(MainContext.Configuration.CurrentTypicalFloorTable, typicalFloorTableName)
                };
                ExcelService.SaveData(saveFileDialog.FileName, forExcel, true);
            }));

        /// <summary>
        /// Writes every table of all three kinds into one workbook, one sheet per table. Room
        /// matrices come first, then flat type tables, then typical floor tables, each in list
        /// order.
        /// </summary>
        public ICommand ExportAllSourcesToExcelCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                var saveFileDialog = new SaveFileDialog
                {
                    AddExtension = true,
                    DefaultExt = ".xlsx",
                    FileName = Language.GetItem("h140") + ".xlsx",
                    Filter = Language.GetItem("h19")
                };
                if (saveFileDialog.ShowDialog() != true)
                    return;

                // All kinds share one list of used sheet names, so names are made unique across
                // all tables in the workbook.
                var sheetNames = new List<string>();
                var forExcel = new List<ExcelSheetData>();

                foreach (var matrix in MainContext.Configuration.RoomMatrices)
                {
                    // A table's own name is used unless it is empty or already taken. Otherwise
                    // the caption followed by a counter is tried, counting up from 1 for each
                    // table, until a free name appears. Example: matrices named A, an empty name
                    // and A give A, then caption 1, then caption 2, because caption 1 is already
                    // taken when the second A is handled.
                    var sheetName = matrix.Name;
                    var ind = 1;
                    while (string.IsNullOrEmpty(sheetName) || sheetNames.Contains(sheetName))
                    {
                        sheetName = $"{Language.GetItem("h14")} {ind}";
                        ind++;
                    }

                    // Recording the chosen name here is what makes every later table, of any kind,
                    // avoid it.
                    sheetNames.Add(sheetName);

                    forExcel.Add(GetRoomMatrixForExcel(matrix, sheetName));
                }

                foreach (var flatTypeTable in MainContext.Configuration.FlatTypeTables)
                {
                    // Flat type tables follow the same naming rule with the h15 caption. Names
                    // already used by room matrices also count as taken.
                    var sheetName = flatTypeTable.Name;
                    var ind = 1;
                    while (string.IsNullOrEmpty(sheetName) || sheetNames.Contains(sheetName))
                    {
                        sheetName = $"{Language.GetItem("h15")} {ind}";
                        ind++;
                    }

                    sheetNames.Add(sheetName);

                    forExcel.Add(GetFlatTypeTableForExcel(flatTypeTable, sheetName));
                }

                foreach (var floorTable in MainContext.Configuration.TypicalFloorTables)
                {
                    // Typical floor tables follow the same rule with the h175 caption, checked
                    // against the names of all earlier sheets.
                    var sheetName = floorTable.Name;
                    var ind = 1;
                    while (string.IsNullOrEmpty(sheetName) || sheetNames.Contains(sheetName))
                    {
                        sheetName = $"{Language.GetItem("h175")} {ind}";
                        ind++;
                    }

                    sheetNames.Add(sheetName);

                    forExcel.Add(GetTypicalFloorTableForExcel(floorTable, sheetName));
                }

                ExcelService.SaveData(saveFileDialog.FileName, forExcel, true);
            }));

        /// <summary>
        /// Upper-cases only the first character of the localized text and keeps the rest unchanged:
        /// a text abc becomes Abc. Skip(1) yields the remaining chars, and string.Join puts them
        /// back into one string.
        /// </summary>
        public string SelectInViewHeader
        {
            get
            {
                var view = Language.GetItem("view");
                return view[0].ToString().ToUpper() + string.Join(string.Empty, view.Skip(1));
            }
        }

        /// <summary>
        /// Applies the same first-letter capitalization to the localized model text.
        /// </summary>
        public string SelectInModelHeader
        {
            get
            {
                var model = Language.GetItem("model");
                return model[0].ToString().ToUpper() + string.Join(string.Empty, model.Skip(1));
            }
        }

        /// <summary>
        /// Runs in four steps: check that a functional-purpose parameter is mapped, decide the
        /// value to write, pick view or model scope from the clicked option, and hand the room
        /// update to RenbeRia.RenbeRiaEvent.Run. Exceptions raised before that hand-off go to
        /// ExceptionBox. The update itself runs inside SafeExecute.Execute.
        /// </summary>
        public ICommand FillFunctionalPurposeByRoomMatrixCommand =>
            new RelayCommand<ButtonWithOptionsArgs>(
                async args =>
                {
                    try
                    {
                        // First throws when no map entry has the FunctionalPurpose key, and the
                        // catch below then shows that exception.
                        var parameterMapEntry =
                            MainContext.ParametersPartContext.ParameterMapEntries.First(p =>
                                p.KeyName == ParameterKeyName.FunctionalPurpose);

                        // The command stops with msg64 only when the parameter neither exists nor
                        // has a non-empty used parameter set. Either one of the two is enough to
                        // go on.
                        if (!parameterMapEntry.Exists && (parameterMapEntry.UsedParameter == null ||
                                                          parameterMapEntry.UsedParameter.IsEmpty))
                        {
                            await DialogManager.ShowMessageAsync(args.Window, null, Language.GetItem("msg64"));
                            return;
                        }

                        var functionalPurpose = MainContext.Configuration.Settings.FlatIdentityValue;
                        // When the configured value contains ';', it is not written as is. The
                        // user is asked for a value instead, and the typed text fully replaces the
                        // configured one.
                        if (functionalPurpose.Contains(';'))
                        {
                            var result = await DialogManager.ShowInputAsync(
                                args.Window,
                                Language.GetItem("h24"),
                                null,
                                null,
                                null);
                            functionalPurpose = result;
                        }

                        // This check covers an empty configured value and an empty or null input
                        // result alike, and ends without touching the model.
                        if (string.IsNullOrEmpty(functionalPurpose))
                            return;

                        // Option1 selects the rooms of the view; any other option selects the
                        // whole model.
                        var viewOrModel = args.Option == ButtonOption.Option1
                            ? ViewOrModel.View
                            : ViewOrModel.Model;

                        // The scope and value are held in locals, so the action passed to
                        // RenbeRiaEvent.Run writes the value and uses the scope chosen above.
                        RenbeRia.RenbeRiaEvent.Run(() => SafeExecute.Execute(
                            () => FillFunctionalPurposeByRoomMatrix(
                                viewOrModel,
                                functionalPurpose,
                                args.Window)));
                    }
                    catch (Exception exception)
                    {
                        ExceptionBox.ShowInExceptionBox(exception);
                    }
                },
                _ => MainContext.Configuration.CurrentRoomMatrix != null);

        /// <summary>
        /// Rebuilds both lists from the model. Clearing first means that repeated calls replace the
        /// items instead of appending to them.
        /// </summary>
        public void FillCurrentModelElementNames()
        {
            CurrentModelRoomNames.Clear();
            // Room names come from GetName and are made distinct and sorted with ModPlusAPI's
            // OrdinalStringComparer before being wrapped in ListItem.
            foreach (var item in ElementSelectorService
                         .GetRooms(ViewOrModel.Model, false)
                         .Select(r => r.GetName())
                         .Distinct()
                         .OrderBy(n => n, new ModPlusAPI.IO.OrdinalStringComparer())
                         .Select(n => new ListItem(n)))
            {
                CurrentModelRoomNames.Add(item);
            }

            CurrentModelLevelNames.Clear();
            // Levels are sorted by raw Elevation. Each elevation is converted by FtToMm, rounded
            // with Math.Round's default round-half-to-even rule and printed with invariant
            // culture. So a converted 3048.5 becomes 3048, and no culture-specific separators
            // appear.
            foreach (var item in ElementSelectorService
                         .GetAllLevels()
                         .OrderBy(l => l.Elevation)
                         .Select(l => new ListItem(
                             l.Name,
                             Math.Round(l.Elevation.FtToMm()).ToString(CultureInfo.InvariantCulture))))
            {
                CurrentModelLevelNames.Add(item);
            }
        }

        /// <summary>
        /// Builds a sheet with a caption row, then a row numbering the five columns 1 to 5, then
        /// one row per entry in Entries order. Data therefore starts at row 3, so reading an
        /// exported sheet back needs StartRow 3 and columns 1 to 5 in the order name, thickness,
        /// room type, area factor and priority.
        /// </summary>
        private static ExcelSheetData GetRoomMatrixForExcel(RoomMatrix roomMatrix, string sheetName)
        {
            var result = new ExcelSheetData(sheetName)
            {
                new List<ExcelCellData>
                {
                    new ExcelCellData(Language.GetItem("h5"))
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData(Language.GetItem("h6"))
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData(Language.GetItem("h7"))
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData(Language.GetItem("h8"))
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData(Language.GetItem("h20"))
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    }
                },
                new List<ExcelCellData>
                {
                    new ExcelCellData("1")
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData("2")
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData("3")
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData("4")
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData("5")
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    }
                }
            };
            // Each entry becomes one row with five cells, and only the name is left-aligned.
            foreach (var entry in roomMatrix.Entries)
            {
                // The area factor is printed with invariant culture and its point replaced by a
                // comma, so 0.5 is written as 0,5 whatever the current culture. RoomType is
                // written through GetLocalized.
                result.Add(new List<ExcelCellData>(5)
                {
                    new ExcelCellData(entry.Name)
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Left,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData(entry.FinishingThickness.ToString())
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData(entry.RoomType.GetLocalized())
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData(entry.AreaFactor.ToString(CultureInfo.InvariantCulture).Replace('.', ','))
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData(entry.NumberingPriority.ToString())
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    }
                });
            }

            return result;
        }

        /// <summary>
        /// Runs inside SafeExecute.Execute. Existing entries are cleared only when there are some
        /// and the user answers yes to msg14. Answering no appends the imported rows after the
        /// existing ones.
        /// </summary>
        private void ImportCurrentRoomMatrix(ExcelSheetData excelSheetData, bool tableNameBySheetName) =>
            SafeExecute.Execute(() =>
            {
                if (MainContext.Configuration.CurrentRoomMatrix.Entries.Any() &&
                    MessageBox.ShowYesNo(Language.GetItem("msg14")))
                    MainContext.Configuration.CurrentRoomMatrix.Entries.Clear();

                // rowNumber is 1-based, like StartRow: with StartRow 3, rows 1 and 2 are skipped
                // and row 3 is the first one read.
                var rowNumber = 0;
                foreach (var excelRow in excelSheetData)
                {
                    rowNumber++;
                    if (rowNumber < MainContext.Configuration.Settings.RoomMatrixImportSettings.StartRow)
                        continue;

                    // Rows whose cells are all null, empty or whitespace add nothing, and so do
                    // rows with no cells at all.
                    if (excelRow.All(c => string.IsNullOrWhiteSpace(c.Value)))
                        continue;

                    var newEntry = new RoomMatrixEntry();
                    // Column settings are 1-based, hence the - 1, so ColumnName 2 reads
                    // excelRow[1]. A column beyond the row's cell count gives an empty name
                    // instead of an index error.
                    newEntry.Name = MainContext.Configuration.Settings.RoomMatrixImportSettings.ColumnName <= excelRow.Count
                        ? excelRow[MainContext.Configuration.Settings.RoomMatrixImportSettings.ColumnName - 1].Value
                        : string.Empty;

                    if (MainContext.Configuration.Settings.RoomMatrixImportSettings.ColumnRoughFinishThickness <=
                        excelRow.Count)
                    {
                        // Проверяем, что бы было числом
                        var thicknessString = excelRow[MainContext.Configuration.Settings.RoomMatrixImportSettings
                            .ColumnRoughFinishThickness - 1].Value;
                        // Only whole numbers from 0 to 100 are kept. Text, decimals such as 12.5,
                        // values such as 150 and a missing column all become -1.
                        if (int.TryParse(thicknessString, out var thickness) &&
                            thickness >= 0 &&
                            thickness <= 100)
                            newEntry.FinishingThickness = thickness;
                        else
                            newEntry.FinishingThickness = -1;
                    }
                    else
                    {
                        newEntry.FinishingThickness = -1;
                    }

                    // The room type cell text is turned into a RoomType by
                    // RoomTypeUtils.GetFromString. A missing column gives RoomType.None.
                    newEntry.RoomType = MainContext.Configuration.Settings.RoomMatrixImportSettings.ColumnRoomType <= excelRow.Count
                        ? RoomTypeUtils.GetFromString(excelRow[MainContext.Configuration.Settings.RoomMatrixImportSettings.ColumnRoomType - 1].Value)
                        : RoomType.None;

                    // The && order matters: the cell is indexed only after the count check passes.
                    // A parsed value is kept only between 0 and 1, so 0.75 stays, while 1.2,
                    // negatives, unparsable text and a missing column all give 0.
                    if (MainContext.Configuration.Settings.RoomMatrixImportSettings.ColumnAreaFactor <=
                        excelRow.Count &&
                        ModPlusAPI.IO.String.TryToDouble(
                            excelRow[MainContext.Configuration.Settings.RoomMatrixImportSettings.ColumnAreaFactor - 1].Value,
                            out var areaFactor) &&
                        areaFactor >= 0 &&
                        areaFactor <= 1)
                    {
                        newEntry.AreaFactor = areaFactor;
                    }
                    else
                    {
                        newEntry.AreaFactor = 0;
                    }

                    if (MainContext.Configuration.Settings.RoomMatrixImportSettings.ColumnNumberingPriority <=
                        excelRow.Count)
                    {
                        // Проверяем, что бы было числом
                        var priorityString = excelRow[MainContext.Configuration.Settings.RoomMatrixImportSettings
                                .ColumnNumberingPriority -
                            1].Value;
                        // Non-negative whole numbers are kept. Negative, non-integer or missing
                        // values give 0, unlike the thickness, whose fallback is -1.
                        if (int.TryParse(priorityString, out var priority) &&
                            priority >= 0)
                            newEntry.NumberingPriority = priority;
                        else
                            newEntry.NumberingPriority = 0;
                    }
                    else
                    {
                        newEntry.NumberingPriority = 0;
                    }

                    MainContext.Configuration.CurrentRoomMatrix.Entries.Add(newEntry);
                }

                // The sheet name replaces the matrix name only after all rows are read, and only
                // when the flag passed in asks for it.
                if (tableNameBySheetName)
                {
                    MainContext.Configuration.CurrentRoomMatrix.Name = excelSheetData.SheetName;
                }
            });

        /// <summary>
        /// Uses the same two leading rows as the room matrix sheet, here with six captions and the
        /// numbers 1 to 6. Then comes one row per entry: FlatType, LivingRoomCount, MinTotalArea,
        /// MaxTotalArea, ContainRooms and NonContainRooms.
        /// </summary>
        private static ExcelSheetData GetFlatTypeTableForExcel(FlatTypeTable flatTypeTable, string name)
        {
            var result = new ExcelSheetData(name)
            {
                new List<ExcelCellData>
                {
                    new ExcelCellData(Language.GetItem("h25"))
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData(Language.GetItem("h26"))
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData(Language.GetItem("h28"))
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData(Language.GetItem("h30"))
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData(Language.GetItem("h32"))
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData(Language.GetItem("h34"))
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    }
                },
                new List<ExcelCellData>
                {
                    new ExcelCellData("1")
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData("2")
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData("3")
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData("4")
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData("5")
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData("6")
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    }
                }
            };
            // Both areas are written with the current culture's number format, unlike the room
            // matrix area factor, which is written with a comma.
            foreach (var entry in flatTypeTable.Entries)
            {
                // Имя квартиры
                var row = new List<ExcelCellData>(6)
                {
                    new ExcelCellData(entry.FlatType)
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    // Количество комнат
                    new ExcelCellData(entry.LivingRoomCount.ToString())
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    // Мин. п. кв.
                    new ExcelCellData(entry.MinTotalArea.ToString(CultureInfo.CurrentCulture))
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    // Макс. п. кв.
                    new ExcelCellData(entry.MaxTotalArea.ToString(CultureInfo.CurrentCulture))
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    // Должны включать в себя
                    new ExcelCellData(entry.ContainRooms)
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Left,
                        AdjustWidthToContents = true
                    },
                    // Не должны включать в себя
                    new ExcelCellData(entry.NonContainRooms)
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Left,
                        AdjustWidthToContents = true
                    }
                };
                result.Add(row);
            }

            return result;
        }

        /// <summary>
        /// Applies the same clearing, StartRow and blank-row rules as the room matrix import,
        /// reading the columns set in FlatTypesImportSettings.
        /// </summary>
        private void ImportCurrentFlatTypeTable(ExcelSheetData excelSheetData, bool tableNameBySheetName) =>
            SafeExecute.Execute(() =>
            {
                if (MainContext.Configuration.CurrentFlatTypeTable.Entries.Any() &&
                    MessageBox.ShowYesNo(Language.GetItem("msg15")))
                    MainContext.Configuration.CurrentFlatTypeTable.Entries.Clear();

                var rowNumber = 0;
                foreach (var excelRow in excelSheetData)
                {
                    rowNumber++;
                    if (rowNumber < MainContext.Configuration.Settings.FlatTypesImportSettings.StartRow)
                        continue;

                    if (excelRow.All(c => string.IsNullOrWhiteSpace(c.Value)))
                        continue;

                    var newEntry = new FlatTypeEntry();
                    newEntry.FlatType = MainContext.Configuration.Settings.FlatTypesImportSettings.ColumnFlatType <= excelRow.Count
                        ? excelRow[MainContext.Configuration.Settings.FlatTypesImportSettings.ColumnFlatType - 1].Value
                        : string.Empty;

                    if (MainContext.Configuration.Settings.FlatTypesImportSettings.ColumnLivingRoomCount <=
                        excelRow.Count)
                    {
                        // Проверяем, что бы было числом
                        var countString = excelRow[MainContext.Configuration.Settings.FlatTypesImportSettings
                            .ColumnLivingRoomCount - 1].Value;
                        // Non-negative whole numbers are kept; text, fractions or a missing column
                        // give -1.
                        if (int.TryParse(countString, out var count) &&
                            count >= 0)
                            newEntry.LivingRoomCount = count;
                        else
                            newEntry.LivingRoomCount = -1;
                    }
                    else
                    {
                        newEntry.LivingRoomCount = -1;
                    }

                    if (MainContext.Configuration.Settings.FlatTypesImportSettings.ColumnMinTotalArea <=
                        excelRow.Count)
                    {
                        // Проверяем, что бы было числом
                        var areaString = excelRow[MainContext.Configuration.Settings.FlatTypesImportSettings
                            .ColumnMinTotalArea - 1].Value;
                        // An area parsed by TryToDouble is kept when it is non-negative. A
                        // negative value, unparsable text or a missing column stores 0.
                        if (ModPlusAPI.IO.String.TryToDouble(areaString, out var area) &&
                            area >= 0)
                            newEntry.MinTotalArea = area;
                        else
                            newEntry.MinTotalArea = 0;
                    }
                    else
                    {
                        newEntry.MinTotalArea = 0;
                    }

                    if (MainContext.Configuration.Settings.FlatTypesImportSettings.ColumnMaxTotalArea <=
                        excelRow.Count)
                    {
                        // Проверяем, что бы было числом
                        var areaString = excelRow[MainContext.Configuration.Settings.FlatTypesImportSettings
                            .ColumnMaxTotalArea - 1].Value;
                        // The max area follows the same rule as the min area: non-negative parsed
                        // values are kept, and everything else gives 0.
                        if (ModPlusAPI.IO.String.TryToDouble(areaString, out var area) &&
                            area >= 0)
                            newEntry.MaxTotalArea = area;
                        else
                            newEntry.MaxTotalArea = 0;
                    }
                    else
                    {
                        newEntry.MaxTotalArea = 0;
                    }

                    // Both room lists are copied as raw cell text without parsing. A missing
                    // column gives an empty string.
                    newEntry.ContainRooms = MainContext.Configuration.Settings.FlatTypesImportSettings.ColumnContainRooms <= excelRow.Count
                        ? excelRow[MainContext.Configuration.Settings.FlatTypesImportSettings.ColumnContainRooms - 1].Value
                        : string.Empty;
                    newEntry.NonContainRooms = MainContext.Configuration.Settings.FlatTypesImportSettings.ColumnNonContainRooms <= excelRow.Count
                        ? excelRow[MainContext.Configuration.Settings.FlatTypesImportSettings.ColumnNonContainRooms - 1].Value
                        : string.Empty;

                    MainContext.Configuration.CurrentFlatTypeTable.Entries.Add(newEntry);
                }

                if (tableNameBySheetName)
                {
                    MainContext.Configuration.CurrentFlatTypeTable.Name = excelSheetData.SheetName;
                }
            });

        /// <summary>
        /// Writes two caption cells and the numbers 1 and 2, then the Floor and TypicalFloor text
        /// of each entry, both centred.
        /// </summary>
        private static ExcelSheetData GetTypicalFloorTableForExcel(TypicalFloorTable typicalFloorTable, string name)
        {
            var result = new ExcelSheetData(name)
            {
                new List<ExcelCellData>
                {
                    new ExcelCellData(Language.GetItem("h179"))
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData(Language.GetItem("h180"))
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    }
                },
                new List<ExcelCellData>
                {
                    new ExcelCellData("1")
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData("2")
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    }
                }
            };
            foreach (var entry in typicalFloorTable.Entries)
            {
                result.Add(new List<ExcelCellData>(2)
                {
                    new ExcelCellData(entry.Floor)
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    },
                    new ExcelCellData(entry.TypicalFloor)
                    {
                        StyleHorizontalAlignment = CellHorizontalAlignment.Center,
                        AdjustWidthToContents = true
                    }
                });
            }

            return result;
        }

        /// <summary>
        /// Applies the same clearing, StartRow, blank-row and sheet-name rules, with two text
        /// columns, Floor and TypicalFloor, copied without parsing.
        /// </summary>
        private void ImportCurrentTypicalFloorTable(ExcelSheetData excelSheetData, bool tableNameBySheetName) =>
            SafeExecute.Execute(() =>
            {
                if (MainContext.Configuration.CurrentTypicalFloorTable.Entries.Any() &&
                    MessageBox.ShowYesNo(Language.GetItem("msg43")))
                    MainContext.Configuration.CurrentTypicalFloorTable.Entries.Clear();

                var rowNumber = 0;
                foreach (var excelRow in excelSheetData)
                {
                    rowNumber++;
                    if (rowNumber < MainContext.Configuration.Settings.TypicalFloorImportSettings.StartRow)
                        continue;

                    if (excelRow.All(c => string.IsNullOrWhiteSpace(c.Value)))
                        continue;

                    var newEntry = new TypicalFloorEntry();
                    newEntry.Floor = MainContext.Configuration.Settings.TypicalFloorImportSettings.ColumnFloor <= excelRow.Count
                        ? excelRow[MainContext.Configuration.Settings.TypicalFloorImportSettings.ColumnFloor - 1].Value
                        : string.Empty;
                    newEntry.TypicalFloor = MainContext.Configuration.Settings.TypicalFloorImportSettings.ColumnTypicalFloor <= excelRow.Count
                        ? excelRow[MainContext.Configuration.Settings.TypicalFloorImportSettings.ColumnTypicalFloor - 1].Value
                        : string.Empty;

                    MainContext.Configuration.CurrentTypicalFloorTable.Entries.Add(newEntry);
                }

                if (tableNameBySheetName)
                {
                    MainContext.Configuration.CurrentTypicalFloorTable.Name = excelSheetData.SheetName;
                }
            });

        /// <summary>
        /// Splits on single spaces and joins the first character of each word, upper-cased: a
        /// caption ab cd gives AC.
        /// </summary>
        private string ToFirstLetters(string s) =>
            string.Join(string.Empty, s.Split(' ').Select(w => w[0])).ToUpper();

        /// <summary>
        /// Works on the active document of RenbeRia.ModPlus.UiApplication inside one transaction.
        /// Every room in the chosen scope whose name suits any entry of the current matrix gets
        /// functionalPurpose written through RoomWrapperLight. Other rooms are reported with msg63,
        /// and all results are shown only after the commit.
        /// </summary>
        private void FillFunctionalPurposeByRoomMatrix(
            ViewOrModel viewOrModel,
            string functionalPurpose,
            ModPlusWindow win)
        {
            var resultService = new ResultService();
            var entries = MainContext.Configuration.CurrentRoomMatrix.Entries;

            // Ids are collected during the transaction and turned into result items only after
            // Commit.
            var changedRooms = new List<ElementId>();
            // The using block disposes the transaction even when an exception leaves the loop
            // before Commit.
            using (var t = new Transaction(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document, Language.GetItem("h232")))
            {
                t.Start();
                foreach (var room in ElementSelectorService.GetRooms(viewOrModel, false))
                {
                    var roomWrapper = new RoomWrapperLight(room);
                    // Matching is decided by each entry's IsSuitableRoomName. One suitable entry
                    // is enough, and which entry it is makes no difference.
                    if (entries.FirstOrDefault(i => i.IsSuitableRoomName(roomWrapper.Name)) != null)
                    {
                        roomWrapper.SetParameterValue(ParameterKeyName.FunctionalPurpose, functionalPurpose);
                        changedRooms.Add(roomWrapper.Id);
                    }
                    else
                    {
                        // Each room without a suitable entry is listed by its name and id as a
                        // plain message.
                        resultService.Add(
                            string.Format(Language.GetItem("msg63"), roomWrapper.Name),
                            roomWrapper.Id.ToString(),
                            ResultItemType.Message);
                    }
                }

                t.Commit();
            }

            // One success item is added per changed room id, each with the same text formatted
            // with the total count. So 3 changed rooms give 3 items that all mention 3.
            foreach (var changedRoomId in changedRooms)
            {
                resultService.Add(
                    string.Format(Language.GetItem("msg62"), changedRooms.Count),
                    changedRoomId.ToString(),
                    ResultItemType.SuccessMessage);
            }

            // The results of both the matched and the unmatched rooms are shown together, once all
            // rooms are processed.
            resultService.Show(win, null, "; ");
        }
    }
}
