/*
 * Describes a removable condition-table column that can appear only once (CanBeMultiply is false).
 * Its cells hold strings edited through a string cell template, and empty strings are the default.
 */
using System.Windows.Controls;
using dorsaNix.Enums;
using ModPlusAPI;

namespace dorsaNix.Models.ConditionTableColumns
{
    internal class NotContainsRoomsCCol : IConditionTableColumn
    {
        public bool CanBeRemoved => true;

        public bool CanBeMultiply => false;

        public string DisplayFullName { get; } = Language.GetItem("h34");

        public string Discription { get; } = Language.GetItem("h218");

        /// <summary>
        /// Like ContainsRoomsCCol, the caption is preset to localized text and used directly as the
        /// header.
        /// </summary>
        public string Caption { get; set; } = Language.GetItem("h35");

        public string ColumnName { get; set; }
        
        public object DefaultValue => string.Empty;

        public System.Windows.Controls.DataGridColumn GetDataGridColumn(string dataTableColumnName, bool isReadOnly)
        {
            // There is no fallback for an empty Caption here, so clearing Caption leaves the
            // header blank.
            var col = new DataGridTemplateColumn
            {
                Header = Caption,
                SortMemberPath = dataTableColumnName,
                CellTemplate = UiBuildHelper.GetDataTemplateForStringCell(dataTableColumnName, isReadOnly)
            };
            return col;
        }
    }
}
