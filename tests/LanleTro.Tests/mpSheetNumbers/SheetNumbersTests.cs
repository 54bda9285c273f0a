/*
 * Builds a drawing with three layouts, stamp tables in the stamps' table style, and one format
 * block reference marked by the formats' extended data with a number attribute.
 * SheetNumbersContext then lists the sheets, numbers them and writes the numbers into the drawing.
 * The helpers take the caller's transaction, so all the objects are committed together.
 */
namespace LanleTro.Tests.mpSheetNumbers
{
    using System.Linq;
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using global::mpSheetNumbers;
    using global::mpSheetNumbers.Services;
    using LanleTro.Tests.ApiLibrary;
    using Xunit;

    /// <summary>
    /// mpSheetNumbers' window works through its context: the sheets of the drawing, numbered in order and
    /// written into their stamps and formats.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class SheetNumbersTests
    {
        [Fact]
        public void SelectedLayoutsAreNumberedInTabOrderIntoTheirStampsAndFormats()
        {
            var doc = Application.DocumentManager.Add("sheets.dwg");
            var db = doc.Database;
            ObjectId stamp1, stamp2, empty, format1;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Tab orders 2 and 3 place these sheets after Layout1, the drawing's existing
                // first layout.
                var second = AddLayout(tr, db, "Sheet 2", 2);
                empty = AddLayout(tr, db, "Notes", 3);
                // The first layout's space is the drawing's own paper space block, which gets the
                // first stamp and the format.
                var first = SymbolUtilityServices.GetBlockPaperSpaceId(db);
                stamp2 = AddStamp(tr, db, second, "Details");
                stamp1 = AddStamp(tr, db, first, "Plan");
                format1 = AddFormat(tr, db, first);
                tr.Commit();
            }

            db.TileMode = false;
            // Document numbers start at 3, and volume numbers start at 10.
            var context = new SheetNumbersContext { StartNumberInDoc = 3, StartNumberInVolume = 10 };
            Assert.Equal(new[] { "Layout1", "Sheet 2", "Notes" }, context.LayoutSheets.Select(s => s.LayoutName));
            // Notes has neither a stamp nor a format, and the test expects it to be left
            // unselected.
            Assert.Equal(new[] { true, true, false }, context.LayoutSheets.Select(s => s.Selected));
            // The sheet name is read from the stamp's cell in row 1, column 0. Notes has no stamp,
            // so its name is empty.
            Assert.Equal(new[] { "Plan", "Details", string.Empty }, context.LayoutSheets.Select(s => s.SheetName));
            Assert.True(context.LayoutSheets[0].HasMpFormat && !context.LayoutSheets[1].HasMpFormat);

            // Number fills the selected sheets in tab order with 3 and 4 and leaves Notes without
            // a number; Apply then writes the numbers into the drawing.
            context.Number();
            context.Apply();

            Assert.Equal(new[] { "3", "4", null }, context.LayoutSheets.Select(s => s.NumberInDoc == string.Empty ? null : s.NumberInDoc));
            // The document number lands in cell [1,1], next to the sheet name. The volume number
            // 10 goes into the first sheet's format attribute.
            Assert.Equal("3", ((Table)stamp1.Open(OpenMode.ForRead)).Cells[1, 1].TextString);
            Assert.Equal("4", ((Table)stamp2.Open(OpenMode.ForRead)).Cells[1, 1].TextString);
            var attribute = ((BlockReference)format1.Open(OpenMode.ForRead)).AttributeCollection.Cast<ObjectId>().Single();
            Assert.Equal("10", ((AttributeReference)attribute.Open(OpenMode.ForRead)).TextString);
        }

        /// <summary>A sheet of paper space: its block and its layout after the others.</summary>
        private static ObjectId AddLayout(Transaction tr, Database db, string name, int tabOrder)
        {
            var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
            var space = new BlockTableRecord { Name = "*Paper_Space" + tabOrder };
            var spaceId = blocks.Add(space);
            tr.AddNewlyCreatedDBObject(space, true);
            var layouts = (DBDictionary)tr.GetObject(db.LayoutDictionaryId, OpenMode.ForWrite);
            var layout = new Layout { LayoutName = name, TabOrder = tabOrder, BlockTableRecordId = spaceId };
            layouts.SetAt(name, layout);
            tr.AddNewlyCreatedDBObject(layout, true);
            return spaceId;
        }

        /// <summary>A stamp: a table of the stamps' style with the sheet's name in the second row.</summary>
        private static ObjectId AddStamp(Transaction tr, Database db, ObjectId spaceId, string sheetName)
        {
            var styles = (DBDictionary)tr.GetObject(db.TableStyleDictionaryId, OpenMode.ForWrite);
            var name = SheetNumbersService.StampTableStyleName;
            // The style is reused when it already exists, so the second stamp doesn't try to add
            // the same key again.
            var styleId = styles.Contains(name) ? styles.GetAt(name) : styles.SetAt(name, new TableStyle { Name = name });
            var table = new Table { TableStyle = styleId, Position = new Point3d(230, 55, 0) };
            // The table has two rows and three columns. The number cell [1,1] stays empty until
            // Apply.
            table.SetSize(2, 3);
            table.Cells[0, 0].TextString = "КЖ";
            table.Cells[1, 0].TextString = sheetName;
            var space = (BlockTableRecord)tr.GetObject(spaceId, OpenMode.ForWrite);
            space.AppendEntity(table);
            tr.AddNewlyCreatedDBObject(table, true);
            return table.ObjectId;
        }

        /// <summary>A format of the suite: a block with the field for the number, marked by the formats' data.</summary>
        private static ObjectId AddFormat(Transaction tr, Database db, ObjectId spaceId)
        {
            var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
            var block = new BlockTableRecord { Name = "A3" };
            var blockId = blocks.Add(block);
            tr.AddNewlyCreatedDBObject(block, true);
            var frame = new Line(Point3d.Origin, new Point3d(420, 297, 0));
            block.AppendEntity(frame);
            tr.AddNewlyCreatedDBObject(frame, true);

            // The application must be registered before extended data under its name can be set.
            var apps = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForWrite);
            var app = new RegAppTableRecord { Name = SheetNumbersService.MpFormatsApplicationName };
            apps.Add(app);
            tr.AddNewlyCreatedDBObject(app, true);

            var reference = new BlockReference(Point3d.Origin, blockId);
            var space = (BlockTableRecord)tr.GetObject(spaceId, OpenMode.ForWrite);
            space.AppendEntity(reference);
            tr.AddNewlyCreatedDBObject(reference, true);
            // The extended data is set once the reference belongs to the database. The entries are
            // the application name and then the format name.
            reference.XData = new ResultBuffer(
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, SheetNumbersService.MpFormatsApplicationName),
                new TypedValue((int)DxfCode.ExtendedDataAsciiString, "A3"));
            // The attribute has the tag the service writes the volume number into.
            var number = new AttributeReference { Tag = SheetNumbersService.NumberAttributeTag, Position = new Point3d(400, 290, 0) };
            reference.AttributeCollection.AppendAttribute(number);
            tr.AddNewlyCreatedDBObject(number, true);
            return reference.ObjectId;
        }
    }
}
