/*
 * Builds drawings of lines and texts and resets the shared UserSettings to all options off.
 * MakeTable then queues an "all" selection answer and calls TableMaker's private creation method
 * by reflection, inside a locked document and an open transaction, and returns the single table it
 * made. NewDrawing resets the settings, so a test turns an option on after NewDrawing and before
 * MakeTable. Grid gives a 2x2 layout whose coordinates the asserts trace.
 */
namespace LanleTro.Tests.mpTableFromEntities
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using global::mpTableFromEntities;
    using LanleTro.Tests.ApiLibrary;
    using Xunit;

    /// <summary>
    /// The command opens its settings window first (WPF, which doesn't run here): the settings are set as the window
    /// sets them, and the table is made as the command makes it after the window, in the command's transaction.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class TableFromEntitiesTests
    {
        [Fact]
        public void GridOfLinesAndTextsBecomesATable()
        {
            var doc = NewDrawing(Grid(), Text("A", 13, 14), Text("B", 43, 14), Text("C", 13, 4), Text("D", 43, 4));
            // With deletion on, the source lines and texts are removed, so only the table remains.
            Settings().IsDeleteonOnCreationNeeded = true;

            var table = MakeTable(doc);

            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(2, table.Columns.Count);
            // The table's position is the grid's top-left corner at (0,20). The rows are 20-10 and
            // 10-0, so 10 high; the columns are 30 wide.
            Assert.Equal(new Point3d(0, 20, 0), table.Position);
            Assert.Equal(new[] { 10.0, 10.0 }, table.Rows.Select(r => r.Height));
            Assert.Equal(new[] { 30.0, 30.0 }, table.Columns.Select(c => c.Width));
            // The texts are read row by row. A at (13,14) is in the upper-left cell, B
            // upper-right, C lower-left and D lower-right.
            Assert.Equal(new[] { "A", "B", "C", "D" }, Texts(table));
            Assert.Single(Entities(doc));
        }

        [Fact]
        public void LineDrawnInPiecesAtNearlyOneHeightIsOneRowBorder()
        {
            // The two border pieces at Y 10 and Y 10.3 are 0.3 apart, within the default tolerance
            // of 1, so they count as one border and give two rows; the cells without text stay
            // empty.
            var doc = NewDrawing(GridWithMiddleBorderInPieces(), Text("A", 13, 14), Text("D", 43, 4));

            var table = MakeTable(doc);

            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(new[] { "A", string.Empty, string.Empty, "D" }, Texts(table));
        }

        [Fact]
        public void LinePiecesFartherApartThanTheSetToleranceAreTwoRowBorders()
        {
            var doc = NewDrawing(GridWithMiddleBorderInPieces(), Text("A", 13, 14), Text("D", 43, 4));
            // A tolerance of 0.1 is less than the 0.3 gap, so the pieces become two borders and
            // three rows.
            Settings().IntersectionTolerance = 0.1;

            var table = MakeTable(doc);

            Assert.Equal(3, table.Rows.Count);
        }

        [Fact]
        public void CellsWithoutALineBetweenThemAreMerged()
        {
            // The middle column line runs through the lower row only
            var lines = Grid().Where(l => l.StartPoint.X != 30 || l.EndPoint.X != 30).ToList();
            // The divider is added back only from Y 0 to Y 10, so the upper row has no divider and
            // its two cells merge into the range (0,0,0,1).
            lines.Add(new Line(new Point3d(30, 0, 0), new Point3d(30, 10, 0)));
            var doc = NewDrawing(lines, Text("Head", 25, 14), Text("C", 13, 4), Text("D", 43, 4));

            var table = MakeTable(doc);

            var merge = table.Cells[0, 0].GetMergeRange();
            Assert.NotNull(merge);
            Assert.Equal((0, 0, 0, 1), Range(merge));
            Assert.Null(table.Cells[1, 0].GetMergeRange());
            Assert.Equal("Head", table.Cells[0, 0].TextString);
        }

        [Fact]
        public void TextsOfOneCellAreJoinedFromTheTopDown()
        {
            // "first" at Y 15.5 sits above "second" at Y 11.5 in the upper-left cell. They are
            // joined top first, with a newline, even though "second" was added first.
            var doc = NewDrawing(Grid(), Text("second", 5, 11.5), Text("first", 5, 15.5));

            var table = MakeTable(doc);

            Assert.Equal("first\nsecond", table.Cells[0, 0].TextString);
        }

        [Fact]
        public void TextAboveTheTableBecomesItsTitleRow()
        {
            var doc = NewDrawing(Grid(), Text("Title", 25, 22), Text("A", 13, 14));
            Settings().IsAutoTitleNeeded = true;

            var table = MakeTable(doc);

            // There are three rows: the title row plus the two grid rows. The title row spans both
            // columns, and the table's top rises above the grid's top at 20.
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal("_TITLE", table.Rows[0].Style);
            Assert.Equal(new Point3d(0, 26.5, 0), table.Position);
            Assert.Equal((0, 0, 0, 1), Range(table.Cells[0, 0].GetMergeRange()));
            Assert.Equal("Title", table.Cells[0, 0].TextString);
            Assert.Equal("A", table.Cells[1, 0].TextString);
        }

        [Fact]
        public void NumbersOverAndUnderAShortLineBecomeAFraction()
        {
            var lines = Grid();
            // The short line from X 40 to X 50 at Y 5 lies inside the lower-right cell. "1" above
            // it and "2" below it become an MText stack of 1 over 2 at 0.7 height, and the line
            // doesn't count as a row border, so there are still two rows.
            lines.Add(new Line(new Point3d(40, 5, 0), new Point3d(50, 5, 0)));
            var doc = NewDrawing(lines, Text("1", 44, 5.5), Text("2", 44, 2));
            Settings().IsAdvancedTextFormattingNeeded = true;

            var table = MakeTable(doc);

            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(@"{\H0.7x;\S1/2;}", table.Cells[1, 1].TextString);
        }

        [Fact]
        public void TextNearACellCornerIsAlignedToIt()
        {
            // A sits near the top-left corner of the upper-left cell. B sits at the bottom edge,
            // at the middle X 45 of the cell spanning 30 to 60, so it aligns bottom center.
            var doc = NewDrawing(Grid(), Text("A", 0.5, 17), Text("B", 45, 0.5));
            Settings().IsTextPositioningNeeded = true;

            var table = MakeTable(doc);

            Assert.Equal(CellAlignment.TopLeft, table.Cells[0, 0].Alignment);
            Assert.Equal(CellAlignment.BottomCenter, table.Cells[1, 1].Alignment);
        }

        /// <summary>Rows at Y 0, 10, 20 and columns at X 0, 30, 60.</summary>
        private static List<Line> Grid() => new List<Line>
        {
            new Line(new Point3d(0, 0, 0), new Point3d(60, 0, 0)),
            new Line(new Point3d(0, 10, 0), new Point3d(60, 10, 0)),
            new Line(new Point3d(0, 20, 0), new Point3d(60, 20, 0)),
            new Line(new Point3d(0, 0, 0), new Point3d(0, 20, 0)),
            new Line(new Point3d(30, 0, 0), new Point3d(30, 20, 0)),
            new Line(new Point3d(60, 0, 0), new Point3d(60, 20, 0)),
        };

        /// <summary>The grid with its middle row border drawn in two pieces, at Y 10 and 10.3.</summary>
        private static List<Line> GridWithMiddleBorderInPieces()
        {
            // Removes only the full line whose two ends are at Y 10, so the vertical lines and the
            // outer borders stay.
            var lines = Grid().Where(l => l.StartPoint.Y != 10 || l.EndPoint.Y != 10).ToList();
            lines.Add(new Line(new Point3d(0, 10, 0), new Point3d(30, 10, 0)));
            lines.Add(new Line(new Point3d(30, 10.3, 0), new Point3d(60, 10.3, 0)));
            return lines;
        }

        private static DBText Text(string text, double x, double y) =>
            new DBText { TextString = text, Position = new Point3d(x, y, 0), Height = 2.5 };

        /// <summary>The settings as the window leaves them: all options off unless a test turns one on.</summary>
        private static UserSettings Settings()
        {
            // UserSettings.Settings is one shared instance. Every option and the tolerance are
            // reset here, so a value set by one test doesn't carry into the next.
            var settings = UserSettings.Settings;
            settings.IsAutoTitleNeeded = false;
            settings.IsBorderStylingNeeded = false;
            settings.IsAdvancedTextFormattingNeeded = false;
            settings.IsDeleteonOnCreationNeeded = false;
            settings.IsTableStyleNeeded = false;
            settings.IsTextPositioningNeeded = false;
            settings.IntersectionTolerance = 1;
            return settings;
        }

        private static Document NewDrawing(List<Line> lines, params DBText[] texts)
        {
            Settings();
            var doc = Application.DocumentManager.Add("table-from-entities.dwg");
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                foreach (var entity in lines.Cast<Entity>().Concat(texts))
                {
                    space.AppendEntity(entity);
                    tr.AddNewlyCreatedDBObject(entity, true);
                }

                tr.Commit();
            }

            return doc;
        }

        /// <summary>Selects all, then runs what the command runs once the window is accepted.</summary>
        private static Table MakeTable(Document doc)
        {
            // "all" answers the selection prompt, so every object in the drawing is taken.
            doc.Editor.Answers.Enqueue("all");
            var settings = UserSettings.Settings;
            using (doc.LockDocument())
            {
                using (var tr = doc.Database.TransactionManager.StartTransaction())
                {
                    settings.SetNonLoadableData();
                    settings.Save();
                    // The private instance method returns true when it has made a table, and the
                    // assert fails otherwise.
                    var created = (bool)typeof(TableMaker)
                        .GetMethod("CreateTableFromEntities", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(new TableMaker(), null);
                    Assert.True(created);
                    tr.Commit();
                }
            }

            // The table is read after the commit, and exactly one must exist in the current space.
            return Assert.Single(Entities(doc).OfType<Table>());
        }

        private static List<Entity> Entities(Document doc)
        {
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                return space.Cast<ObjectId>().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToList();
            }
        }

        /// <summary>
        /// The cell texts are listed row by row, left to right.
        /// </summary>
        private static IEnumerable<string> Texts(Table table) =>
            Enumerable.Range(0, table.Rows.Count)
                .SelectMany(r => Enumerable.Range(0, table.Columns.Count).Select(c => table.Cells[r, c].TextString));

        /// <summary>
        /// The tuple order is top row, left column, bottom row, right column.
        /// </summary>
        private static (int, int, int, int) Range(CellRange range) => (range.TopRow, range.LeftColumn, range.BottomRow, range.RightColumn);
    }
}
