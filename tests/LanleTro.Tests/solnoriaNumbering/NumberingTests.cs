/*
 * Checks the numbering that runs when the settings window closes with Continue, using drawings
 * built by each test. A test fills a UserConfiguration. RunCommand installs it on the shared
 * SettingsWindowViewModel and runs one numbering call inside a locked, committed transaction of
 * the active document. The test then checks the drawing's texts, the table cells or the returned
 * string. Preview wraps this for tests that only need the generated sequence, joined by newlines.
 * AddText and AddTable commit their entities in their own transactions before the command runs, so
 * the numbering finds them in the database.
 */
namespace LanleTro.Tests.solnoriaNumbering
{
    using System;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using global::solnoriaNumbering;
    using global::solnoriaNumbering.Enum;
    using global::solnoriaNumbering.Helpers;
    using HostMgd.ApplicationServices;
    using LanleTro.Tests.ApiLibrary;
    using Teigha.DatabaseServices;
    using Teigha.Geometry;
    using Xunit;

    /// <summary>
    /// solnoriaNumbering after its settings window: the numbering that the command runs when the window closes
    /// with "Continue", with the configuration chosen in the window.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class NumberingTests
    {
        [Fact]
        public void SelectedTextsAreNumberedDownAlongYAfterTheirText()
        {
            var doc = Application.DocumentManager.Add("numbering.dwg");
            // Three texts at y = -10, 0 and -20. Only these ids are queued as the answer to the
            // selection prompt.
            var ids = new[] { -10.0, 0.0, -20.0 }.Select(y => AddText(doc.Database, new Point3d(0, y, 0), "pos.")).ToArray();
            // This text matches the others but is never selected, so the Selected search method
            // must leave it unchanged.
            var other = AddText(doc.Database, new Point3d(50, 0, 0), "pos.");
            doc.Editor.Answers.Enqueue(ids);
            RunCommand(
                c =>
                {
                    c.SearchMethod = SearchMethod.Selected;
                    // Reversed Y sorting orders the texts top to bottom: y = 0, then -10, then
                    // -20.
                    c.SortMethod = SortMethod.SortByY;
                    c.IsReverseSorting = true;
                    c.ReplacementMethod = ReplacementMethod.AppendToEnd;
                },
                () => new Iterator().StartNumbering());

            // Trace: y = 0 gets 1, y = -10 gets 2 and y = -20 gets 3, each appended after "pos.".
            // Read in creation order (-10, 0, -20), the ids give pos.2, pos.1, pos.3.
            Assert.Equal(new[] { "pos.2", "pos.1", "pos.3" }, ids.Select(TextOf));
            Assert.Equal("pos.", TextOf(other));
        }

        [Fact]
        public void RangeOfCellsIsNumberedRowByRowInLetters()
        {
            var doc = Application.DocumentManager.Add("table.dwg");
            // A 3 by 3 table with rows 8 high and columns 20 wide. The two queued points are the
            // corners of the cell range the command asks for.
            var tableId = AddTable(doc.Database, 3, 3);
            doc.Editor.Answers.Enqueue(new Point3d(30, -4, 0));
            doc.Editor.Answers.Enqueue(new Point3d(50, -20, 0));
            RunCommand(
                c =>
                {
                    c.SearchMethod = SearchMethod.TableSearch;
                    // Horizontal first fills each row of the range before moving to the next row.
                    c.TableNumerationMethod = TableNumerationMethod.RangeHorizontalFirst;
                    c.StartValue = "а";
                },
                () => new Iterator().StartTableNumbering());

            var table = (Table)tableId.Open(OpenMode.ForRead);
            // Index i maps to row i / 3 and column i % 3. The expected values leave column 0 empty
            // and put two letters in each row, in row order, so the picked range covers columns 1
            // and 2 of all three rows.
            Assert.Equal(
                new[] { string.Empty, "а", "б", string.Empty, "в", "г", string.Empty, "д", "е" },
                Enumerable.Range(0, 9).Select(i => table.Cells[i / 3, i % 3].TextString));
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

            // With limits 1 to 5 the sequence repeats 1, 2, 3, 4, 5, 1, 2, 3. The expected 3 is
            // the entry at 7 when counting from zero.
            Assert.Equal("3", cell);
        }

        [Fact]
        public void DescendingNumbersWrapFromTheMinimumToTheMaximum()
        {
            // Start 6 with step -1 gives 6, then 5. Going below the minimum 5 wraps to the maximum
            // 10, and the count continues down to 9.
            Assert.Equal("6\n5\n10\n9", Preview(4, c =>
            {
                c.IsMinMaxNeeded = true;
                c.MinValue = 5;
                c.MaxValue = 10;
                c.Step = -1;
                c.StartValue = "6";
            }));
        }

        [Fact]
        public void ZeroMaximumLeavesTheNumbersWithoutAnUpperLimit()
        {
            Assert.Equal("1\n2\n3", Preview(3, c =>
            {
                c.IsMinMaxNeeded = true;
                c.MinValue = 1;
                // With limits on, a maximum of 0 must not force every number back to the minimum:
                // the expected sequence simply counts up.
                c.MaxValue = 0;
            }));
        }

        [Fact]
        public void CopyOfAConfigurationKeepsItsForcedAlphabetAndFilters()
        {
            // The source sets ForcedNumberingMethod, but the copy is checked through
            // NumberingMethod, so the forced method is expected to show through it after cloning.
            var configuration = new UserConfiguration
            {
                AlphabetString = "xyz",
                ForcedNumberingMethod = NumberingMethod.AlphabetCustom,
                TableNumerationMethod = TableNumerationMethod.RangeHorizontalFirst,
                LayoutFilterNeeded = true,
                IsReverseSorting = true,
            };

            var copy = configuration.Clone();

            Assert.Equal(NumberingMethod.AlphabetCustom, copy.NumberingMethod);
            Assert.Equal(TableNumerationMethod.RangeHorizontalFirst, copy.TableNumerationMethod);
            Assert.True(copy.LayoutFilterNeeded);
            Assert.True(copy.IsReverseSorting);
        }

        [Fact]
        public void ForcedCustomAlphabetCountsOnWithTwoLettersAfterItsLast()
        {
            // Custom alphabet xyz starting at y gives y, then z. After the last letter it carries
            // over to two letters, xx and xy.
            Assert.Equal("y\nz\nxx\nxy", Preview(4, c =>
            {
                c.AlphabetString = "xyz";
                c.ForcedNumberingMethod = NumberingMethod.AlphabetCustom;
                c.StartValue = "y";
            }));
        }

        [Fact]
        public void LettersOfTheStartValueChooseTheLatinAlphabetBeforeACustomOne()
        {
            // Without forcing, a start value of y is expected to select the Latin alphabet even
            // though xyz is set, so z is followed by aa rather than xx.
            Assert.Equal("y\nz\naa", Preview(3, c =>
            {
                c.AlphabetString = "xyz";
                c.StartValue = "y";
            }));
        }

        /// <summary>
        /// Sets the configuration of the settings window as the command's shared view model. The view model's
        /// constructor ties its list to WPF's binding engine, which can't load here, so it is made without it.
        /// </summary>
        private static void Configure(Action<UserConfiguration> setup)
        {
            // GetUninitializedObject skips the constructor, so every field of the view model keeps
            // its default value. Only the configuration is assigned afterwards.
            var viewModel = (SettingsWindowViewModel)RuntimeHelpers.GetUninitializedObject(typeof(SettingsWindowViewModel));
            // The numbering reads the configuration through this static instance, so each call
            // replaces whatever the previous test installed.
            SettingsWindowViewModel.Instance = viewModel;
            var configuration = new UserConfiguration();
            setup(configuration);
            viewModel.CurrentConfiguration = configuration;
        }

        /// <summary>Runs the numbering as the command does: in one transaction of the active drawing, committed at the end.</summary>
        private static void RunCommand(Action<UserConfiguration> setup, Action numbering)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            // The document is locked before the transaction starts. If the numbering throws, the
            // transaction is disposed without commit and its changes are discarded.
            using (doc.LockDocument())
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                // The configuration must be in place before the numbering call, which reads it
                // when it starts.
                Configure(setup);
                numbering();
                tr.Commit();
            }
        }

        /// <summary>The numbers that the settings window shows for a configuration.</summary>
        private static string Preview(int count, Action<UserConfiguration> setup)
        {
            var preview = string.Empty;
            // RunCommand uses MdiActiveDocument, so the drawing added here is expected to become
            // the active one.
            Application.DocumentManager.Add("preview.dwg");
            RunCommand(setup, () => preview = NumberingHelper.GetPreviewString(count));
            return preview;
        }

        private static ObjectId AddText(Database db, Point3d position, string text)
        {
            using var tr = db.TransactionManager.StartTransaction();
            // The current space is opened for write so the new entity can be appended to it.
            var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
            var dbText = new DBText { Position = position, TextString = text, Height = 2.5 };
            space.AppendEntity(dbText);
            tr.AddNewlyCreatedDBObject(dbText, true);
            // The commit comes before the id is returned, so later Open calls outside this
            // transaction find the text.
            tr.Commit();
            return dbText.ObjectId;
        }

        private static ObjectId AddTable(Database db, int rows, int columns)
        {
            using var tr = db.TransactionManager.StartTransaction();
            var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
            var table = new Table();
            // The size is set before the row height and column width, which then apply to all
            // three rows and columns.
            table.SetSize(rows, columns);
            table.SetRowHeight(8);
            table.SetColumnWidth(20);
            space.AppendEntity(table);
            tr.AddNewlyCreatedDBObject(table, true);
            tr.Commit();
            return table.ObjectId;
        }

        /// <summary>
        /// Opens the text for read outside any transaction, after the command's transaction has
        /// committed.
        /// </summary>
        private static string TextOf(ObjectId id) => ((DBText)id.Open(OpenMode.ForRead)).TextString;
    }
}
