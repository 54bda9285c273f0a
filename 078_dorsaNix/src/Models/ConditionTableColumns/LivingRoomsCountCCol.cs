/*
 * Describes the living-room-count condition column. It can be removed but may appear only once. It
 * uses an integer cell template, and its header is the caption with no fallback or second line.
 */
using dorsaNix.Models.SettingsParts;
using ModPlusAPI;
using System.Windows.Controls;

namespace dorsaNix.Models.ConditionTableColumns
{
    /// <summary>
    /// Параметр: Количество жилых комнат
    /// </summary>
    internal class LivingRoomsCountCCol : IConditionTableColumn
    {
        public string DisplayFullName { get; } = Language.GetItem("h26");
        public string Discription { get; } = Language.GetItem("h220");
        public bool CanBeRemoved => true;
        public bool CanBeMultiply => false;

        /// <summary>
        /// The preset caption becomes the header. A null caption passed to
        /// ConditionTableColumnsFactory.Get leaves the header empty.
        /// </summary>
        public string Caption { get; set; } = Language.GetItem("h27");
        public string ColumnName { get; set; }
        /// <summary>
        /// A boxed int 0, matching the integer cell template, unlike the 0d default of the area
        /// columns.
        /// </summary>
        public object DefaultValue => 0;

        public DataGridColumn GetDataGridColumn(string dataTableColumnName, bool isReadOnly)
        {
            return new DataGridTemplateColumn
            {
                Header = Caption,
                SortMemberPath = dataTableColumnName,
                CellTemplate = UiBuildHelper.GetDataTemplateForIntegerCell(dataTableColumnName, isReadOnly)
            };
        }
    }
}
