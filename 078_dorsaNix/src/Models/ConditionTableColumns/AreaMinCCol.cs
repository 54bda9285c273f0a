/*
 * Describes the condition column for a lower area limit. It mirrors the upper-limit column except
 * for its localized texts and header suffix. It can be removed, may appear several times, starts
 * at 0.0 and uses the area cell template.
 */
using dorsaNix.Models.SettingsParts;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using System.Windows.Controls;

namespace dorsaNix.Models.ConditionTableColumns
{
    /// <summary>
    /// Параметр: Нижнее ограничение площади
    /// </summary>
    internal class AreaMinCCol : ObservableObject, IConditionTableColumn
    {
        public string DisplayFullName { get; } = Language.GetItem("h28");
        public string Discription { get; } = Language.GetItem("h221");
        public bool CanBeRemoved => true;
        public bool CanBeMultiply => true;

        public string Caption { get; set; }
        public string ColumnName { get; set; }
        /// <summary>
        /// The 0d literal makes the boxed default a double rather than an int.
        /// </summary>
        public object DefaultValue => 0d;

        public DataGridColumn GetDataGridColumn(string dataTableColumnName, bool isReadOnly)
        {
            // The second header line is always the localized suffix. The first line falls back to
            // generic text when the caption is null or empty, so an uncaptioned copy still gets a
            // readable two-line header.
            return new DataGridTemplateColumn
            {
                Header = string.IsNullOrEmpty(Caption) ?
                    $"{Language.GetItem("h215")}\n{Language.GetItem("h128")}" :
                    $"{Caption}\n{Language.GetItem("h128")}",
                SortMemberPath = dataTableColumnName,
                CellTemplate = UiBuildHelper.GetDataTemplateForAreaCell(dataTableColumnName, isReadOnly)
            };
        }
    }
}
