/*
 * Attached property that rebuilds a DataGrid's comparison columns whenever ColumnsSource changes.
 * The grid's first column is kept, and everything after it is removed. One star-sized text column
 * per ColumnInfo is then appended, showing that document's value through a RowValueConverter. A
 * null source leaves only the first column.
 */
namespace norroLio.Views.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Convertes;
    using Models.Generic;

    /// <summary>
    /// Данные по колонкам из сравнения для элементов
    /// </summary>
    public class ItemsColumnsBinder
    {
        /// <summary>
        /// Registered with a change callback, so setting or rebinding the source triggers the
        /// rebuild; targets other than a DataGrid are ignored.
        /// </summary>
        public static readonly DependencyProperty ColumnsSourceProperty =
            DependencyProperty.RegisterAttached(
                "ColumnsSource",
                typeof(IEnumerable<ColumnInfo>),
                typeof(ItemsColumnsBinder),
                new PropertyMetadata(null, OnColumnsChanged));
        
        public static void SetColumnsSource(DependencyObject obj, IEnumerable<ColumnInfo> value) =>
            obj.SetValue(ColumnsSourceProperty, value);

        public static IEnumerable<ColumnInfo> GetColumnsSource(DependencyObject obj) =>
            (IEnumerable<ColumnInfo>)obj.GetValue(ColumnsSourceProperty);

        private static void OnColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not DataGrid grid)
                return;

            // удаляем все колонные дата-грида, кроме первой
            for (var i = grid.Columns.Count - 1; i > 0; i--)
            {
                // Removing from the end down to index 1 keeps the indexes valid and preserves
                // column 0; for example, with 4 columns, indexes 3, 2 and 1 go.
                grid.Columns.RemoveAt(i);
            }

            // достали стиль для колонок
            var cellStyle = (Style)grid.FindResource("EllipsisWithTooltip");

            // добавили колонки для сравнения
            if (e.NewValue is not IEnumerable<ColumnInfo> columns)
                return;
            // "EllipsisWithTooltip" is looked up before the null check, so it must be reachable
            // from the grid even when the source is cleared; FindResource throws otherwise.
            foreach (var columnInfo in columns)
            {
                var binding = new Binding(".")
                {
                    Converter = new RowValueConverter(columnInfo.DocId)
                };

                // SortMemberPath targets the row's Values entry for this document, so sorting uses
                // the stored value rather than the converted text.
                grid.Columns.Add(new DataGridTextColumn
                {
                    Header = columnInfo.Header,
                    Binding = binding,
                    Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                    MinWidth = 85,
                    ElementStyle = cellStyle,
                    CanUserSort = true,
                    SortMemberPath = $"Values[{columnInfo.DocId}]"
                });
            }
        }
    }
}
