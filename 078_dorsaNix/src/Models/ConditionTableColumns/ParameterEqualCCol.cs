/*
 * Describes a filter column that compares a parameter with a given value. It can be removed and
 * may appear several times. It starts empty and is shown in a string cell, with a localized
 * generic header when no caption is set.
 */
using dorsaNix.Models.SettingsParts;
using ModPlusAPI;
using System.Windows.Controls;

namespace dorsaNix.Models.ConditionTableColumns
{
    /// <summary>
    /// Фильтр: параметр равен указанному значению
    /// </summary>
    internal class ParameterEqualCCol : IConditionTableColumn
    {
        public string DisplayFullName { get; } = Language.GetItem("h216");
        public string Discription { get; } = Language.GetItem("h217");
        public bool CanBeRemoved => true;
        public bool CanBeMultiply => true;

        public string Caption { get; set; }
        public string ColumnName { get; set; }
        public object DefaultValue => string.Empty;

        public DataGridColumn GetDataGridColumn(string dataTableColumnName, bool isReadOnly)
        {
            return new DataGridTemplateColumn
            {
                Header = string.IsNullOrEmpty(Caption) ? Language.GetItem("h215") : Caption,
                SortMemberPath = dataTableColumnName,
                CellTemplate = UiBuildHelper.GetDataTemplateForStringCell(dataTableColumnName, isReadOnly)
            };
        }
    }
}
