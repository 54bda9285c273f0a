/*
 * Builds a model-space drawing with one block, tagged as a suite format through a registered app
 * and xdata. It places three format references and three stamp tables in that drawing.
 * SheetNumbersContext then finds the sheets, pairs each stamp with its format, numbers them with
 * Number and writes the numbers with Apply. The test checks the order (top row first, left to
 * right), which formats have a number field, and the numbers written to the stamps' cells and the
 * field attribute.
 */
namespace LanleTro.Tests.solnoriaSheetNumbers
{
    using System.Linq;
    using global::solnoriaSheetNumbers;
    using global::solnoriaSheetNumbers.Services;
    using HostMgd.ApplicationServices;
    using LanleTro.Tests.ApiLibrary;
    using Teigha.DatabaseServices;
    using Teigha.Geometry;
    using Xunit;

    /// <summary>
    /// solnoriaSheetNumbers' window works through its context: in model space the sheets are the suite's
    /// formats, numbered from the top row down and left to right.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class SheetNumbersTests
    {
        [Fact]
        public void FormatsOfModelSpaceAreNumberedRowByRowIntoTheirStampsAndFields()
        {
            var doc = Application.DocumentManager.Add("model-sheets.dwg");
            var db = doc.Database;
            ObjectId lowStamp, rightStamp, leftStamp, leftFormat;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The block's frame is a 420 × 297 line, and the format app name is registered so
                // that the references' xdata can use it.
                var block = AddBlock(tr, db);
                // Each stamp lies inside one format's frame: this one at (230,-350) sits in the
                // format placed at (0,-400), whose frame spans X 0 to 420 and Y -400 to -103.
                lowStamp = AddStamp(tr, db, new Point3d(230, -350, 0));
                // The lower format is added without a number field, and the formats are added out
                // of their expected order.
                AddFormat(tr, db, block, new Point3d(0, -400, 0), false);
                AddFormat(tr, db, block, new Point3d(500, 0, 0), true);
                leftFormat = AddFormat(tr, db, block, Point3d.Origin, true);
                // The stamps are also added out of order, so the order checked below can only come
                // from their positions.
                rightStamp = AddStamp(tr, db, new Point3d(730, 50, 0));
                leftStamp = AddStamp(tr, db, new Point3d(230, 50, 0));
                tr.Commit();
            }

            // StartNumberInVolume sets the number written to the fields.
            var context = new SheetNumbersContext { StartNumberInVolume = 21 };
            Assert.True(context.IsModel);
            // The top row at Y 0 comes first, X 0 before X 500, followed by the lower row at Y
            // -400.
            Assert.Equal(new[] { leftStamp, rightStamp, lowStamp }, context.ModelSheets.Select(s => s.StampObjectId));
            // Only the lower format lacks the number attribute.
            Assert.Equal(new[] { true, true, false }, context.ModelSheets.Select(s => s.HasFieldForNumber));

            context.Number();
            context.Apply();

            // Each stamp's cell [1,1] gets its sheet's place in the order, 1 to 3, while the first
            // sheet's field gets StartNumberInVolume itself, 21.
            Assert.Equal(
                new[] { "1", "2", "3" },
                new[] { leftStamp, rightStamp, lowStamp }.Select(id => ((Table)id.Open(OpenMode.ForRead)).Cells[1, 1].TextString));
            var field = ((BlockReference)leftFormat.Open(OpenMode.ForRead)).AttributeCollection.Cast<ObjectId>().Single();
            Assert.Equal("21", ((AttributeReference)field.Open(OpenMode.ForRead)).TextString);
        }

        private static ObjectId AddBlock(Transaction tr, Database db)
        {
            var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
            var block = new BlockTableRecord { Name = "A3" };
            var blockId = blocks.Add(block);
            tr.AddNewlyCreatedDBObject(block, true);
            var frame = new Line(Point3d.Origin, new Point3d(420, 297, 0));
            block.AppendEntity(frame);
            tr.AddNewlyCreatedDBObject(frame, true);
            var apps = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForWrite);
            var app = new RegAppTableRecord { Name = SheetNumbersService.MpFormatsApplicationName };
            apps.Add(app);
            tr.AddNewlyCreatedDBObject(app, true);
            return blockId;
        }

        /// <summary>A format of the suite in model space, with or without the field for the number.</summary>
        private static ObjectId AddFormat(Transaction tr, Database db, ObjectId blockId, Point3d position, bool withField)
        {
            var reference = new BlockReference(position, blockId);
            var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
            space.AppendEntity(reference);
            tr.AddNewlyCreatedDBObject(reference, true);
            // The xdata names the registered format app and then the format name, "A3".
            reference.XData = new ResultBuffer(
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, SheetNumbersService.MpFormatsApplicationName),
                new TypedValue((int)DxfCode.ExtendedDataAsciiString, "A3"));
            if (withField)
            {
                // The number attribute sits 400 across and 290 up from the insertion point, inside
                // the 420 × 297 frame near its top right corner.
                var number = new AttributeReference { Tag = SheetNumbersService.NumberAttributeTag, Position = position + new Vector3d(400, 290, 0) };
                reference.AttributeCollection.AppendAttribute(number);
                tr.AddNewlyCreatedDBObject(number, true);
            }

            return reference.ObjectId;
        }

        private static ObjectId AddStamp(Transaction tr, Database db, Point3d position)
        {
            var styles = (DBDictionary)tr.GetObject(db.TableStyleDictionaryId, OpenMode.ForWrite);
            var name = SheetNumbersService.StampTableStyleName;
            // The stamp table style is looked up by name and created only when missing, so all
            // stamps share one style.
            var styleId = styles.Contains(name) ? styles.GetAt(name) : styles.SetAt(name, new TableStyle { Name = name });
            var table = new Table { TableStyle = styleId, Position = position };
            // Two rows and three columns, so the cell [1,1] checked above exists.
            table.SetSize(2, 3);
            var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
            space.AppendEntity(table);
            tr.AddNewlyCreatedDBObject(table, true);
            return table.ObjectId;
        }
    }
}
