/*
 * Describes the forbidden-rooms condition column. It matches the required-rooms column in shape:
 * it can be removed, may appear only once, starts as an empty string and uses the string cell
 * template headed by its caption.
 */
using dorsaNix.Models.SettingsParts;
using ModPlusAPI;
using System.Windows.Controls;

namespace dorsaNix.Models.ConditionTableColumns
{
    /// <summary>
    /// Параметр: Недопустимые помещения
    /// </summary>
    internal class NotContainsRoomsCCol : IConditionTableColumn
    {
        public string DisplayFullName { get; } = Language.GetItem("h34");
        public string Discription { get; } = Language.GetItem("h218");
        public bool CanBeRemoved => true;
        public bool CanBeMultiply => false;

        /// <summary>
        /// This preset caption is also the header text, since GetDataGridColumn applies no fallback
        /// here.
        /// </summary>
        public string Caption { get; set; } = Language.GetItem("h35");
        public string ColumnName { get; set; }
        public object DefaultValue => string.Empty;

        public DataGridColumn GetDataGridColumn(string dataTableColumnName, bool isReadOnly)
        {
            return new DataGridTemplateColumn
            {
                Header = Caption,
                SortMemberPath = dataTableColumnName,
                CellTemplate = UiBuildHelper.GetDataTemplateForStringCell(dataTableColumnName, isReadOnly)
            };
        }
    }
}
