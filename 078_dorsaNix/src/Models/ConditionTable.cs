/*
 * Holds one condition table as a DataTable that is shown in a WPF DataGrid, and keeps the two in
 * step. The DataTable setter makes sure an error-flag column sits at ordinal 0 and a target column
 * at ordinal 1. It also hooks ColumnChanged, so edits to the room-condition columns flip that
 * row's error flag. The row commands change the DataTable directly. EditColumnsCommand reshapes
 * the columns through a dialog and then rebuilds the grid. SetDataGrid must be called before
 * BuildDataGridColumns or a header rename can reach the grid, and grid column positions are
 * expected to mirror DataTable ordinals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls.Dialogs;
using dorsaNix.Contexts;
using dorsaNix.Contexts.Parts;
using dorsaNix.Models.ConditionTableColumns;
using dorsaNix.Utils;
using dorsaNix.View;
using dorsaNix.View.Controls;

namespace dorsaNix.Models
{
    /// <summary>
    /// Таблица условий расчета округленной площади
    /// </summary>
    public class ConditionTable : ObservableObject, ICloneable<ConditionTable>
    {
        private string _name;
        private bool _isChecked;
        private string _targetParameter;
        private DataTable _dataTable;
        private DataGrid _dataGrid;
        /// <summary>
        /// Name of the per-row column that stores a Visibility value for the error cell. It is kept
        /// at ordinal 0, is never removed by column editing and is not offered in the edit dialog.
        /// </summary>
        private readonly string _errorColumnName = "ErrorDataColumn";

        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionTable"/> class.
        /// </summary>
        public ConditionTable()
        {
            // Goes through the DataTable setter, so even a fresh table gets the error and target
            // columns and the ColumnChanged handler.
            DataTable = new DataTable("ConditionTable");
        }

        /// <summary> Название таблицы </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary> Включено </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value) 
                    return;
                _isChecked = value;
                OnPropertyChanged();
            }
        }

        /// <summary> Округленная площадь </summary>
        public string TargetParameter
        {
            get => _targetParameter;
            set
            {
                if (_targetParameter == value) 
                    return;
                _targetParameter = value;
                OnPropertyChanged();
                // Runs after the change notification. It does nothing until a grid is attached and
                // built, and an empty value restores the default localized caption.
                RenameTargetParameterColumn(value);
            }
        }

        /// <summary> Данные таблицы </summary>
        public DataTable DataTable
        {
            get => _dataTable;
            set
            {
                _dataTable = value;
                // Every table assigned here gets the handler, so a cloned table also validates
                // condition edits.
                _dataTable.ColumnChanged += DataTableOnColumnChanged;
                // столбец цели должен иметь индекс 1
                // сообщение об ошибке всегда до всех вычисляемых столбцов 
                if (!_dataTable.Columns.Contains("TargetCCol"))
                {
                    // Columns are added only when missing. A table that already has them, as the
                    // schema copy in Clone does, keeps their values and captions.
                    var colTargetCCol =_dataTable.Columns.Add("TargetCCol");
                    colTargetCCol.Caption = Language.GetItem("h215");
                    colTargetCCol.DefaultValue = string.Empty;
                }

                if (!_dataTable.Columns.Contains(_errorColumnName))
                {
                    var errorDataColumn = _dataTable.Columns.Add(_errorColumnName);
                    errorDataColumn.DefaultValue = Visibility.Collapsed;
                }

                // Ordinals are fixed after both checks: error first, target second, and every
                // other column after them, whatever order the assigned table had.
                DataTable.Columns[_errorColumnName].SetOrdinal(0);
                DataTable.Columns["TargetCCol"].SetOrdinal(1);
            }
        }

        /// <summary> Добавить строку </summary>
        public ICommand AddNewRowCommand => new RelayCommand(
            () => SafeExecute.Execute(
                () =>
                {
                    // An empty value array leaves every cell at its column default, such as an
                    // empty string in the target column.
                    DataTable.Rows.Add(Array.Empty<object>());
                }));

        /// <summary> Дублировать строку </summary>
        public ICommand DuplicateRowCommand => new RelayCommand<IList<object>>(
            objects => SafeExecute.Execute(
                () =>
                {
                    // The selection is copied with ToList, so the loop runs over a fixed list
                    // while rows are inserted. Each copy goes in at the original's index and
                    // pushes the original down: for a row at index 2, the copy ends up at 2 and
                    // the original at 3.
                    foreach (var obj in objects.OfType<DataRowView>().ToList())
                    {
                        var index = DataTable.Rows.IndexOf(obj.Row);
                        var tableNewRow = DataTable.NewRow();
                        tableNewRow.ItemArray = (object[])obj.Row.ItemArray.Clone();
                        DataTable.Rows.InsertAt(tableNewRow, index);
                    }
                }));

        /// <summary> Команда удаления строк </summary>
        public ICommand RemoveRowsCommand => new RelayCommand<IList<object>>(
            objects => SafeExecute.Execute(
                () =>
                {
                    // Copied to a list first, so removing rows does not change the sequence being
                    // looped over.
                    foreach (var obj in objects.OfType<DataRowView>().ToList())
                    {
                        DataTable.Rows.Remove(obj.Row);
                    }
                }));

        /// <summary>
        /// Moves the grid's selected row one place up by replacing it with a copy: rows A, B, C
        /// with C selected (index 2) become A, C, B. Nothing happens for the first row or when the
        /// selection is not a DataRowView. Re-selecting Items[index - 1] assumes the grid shows
        /// rows in DataTable order.
        /// </summary>
        public ICommand MoveRowUpCommand => new RelayCommand<DataGrid>(
            dataGrid => SafeExecute.Execute(
                () =>
                {
                    if (dataGrid.SelectedItem is DataRowView obj)
                    {
                        var index = DataTable.Rows.IndexOf(obj.Row);
                        if (index > 0)
                        {
                            var tableNewRow = DataTable.NewRow();
                            tableNewRow.ItemArray = (object[])obj.Row.ItemArray.Clone();
                            // The original is removed before the copy is inserted, so index - 1 is
                            // the slot just above where it was.
                            DataTable.Rows.Remove(obj.Row);
                            DataTable.Rows.InsertAt(tableNewRow, index - 1);
                            dataGrid.SelectedItem = dataGrid.Items[index - 1];
                        }
                    }
                }));

        /// <summary>
        /// Moves the selected row one place down. A, B, C with A selected becomes B, A, C: after A
        /// (index 0) is removed, the copy goes in at index 1. The last row stays where it is.
        /// </summary>
        public ICommand MoveRowDownCommand => new RelayCommand<DataGrid>(
            dataGrid => SafeExecute.Execute(
                () =>
                {
                    if (dataGrid.SelectedItem is DataRowView obj)
                    {
                        var index = DataTable.Rows.IndexOf(obj.Row);
                        if (index < DataTable.Rows.Count - 1)
                        {
                            var tableNewRow = DataTable.NewRow();
                            tableNewRow.ItemArray = (object[])obj.Row.ItemArray.Clone();
                            DataTable.Rows.Remove(obj.Row);
                            DataTable.Rows.InsertAt(tableNewRow, index + 1);
                            dataGrid.SelectedItem = dataGrid.Items[index + 1];
                        }
                    }
                }));

        /// <summary>
        /// Opens a dialog listing the columns that can be removed: the error column is excluded,
        /// and each remaining column is mapped through ConditionTableColumnsFactory and filtered by
        /// CanBeRemoved. The first callback receives the edited context as _ and applies it; the
        /// second only closes the dialog.
        /// </summary>
        public ICommand EditColumnsCommand => new RelayCommand<MainWindow>(
            win => SafeExecute.Execute(
                () =>
                {
                    var customDialog = new CustomDialog { Title = Language.GetItem("h206") };
                    var model = new EditClassificationConditionColumnsContext(
                        _ =>
                        {
                            DialogManager.HideMetroDialogAsync(win, customDialog);

                            // удаляем лишние столбцы
                            for (int i = DataTable.Columns.Count - 1; i >= 0; i--)
                            {
                                if (DataTable.Columns[i].ColumnName == "TargetCCol" ||
                                    DataTable.Columns[i].ColumnName == _errorColumnName)
                                    continue;
                                if (!_.ConditionTableColumns.Any(c => c.ColumnName == DataTable.Columns[i].ColumnName))
                                    DataTable.Columns.RemoveAt(i);
                            }

                            // добавляем недостающие
                            foreach (var conditionTableColumn in _.ConditionTableColumns)
                            {
                                if (!DataTable.Columns.Contains(conditionTableColumn.ColumnName))
                                {
                                    // New columns start with the context caption; default values
                                    // and order are set in the next loop.
                                    var addedColumn = DataTable.Columns.Add(conditionTableColumn.ColumnName);
                                    addedColumn.Caption = conditionTableColumn.Caption;
                                }
                            }

                            // перестанавливаем порядок столбцов в соответствии с порядком в контексте и устанавливаем дополнительные свойства
                            for (var i = 0; i < _.ConditionTableColumns.Count; i++)
                            {
                                var addedColumn = DataTable.Columns[_.ConditionTableColumns[i].ColumnName];
                                addedColumn.Caption = _.ConditionTableColumns[i].Caption;
                                addedColumn.DefaultValue = _.ConditionTableColumns[i].DefaultValue;
                                // Places the context columns at ordinals 0..n-1 in context order,
                                // which pushes the two fixed columns behind them until they are
                                // moved back below.
                                addedColumn.SetOrdinal(i);
                            }

                            // Example with context columns X and Y: after the loop the order is X,
                            // Y, error, target, and these two calls turn it into error, target, X,
                            // Y.
                            DataTable.Columns[_errorColumnName].SetOrdinal(0);
                            DataTable.Columns["TargetCCol"].SetOrdinal(1);
                            // Grid columns are rebuilt from scratch so they line up with the new
                            // DataTable ordinals.
                            BuildDataGridColumns(win);
                        },
                        () => DialogManager.HideMetroDialogAsync(win, customDialog),
                        DataTable.Columns.OfType<DataColumn>()
                            .Where(c => c.ColumnName != _errorColumnName)
                            .Select(c => ConditionTableColumnsFactory.Get(c.ColumnName, c.Caption))
                            .Where(c => c.CanBeRemoved));
                    customDialog.Content = new EditClassificationConditionColumnsControl { DataContext = model };

                    DialogManager.ShowMetroDialogAsync(win, customDialog);
                }));

        public void SetDataGrid(DataGrid dataGrid)
        {
            // Stored for BuildDataGridColumns and RenameTargetParameterColumn; neither can reach a
            // grid until this has been called.
            _dataGrid = dataGrid;
        }

        /// <summary>
        /// Creates one grid column per DataTable column in ordinal order, so grid column i
        /// corresponds to DataTable column i.
        /// </summary>
        public void BuildDataGridColumns(MainWindow win)
        {
            SafeExecute.Execute(
                () =>
                {
                    _dataGrid.Columns.Clear();
                    foreach (DataColumn column in DataTable.Columns)
                    {
                        // если это колонка, о которой идет речь, поместить ее в CellTemplate
                        if (column.ColumnName == _errorColumnName)
                        {
                            // The error column becomes a template column that shows the error
                            // cell. It is inserted at 0, which is also its DataTable ordinal.
                            _dataGrid.Columns.Insert(0, new DataGridTemplateColumn
                            {
                                CellTemplate = UiBuildHelper.GetDataTemplateForErrorCell(_errorColumnName)
                            });
                        }
                        else
                        {
                            var ctc = ConditionTableColumnsFactory.Get(column.ColumnName, column.Caption);
                            // The window's DataContext is cast to MainContext, and its storage
                            // file's IsEnabledEditConfigurations flag is passed, negated, to the
                            // column factory.
                            var dataGridColumn = ctc.GetDataGridColumn(column.ColumnName, !((MainContext)win.DataContext).StorageFile.IsEnabledEditConfigurations);
                            _dataGrid.Columns.Add(dataGridColumn);
                        }
                    }
                });
        }

        /// <summary>
        /// ColumnChanged is raised after a value is set, and only the two room-condition columns
        /// are checked. Writing the error cell raises the event again, but for the error column,
        /// which the switch ignores, so it does not loop.
        /// </summary>
        private void DataTableOnColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            switch (e.Column.ColumnName)
            {
                case "ContainsRoomsCCol":
                case "NotContainsRoomsCCol":
                    // Null-free empty text counts as valid and collapses the error cell. A
                    // condition with a number but no operator, such as Kitchen(5), makes the cell
                    // visible.
                    e.Row[_errorColumnName] = ContainRoomCondition.IsValidConditionString(e.ProposedValue.ToString()) 
                        ? Visibility.Collapsed 
                        : Visibility.Visible;
                    break;
            }
        }

        private void RenameTargetParameterColumn(string header)
        {
            // Returns early while no grid is attached or built, for example when Clone sets
            // TargetParameter on a new instance.
            if (DataTable is null ||
                _dataGrid is null ||
                DataTable.Columns.Count == 0 ||
                _dataGrid.Columns.Count == 0)
                return;
            if (string.IsNullOrEmpty(header))
                header = Language.GetItem("h215");

            var column = DataTable.Columns["TargetCCol"];
            column.Caption = header;
            // The target column's DataTable index is reused as the grid index. This holds because
            // BuildDataGridColumns adds grid columns in DataTable order.
            _dataGrid.Columns[DataTable.Columns.IndexOf(column)].Header = header;
        }

        public ConditionTable Clone()
        {
            // TargetParameter is set while the clone has no grid, so no header rename happens.
            // DataTable.Clone copies only the schema and replaces the table made by the
            // constructor.
            var clone = new ConditionTable
            {
                Name = Name,
                IsChecked = IsChecked,
                TargetParameter = TargetParameter,
                DataTable = DataTable.Clone()
            };
            // ImportRow copies each row's values and row state into the cloned table, so the clone
            // holds its own DataRow objects.
            foreach (DataRow row in DataTable.Rows)
            {
                clone.DataTable.ImportRow(row);
            }

            return clone;
        }
    }
}
