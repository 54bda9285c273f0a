/*
 * Describes the target column of the condition table. It cannot be removed and may appear only
 * once. Its display name and description are empty, and it is shown as a string cell headed by its
 * caption.
 */
using dorsaNix.Models.SettingsParts;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using System.Windows.Controls;

namespace dorsaNix.Models.ConditionTableColumns
{
    /// <summary>
    /// Целевой столбец
    /// </summary>
    internal class TargetCCol : ObservableObject, IConditionTableColumn
    {
        /// <summary>
        /// Empty texts, unlike every other column here, which loads localized ones.
        /// </summary>
        public string DisplayFullName { get; } = string.Empty;
        public string Discription { get; } = string.Empty;
        /// <summary>
        /// This is the only column shown here with CanBeRemoved false.
        /// </summary>
        public bool CanBeRemoved => false;
        public bool CanBeMultiply => false;

        public string Caption { get; set; }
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
