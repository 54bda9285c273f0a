/*
 * Describes a removable condition-table column that can appear only once (CanBeMultiply is false).
 * Its cells are edited through an integer cell template.
 */
using System.Windows.Controls;
using dorsaNix.Enums;
using ModPlusAPI;

namespace dorsaNix.Models.ConditionTableColumns
{
    internal class LivingRoomsCountCCol : IConditionTableColumn
    {
        public bool CanBeRemoved => true;
        
        public bool CanBeMultiply => false;

        public string DisplayFullName { get; } = Language.GetItem("h26");

        public string Discription { get; } = Language.GetItem("h220");

        public string Caption { get; set; } = Language.GetItem("h27");

        public string ColumnName { get; set; }

        /// <summary>
        /// The default is a boxed int 0, not the double 0 used by the area columns, so it matches
        /// the integer template.
        /// </summary>
        public object DefaultValue => 0;

        public System.Windows.Controls.DataGridColumn GetDataGridColumn(string dataTableColumnName, bool isReadOnly)
        {
            // The header is Caption as is, which starts with localized text. Sorting is bound to
            // the given data-table column name.
            var col = new DataGridTemplateColumn
            {
                Header = Caption,
                SortMemberPath = dataTableColumnName,
                CellTemplate = UiBuildHelper.GetDataTemplateForIntegerCell(dataTableColumnName, isReadOnly)
            };
            return col;
        }
    }
}
