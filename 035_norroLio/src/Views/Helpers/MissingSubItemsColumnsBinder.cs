/*
 * Attached property that rebuilds all columns of a DataGrid of sub-item rows when its ColumnInfo
 * source changes: first a localized column bound to PropName, then one star-sized column per
 * document. Each per-document cell shows RowValueConverter text with CheckExistence on. A
 * DataTrigger turns the cell background red when MissingItemsValueConverter yields false for that
 * DocId.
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
    /// для <see cref="MissingSubItemRow"/>
    /// </summary>
    public class MissingSubItemsColumnsBinder
    {
        public static readonly DependencyProperty ColumnsSourceProperty =
            DependencyProperty.RegisterAttached(
                "ColumnsSource",
                typeof(IEnumerable<ColumnInfo>),
                typeof(MissingSubItemsColumnsBinder),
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

            // All columns are cleared and the PropName column is added first again, so it remains
            // even with a null source.
            dg.Columns.Clear();
            dg.Columns.Add(new DataGridTextColumn
            {
                Header = Language.GetItem("t97"),
                Binding = new Binding("PropName"),
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                MinWidth = 85,
            });

            if (e.NewValue is not IEnumerable<ColumnInfo> cols)
                return;

            // Resolved once per rebuild and shared by all generated columns; FindResource throws
            // if either key is not in reach of the grid.
            var lightRed = (SolidColorBrush)dg.FindResource("LightRedBrush");
            var cellStyle = (Style)dg.FindResource("EllipsisWithTooltip");

            foreach (var col in cols)
            {
                var highlight = new Style(typeof(DataGridCell));

                // For a PivotRow, the converter returns whether Values[DocId] equals "True", so a
                // cell holding "False" or any other string turns red. A missing id yields "-",
                // which never equals false and leaves the cell plain.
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

                // CheckExistence makes a PivotRow's "True" string show as localized t95 and any
                // other stored string as t96; for example, a stored "False" shows t96 on a red
                // cell.
                var textBinding = new Binding(".")
                {
                    Converter = new RowValueConverter(col.DocId)
                    {
                        CheckExistence = true,
                    },
                };

                // SortMemberPath points at the raw Values entry, so sorting follows the stored
                // strings, not the localized text shown.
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
