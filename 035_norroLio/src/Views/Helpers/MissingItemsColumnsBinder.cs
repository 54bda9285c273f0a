/*
 * Attached property that rebuilds every column of a DataGrid of MissingItemRow entries whenever
 * its ColumnInfo source changes. It first adds a localized name column, then one star-sized column
 * per document. Each of these shows text from a RowValueConverter for that DocId, and its own cell
 * style turns the background LightRedBrush when MissingItemsValueConverter reports false for the
 * row.
 */
namespace norroLio.Views.Helpers
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using Convertes;
    using Models.Generic;
    using ModPlusAPI;

    /// <summary>
    /// Класс для динамического создания и назначения колонок <see cref="DataGrid"/>
    /// для <see cref="MissingItemRow"/>
    /// </summary>
    public class MissingItemsColumnsBinder
    {
        public static readonly DependencyProperty ColumnsSourceProperty =
            DependencyProperty.RegisterAttached(
                "ColumnsSource",
                typeof(IEnumerable<ColumnInfo>),
                typeof(MissingItemsColumnsBinder),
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

            // All columns are cleared and the column bound to Name is added again, so it stays
            // first even when the source is null.
            dg.Columns.Clear();
            dg.Columns.Add(new DataGridTextColumn
            {
                Header = Language.GetItem("t97"),
                Binding = new Binding("Name"),
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                MinWidth = 85,
            });

            if (e.NewValue is not IEnumerable<ColumnInfo> cols)
                return;

            // Both resources are resolved once per rebuild and shared by every generated column;
            // FindResource throws if either key is out of reach of the grid.
            var lightRed = (SolidColorBrush)dg.FindResource("LightRedBrush");
            var cellStyle = (Style)dg.FindResource("EllipsisWithTooltip");

            foreach (var col in cols)
            {
                var highlight = new Style(typeof(DataGridCell));

                // The trigger compares the converter result with false. The converter returns the
                // row's bool for this DocId, or "-" when the id is absent. With Values {1: true,
                // 2: false}, only the cell in the document 2 column turns red, and a missing id
                // leaves the cell plain.
                var highlightTrigger = new DataTrigger
                {
                    Binding = new Binding(".")
                    {
                        Converter = new MissingItemsValueConverter(col.DocId),
                    },
                    Value = false,
                };

                highlightTrigger.Setters.Add(new Setter(Control.BackgroundProperty, lightRed));

                highlight.Triggers.Add(highlightTrigger);

                // RowValueConverter maps the same bool to the localized t95 or t96 item and shows
                // "-" when the document id is missing.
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
                    CellStyle = highlight,
                    ElementStyle = cellStyle,
                    CanUserSort = true,
                    SortMemberPath = $"Values[{col.DocId}]",
                });
            }
        }
    }
}
