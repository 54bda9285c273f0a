/*
 * The tests build drawings whose tables are told apart by style name (stamps, specifications,
 * reference documents). They set CollectSettings to say where to look and what to gather, then run
 * TotalsService.Collect; the collected entry is checked, changed and written back with
 * ApplyChanges. AddRange merges sheets into an entry in number order, so checks of order go
 * through it. Inserting a table takes two calls: CreateTable builds it from a title, headers,
 * widths and rows, and InsertTable places it at the point queued as the answer to the editor's
 * prompt.
 */
namespace LanleTro.Tests.mpTotals
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using global::mpTotals;
    using global::mpTotals.Contexts;
    using global::mpTotals.Models;
    using global::mpTotals.Services;
    using LanleTro.Tests.ApiLibrary;
    using ModPlusAPI;
    using Xunit;

    /// <summary>
    /// mpTotals' main window works through its context and the totals service: collecting the sheets of the
    /// drawings by their stamps, writing changed numbers and names back, inserting a table of the sheets.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class TotalsTests
    {
        /// <summary>
        /// Tables of this style are read as sheet stamps; as the tests lay them out, cell (0, 0)
        /// holds the sheet number and cell (1, 0) the sheet name.
        /// </summary>
        private const string StampStyle = "Основная надпись";

        [Fact]
        public void SheetsOfTheSelectedLayoutAreCollectedAndTheirChangedNamesWrittenBack()
        {
            var doc = Application.DocumentManager.Add("layouts.dwg");
            var db = doc.Database;
            var stampId = AddTable(db, SymbolUtilityServices.GetBlockPaperSpaceId(db), StampStyle, new Point3d(230, 60, 0),
                new[] { "КЖ-1" }, new[] { "Plan", "3" });
            // The tests pair SearchInVariant 1 with a selected layout and 0 with selected format
            // blocks.
            var settings = new CollectSettings(new UserConfigFileUtils(ModPlusConnector.Instance))
            {
                SearchInVariant = 1,
                SearchInCurrentDrawing = true,
            };
            // Single also checks that the settings list exactly one layout for this new drawing.
            settings.Layouts.Single().Selected = true;

            var entry = TotalsService.Collect(settings);

            var sheet = Assert.Single(entry.Sheets);
            // The sheet keeps the id of the stamp it was read from along with the number and name;
            // the "3" in the second row plays no part.
            Assert.Equal(("КЖ-1", "Plan", stampId), (sheet.SheetNumber, sheet.SheetName, sheet.ObjectId.Value));
            Assert.False(sheet.IsAnyChange);

            sheet.SheetName = "Plan of level 1";
            // One sheet changed, so ApplyChanges returns 1. The name goes into cell (1, 0) of that
            // stamp, the number is left alone and the sheet's change flag is cleared.
            Assert.Equal(1, TotalsService.ApplyChanges(entry));
            var stamp = (Table)stampId.Open(OpenMode.ForRead);
            Assert.Equal("Plan of level 1", stamp.Cells[1, 0].TextString);
            Assert.Equal("КЖ-1", stamp.Cells[0, 0].TextString);
            Assert.False(sheet.IsAnyChange);
        }

        [Fact]
        public void OnlyTheKindsChosenToCollectAreCollected()
        {
            var doc = Application.DocumentManager.Add("kinds.dwg");
            var db = doc.Database;
            var paper = SymbolUtilityServices.GetBlockPaperSpaceId(db);
            AddTable(db, paper, StampStyle, new Point3d(230, 60, 0), new[] { "КЖ-2" }, new[] { "Sections" });
            AddTable(db, paper, TotalsService.SpecificationTableStyleName, new Point3d(20, 280, 0), new[] { "Rebar" });
            // This table has a title row and a header row above its data, and only the data row
            // becomes a reference document, with its three cells read as number, name and note.
            AddTable(db, paper, TotalsService.RefDocsTableStyleName, new Point3d(20, 150, 0),
                new[] { "Reference documents" }, new[] { "Number", "Name", "Note" }, new[] { "ГОСТ 21.101", "Design documents", "-" });
            var settings = new CollectSettings(new UserConfigFileUtils(ModPlusConnector.Instance))
            {
                SearchInVariant = 1,
                SearchInCurrentDrawing = true,
                CollectSheets = false,
                CollectSpecifications = false,
                CollectRefDoc = true,
            };
            settings.Layouts.Single().Selected = true;

            var entry = TotalsService.Collect(settings);

            // The stamp and the specification table are in the drawing too; they are left out only
            // because their switches are off.
            Assert.Empty(entry.Sheets);
            Assert.Empty(entry.Specifications);
            var refDoc = Assert.Single(entry.RefDocs);
            Assert.Equal(("ГОСТ 21.101", "Design documents", "-"), (refDoc.DocNumber, refDoc.DocName, refDoc.DocNote));
        }

        [Fact]
        public void FormatBlocksInModelSpaceGiveSheetsInNumberOrderWithTheirSpecifications()
        {
            var doc = Application.DocumentManager.Add("formats.dwg");
            var db = doc.Database;
            var format = AddBlock(db, "A3", 420, 297);
            var model = SymbolUtilityServices.GetBlockModelSpaceId(db);
            // The A3 block is a 420 by 297 frame, so the two references cover x 0 to 420 and x 500
            // to 920, both with y 0 to 297.
            foreach (var x in new[] { 0.0, 500.0 })
                AddReference(db, format, new Point3d(x, 0, 0));
            AddTable(db, model, StampStyle, new Point3d(730, 50, 0), new[] { "10" }, new[] { "Details" });
            AddTable(db, model, TotalsService.SpecificationTableStyleName, new Point3d(520, 280, 0), new[] { "Rebar" }, new[] { "K-1" });
            AddTable(db, model, StampStyle, new Point3d(230, 50, 0), new[] { "2" }, new[] { "Plan" });
            // The stamp "2" lies in the first frame, and the stamp "10" and the specification lie
            // in the second. The stamp at x 1230 is in neither frame, so it is not collected.
            AddTable(db, model, StampStyle, new Point3d(1230, 50, 0), new[] { "99" }, new[] { "Outside" });
            var settings = new CollectSettings(new UserConfigFileUtils(ModPlusConnector.Instance))
            {
                SearchInVariant = 0,
                SearchInCurrentDrawing = true,
                UseBlocksAsFormats = true,
            };
            settings.FormatBlocks.Single(b => b.Name == "A3").Selected = true;

            var collected = TotalsService.Collect(settings);
            var entry = new TotalEntry();
            // Sheets and specifications go into a fresh entry through AddRange, which orders
            // sheets by number, so the check below sees 2 before 10.
            entry.AddRange(collected.Sheets.ToList());
            entry.AddRange(collected.Specifications.ToList());

            Assert.Equal(new[] { "2", "10" }, entry.Sheets.Select(s => s.SheetNumber));
            var specification = Assert.Single(entry.Specifications);
            // The specification takes the number of the sheet whose frame holds it, which is 10.
            Assert.Equal(("10", "Rebar"), (specification.SheetNumber, specification.SpecificationName));
        }

        [Fact]
        public void TableOfTheSheetsIsInsertedWhereThePointIsPicked()
        {
            var doc = Application.DocumentManager.Add("insert.dwg");
            var entry = new TotalEntry();
            entry.Sheets.Add(new Sheet { SheetNumber = "1", SheetName = "General data" });
            entry.Sheets.Add(new Sheet { SheetNumber = "2", SheetName = "Plan", SheetNote = "new" });
            // This is the answer to the insertion point prompt, and it must be queued before
            // InsertTable asks for it.
            doc.Editor.Answers.Enqueue(new Point3d(100, 200, 0));

            // There is one width per header column. The title takes row 0, the headers row 1 and
            // the sheets rows 2 and 3, as the checks below read them.
            var table = TotalsService.CreateTable(
                "Sheets", new[] { "Sheet", "Name", "Note" }, new[] { 15.0, 140, 30 },
                entry.Sheets.Select(s => new[] { s.SheetNumber, s.SheetName, s.SheetNote }).ToList());
            Assert.True(TotalsService.InsertTable(table));

            using var tr = doc.Database.TransactionManager.StartTransaction();
            var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
            // Single checks that InsertTable added exactly one table to the current space.
            var inserted = space.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Table>().Single();
            Assert.Equal(new Point3d(100, 200, 0), inserted.Position);
            Assert.Equal(
                new[] { "Sheets", "Sheet", "1", "2" },
                Enumerable.Range(0, 4).Select(r => inserted.Cells[r, 0].TextString));
            Assert.Equal(new[] { "Plan", "new" }, new[] { inserted.Cells[3, 1].TextString, inserted.Cells[3, 2].TextString });
        }

        [Fact]
        public void AddedSheetsMergeWithTheListInTheOrderOfTheirNumbers()
        {
            var entry = new TotalEntry();
            foreach (var number in new[] { "Sheet 1", "3" })
                entry.Sheets.Add(new Sheet { SheetNumber = number });

            // Plain numbers come first by value, with 03 and 3 both kept and 03 first. Names
            // holding a number follow, ordered by that number, so Sheet 9 comes before Sheet 10,
            // which text order would reverse.
            entry.AddRange(new[] { "10", "Sheet 10", "2", "Sheet 9", "03" }.Select(n => new Sheet { SheetNumber = n }).ToList());

            Assert.Equal(new[] { "2", "03", "3", "10", "Sheet 1", "Sheet 9", "Sheet 10" }, entry.Sheets.Select(s => s.SheetNumber));
        }

        /// <summary>A table of the style (added to the drawing if new) whose rows hold the given texts.</summary>
        private static ObjectId AddTable(Database db, ObjectId spaceId, string style, Point3d position, params string[][] rows)
        {
            using var tr = db.TransactionManager.StartTransaction();
            var styles = (DBDictionary)tr.GetObject(db.TableStyleDictionaryId, OpenMode.ForWrite);
            // A style is looked up by name and made only when missing, so several tables can share
            // one style.
            var styleId = styles.Contains(style) ? styles.GetAt(style) : styles.SetAt(style, new TableStyle { Name = style });
            var table = new Table { TableStyle = styleId, Position = position };
            // Columns are counted from the longest row, so shorter rows leave their last cells
            // unset.
            table.SetSize(rows.Length, rows.Max(r => r.Length));
            for (var r = 0; r < rows.Length; r++)
            {
                for (var c = 0; c < rows[r].Length; c++)
                    table.Cells[r, c].TextString = rows[r][c];
            }

            var space = (BlockTableRecord)tr.GetObject(spaceId, OpenMode.ForWrite);
            space.AppendEntity(table);
            tr.AddNewlyCreatedDBObject(table, true);
            tr.Commit();
            return table.ObjectId;
        }

        /// <summary>A block whose only entity is a rectangle from the origin.</summary>
        private static ObjectId AddBlock(Database db, string name, double width, double height)
        {
            using var tr = db.TransactionManager.StartTransaction();
            var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
            var block = new BlockTableRecord { Name = name };
            var id = blocks.Add(block);
            tr.AddNewlyCreatedDBObject(block, true);
            var frame = new Polyline();
            // The corners, listed around the rectangle and then closed, make a frame from the
            // block's origin to (width, height). A reference at p therefore covers p to p plus
            // that size.
            var corners = new[] { new Point2d(0, 0), new Point2d(width, 0), new Point2d(width, height), new Point2d(0, height) };
            for (var i = 0; i < corners.Length; i++)
                frame.AddVertexAt(i, corners[i], 0, 0, 0);
            frame.Closed = true;
            block.AppendEntity(frame);
            tr.AddNewlyCreatedDBObject(frame, true);
            tr.Commit();
            return id;
        }

        private static void AddReference(Database db, ObjectId blockId, Point3d position)
        {
            using var tr = db.TransactionManager.StartTransaction();
            var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
            var reference = new BlockReference(position, blockId);
            space.AppendEntity(reference);
            tr.AddNewlyCreatedDBObject(reference, true);
            tr.Commit();
        }
    }
}
