/*
 * Tests the table-from-entities command after its window. Each test draws a grid of lines forming
 * 2 × 2 cells, 30 wide and 10 high, with texts inside, and resets the shared UserSettings so that
 * every option is off. MakeTable answers the selection with "all" and invokes TableMaker's
 * non-public CreateTableFromEntities inside a locked, committed transaction. The single resulting
 * table is then checked for position, sizes and cell texts, including a stacked fraction.
 */
namespace LanleTro.Tests.solnoriaTableFromEntities
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using global::solnoriaTableFromEntities;
    using HostMgd.ApplicationServices;
    using LanleTro.Tests.ApiLibrary;
    using Teigha.DatabaseServices;
    using Teigha.Geometry;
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
            // Each text sits in one cell: A at (13,14) top left, B top right, C at (13,4) bottom
            // left and D bottom right.
            var doc = NewDrawing(Grid(), Text("A", 13, 14), Text("B", 43, 14), Text("C", 13, 4), Text("D", 43, 4));
            // With deletion on, the source lines and texts are removed, so the table ends up as
            // the only entity.
            Settings().IsDeleteonOnCreationNeeded = true;

            var table = MakeTable(doc);

            // The table is placed at the grid's top left corner, (0,20).
            Assert.Equal(new Point3d(0, 20, 0), table.Position);
            Assert.Equal(new[] { 10.0, 10.0 }, table.Rows.Select(r => r.Height));
            Assert.Equal(new[] { 30.0, 30.0 }, table.Columns.Select(c => c.Width));
            // Cells are read row by row: index i maps to row i / 2 and column i % 2.
            Assert.Equal(new[] { "A", "B", "C", "D" }, Enumerable.Range(0, 4).Select(i => table.Cells[i / 2, i % 2].TextString));
            Assert.Single(Entities(doc));
        }

        [Fact]
        public void NumbersOverAndUnderAShortLineBecomeAFraction()
        {
            var lines = Grid();
            // A short line at Y 5, running from X 40 to 50, inside the lower right cell.
            lines.Add(new Line(new Point3d(40, 5, 0), new Point3d(50, 5, 0)));
            // "3" lies above the short line at Y 5.5 and "4" below it at Y 2, both in cell [1,1].
            var doc = NewDrawing(lines, Text("3", 44, 5.5), Text("A", 13, 14), Text("4", 44, 2));
            Settings().IsAdvancedTextFormattingNeeded = true;

            var table = MakeTable(doc);

            // The short line adds no row: the table keeps the grid's two rows.
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("A", table.Cells[0, 0].TextString);
            // The pair becomes MText that stacks 3 over 4 (\S) at 0.7 of the height (\H).
            Assert.Equal(@"{\H0.7x;\S3/4;}", table.Cells[1, 1].TextString);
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

        private static DBText Text(string text, double x, double y) =>
            new DBText { TextString = text, Position = new Point3d(x, y, 0), Height = 2.5 };

        /// <summary>The settings as the window leaves them: all options off unless a test turns one on.</summary>
        private static UserSettings Settings()
        {
            // UserSettings.Settings is a shared instance, so every option is turned off again here
            // before each use.
            var settings = UserSettings.Settings;
            settings.IsAutoTitleNeeded = false;
            settings.IsBorderStylingNeeded = false;
            settings.IsAdvancedTextFormattingNeeded = false;
            settings.IsDeleteonOnCreationNeeded = false;
            settings.IsTableStyleNeeded = false;
            settings.IsTextPositioningNeeded = false;
            return settings;
        }

        private static Document NewDrawing(List<Line> lines, params DBText[] texts)
        {
            // Settings are reset before each drawing, so an option turned on by an earlier test is
            // cleared.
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
            // "all" answers the command's selection prompt.
            doc.Editor.Answers.Enqueue("all");
            var settings = UserSettings.Settings;
            using (doc.LockDocument())
            {
                using (var tr = doc.Database.TransactionManager.StartTransaction())
                {
                    // The non-loadable data is set and the settings are saved inside the
                    // transaction, before the maker runs.
                    settings.SetNonLoadableData();
                    settings.Save();
                    // CreateTableFromEntities is an instance method that is not public, so it is
                    // invoked through reflection; it returns whether a table was made.
                    var created = (bool)typeof(TableMaker)
                        .GetMethod("CreateTableFromEntities", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(new TableMaker(), null);
                    Assert.True(created);
                    tr.Commit();
                }
            }

            // Exactly one table must be in the current space.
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
    }
}
