/*
 * Tests of numbering texts and table cells, and of the number sequences themselves. Each test sets
 * a configuration on the shared settings view model, then runs the numbering or the preview inside
 * a locked, committed transaction of the active drawing. The text and table cases read the drawing
 * back. The preview and single-cell cases compare the strings the helper builds, joined with line
 * breaks. The sequence cases cover decimals, leading zeros, wrapping between a minimum and a
 * maximum, and letters.
 */
namespace LanleTro.Tests.mpNumbering
{
    using System;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using global::mpNumbering;
    using global::mpNumbering.Enum;
    using global::mpNumbering.Helpers;
    using LanleTro.Tests.ApiLibrary;
    using Xunit;

    /// <summary>
    /// mpNumbering after its settings window: the numbering that the command runs when the window closes with
    /// "Continue", with the configuration chosen in the window.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class NumberingTests
    {
        [Fact]
        public void TextsOfTheDrawingAreNumberedAlongXWithPrefix()
        {
            var doc = Application.DocumentManager.Add("numbering.dwg");
            // Texts are created at x = 30, 10 and 20. Sorting by X numbers them from x = 10 as
            // P-1, then P-2 and P-3, so in creation order they read P-3, P-1, P-2.
            var ids = new[] { 30.0, 10.0, 20.0 }.Select(x => AddText(doc.Database, new Point3d(x, 0, 0), "?")).ToArray();
            RunCommand(
                c =>
                {
                    c.SearchMethod = SearchMethod.All;
                    c.SortMethod = SortMethod.SortByX;
                    c.Prefix = "P-";
                },
                () => new Iterator().StartNumbering());

            Assert.Equal(new[] { "P-3", "P-1", "P-2" }, ids.Select(TextOf));
        }

        [Fact]
        public void TableColumnIsNumberedDownFromThePickedCell()
        {
            var doc = Application.DocumentManager.Add("table.dwg");
            // The table has four rows of height 8 and two columns of width 20, all laid out from
            // the origin.
            var tableId = AddTable(doc.Database, 4, 2);
            // The point (5, -12) falls in column 0 (x from 0 to 20) and row 1 (y from -8 to -16).
            // That cell is where the numbering starts.
            doc.Editor.Answers.Enqueue(new Point3d(5, -12, 0));
            RunCommand(
                c =>
                {
                    c.SearchMethod = SearchMethod.TableSearch;
                    c.TableNumerationMethod = TableNumerationMethod.Vertical;
                    c.StartValue = "10";
                    c.Step = 5;
                },
                () => new Iterator().StartTableNumbering());

            var table = (Table)tableId.Open(OpenMode.ForRead);
            // Counting down from row 1 with start 10 and step 5 gives 10, 15 and 20. The header
            // row and the other column stay empty.
            Assert.Equal(new[] { string.Empty, "10", "15", "20" }, Enumerable.Range(0, 4).Select(r => table.Cells[r, 0].TextString));
            Assert.Equal(string.Empty, table.Cells[1, 1].TextString);
        }

        [Fact]
        public void NumbersKeepTheDecimalsOfStartAndStepAndTheLeadingZeros()
        {
            // The start value "1,5" uses a decimal comma, and the step 0.25 sets two decimals.
            // Rank 2 pads the integer part to two digits, so the values are 01,50, 01,75 and
            // 02,00.
            Assert.Equal("01,50\n01,75\n02,00", Preview(3, c =>
            {
                c.StartValue = "1,5";
                c.Step = 0.25;
                c.IsLeadingZerosNeeded = true;
                c.LeadingZerosRank = 2;
            }));
        }

        /// <summary>
        /// Numbers wrap from the maximum to the minimum; a zero maximum leaves them without an upper limit.
        /// </summary>
        [Theory]
        [InlineData(3, 4, "2\n3\n1\n2")]
        [InlineData(0, 3, "2\n3\n4")]
        public void NumbersWrapFromMaximumToMinimumUnlessTheMaximumIsZero(double max, int count, string expected)
        {
            // With maximum 3, the sequence from 2 runs 2, 3, then wraps to the minimum 1 and
            // continues to 2. With maximum 0, it runs 2, 3, 4 without limit.
            Assert.Equal(expected, Preview(count, c =>
            {
                c.StartValue = "2";
                c.IsMinMaxNeeded = true;
                c.MinValue = 1;
                c.MaxValue = max;
            }));
        }

        [Theory]
        [InlineData("7", 3, 5, 3, "4\n5\n3")]
        [InlineData("10", 0, 9, 2, "0\n1")]
        public void StartAboveTheMaximumIsFoldedIntoTheLimits(string start, double min, double max, int count, string expected)
        {
            // Start 7 within 3..5 (three values) folds to 3 + (7 - 3) mod 3 = 4, then continues 5,
            // 3. Start 10 within 0..9 folds to 0, then continues 1.
            Assert.Equal(expected, Preview(count, c =>
            {
                c.StartValue = start;
                c.IsMinMaxNeeded = true;
                c.MinValue = min;
                c.MaxValue = max;
            }));
        }

        [Fact]
        public void CellFarInTheSequenceGetsTheWrappedNumber()
        {
            var cell = string.Empty;
            Application.DocumentManager.Add("cell.dwg");
            RunCommand(
                c =>
                {
                    c.IsMinMaxNeeded = true;
                    c.MinValue = 1;
                    c.MaxValue = 5;
                },
                () => cell = NumberingHelper.GetSignleNumberedString(7));

            // This matches the eighth number, counted from zero at position 7, of 1, 2, 3, 4, 5,
            // 1, 2, 3, which is what the text test's numbering from 1 by 1 produces.
            Assert.Equal("3", cell);
        }

        [Fact]
        public void LettersFollowTheAlphabetOfTheStartValuePastItsEnd()
        {
            // After Z the letters carry into a second place, as column names do.
            Assert.Equal("Y\nZ\nAA\nAB", Preview(4, c => c.StartValue = "Y"));
        }

        /// <summary>
        /// Sets the configuration of the settings window as the command's shared view model. The view model's
        /// constructor ties its list to WPF's binding engine, which can't load here, so it is made without it.
        /// </summary>
        private static void Configure(Action<UserConfiguration> setup)
        {
            var viewModel = (SettingsWindowViewModel)RuntimeHelpers.GetUninitializedObject(typeof(SettingsWindowViewModel));
            // Instance is static, so each call replaces the configuration that every later
            // numbering reads.
            SettingsWindowViewModel.Instance = viewModel;
            var configuration = new UserConfiguration();
            setup(configuration);
            viewModel.CurrentConfiguration = configuration;
        }

        /// <summary>Runs the numbering as the command does: in one transaction of the active drawing, committed at the end.</summary>
        private static void RunCommand(Action<UserConfiguration> setup, Action numbering)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            // The document is locked before the transaction starts so the numbering can write to
            // it from outside a command.
            using (doc.LockDocument())
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                // The configuration is set before the numbering runs, because the numbering reads
                // it from the shared view model.
                Configure(setup);
                numbering();
                tr.Commit();
            }
        }

        /// <summary>The numbers that the settings window shows for a configuration.</summary>
        private static string Preview(int count, Action<UserConfiguration> setup)
        {
            var preview = string.Empty;
            // RunCommand takes the active drawing, so a fresh drawing is added before it runs.
            Application.DocumentManager.Add("preview.dwg");
            RunCommand(setup, () => preview = NumberingHelper.GetPreviewString(count));
            return preview;
        }

        private static ObjectId AddText(Database db, Point3d position, string text)
        {
            using var tr = db.TransactionManager.StartTransaction();
            var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
            var dbText = new DBText { Position = position, TextString = text, Height = 2.5 };
            space.AppendEntity(dbText);
            tr.AddNewlyCreatedDBObject(dbText, true);
            tr.Commit();
            // The transaction is committed before the id is returned, so the text stays in the
            // drawing.
            return dbText.ObjectId;
        }

        private static ObjectId AddTable(Database db, int rows, int columns)
        {
            using var tr = db.TransactionManager.StartTransaction();
            var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
            var table = new Table();
            table.SetSize(rows, columns);
            table.SetRowHeight(8);
            table.SetColumnWidth(20);
            space.AppendEntity(table);
            tr.AddNewlyCreatedDBObject(table, true);
            tr.Commit();
            return table.ObjectId;
        }

        private static string TextOf(ObjectId id) => ((DBText)id.Open(OpenMode.ForRead)).TextString;
    }
}
