/*
 * Tests the sort and move commands of mpTableSort, and two of its sorting helpers, on small
 * tables. Each command test builds a table at the origin with MakeDrawing, where every column is
 * ColumnWidth wide and every row RowHeight high. It then queues the answers the command reads in
 * order: the table id, two corner cell points from CellPoint, and, for a move, a point on a
 * border. It runs the command through TableCommandExecutor.Execute and reads the cells back. The
 * last two tests call TableSortingService directly on lists of strings.
 */
namespace LanleTro.Tests.mpTableSort
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using global::mpTableSort;
    using global::mpTableSort.Handlers;
    using global::mpTableSort.Services;
    using LanleTro.Tests.ApiLibrary;
    using Xunit;

    /// <summary>
    /// The sort and move commands of mpTableSort on a small table: the command picks the table and two corner
    /// cells, then sorts or moves what lies between them.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class TableSortTests
    {
        /// <summary>
        /// MakeDrawing gives every column and row these sizes, and CellPoint and the border points
        /// are worked out from them, so changing one moves every picked point.
        /// </summary>
        private const double ColumnWidth = 20;
        private const double RowHeight = 8;

        public TableSortTests()
        {
            // xUnit builds a new instance of the class for each test, so App is initialized again
            // before every test.
            new App().Initialize();
        }

        [Fact]
        public void SortRowsAscendingOrdersWholeRowsByTheNumbersOfTheSelection()
        {
            // Row 0 is a title, row 1 the header and rows 2 to 4 the data. The picks from cell
            // (2,1) to (4,1) select the Qty cells of the data rows. Sorted by value, 2 < 9 < 10
            // gives B-3, B-1, B-2, while sorting the same cells as text would put "10" before "2"
            // and "9".
            var (doc, tableId) = MakeDrawing(
                new[] { "Steel", string.Empty, string.Empty },
                new[] { "Mark", "Qty", "Note" },
                new[] { "B-2", "10", "long" },
                new[] { "B-1", "9", "short" },
                new[] { "B-3", "2", "tall" });
            doc.Editor.Answers.Enqueue(tableId);
            doc.Editor.Answers.Enqueue(CellPoint(2, 1));
            doc.Editor.Answers.Enqueue(CellPoint(4, 1));
            // The points are already queued: CellPoint(4,1) is at y = -36. Once row 4 is 12 high,
            // it spans -32 to -44, so that pick still lands in row 4.
            SetHeight(tableId, 4, 12);

            TableCommandExecutor.Execute(SortCommandHandler.SortRowsAscending);

            var table = (Table)tableId.Open(OpenMode.ForRead);
            Assert.Equal(new[] { "B-3", "2", "tall" }, Row(table, 2));
            Assert.Equal(new[] { "B-1", "9", "short" }, Row(table, 3));
            Assert.Equal(new[] { "B-2", "10", "long" }, Row(table, 4));
            // The header row lies outside the selection and stays where it was.
            Assert.Equal(new[] { "Mark", "Qty", "Note" }, Row(table, 1));

            // the last row, 12 high, moved up with its cells
            Assert.Equal(12, table.Rows[2].Height);
            Assert.Equal(RowHeight, table.Rows[4].Height);
        }

        [Fact]
        public void MoveRowPutsTheSelectedRowsBelowTheBorderPicked()
        {
            var (doc, tableId) = MakeDrawing(
                new[] { "Title", string.Empty },
                new[] { "a", "1" },
                new[] { "b", "2" },
                new[] { "c", "3" },
                new[] { "d", "4" });
            doc.Editor.Answers.Enqueue(tableId);
            // Both corners lie in row 1, so the selection is the whole row "a". The border point
            // at y = -4 * 8 + 1 = -31 sits 1 above the bottom of row 3, which spans -24 to -32.
            doc.Editor.Answers.Enqueue(CellPoint(1, 0));
            doc.Editor.Answers.Enqueue(CellPoint(1, 1));

            // the bottom border of row 3
            doc.Editor.Answers.Enqueue(new Point3d(5, -4 * RowHeight + 1, 0));

            // Row "a" is taken out and put in again below "c", so "b" and "c" move up one row. The
            // row count stays at 5, and "1" at [3,1] shows the whole row moved, not just its first
            // cell.
            TableCommandExecutor.Execute(InsertionCommandHandler.MoveRow);

            var table = (Table)tableId.Open(OpenMode.ForRead);
            Assert.Equal(5, table.Rows.Count);
            Assert.Equal(new[] { "b", "c", "a", "d" }, Enumerable.Range(1, 4).Select(r => table.Cells[r, 0].TextString));
            Assert.Equal("1", table.Cells[3, 1].TextString);
        }

        [Fact]
        public void MoveRowPutsTheSelectedRowsBelowAMergedTitleRow()
        {
            var (doc, tableId) = MakeDrawing(
                new[] { "Title", string.Empty },
                new[] { "a", "1" },
                new[] { "b", "2" },
                new[] { "c", "3" });
            var titled = (Table)tableId.Open(OpenMode.ForWrite);
            // The title row becomes one merged cell across both columns. The border pick at y = -7
            // lands in it, 1 above its bottom at -8.
            titled.MergeCells(CellRange.Create(titled, 0, 0, 0, 1));
            doc.Editor.Answers.Enqueue(tableId);
            doc.Editor.Answers.Enqueue(CellPoint(3, 0));
            doc.Editor.Answers.Enqueue(CellPoint(3, 1));

            // the bottom border of the title row
            doc.Editor.Answers.Enqueue(new Point3d(5, -RowHeight + 1, 0));

            // Row "c" goes below the merged title, and "a" and "b" move down one row each.
            TableCommandExecutor.Execute(InsertionCommandHandler.MoveRow);

            var table = (Table)tableId.Open(OpenMode.ForRead);
            Assert.Equal(4, table.Rows.Count);
            Assert.Equal(new[] { "Title", "c", "a", "b" }, Enumerable.Range(0, 4).Select(r => table.Cells[r, 0].TextString));
        }

        [Fact]
        public void SortColumnsFromTheTitleRowTakesTheKeyFromTheFirstDataRow()
        {
            // The picks run from the title cell (0,0) to (2,2). The key comes from row 1: 30, 10
            // and 20 sorted ascending put the columns in the order 1, 2, 0, so row 2 becomes y, z,
            // x. Column 1's title cell is empty, so "Title" staying at [0,0] shows the title row
            // was not moved with its columns.
            var (doc, tableId) = MakeDrawing(
                new[] { "Title", string.Empty, string.Empty },
                new[] { "30", "10", "20" },
                new[] { "x", "y", "z" });
            doc.Editor.Answers.Enqueue(tableId);
            doc.Editor.Answers.Enqueue(CellPoint(0, 0));
            doc.Editor.Answers.Enqueue(CellPoint(2, 2));

            TableCommandExecutor.Execute(SortCommandHandler.SortColumnsAscending);

            var table = (Table)tableId.Open(OpenMode.ForRead);
            Assert.Equal(new[] { "10", "20", "30" }, Row(table, 1));
            Assert.Equal(new[] { "y", "z", "x" }, Row(table, 2));
            Assert.Equal("Title", table.Cells[0, 0].TextString);
        }

        [Fact]
        public void CellsSortWithNumbersByValueBeforeTextAndEmptyCellsLastInBothDirections()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // The invariant culture makes "1.5" parse with a dot as the decimal mark. The
                // finally block puts the thread's culture back for the tests that follow.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                var line = new List<string> { "b", string.Empty, "10", "A", "9", "1.5" };

                var ascending = TableSortingService.SortCells(new List<List<string>> { line }, true)[0];
                var descending = TableSortingService.SortCells(new List<List<string>> { line }, false)[0];

                // Ascending puts numbers first, by value, then text, then the empty cell.
                // Descending reverses only the non-empty cells, so text comes before numbers
                // there, and the empty cell stays last in both.
                Assert.Equal(new[] { "1.5", "9", "10", "A", "b", string.Empty }, ascending);
                Assert.Equal(new[] { "b", "A", "10", "9", "1.5", string.Empty }, descending);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LinesSortedByKeyCarryTheirSizesAndKeepTheOrderOfEqualKeys()
        {
            var lines = new List<List<string>>
            {
                new List<string> { "p", "2" },
                new List<string> { "q", "1" },
                new List<string> { "r", "2" },
            };
            var sizes = new List<double> { 5, 6, 7 };

            // The sort is descending on column 1. The keys 2, 1, 2 give p, r, q: p and r have
            // equal keys and keep their order. The sizes list is reordered in place to match, so
            // 5, 6, 7 becomes 5, 7, 6.
            var sorted = TableSortingService.SortLinesByKeyIndex(lines, false, 1, sizes);

            Assert.Equal(new[] { "p", "r", "q" }, sorted.Select(l => l[0]));
            Assert.Equal(new double[] { 5, 7, 6 }, sizes);
        }

        private static (Autodesk.AutoCAD.ApplicationServices.Document Doc, ObjectId TableId) MakeDrawing(params string[][] rows)
        {
            // The rows are taken as equally long: the table's column count comes from the first
            // row only. The table is not moved, so it stays at the origin that CellPoint assumes.
            var doc = Application.DocumentManager.Add("table.dwg");
            var db = doc.Database;
            using var tr = db.TransactionManager.StartTransaction();
            var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
            var table = new Table();
            table.SetSize(rows.Length, rows[0].Length);
            table.SetRowHeight(RowHeight);
            table.SetColumnWidth(ColumnWidth);
            for (var r = 0; r < rows.Length; r++)
            {
                for (var c = 0; c < rows[r].Length; c++)
                    table.Cells[r, c].TextString = rows[r][c];
            }

            space.AppendEntity(table);
            tr.AddNewlyCreatedDBObject(table, true);
            tr.Commit();
            return (doc, table.ObjectId);
        }

        private static void SetHeight(ObjectId tableId, int row, double height) => ((Table)tableId.Open(OpenMode.ForRead)).Rows[row].Height = height;

        /// <summary>The middle of a cell of a table at the origin whose rows are all the same height.</summary>
        private static Point3d CellPoint(int row, int column) =>
            new Point3d((column + 0.5) * ColumnWidth, -(row + 0.5) * RowHeight, 0);

        /// <summary>
        /// Gives the text of every column of one row, so a row can be compared with an array.
        /// </summary>
        private static string[] Row(Table table, int row) =>
            Enumerable.Range(0, table.Columns.Count).Select(c => table.Cells[row, c].TextString).ToArray();
    }
}
