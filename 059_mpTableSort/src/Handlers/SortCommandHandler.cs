using Autodesk.AutoCAD.DatabaseServices;
using mpTableSort.Models;
using mpTableSort.Services;
using ModPlusAPI;
using ModPlusAPI.Windows;

namespace mpTableSort.Handlers
{
    /// <summary>
    /// Command handler for sorting operations
    /// </summary>
    public static class SortCommandHandler
    {
        /// <summary>
        /// Sorts rows cells in selected rows in ascending order
        /// </summary>
        /// <param name="table">Table to sort rows cells</param>
        public static void SortRowsCellsAscending(Table table) => SortRowsCells(table, true, false);
        
        /// <summary>
        /// Sorts rows cells in selected rows in descending order
        /// </summary>
        /// <param name="table">Table to sort rows cells</param>
        public static void SortRowsCellsDescending(Table table) => SortRowsCells(table, false, false);
        
        /// <summary>
        /// Sorts column cells in selected columns in ascending order
        /// </summary>
        /// <param name="table">Table to sort column cells</param>
        public static void SortColumnsCellsAscending(Table table) => SortColumnsCells(table, true, false);
        
        /// <summary>
        /// Sorts column cells in selected columns in descending order
        /// </summary>
        /// <param name="table">Table to sort column cells</param>
        public static void SortColumnsCellsDescending(Table table) => SortColumnsCells(table, false, false);
        
        /// <summary>
        /// Sorts rows in selected rows depending on the value of a given column in ascending order
        /// </summary>
        /// <param name="table">Table to sort rows</param>
        public static void SortRowsAscending(Table table) => SortRows(table, true, false);
        
        /// <summary>
        /// Sorts rows in selected rows depending on the value of a given column in descending order
        /// </summary>
        /// <param name="table">Table to sort rows</param>
        public static void SortRowsDescending(Table table) => SortRows(table, false, false);
        
        /// <summary>
        /// Sorts columns in selected columns depending on the value of a given row in ascending order
        /// </summary>
        /// <param name="table">Table to sort columns</param>
        public static void SortColumnsAscending(Table table) => SortColumns(table, true, false);
        
        /// <summary>
        /// Sorts columns in selected columns depending on the value of a given row in descending order
        /// </summary>
        /// <param name="table">Table to sort columns</param>
        public static void SortColumnsDescending(Table table) => SortColumns(table, false, false);
        
        /// <summary>
        /// Sorts rows cells in selected rows in ascending order with cell styles
        /// </summary>
        /// <param name="table">Table to sort rows cells</param>
        public static void SortRowsCellsAscendingWithStyles(Table table) => SortRowsCells(table, true, true);
        
        /// <summary>
        /// Sorts rows cells in selected rows in descending order with cell styles
        /// </summary>
        /// <param name="table">Table to sort rows cells</param>
        public static void SortRowsCellsDescendingWithStyles(Table table) => SortRowsCells(table, false, true);
        
        /// <summary>
        /// Sorts column cells in selected columns in ascending order with cell styles
        /// </summary>
        /// <param name="table">Table to sort column cells</param>
        public static void SortColumnsCellsAscendingWithStyles(Table table) => SortColumnsCells(table, true, true);
        
        /// <summary>
        /// Sorts column cells in selected columns in descending order with cell styles
        /// </summary>
        /// <param name="table">Table to sort column cells</param>
        public static void SortColumnsCellsDescendingWithStyles(Table table) => SortColumnsCells(table, false, true);
        
        /// <summary>
        /// Sorts rows in selected rows depending on the value of a given column in ascending order with cell styles
        /// </summary>
        /// <param name="table">Table to sort rows</param>
        public static void SortRowsAscendingWithStyles(Table table) => SortRows(table, true, true);
        
        /// <summary>
        /// Sorts rows in selected rows depending on the value of a given column in descending order with cell styles
        /// </summary>
        /// <param name="table">Table to sort rows</param>
        public static void SortRowsDescendingWithStyles(Table table) => SortRows(table, false, true);
        
        /// <summary>
        /// Sorts columns in selected columns depending on the value of a given row in ascending order with cell styles
        /// </summary>
        /// <param name="table">Table to sort columns</param>
        public static void SortColumnsAscendingWithStyles(Table table) => SortColumns(table, true, true);
        
        /// <summary>
        /// Sorts columns in selected columns depending on the value of a given row in descending order with cell styles
        /// </summary>
        /// <param name="table">Table to sort columns</param>
        public static void SortColumnsDescendingWithStyles(Table table) => SortColumns(table, false, true);

        /// <summary>
        /// Predefined rows cells sorting (ascending or descending) with optional cell styles
        /// </summary>
        /// <param name="table">Table to sort rows cells</param>
        /// <param name="ascending">Sort ascending or descending</param>
        /// <param name="withStyles">Sort with or without cell styles</param>
        private static void SortRowsCells(Table table, bool ascending, bool withStyles = false)
        {
            // Cells are reordered within each row, so a selection only one column wide has nothing
            // to sort and is rejected.
            var rows = TableSelector.GetSelectedRange(table);
            if (rows.RightColumn - rows.LeftColumn == 0)
            {
                MessageBox.Show(Language.GetItem("e3"));
                return;
            }
            
            // The snapshot path carries each cell's style with its text; the string path moves
            // text only and leaves formatting in place.
            if (withStyles)
            {
                var sourceGroup = SelectionExtractor.GetRowsAsSnapshots(rows);
                var sortedGroupCells = TableSortingService.SortCells(sourceGroup, ascending);
                // false here means whole lines are not being reordered, only the cells inside
                // them, so no row heights are passed.
                TableModifier.ChangeRowsWithSnapshots(table, sortedGroupCells, false);
            }
            else
            {
                var sourceGroup = SelectionExtractor.GetRowsAsStrings(rows);
                var sortedGroupCells = TableSortingService.SortCells(sourceGroup, ascending);
                TableModifier.ChangeRows(table, sortedGroupCells, false);
            }
        }

