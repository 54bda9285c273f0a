/*
 * Describes the required-rooms condition column. It can be removed but may appear only once. It
 * starts as an empty string and is shown through the string cell template, headed by its caption
 * as is.
 */
using dorsaNix.Models.SettingsParts;
using ModPlusAPI;
using System.Windows.Controls;

namespace dorsaNix.Models.ConditionTableColumns
{
    /// <summary>
    /// Параметр: Обязательные помещения
    /// </summary>
    internal class ContainsRoomsCCol : IConditionTableColumn
    {
        public string DisplayFullName { get; } = Language.GetItem("h32");
        public string Discription { get; } = Language.GetItem("h219");
        public bool CanBeRemoved => true;
        public bool CanBeMultiply => false;

        /// <summary>
        /// A localized caption is preset. It is replaced when the column is built through
        /// ConditionTableColumnsFactory.Get.
        /// </summary>
        public string Caption { get; set; } = Language.GetItem("h33");
        public string ColumnName { get; set; }
        /// <summary>
        /// Empty text, the starting value of a new string cell.
        /// </summary>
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
