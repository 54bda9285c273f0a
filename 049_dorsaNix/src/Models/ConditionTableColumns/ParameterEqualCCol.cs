/*
 * Describes a removable condition-table column that can be added more than once (CanBeMultiply is
 * true). Its string cells default to empty and are edited through a string cell template.
 */
using System.Windows.Controls;
using dorsaNix.Enums;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

namespace dorsaNix.Models.ConditionTableColumns
{
    internal class ParameterEqualCCol : IConditionTableColumn
    {
        public bool CanBeRemoved => true;

        public bool CanBeMultiply => true;

        public string DisplayFullName { get; } = Language.GetItem("h216");

        public string Discription { get; } = Language.GetItem("h217");
        public string Caption { get; set; }

        public string ColumnName { get; set; }
        
        public object DefaultValue => string.Empty;

        public System.Windows.Controls.DataGridColumn GetDataGridColumn(string dataTableColumnName, bool isReadOnly)
        {
            // The header falls back to Language.GetItem("h215") when Caption is null or empty.
            // Otherwise Caption alone is shown, without the second line the area columns add.
            var col = new DataGridTemplateColumn
            {
                Header = string.IsNullOrEmpty(Caption) ? Language.GetItem("h215") : Caption,
                SortMemberPath = dataTableColumnName,
                CellTemplate = UiBuildHelper.GetDataTemplateForStringCell(dataTableColumnName, isReadOnly)
            };
            return col;
        }
    }
}