        /// <summary>
        /// Predefined columns cells sorting (ascending or descending) with optional cell styles
        /// </summary>
        /// <param name="table">Table to sort columns cells</param>
        /// <param name="ascending">Sort ascending or descending</param>
        /// <param name="withStyles">Sort with or without cell styles</param>
        private static void SortColumnsCells(Table table, bool ascending, bool withStyles = false)
        {
            // Cells are reordered within each column, so a selection only one row high is
            // rejected.
            var columns = TableSelector.GetSelectedRange(table);
            if (columns.BottomRow - columns.TopRow == 0)
            {
                MessageBox.Show(Language.GetItem("e3"));
                return;
            }
            
            if (withStyles)
            {
                var sourceGroup = SelectionExtractor.GetColumnsAsSnapshots(columns);
                var sortedGroupCells = TableSortingService.SortCells(sourceGroup, ascending);
                TableModifier.ChangeColumnsWithSnapshots(table, sortedGroupCells, false);
            }
            else
            {
                var sourceGroup = SelectionExtractor.GetColumnsAsStrings(columns);
                var sortedGroupCells = TableSortingService.SortCells(sourceGroup, ascending);
                TableModifier.ChangeColumns(table, sortedGroupCells, false);
            }
        }
        
        /// <summary>
        /// Predefined rows sorting (ascending or descending)
        /// </summary>
        /// <param name="table">Table to sort rows</param>
        /// <param name="ascending">Sort ascending or descending</param>
        /// <param name="withStyles">Sort with or without cell styles</param>
        private static void SortRows(Table table, bool ascending, bool withStyles)
        {
            // Whole rows are reordered, so at least two selected rows are required.
            var rows = TableSelector.GetSelectedRange(table);
            if (rows.BottomRow - rows.TopRow == 0)
            {
                MessageBox.Show(Language.GetItem("e3"));
                return;
            }
            
            if (withStyles)
            {
                var sourceGroup = SelectionExtractor.GetFullRowsAsSnapshots(table, rows);
                // Heights are captured before sorting so each row keeps its own height after it
                // moves.
                var heights = SelectionExtractor.GetRowHeights(table, rows);
                // The key column is searched only inside the selected column range, using the cell
                // text.
                var keyColumn = KeyIndexFinder.FindKeyColumnIndex(sourceGroup, snapshot => snapshot.TextString, rows.LeftColumn, rows.RightColumn);
                var sortedGroupCells = TableSortingService.SortLinesByKeyIndex(sourceGroup, ascending, keyColumn, heights);
                TableModifier.ChangeRowsWithSnapshots(table, sortedGroupCells, true, heights);
            }
            else
            {
                var sourceGroup = SelectionExtractor.GetFullRowsAsStrings(table, rows);
                var heights = SelectionExtractor.GetRowHeights(table, rows);
                var keyColumn = KeyIndexFinder.FindKeyColumnIndex(sourceGroup, item => item, rows.LeftColumn, rows.RightColumn);
                var sortedGroupCells = TableSortingService.SortLinesByKeyIndex(sourceGroup, ascending, keyColumn, heights);
                TableModifier.ChangeRows(table, sortedGroupCells, true, heights);
            }
        }
        
        /// <summary>
        /// Predefined columns sorting (ascending or descending)
        /// </summary>
        /// <param name="table">Table to sort columns</param>
        /// <param name="ascending">Sort ascending or descending</param>
        /// <param name="withStyles">Sort with or without cell styles</param>
        private static void SortColumns(Table table, bool ascending, bool withStyles)
        {
            // Whole columns are reordered, so at least two selected columns are required.
            var columns = TableSelector.GetSelectedRange(table);
            if (columns.RightColumn - columns.LeftColumn == 0)
            {
                MessageBox.Show(Language.GetItem("e3"));
                return;
            }
            
            // A selection lying only in row 0 has no row below it to take a sort key from, so it
            // is refused with its own message.
            if (columns.TopRow == 0 && columns.BottomRow == 0)
            {
                MessageBox.Show(Language.GetItem("msg4"));
                return;
            }
            
            if (withStyles)
            {
                var sourceGroup = SelectionExtractor.GetFullColumnsAsSnapshots(table, columns);
                var widths = SelectionExtractor.GetColumnWidths(table, columns);
                // Row bounds are shifted down by one because the full-column data is indexed one
                // row less than the table rows; the key row is searched within that shifted range
                // (a selection from row 0 starts it at the first data row).
                var keyRow = KeyIndexFinder.FindKeyRowIndex(sourceGroup, snapshot => snapshot.TextString, System.Math.Max(columns.TopRow - 1, 0), columns.BottomRow - 1);
                var sortedGroupCells = TableSortingService.SortLinesByKeyIndex(sourceGroup, ascending, keyRow, widths);
                // true reorders whole columns, and the widths go with them.
                TableModifier.ChangeColumnsWithSnapshots(table, sortedGroupCells, true, widths);
            }
            else
            {
                var sourceGroup = SelectionExtractor.GetFullColumnsAsStrings(table, columns);
                var widths = SelectionExtractor.GetColumnWidths(table, columns);
                var keyRow = KeyIndexFinder.FindKeyRowIndex(sourceGroup, item => item, System.Math.Max(columns.TopRow - 1, 0), columns.BottomRow - 1);
                var sortedGroupCells = TableSortingService.SortLinesByKeyIndex(sourceGroup, ascending, keyRow, widths);
                TableModifier.ChangeColumns(table, sortedGroupCells, true, widths);
            }
        }
    }
}
