/*
 * Lets the user load an Excel sheet into a grid, copy its rows into the fields of elements
 * collected from a Revit schedule, and write them out as parameters. AddNewExcelTableCommand opens
 * a sheet picker, reads the chosen range and builds DataTable with a read-only "№" column plus
 * lettered columns. ApplyCommand groups the schedule elements by schedule row and pairs schedule
 * rows from StartFillRowNumber with data rows from StartReadRowIndex. It sets the field values in
 * memory, then calls FillParameters for every element inside one transaction. StartReadRowNumber
 * and FillEmptyValues are kept in the user config file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using fenlaLor.Model.ExcelToSchedule;
using fenlaLor.Services;
using fenlaLor.Services.ExcelToSchedule;
using fenlaLor.View;
using fenlaLor.View.ExcelToSchedule;
using fenlaLor.ViewModel.ExcelToView;
using belviRex.Services;
using ModPlusStyle.Controls;
using RenbeRia;

namespace fenlaLor.ViewModel.ExcelToSchedule
{
    /// <summary>
    /// View model for the Excel-to-schedule window; the schedule it fills is fixed at construction.
    /// </summary>
    public class ExcelToScheduleContext : ObservableObject
    {
        private readonly UserConfigFileUtils _userConfigFileUtils;
        private int _startReadRowNumber;
        /// <summary>
        /// Zero-based twin of _startReadRowNumber; both setters keep it equal to the number minus
        /// one.
        /// </summary>
        private int _startReadRowIndex;
        private readonly ViewSchedule _viewSchedule;
        private DataTable _dataTable;

        public ExcelToScheduleContext(ViewSchedule viewSchedule)
        {
            _maxRowNumber = 1;
            _startFillRowNumber = 1;
            _viewSchedule = viewSchedule;
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
            // Restores the last used start row, or 1 when nothing is stored.
            _startReadRowNumber = _userConfigFileUtils.GetValue(1, "StartReadRowNumber");
            _startReadRowIndex = _startReadRowNumber - 1;
            // The licence state is decided once, here; when the function is bought, both message
            // flags stay false.
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, out var daysLeft))
                {
                    TrialPeriodDaysLeft = daysLeft;
                    IsVisibleTrialVersionMessage = true;
                }
                else
                {
                    IsVisibleTrialVersionMessage = false;
                    IsVisibleNoLicenseMessage = true;
                }
            }
        }

        private int _maxRowNumber;
        private int _startFillRowNumber;

        public bool IsVisibleTrialVersionMessage { get; }

        public bool IsVisibleNoLicenseMessage { get; }

        public int TrialPeriodDaysLeft { get; }

        /// <summary>
        /// The 1-based first data row to read. Every set writes the value to the user config and
        /// raises change notifications for this property and StartReadRowIndex, even when the value
        /// is unchanged.
        /// </summary>
        public int StartReadRowNumber
        {
            get => _startReadRowNumber;
            set
            {
                _startReadRowNumber = value;
                OnPropertyChanged();
                _userConfigFileUtils.SetValue(value, "StartReadRowNumber");
                _startReadRowIndex = value - 1;
                OnPropertyChanged(nameof(StartReadRowIndex));
            }
        }

        /// <summary>
        /// Ignores an equal value; otherwise it updates the 1-based number, but the user config is
        /// written only by the StartReadRowNumber setter.
        /// </summary>
        public int StartReadRowIndex
        {
            get => _startReadRowIndex;
            set
            {
                if (_startReadRowIndex == value) 
                    return;
                _startReadRowIndex = value;
                OnPropertyChanged();
                _startReadRowNumber = value + 1;
                OnPropertyChanged(nameof(StartReadRowNumber));
            }
        }

        /// <summary>
        /// Row count of the loaded table, set by InitializeDataTable; it starts at 1.
        /// </summary>
        public int MaxRowNumber
        {
            get => _maxRowNumber;
            set
            {
                if (value == _maxRowNumber) 
                    return;
                _maxRowNumber = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The 1-based schedule row, meaning the group of elements that share a RowNumber, at which
        /// filling begins.
        /// </summary>
        public int StartFillRowNumber
        {
            get => _startFillRowNumber;
            set
            {
                if (_startFillRowNumber == value) 
                    return;
                _startFillRowNumber = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Read from and written to the user config on every access, with false as the default, and
        /// passed on to FillParameters.
        /// </summary>
        public bool FillEmptyValues
        {
            get => _userConfigFileUtils.GetValue(false, "FillEmptyValues");
            set
            {
                _userConfigFileUtils.SetValue(value, "FillEmptyValues"); 
                OnPropertyChanged();
            }
        }

        public DataTable DataTable
        {
            get => _dataTable;
            set
            {
                _dataTable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A new command object is built on each read of the property; it can run only after a
        /// table has been loaded.
        /// </summary>
        public ICommand ApplyCommand => new RelayCommand<ExcelToScheduleWindow>(win =>
        {
            SafeExecute.Execute(() =>
            {
                // Each group is one schedule row; GroupBy keeps the groups in the order in which
                // each RowNumber first appears.
                List<IGrouping<int, FillElement>> scheduleElements = GetScheduleElements().GroupBy(e => e.RowNumber).ToList();
                if (StartFillRowNumber > scheduleElements.Count)
                {
                    MessageBox.Show(string.Format(Language.GetItem("m31"), StartFillRowNumber, scheduleElements.Count), MessageBoxIcon.Close);
                    return;
                }

                // Drops column 0 ("№") so that field i of an element maps to lettered column i:
                // field 0 to A, field 1 to B.
                List<object[]> cells = DataTable.Rows.Cast<DataRow>().Select(row => row.ItemArray.Skip(1).ToArray()).ToList();
                int startFillIndex = StartReadRowIndex;
                // Example: with StartFillRowNumber 2 and StartReadRowNumber 3, schedule row 2 is
                // filled from data row 3 and schedule row 3 from data row 4. Every element in one
                // group receives the same data row.
                foreach (IGrouping<int, FillElement> rowNumberGrouping in scheduleElements.Skip(StartFillRowNumber - 1))
                {
                    foreach (FillElement fillElement in rowNumberGrouping)
                    {
                        for (var i = 0; i < fillElement.Fields.Count; i++)
                        {
                            var @field = fillElement.Fields[i];
                            var value = cells[startFillIndex];
                            // Fields beyond the width of the data row are left untouched.
                            if (i >= value.Length)
                                continue;
                            var val = value[i].ToString();
                            // Turns a bare LF into CRLF and leaves an existing CRLF alone: "a\nb"
                            // becomes "a\r\nb", while "a\r\nb" stays as it is.
                            val = Regex.Replace(val, @"(?<!\r)\n", "\r\n");
                            @field.Value = val;
                        }
                    }

                    startFillIndex++;
                    // Stops once the data rows run out, so later schedule rows keep the values
                    // they were collected with.
                    if (startFillIndex == cells.Count)
                        break;
                }

                var resultServices = new ResultService();
                // Both service caches are emptied before any parameter is written in this run.
                InsulationService.ClearCache();
                LossMethodsService.ClearCache();
                using (var transaction = new Transaction(ModPlus.UiApplication.ActiveUIDocument.Document))
                {
                    transaction.Start(Language.GetPluginLocalName(ModPlusConnector.Instance.Name));
                    // Every group is passed to FillParameters within the single transaction,
                    // including the groups before StartFillRowNumber that got no new values above.
                    foreach (IGrouping<int, FillElement> fillElements in scheduleElements)
                    {
                        foreach (FillElement fillElement in fillElements)
                        {
                            fillElement.FillParameters(FillEmptyValues, resultServices);
                        }
                    }
                    // The result window opens only after the commit; an exception before Commit
                    // leaves the started transaction to be rolled back when the using block
                    // disposes it.
                    transaction.Commit();
                    resultServices.Show(win);
                }
            });
        }, _ => DataTable != null);

        public ICommand AddNewExcelTableCommand => new RelayCommand<ModPlusWindow>(win =>
        {
            // A cancelled dialog yields null, which InitializeDataTable ignores, so the current
            // table stays in place.
            SafeExecute.Execute(() => { InitializeDataTable(LoadData(win)); });
        });

        /// <summary>
        /// Shows the sheet picker over the dimmed owner and returns the data of the chosen range,
        /// or null when the dialog is not confirmed.
        /// </summary>
        private ModPlusAPI.Models.Excel.ExcelSheetData LoadData(ModPlusWindow owner)
        {
            try
            {
                owner.ShowOverlay();
                var ctx = new AddNewExcelSheetContext(new List<Model.ExcelToView.ExistView>(), true);
                var win = new AddNewExcelSheetWindow(false)
                {
                    Title = Language.GetPluginLocalName(ModPlusConnector.Instance.Name),
                    Owner = owner,
                    DataContext = ctx
                };
                if (win.ShowDialog() != true) 
                    return null;
                return ExcelReader.GetExcelReader(ctx.FileName).GetData(ctx.SelectedSheetName, ctx.GetImportRange());
            }
            finally
            {
                // Runs on success, cancel and exception alike, so the owner's overlay is always
                // removed.
                owner.HideOverlay();
            }
        }

        private void InitializeDataTable(ModPlusAPI.Models.Excel.ExcelSheetData excelSheetData)
        {
            if (excelSheetData == null) 
                return;
            // Captured before the table changes and applied again at the end. A stored row beyond
            // the new row count falls back to 1: 10 with a 6-row sheet gives 1.
            var saveStartReadRowNumber = StartReadRowNumber;
            var dataTable = new DataTable();
            // The widest row sets the column count, and shorter rows are padded with empty strings
            // below.
            var maxColumnNumber = excelSheetData.Select(r => r.Count).Max();
            // Column 0 holds the 1-based row position and is read-only in the grid; ApplyCommand
            // skips it.
            dataTable.Columns.Add("№", typeof(string));
            dataTable.Columns[0]!.ReadOnly = true;
            for (var i = 0; i < maxColumnNumber; i++)
            {
                string columnName = GetExcelColumnName(i);
                dataTable.Columns.Add(columnName, typeof(string));
            }

            for (var i = 0; i < excelSheetData.RowCount; i++)
            {
                var row = excelSheetData[i];
                var dataTableRow = dataTable.NewRow();
                dataTableRow[0] = i + 1;

                for (var iCell = 0; iCell < maxColumnNumber; iCell++)
                {
                    if (iCell < row.Count)
                        dataTableRow[iCell + 1] = row[iCell].Value;
                    else
                        // если в строке ячеек меньше, чем столбцов, - недостающие ячейки остаются пустыми.
                        dataTableRow[iCell + 1] = string.Empty;
                }

                dataTable.Rows.Add(dataTableRow);
            }

            DataTable = dataTable;
            MaxRowNumber = dataTable.Rows.Count;
            StartReadRowNumber = saveStartReadRowNumber > MaxRowNumber ? 1 : saveStartReadRowNumber;
        }

        /// <summary>
        /// Converts a zero-based column position to letters in bijective base 26: 0 gives "A", 25
        /// gives "Z", 27 gives "AB".
        /// </summary>
        private string GetExcelColumnName(int index)
        {
            if (index < 0) 
                throw new ArgumentOutOfRangeException("index");
            string res = string.Empty;
            index++;

            // Trace for 27: index becomes 28; (28-1)%26 = 1 gives "B"; the next index is (28-1)/26
            // = 1, which gives "A"; the result is "AB".
            for (; index > 0; index = (index - 1) / 26)
            {
                var mod = (index - 1) % 26;
                var ch = Convert.ToChar(65 + mod);
                res = ch + res;
            }

            return res;
        }

        /// <summary>
        /// A new collector service is created on each call; ApplyCommand calls this once per run.
        /// </summary>
        private IEnumerable<FillElement> GetScheduleElements()
        {
            return new CollectElementsInScheduleService().CollectElementsInSchedule(_viewSchedule);
        }
    }
}
