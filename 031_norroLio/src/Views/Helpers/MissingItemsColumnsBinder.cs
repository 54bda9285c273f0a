/*
 * Attached property that rebuilds every column of a DataGrid of missing items whenever
 * ColumnsSource changes. A name column bound to Name comes first, followed by one column per
 * ColumnInfo. Each document column shows RowValueConverter text. It also gets its own cell style,
 * whose data trigger paints the background with LightRedBrush when MissingItemsValueConverter
 * reports the item as absent from that document.
 */
namespace norroLio.Views.Helpers
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using Convertes;
    using ModPlusAPI;
    using Models.Generic;

    /// <summary>
    /// Данные по колонкам из сравнения для отсутствующих элементов
    /// </summary>
    public class MissingItemsColumnsBinder
    {
        public static readonly DependencyProperty ColumnsSourceProperty =
            DependencyProperty.RegisterAttached(
                "ColumnsSource",
                typeof(IEnumerable<ColumnInfo>),
                typeof(MissingItemsColumnsBinder),
                new PropertyMetadata(null, OnColumnsChanged));
        
        public static void SetColumnsSource(DependencyObject obj, IEnumerable<ColumnInfo> value) =>
            obj.SetValue(ColumnsSourceProperty, value);

        public static IEnumerable<ColumnInfo> GetColumnsSource(DependencyObject obj) =>
            (IEnumerable<ColumnInfo>)obj.GetValue(ColumnsSourceProperty);

        /// <summary>
        /// Unlike ItemsColumnsBinder, this clears all columns and recreates the name column, so a
        /// null source still leaves that single column.
        /// </summary>
        private static void OnColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not DataGrid grid)
                return;

            // удаляем все колонные дата-грида
            grid.Columns.Clear();
            
            // Добавляем первую колонку
            grid.Columns.Add(new DataGridTextColumn
            {
                Header = Language.GetItem("t97"),
                Binding = new Binding("Name"),
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                MinWidth = 85
            });
            
            // добавили колонки для сравнения
            if (e.NewValue is not IEnumerable<ColumnInfo> columns)
                return;

            // Both resources are fetched once from the grid's resource scope and shared by all
            // columns; FindResource throws if either key cannot be found.
            var brush = (SolidColorBrush)grid.FindResource("LightRedBrush");

            // достали стиль для колонок
            var cellStyle = (Style)grid.FindResource("EllipsisWithTooltip");

            foreach (var columnInfo in columns)
            {
                // A separate style per column is needed because each trigger's converter is bound
                // to one document id.
                var s = new Style(typeof(DataGridCell));
                // The trigger fires only on a false result; rows lacking this document yield "-"
                // and keep their normal background.
                var dataTrigger = new DataTrigger
                {
                    Binding = new Binding(".")
                    {
                        Converter = new MissingItemsValueConverter(columnInfo.DocId)
                    },
                    Value = false
                };
                dataTrigger.Setters.Add(new Setter(Control.BackgroundProperty, brush));
                s.Triggers.Add(dataTrigger);

                // Without CheckExistence, pivot rows show their raw stored string, while
                // missing-item rows still show t95 or t96.
                var binding = new Binding(".")
                {
                    Converter = new RowValueConverter(columnInfo.DocId)
                };

                // Sorting goes by the Values[docId] entry rather than the displayed text.
                grid.Columns.Add(new DataGridTextColumn
                {
                    Header = columnInfo.Header,
                    Binding = binding,
                    Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                    MinWidth = 85,
                    CellStyle = s,
                    ElementStyle = cellStyle,
                    CanUserSort = true,
                    SortMemberPath = $"Values[{columnInfo.DocId}]"
                });
            }
        }
    }
}
