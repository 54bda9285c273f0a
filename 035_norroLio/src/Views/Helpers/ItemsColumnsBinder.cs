/*
 * Attached property that rebuilds a DataGrid's per-document columns each time a new ColumnInfo
 * collection is assigned to it. Each ColumnInfo becomes a star-sized text column whose cells bind
 * to the whole row and pass it through a RowValueConverter keyed by that column's DocId. Sorting
 * goes through the row's Values indexer with the same id, so it uses the stored value rather than
 * the displayed text.
 */
namespace norroLio.Views.Helpers
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Convertes;
    using Models.Generic;

    /// <summary>
    /// Класс для динамического создания и назначения колонок <see cref="DataGrid"/>
    /// </summary>
    public class ItemsColumnsBinder
    {
        public static readonly DependencyProperty ColumnsSourceProperty =
            DependencyProperty.RegisterAttached(
                "ColumnsSource",
                typeof(IEnumerable<ColumnInfo>),
                typeof(ItemsColumnsBinder),
                new PropertyMetadata(null, OnColumnsChanged));

        /// <summary>
        /// Sets columns source
        /// </summary>
        /// <param name="obj">DataGrid</param>
        /// <param name="value">Columns collection</param>
        public static void SetColumnsSource(DependencyObject obj, IEnumerable<ColumnInfo> value) =>
            obj.SetValue(ColumnsSourceProperty, value);

        /// <summary>
        /// Gets columns source
        /// </summary>
        /// <param name="obj">DataGrid</param>
        /// <returns>Columns collection</returns>
        public static IEnumerable<ColumnInfo> GetColumnsSource(DependencyObject obj) =>
            (IEnumerable<ColumnInfo>)obj.GetValue(ColumnsSourceProperty);

        private static void OnColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not DataGrid dg)
                return;

            // The loop stops at index 1, so column 0 is kept and only the columns after it are
            // removed before new ones are added.
            for (var i = dg.Columns.Count - 1; i > 0; i--)
            {
                dg.Columns.RemoveAt(i);
            }

            // The style is looked up before the null check, so the grid needs EllipsisWithTooltip
            // in reach even when the source is cleared, because FindResource throws when the key
            // is missing.
            var cellStyle = (Style)dg.FindResource("EllipsisWithTooltip");

            // A null or wrongly typed source leaves only the kept first column.
            if (e.NewValue is not IEnumerable<ColumnInfo> cols)
                return;

            foreach (var col in cols)
            {
                var textBinding = new Binding(".")
                {
                    Converter = new RowValueConverter(col.DocId),
                };

                dg.Columns.Add(new DataGridTextColumn
                {
                    Header = col.Header,
                    Binding = textBinding,
                    Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                    MinWidth = 85,
                    ElementStyle = cellStyle,
                    CanUserSort = true,
                    SortMemberPath = $"Values[{col.DocId}]",
                });
            }
        }
    }
}
