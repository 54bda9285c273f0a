/*
 * Describes a removable condition-table column that can be added more than once (CanBeMultiply is
 * true). New cells default to the double 0, and the grid column edits its value through an area
 * cell template. ConditionTableColumnsFactory creates it by matching this class name.
 */
using System.Windows.Controls;
using dorsaNix.Enums;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

namespace dorsaNix.Models.ConditionTableColumns
{
    internal class AreaMinCCol : ObservableObject, IConditionTableColumn
    {
        public bool CanBeRemoved => true;
        
        public bool CanBeMultiply => true;

        public string DisplayFullName { get; } = Language.GetItem("h28");

        public string Discription { get; } = Language.GetItem("h221");

        public string Caption { get; set; }

        public string ColumnName { get; set; }

        public object DefaultValue => 0d;

        /// <summary>
        /// The header has two lines. The first is Caption, or Language.GetItem("h215") when Caption
        /// is null or empty, and the second is always Language.GetItem("h128"). Sorting uses the
        /// data-table column whose name is passed in.
        /// </summary>
        public System.Windows.Controls.DataGridColumn GetDataGridColumn(string dataTableColumnName, bool isReadOnly)
        {
            var col = new DataGridTemplateColumn
            {
                Header = string.IsNullOrEmpty(Caption)
                    ? $"{Language.GetItem("h215")}\n{Language.GetItem("h128")}"
                    : $"{Caption}\n{Language.GetItem("h128")}",
                SortMemberPath = dataTableColumnName,
                CellTemplate = UiBuildHelper.GetDataTemplateForAreaCell(dataTableColumnName, isReadOnly)
            };
            return col;
        }
    }
}
