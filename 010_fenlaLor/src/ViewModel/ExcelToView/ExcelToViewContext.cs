/*
 * Backs a window that lists Revit schedules, drafting views and legends carrying a stored
 * "fenlaLor" string, each wrapped as an ExcelTable, and lets the user add, redraw, relink, remove
 * and locate them. On construction it reads the license state for the trial and no-license
 * messages, remembers the active document's hash code and subscribes to view activation, so
 * switching to another document clears the list and reloads it unless that document is a family.
 * Commands act either on SelectedExcelTable or on the subset that Search leaves visible. Model
 * changes are passed to RenbeRiaEvent.Run, while dialogs, overlays and progress go through the
 * parent window. Adding runs through AddNewExcelTable and refreshing through UpdateTables and
 * UpdateTable, which read the workbook with ExcelReader and draw through DrawTableService.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using fenlaLor.Enums;
using fenlaLor.Model.ExcelToView;
using fenlaLor.Services;
using fenlaLor.Services.ExcelToView;
using fenlaLor.View;
using fenlaLor.View.ExcelToView;

#pragma warning disable CA1822
namespace fenlaLor.ViewModel.ExcelToView
{
    using View = Autodesk.Revit.DB.View;

    // ReSharper disable once InconsistentNaming
    public class ExcelToViewContext : ObservableObject
    {
        /// <summary>
        /// Owner window used as the dialog owner, for the overlay shown around modal dialogs, for
        /// both progress bars and for async messages.
        /// </summary>
        private readonly ExcelToViewWindow _parentWindow;
        /// <summary>
        /// Hash code of the document last seen as active; UiApplicationOnViewActivated compares it
        /// with the activated view's document to detect a document switch.
        /// </summary>
        private int _currentDocHashCode;
        
        /// <summary>
        /// Needs an active UI document, because its hash code is read at the end of construction.
        /// </summary>
        public ExcelToViewContext(ExcelToViewWindow parentWindow)
        {
            _parentWindow = parentWindow;
            ExcelTables = new System.Collections.ObjectModel.ObservableCollection<ExcelTable>();
            // Filled through ref by TestPeriodIsOn; it stays 0 when the function is bought, and
            // then neither message flag is set.
            var daysLeft = 0;
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, ref daysLeft))
                {
                    this.TrialPeriodDaysLeft = daysLeft;
                    this.IsVisibleTrialVersionMessage = true;
                }
                else
                {
                    this.IsVisibleTrialVersionMessage = false;
                    this.IsVisibleNoLicenseMessage = true;
                }
            }

            // Recording the starting document means later activations of views in the same
            // document do not clear and reload the list.
            _currentDocHashCode = ModPlus.UiApplication.ActiveUIDocument.Document.GetHashCode();
            ModPlus.UiApplication.ViewActivated += UiApplicationOnViewActivated;
        }
        
        /// <summary>
        /// Показывать сообщение о наличии триальной версии
        /// </summary>
        public bool IsVisibleTrialVersionMessage { get; }

        /// <summary>
        /// Показывать сообщение о том, что отсутствует досуп к функции
        /// </summary>
        public bool IsVisibleNoLicenseMessage { get; }
        
        /// <summary>
        /// Число оставшихся дней триальной версии
        /// </summary>
        public int TrialPeriodDaysLeft { get; }
        
        /// <summary>
        /// Коллекция таблиц экселя
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ExcelTable> ExcelTables { get; set; }

        /// <summary>
        /// Backing field for SearchValue; null or empty means no filter.
        /// </summary>
        private string _searchValue;

        /// <summary>
        /// Значение в поисковой строке
        /// </summary>
        public string SearchValue
        {
            get => _searchValue;
            set
            {
                // An unchanged value returns early, so Search is not rerun and no change
                // notification fires.
                if (_searchValue == value)
                    return;
                _searchValue = value;
                OnPropertyChanged(nameof(SearchValue));
                // Visibility is recomputed on every change, so the list filters as the user types.
                Search();
            }
        }
        
        /// <summary>
        /// Добавить новую таблицу
        /// </summary>
        public ICommand AddNewExcelTableCommand => new RelayCommand(() => SafeExecute.Execute(AddNewExcelTable));

        /// <summary>
        /// Current selection; Search resets it to null when the selected table becomes hidden,
        /// which disables every command gated on a selection.
        /// </summary>
        private ExcelTable _selectedExcelTable;

        /// <summary>
        /// Выбранный элемент
        /// </summary>
        public ExcelTable SelectedExcelTable
        {
            get => _selectedExcelTable;
            set
            {
                if (Equals(value, _selectedExcelTable)) 
                    return;
                _selectedExcelTable = value;
                OnPropertyChanged(nameof(SelectedExcelTable));
            }
        }
        
        /// <summary>
        /// Показать вид выбранной таблицы
        /// </summary>
        public ICommand OpenViewCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                // Looks the stored ViewId up in the active document; if the element is missing or
                // is not a View, the active view is left unchanged.
                if (ModPlus.UiApplication.ActiveUIDocument.Document.GetElement(SelectedExcelTable.ViewId) is View view)
                    ModPlus.UiApplication.ActiveUIDocument.ActiveView = view;
            }),
            _ => SelectedExcelTable != null);

        /// <summary>
        /// Удалить таблицу вместе с видом в котором она расположена
        /// </summary>
        public ICommand RemoveTableCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                // Declining the confirmation returns before anything is queued to
                // RenbeRiaEvent.Run.
                if (!MessageBox.ShowYesNo(Language.GetItem("m14")))
                    return;
                RenbeRiaEvent.Run(() =>
                {
                    SafeExecute.Execute(() =>
                    {
                        // The selection is read when the inner action runs. The view is removed
                        // first, then the table leaves the list, and Dispose comes last, after the
                        // table is no longer used.
                        var table = SelectedExcelTable;
                        DrawTableService.RemoveView(table.ViewId);
                        ExcelTables.Remove(table);
                        table.Dispose();
                    });
                });
            }),
            _ => SelectedExcelTable != null);

        /// <summary>
        /// Удалить связку вида с экселем
        /// </summary>
        public ICommand RemoveTableLinkCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                // Declining the confirmation returns before anything is queued.
                if (!MessageBox.ShowYesNo(Language.GetItem("m17")))
                    return;
                RenbeRiaEvent.Run(() =>
                {
                    SafeExecute.Execute(() =>
                    {
                        var table = SelectedExcelTable;
                        // Unlike RemoveTableCommand, no RemoveView call is made here. Only
                        // ClearExtensableData is applied to the table before it leaves the list
                        // and is disposed.
                        DrawTableService.ClearExtensableData(table);
                        ExcelTables.Remove(table);
                        table.Dispose();
                    });
                });
            }),
            _ => SelectedExcelTable != null);

        /// <summary>
        /// Backing field for the open-source popup. OpenSourceCommand toggles it, and both open
        /// actions set it back to false.
        /// </summary>
        private bool _isOpenOpenSourcePopup;
        
        /// <summary>
        /// Флаг открытия всплывающего списка для открытия исходника
        /// </summary>
        public bool IsOpenOpenSourcePopup
        {
            get => _isOpenOpenSourcePopup;
            set
            {
                if (_isOpenOpenSourcePopup == value)
                    return;
                _isOpenOpenSourcePopup = value;
                OnPropertyChanged(nameof(IsOpenOpenSourcePopup));
            }
        }
        
        /// <summary>
        /// Backing field for the update popup. UpdateCommand toggles it, and each update command
        /// closes it before working.
        /// </summary>
        private bool _isOpenUpdatePopup;
        
        /// <summary>
        /// Флаг открытия всплывающего списка для обновления таблиц
        /// </summary>
        public bool IsOpenUpdatePopup
        {
            get => _isOpenUpdatePopup;
            set
            {
                if (_isOpenUpdatePopup == value)
                    return;
                _isOpenUpdatePopup = value;
                OnPropertyChanged(nameof(IsOpenUpdatePopup));
            }
        }

        /// <summary>
        /// Отображение списка для обновления
        /// </summary>
        public ICommand UpdateCommand => new RelayCommand(() => IsOpenUpdatePopup = !IsOpenUpdatePopup, _ => ExcelTables.Count > 0);
        
        /// <summary>
        /// Обновить выбранную таблицу
        /// </summary>
        public ICommand UpdateSelectedTableCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                // The popup is closed first, so it is gone even when the file check below stops
                // the update.
                IsOpenUpdatePopup = false;
                var table = SelectedExcelTable;
                // A missing source file shows a message and returns, so UpdateTables is never
                // called for it.
                if (!File.Exists(table.FileName))
                {
                    // The returned task is discarded, so the message is shown without waiting for
                    // the user to dismiss it.
                    _ = _parentWindow.ShowMessageAsync(Language.GetItem("ts2"), null);
                    return;
                }
                var tables = new List<ExcelTable> { SelectedExcelTable };
                UpdateTables(tables);
            }),
            _ => SelectedExcelTable != null);
        
        /// <summary>
        /// Обновить все видимые таблицы, требующие обновления
        /// </summary>
        public ICommand UpdateIrrelevantTablesCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                IsOpenUpdatePopup = false;
                // Only tables left visible by the search, marked NeedUpdate and whose file exists
                // are taken. The CanExecute predicate does not check files, so this list can be
                // empty, and UpdateTables then runs with a progress maximum of 0 and shows an
                // empty result set.
                var tables = ExcelTables
                    .Where(t => t.IsVisible && t.TableStatus == TableStatus.NeedUpdate && File.Exists(t.FileName)).ToList();
                UpdateTables(tables);
            }),
            _ => ExcelTables.Count(t => t.IsVisible && t.TableStatus == TableStatus.NeedUpdate) > 0);
        
        /// <summary>
        /// Обновить все видимые таблицы, расположенные в поле просмотра
        /// </summary>
        public ICommand UpdateAllTablesCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                IsOpenUpdatePopup = false;
                // All visible tables whose source file exists are taken, whatever their status.
                var tables = ExcelTables
                    .Where(t => t.IsVisible && File.Exists(t.FileName)).ToList();
                UpdateTables(tables);
            }),
            _ => ExcelTables.Count(t => t.IsVisible) > 0);
        
        /// <summary>
        /// Reuses the add-sheet dialog with no existing views and a true flag. On confirmation it
        /// points the selected table at the chosen file, sheet and range, stores these through
        /// UpdateExtensibleData and redraws the table through UpdateTables.
        /// </summary>
        public ICommand ReplaceSourceCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                // The overlay covers the parent window only while the modal dialog is open; it is
                // hidden whatever the dialog returns.
                _parentWindow.ShowOverlay();
                var context = new AddNewExcelSheetContext(new List<ExistView>(), true);
                var win = new AddNewExcelSheetWindow(true)
                {
                    Title = Language.GetItem("b9"), 
                    Owner = _parentWindow,
                    DataContext = context
                };
                var showResult = ModPlus.ShowModal(win);
                _parentWindow.HideOverlay();
                // A null dialog result is treated the same as a cancel.
                if (showResult ?? false)
                {
                    // The new source values are assigned before UpdateExtensibleData is queued, so
                    // the stored data and the redraw both use them.
                    var table = SelectedExcelTable;
                    table.FileName = context.FileName;
                    table.SourceSheet = context.SelectedSheetName;
                    table.ImportRangeAddress = context.GetImportRange();
                    RenbeRiaEvent.Run(
                        () => SafeExecute.Execute(() => DrawTableService.UpdateExtensibleData(table)));
                    var updateTables = new List<ExcelTable> { table };
                    UpdateTables(updateTables);
                }
            }),
            _ => SelectedExcelTable != null);
        
        /// <summary>
        /// Показать список для открытия исходного файла
        /// </summary>
        public ICommand OpenSourceCommand => new RelayCommand(
            () => IsOpenOpenSourcePopup = !IsOpenOpenSourcePopup,
            _ => SelectedExcelTable != null);
        
        /// <summary>
        /// Открыть исходный файл
        /// </summary>
        public ICommand OpenSourceFileCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                IsOpenOpenSourcePopup = false;
                // Shell execute opens the file with the program the system associates with it.
                if (File.Exists(SelectedExcelTable.FileName))
                {
                    System.Diagnostics.Process.Start(
                        new System.Diagnostics.ProcessStartInfo(SelectedExcelTable.FileName) { UseShellExecute = true });
                }
                else
                {
                    // ReSharper disable once StringLiteralTypo
                    MessageBox.Show(Language.GetItem("m13"), MessageBoxIcon.Alert);
                }
            }),
            _ => SelectedExcelTable != null);
        
        /// <summary>
        /// Показать исходный файл в проводнике
        /// </summary>
        public ICommand OpenSourceFolderCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                IsOpenOpenSourcePopup = false;
                // Opens Explorer with the source file selected, or shows the same alert as
                // OpenSourceFileCommand when the file is missing.
                if (File.Exists(SelectedExcelTable.FileName))
                {
                    FileSystemHelper.OpenExplorerAndSelectFile(SelectedExcelTable.FileName);
                }
                else
                {
                    // ReSharper disable once StringLiteralTypo
                    MessageBox.Show(Language.GetItem("m13"), MessageBoxIcon.Alert);
                }
            }),
            _ => SelectedExcelTable != null);

        /// <summary>
        /// Set to true by AddNewExcelTable and UpdateTables, and set back to false when their
        /// queued work finishes.
        /// </summary>
        private bool _isInProgress;

        /// <summary>
        /// Флаг того, что в настоящий момент программа выполняет какой-либо процесс
        /// </summary>
        public bool IsInProgress
        {
            get => _isInProgress;
            set
            {
                if (_isInProgress == value) 
                    return;
                _isInProgress = value;
                OnPropertyChanged(nameof(IsInProgress));
            }
        }

        /// <summary>
        /// Changed only by UiApplicationOnViewActivated when a different document becomes active.
        /// </summary>
        private bool _isInFamilyDocument;

        /// <summary>
        /// Текущий документ является семейством
        /// </summary>
        public bool IsInFamilyDocument
        {
            get => _isInFamilyDocument;
            set
            {
                if (_isInFamilyDocument == value) 
                    return;
                _isInFamilyDocument = value;
                OnPropertyChanged(nameof(IsInFamilyDocument));
            }
        }

        /// <summary>
        /// Загрузить в коллекцию таблиц данные из текущего документа
        /// </summary>
        public void LoadDataFromCurrentRevitDoc()
        {
            // Appends to ExcelTables without clearing it; the view-activation handler clears the
            // collection before calling this method.
            SafeExecute.Execute(() =>
            {
                // Collects non-type View elements of the active document and keeps schedules,
                // drafting views and legends.
                var views = new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(View))
                    .OfType<View>()
                    .Where(v => v.ViewType == ViewType.Schedule || 
                                v.ViewType == ViewType.DraftingView ||
                                v.ViewType == ViewType.Legend);
                foreach (var view in views)
                {
                    // Views without a stored "fenlaLor" value are skipped; every other view yields
                    // exactly one ExcelTable built from the stored string and the view.
                    var storageData = view.GetExtParameter("fenlaLor");
                    if (string.IsNullOrEmpty(storageData))
                        continue;
                    ExcelTables.Add(new ExcelTable(storageData, view));
                }
            });
        }

        /// <summary>
        /// Добавить новую таблицу
        /// </summary>
        private void AddNewExcelTable()
        {
            _parentWindow.ShowOverlay();
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            // Each listed table's view is cast and passed to the dialog as an existing view it may
            // target.
            var existViewsList = ExcelTables.Select(t => new ExistView((View)doc.GetElement(t.ViewId))).ToList();
            var context = new AddNewExcelSheetContext(existViewsList, false);
            var win = new AddNewExcelSheetWindow(true)
            {
                Title = Language.GetItem("h7"), 
                Owner = _parentWindow,
                DataContext = context
            };
            // The dialog's boolean result is ignored; context.Result alone decides what happens
            // next.
            _ = ModPlus.ShowModal(win);
            _parentWindow.HideOverlay();
            
            #region Проверка результатов добавления нового вида с таблицей
            
            // None means the dialog added nothing, so no progress is reset and no work is queued.
            if (context.Result == AddingNewSheetWinResult.None)
                return;

            #endregion

            // Progress is reset before IsInProgress turns on, so the window never shows values
            // left over from an earlier run.
            ResetProgress();
            IsInProgress = true;
            RenbeRiaEvent.Run(() =>
            {
                void CleanUp()
                {
                }

                SafeExecute.Execute(() =>
                {
                    var resultService = new ResultService();
                    // Two-step first bar: it reaches 1 once the reader is open and the sheet is
                    // being read, and 2 once drawing starts.
                    _parentWindow.SetFirstProgressMaximum(2d);
                    // The using declaration disposes the reader when this lambda exits, including
                    // on the early return.
                    using var reader = ExcelReader.GetExcelReader(context.FileName);
                    // A null reader returns before resultService.Show, so no result window
                    // appears.
                    if (reader is null)
                        return;
                    _parentWindow.SetProgressText(Language.GetItem("m3") + " \"" + context.SelectedSheetName + "\"");
                    _parentWindow.SetFirstProgressValue(1d);
                    // Convert fills reader.XTable; when it stays null nothing is drawn, but the
                    // collected results are still shown.
                    reader.Convert(context.SelectedSheetName, context.ImportRange, context.GetImportRange(), _parentWindow, resultService);
                    if (reader.XTable != null)
                    {
                        _parentWindow.SetProgressText(Language.GetItem("m30") + " \"" + context.SelectedSheetName + "\"");
                        _parentWindow.SetFirstProgressValue(2d);
                        View viewForOpen;
                        ExcelTable excelTable;
                        // For a new view, DrawTable creates the view and returns it for opening.
                        // Otherwise the chosen existing view is fetched and, in the erasing mode,
                        // cleared before drawing.
                        if (context.Result == AddingNewSheetWinResult.AddNewView)
                        {
                            viewForOpen = DrawTableService.DrawTable(
                                context.NewView, reader.XTable, _parentWindow, resultService, out excelTable);
                        }
                        else
                        {
                            viewForOpen = (View)doc.GetElement(context.ExistView.ViewId);
                            if (context.Result == AddingNewSheetWinResult.InsertIntoExistsViewWithErasing)
                                DrawTableService.ClearView(viewForOpen.Id);
                            DrawTableService.DrawTable(
                                context.ExistView, reader.XTable, _parentWindow, resultService, out excelTable);
                        }
                        // DrawTable may leave excelTable null, and only a non-null table is added
                        // to the list.
                        if (excelTable != null)
                            ExcelTables.Add(excelTable);
                        DrawTableService.AskAndOpenView(viewForOpen);
                    }
                    // Results are shown with the Revit main window handle as their owner.
                    resultService.Show(ModPlus.GetRevitWindowHandle());
                }, CleanUp, () => IsInProgress = false);

            });
        }

        /// <summary>
        /// Queues one pass that redraws each given table in order, sharing a single ResultService,
        /// and shows its results once at the end.
        /// </summary>
        private void UpdateTables(List<ExcelTable> tables)
        {
            RenbeRiaEvent.Run(() =>
            {
                SafeExecute.Execute(() =>
                {
                    // This try block shows any exception in ExceptionBox, and the finally block
                    // turns IsInProgress off whether or not the loop failed.
                    try
                    {
                        ResetProgress();
                        IsInProgress = true;
                        // The first bar counts tables. With 3 tables its maximum is 3, and the
                        // loop sets it to 1, 2 and 3 as each table starts; UpdateTable then sets
                        // the value to 1 itself.
                        _parentWindow.SetFirstProgressMaximum(tables.Count);
                        var resultService = new ResultService();
                        for (var i = 0; i < tables.Count; i++)
                        {
                            _parentWindow.SetFirstProgressValue(i + 1);
                            var table = tables[i];
                            UpdateTable(table, resultService);
                        }

                        resultService.Show(ModPlus.GetRevitWindowHandle());
                    }
                    catch (Exception ex)
                    {
                        ExceptionBox.ShowInExceptionBox(ex);
                    }
                    finally
                    {
                        IsInProgress = false;
                    }
                });
            });
        }

        /// <summary>
        /// Rereads one table's source sheet and redraws its view. If the sheet cannot be converted,
        /// the view is left as is and the table is marked SourceSheetMissing.
        /// </summary>
        private void UpdateTable(ExcelTable table, ResultService resultService)
        {
            var reader = ExcelReader.GetExcelReader(table.FileName);
            // A null reader skips this table silently and leaves its status unchanged.
            if (reader is null)
                return;
            _parentWindow.SetProgressText(Language.GetItem("m3") + " \"" + table.SourceSheet + "\"");
            _parentWindow.SetFirstProgressValue(1d);
            reader.Convert(table, _parentWindow, resultService, out var result);
            if (!result)
            {
                // The new status is stored through UpdateExtensibleData so it remains on the view.
                table.TableStatus = TableStatus.SourceSheetMissing;
                RenbeRiaEvent.Run(
                    () => SafeExecute.Execute(() => DrawTableService.UpdateExtensibleData(table)));
            }
            else
            {
                _parentWindow.SetProgressText(Language.GetItem("m30") + " \"" + table.SourceSheet + "\"");
                // The view is cleared before DrawTable draws the new data into the same table.
                DrawTableService.ClearView(table.ViewId);
                DrawTableService.DrawTable(
                    reader.XTable, table, _parentWindow, resultService);
            }
            // Reached on both branches, so the reader is released after either outcome.
            reader.Dispose();
        }

        /// <summary>
        /// Puts both bars at 0 of 1 and clears the progress text.
        /// </summary>
        private void ResetProgress()
        {
            _parentWindow.SetFirstProgressMaximum(1d);
            _parentWindow.SetFirstProgressValue(0d);
            _parentWindow.SetSecondProgressMaximum(1d);
            _parentWindow.SetSecondProgressValue(0d);
            _parentWindow.SetProgressText(string.Empty);
        }

        private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            var doc = e.Document;
            // A null document is ignored, and the stored hash is not updated.
            if (doc is null)
                return;
            var newDocHashCode = doc.GetHashCode();
            // Only a change of document rebuilds the list. A family document keeps it empty and
            // only raises IsInFamilyDocument, while a project document reloads its tables.
            if (_currentDocHashCode != newDocHashCode)
            {
                ExcelTables.Clear();
                if (doc.IsFamilyDocument)
                {
                    IsInFamilyDocument = true;
                }
                else
                {
                    IsInFamilyDocument = false;
                    LoadDataFromCurrentRevitDoc();
                }
            }

            // Updated after each non-null activation, so the next call compares against this
            // document.
            _currentDocHashCode = newDocHashCode;
        }

        private void Search()
        {
            // An empty search shows every table.
            if (string.IsNullOrEmpty(SearchValue))
            {
                foreach (var table in ExcelTables)
                {
                    table.IsVisible = true;
                }
            }
            else
            {
                foreach (var table in ExcelTables)
                {
                    // Case-insensitive substring match on the name, or on the file name when there
                    // is one. For example, "pipe" matches a table named "Pipe schedule" or a file
                    // path containing "PIPES".
                    table.IsVisible = table.Name.IndexOf(SearchValue, StringComparison.OrdinalIgnoreCase) > -1 ||
                                      (!string.IsNullOrEmpty(table.FileName) && 
                                       table.FileName.IndexOf(SearchValue, StringComparison.OrdinalIgnoreCase) > -1);
                }
            }

            // A selection that the filter hid is cleared, so commands do not act on a table the
            // user cannot see.
            if (SelectedExcelTable != null && !SelectedExcelTable.IsVisible)
                SelectedExcelTable = null;
        }
    }
}
