using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace dorsaNix.Models.ConditionTableColumns
{
    /// <summary>
    /// Построение ячеек и столбцов таблиц условий и результатов классификации
    /// </summary>
    internal static class UiBuildHelper
    {
        /// <summary>
        /// Шаблон ячейки с площадью
        /// </summary>
        /// <param name="columnName">Имя столбца в таблице данных</param>
        /// <param name="isReadOnly">Только для чтения</param>
        public static DataTemplate GetDataTemplateForAreaCell(string columnName, bool isReadOnly) =>
            GetDataTemplateForEditCell(columnName, isReadOnly, TextAlignment.Right);

        /// <summary>
        /// Шаблон ячейки с целым числом
        /// </summary>
        /// <param name="columnName">Имя столбца в таблице данных</param>
        /// <param name="isReadOnly">Только для чтения</param>
        public static DataTemplate GetDataTemplateForIntegerCell(string columnName, bool isReadOnly) =>
            GetDataTemplateForEditCell(columnName, isReadOnly, TextAlignment.Right);

        /// <summary>
        /// Шаблон ячейки с текстом
        /// </summary>
        /// <param name="columnName">Имя столбца в таблице данных</param>
        /// <param name="isReadOnly">Только для чтения</param>
        public static DataTemplate GetDataTemplateForStringCell(string columnName, bool isReadOnly) =>
            GetDataTemplateForEditCell(columnName, isReadOnly, TextAlignment.Left);

        /// <summary>
        /// Шаблон ячейки с отметкой ошибки строки: видимость берется из значения столбца
        /// </summary>
        /// <param name="columnName">Имя столбца ошибки в таблице данных</param>
        public static DataTemplate GetDataTemplateForErrorCell(string columnName)
        {
            var textBlock = new FrameworkElementFactory(typeof(TextBlock));
            textBlock.SetValue(TextBlock.TextProperty, "!");
            textBlock.SetValue(TextBlock.ForegroundProperty, System.Windows.Media.Brushes.Red);
            textBlock.SetBinding(UIElement.VisibilityProperty, new Binding($"[{columnName}]"));
            return new DataTemplate { VisualTree = textBlock };
        }

        /// <summary>
        /// Столбец результата классификации квартиры по таблице условий
        /// </summary>
        /// <param name="conditionTableName">Имя таблицы условий</param>
        public static DataGridColumn GetClassificationResultColumn(string conditionTableName)
        {
            return new DataGridTextColumn
            {
                Header = conditionTableName,
                IsReadOnly = true,
                Binding = new Binding($"{nameof(Flat.ClassificationResults)}[{conditionTableName}]") { Mode = BindingMode.OneWay }
            };
        }

        private static DataTemplate GetDataTemplateForEditCell(string columnName, bool isReadOnly, TextAlignment alignment)
        {
            var textBox = new FrameworkElementFactory(typeof(TextBox));
            textBox.SetValue(System.Windows.Controls.Primitives.TextBoxBase.IsReadOnlyProperty, isReadOnly);
            textBox.SetValue(TextBox.TextAlignmentProperty, alignment);
            textBox.SetBinding(TextBox.TextProperty, new Binding($"[{columnName}]")
            {
                Mode = isReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            return new DataTemplate { VisualTree = textBox };
        }
    }
}
