/*
 * Attached property that rebuilds every column of a DataGrid of missing sub-items whenever
 * ColumnsSource changes. The first column binds PropName, and one column per ColumnInfo follows.
 * Document cells are highlighted with LightRedBrush when MissingItemsValueConverter reports the
 * entry absent for that document. Their text comes from a RowValueConverter with CheckExistence
 * on, so pivot rows show the t95 or t96 text instead of the raw string.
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
    /// Данные по колонкам из сравнения подэлементов
    /// </summary>
    public class MissingSubItemsColumnsBinder
    {
        public static readonly DependencyProperty ColumnsSourceProperty =
            DependencyProperty.RegisterAttached(
                "ColumnsSource",
                typeof(IEnumerable<ColumnInfo>),
                typeof(MissingSubItemsColumnsBinder),
                new PropertyMetadata(null, OnColumnsChanged));
        
        public static void SetColumnsSource(DependencyObject obj, IEnumerable<ColumnInfo> value) =>
            obj.SetValue(ColumnsSourceProperty, value);

        public static IEnumerable<ColumnInfo> GetColumnsSource(DependencyObject obj) =>
            (IEnumerable<ColumnInfo>)obj.GetValue(ColumnsSourceProperty);

        /// <summary>
        /// All columns are cleared and the name column recreated first, so a null source leaves
        /// only that column and the resource lookups below are skipped.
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
                Binding = new Binding("PropName"),
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                MinWidth = 85
            });
            
            // добавили колонки для сравнения
            if (e.NewValue is not IEnumerable<ColumnInfo> columns)
                return;

            // Fetched once from the grid's resource scope and shared by every column; FindResource
            // throws if a key is missing.
            var brush = (SolidColorBrush)grid.FindResource("LightRedBrush");

            // достали стиль для колонок
            var cellStyle = (Style)grid.FindResource("EllipsisWithTooltip");

            foreach (var columnInfo in columns)
            {
                // Each column needs its own style because the trigger's converter carries that
                // column's document id.
                var s = new Style(typeof(DataGridCell));
                // Matches only a false result; the "-" returned for rows without this document
                // never matches, so those cells keep the default background.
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

                // CheckExistence maps a stored "True" to t95 and any other string to t96, so both
                // row types show the same pair of texts.
                var binding = new Binding(".")
                {
                    Converter = new RowValueConverter(columnInfo.DocId) { CheckExistence = true }
                };

                // SortMemberPath sorts on the stored Values[docId] entry, not on the localized
                // text shown in the cell.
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
