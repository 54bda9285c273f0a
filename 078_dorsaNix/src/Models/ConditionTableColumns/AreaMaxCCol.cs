/*
 * Describes the condition column for an upper area limit. It has a fixed localized name and
 * description, can be removed, may appear several times and starts at 0.0. Its grid column is a
 * template column that uses the area cell template.
 */
using dorsaNix.Models.SettingsParts;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using System.Windows.Controls;

namespace dorsaNix.Models.ConditionTableColumns
{
    /// <summary>
    /// Параметр: Верхнее ограничение площади
    /// </summary>
    internal class AreaMaxCCol : ObservableObject, IConditionTableColumn
    {
        public string DisplayFullName { get; } = Language.GetItem("h30");
        public string Discription { get; } = Language.GetItem("h222");
        public bool CanBeRemoved => true;
        public bool CanBeMultiply => true;

        public string Caption { get; set; }
        public string ColumnName { get; set; }
        /// <summary>
        /// A boxed double (0d), not an int, so the default matches the numeric area cells.
        /// </summary>
        public object DefaultValue => 0d;

        public DataGridColumn GetDataGridColumn(string dataTableColumnName, bool isReadOnly)
        {
            // The header has two lines: the caption, or a generic localized text when the caption
            // is null or empty, then a newline and a localized suffix. For example, caption "A"
            // gives "A\n" plus that suffix.
            return new DataGridTemplateColumn
            {
                Header = string.IsNullOrEmpty(Caption) ?
                    $"{Language.GetItem("h215")}\n{Language.GetItem("h129")}" :
                    $"{Caption}\n{Language.GetItem("h129")}",
                SortMemberPath = dataTableColumnName,
                CellTemplate = UiBuildHelper.GetDataTemplateForAreaCell(dataTableColumnName, isReadOnly)
            };
        }
    }
}
