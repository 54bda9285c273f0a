/*
 * Writes a small product base file into the database directory, then adds lines that carry product
 * extended data. The tests check three things: that the data read back from a line resolves to a
 * document and one of its items, that the host start wires a context-menu item which sends the
 * info command, and that missing data or a vanished item resolves to null. xUnit makes a new
 * instance for each test, so the constructor runs before every test and each one sees the same
 * document 7 with its two items. AddProduct is the shared way to make a line with or without
 * product data.
 */
namespace LanleTro.Tests.mpProductInsert
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.Windows;
    using global::mpProductInsert;
    using global::mpProductInsert.Models;
    using LanleTro.Tests.ApiLibrary;
    using ModPlusAPI;
    using mpProductInt;
    using norbeRa;
    using Xunit;

    /// <summary>
    /// The command shows the data of a chosen product in its window, which can't open on Linux; the
    /// steps before the window are run here: the product data kept in the object and the database
    /// document and item they name.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class ProductInfoTests
    {
        public ProductInfoTests()
        {
            // The folder is the mpMetall section under the database directory; CreateDirectory
            // leaves an existing folder as it is, so repeated construction doesn't fail.
            var directory = Path.Combine(DbDocument.DataBaseDirectory, "mpMetall");
            Directory.CreateDirectory(directory);
            // Document 7 has three symbols and two items, and Prop1 holds the item name. The tests
            // expect an ItemName to find its item by Prop1: 63x6 resolves to the item whose Prop3
            // is 5.72, while 75x8 resolves to nothing.
            new XElement(
                    "Document",
                    new XAttribute("Id", 7),
                    new XAttribute("DocumentType", "GOST"),
                    new XAttribute("DocumentNumber", "8509-93"),
                    new XAttribute("DocumentName", "Equal angles"),
                    new XAttribute("Symbols", "b;t;m"),
                    new XElement("Item", new XAttribute("Prop1", "50x5"), new XAttribute("Prop2", "5"), new XAttribute("Prop3", "3.77")),
                    new XElement("Item", new XAttribute("Prop1", "63x6"), new XAttribute("Prop2", "6"), new XAttribute("Prop3", "5.72")))
                .Save(Path.Combine(directory, "8509.xml"));
        }

        [Fact]
        public void ProductDataOfTheChosenObjectLeadToItsDocumentAndItem()
        {
            var doc = Application.DocumentManager.Add("products.dwg");
            // Each value is a name=value string, written as one ASCII extended-data entry in the
            // order given.
            var id = AddProduct(doc.Database, "BaseName=mpMetall", "DocumentId=7", "ItemName=63x6", "Length=1500", "Mass=8.58");

            MpProductToSave saved;
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                // The entity is opened through the transaction, so it is read inside it; only the
                // MpProductToSave is used after the transaction ends.
                saved = XDataHelpersForProducts.NewFromEntity(tr.GetObject(id, OpenMode.ForRead) as Entity);
            }

            // Length and Mass come from the stored strings. Width stays null because no Width
            // value was written.
            var product = DbProduct.GetProductFromSaved(saved);
            // The expected name joins type, number and name: "GOST", a space, "8509-93", ". ",
            // then "Equal angles".
            Assert.Equal("GOST 8509-93. Equal angles", new DocToShow(product.Document, true).Name);
            Assert.Equal(new[] { "b", "t", "m" }, product.Document.Symbols);
            Assert.Equal("63x6", product.ItemName);
            Assert.Equal("5.72", product.Item.Attribute("Prop3").Value);
            Assert.Equal(1500, product.Length);
            Assert.Equal(8.58, product.Mass);
            Assert.Null(product.Width);
        }

        [Fact]
        public void HostStartPutsTheProductItemIntoTheObjectMenuAndItsClickRunsMpProductInfo()
        {
            var source = Application.DocumentManager.Add("products-menu.dwg");
            var handle = AddProduct(source.Database, "BaseName=mpMetall", "DocumentId=7", "ItemName=63x6").Handle.ToString();
            // The drawing goes to a unique temporary path so parallel or repeated runs don't
            // collide; the finally block deletes it.
            var drawing = Path.Combine(Path.GetTempPath(), $"products-menu-{Guid.NewGuid():N}.json");
            source.Database.SaveAs(drawing, DwgVersion.Current);
            // AddProduct makes lines, so the menu extensions registered for the Line class are the
            // ones expected to hold the product item.
            var lineClass = RXObject.GetClass(typeof(Line));
            var items = new List<MenuItem>();

            // when the host idles after its start, the product item is chosen from the objects' context menu
            EventHandler onIdle = (_, _) =>
            {
                // Idle can fire many times while the host runs; this guard makes the item list get
                // filled and clicked only on the first call.
                if (items.Count > 0)
                    return;
                items.AddRange(Application.GetObjectContextMenuExtensions(lineClass).SelectMany(m => m.MenuItems));
                // Single also asserts that exactly one item carries the localized text.
                items.Single(i => i.Text == Language.GetItem("mpProductInsert", "msg9")).PerformClick();
            };
            var output = new StringWriter();
            // The console streams are kept so they can be restored. Input is replaced by an empty
            // reader, so any read from it gets no input at once.
            var (console, input) = (Console.Out, Console.In);
            Console.SetOut(output);
            Console.SetIn(new StringReader(string.Empty));
            Application.Idle += onIdle;
            try
            {
                // The arguments are the saved drawing, the command name, the plugin assembly path,
                // and the line's handle passed after --select.
                CadHost.Program.Main(new[] { drawing, "mpProductInfo", typeof(App).Assembly.Location, "--select", handle });
            }
            finally
            {
                Application.Idle -= onIdle;
                Console.SetOut(console);
                Console.SetIn(input);
                File.Delete(drawing);
            }

            Assert.Contains("Initialized mpProductInsert.App", output.ToString());
            Assert.NotEmpty(items);

            // the click sends the command that the host runs (up to its window, which can't open here)
            var sent = Assert.Single(Application.DocumentManager.MdiActiveDocument.SentStrings).Trim().TrimStart('_', '.');
            Assert.Contains($"Command {sent} (mpProductInsert.ShowProductDataContextMenu.ShowProductInfo)", output.ToString(), StringComparison.OrdinalIgnoreCase);

            // the host's end detaches the item
            Assert.DoesNotContain(Application.GetObjectContextMenuExtensions(lineClass).SelectMany(m => m.MenuItems), items.Contains);
        }

        [Fact]
        public void ObjectsWithoutProductDataOrWithAVanishedItemShowNothing()
        {
            var doc = Application.DocumentManager.Add("products-missing.dwg");
            // With no values the line gets no extended data at all.
            var plain = AddProduct(doc.Database);
            var gone = AddProduct(doc.Database, "BaseName=mpMetall", "DocumentId=7", "ItemName=75x8");
            // DocumentId 8 isn't in the base, so this product resolves to nothing even though 50x5
            // is an item of document 7.
            var otherDocument = AddProduct(doc.Database, "BaseName=mpMetall", "DocumentId=8", "ItemName=50x5");

            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                Assert.Null(XDataHelpersForProducts.NewFromEntity(tr.GetObject(plain, OpenMode.ForRead) as Entity));
                Assert.Null(XDataHelpersForProducts.NewFromEntity(null));
                Assert.Null(DbProduct.GetProductFromSaved(XDataHelpersForProducts.NewFromEntity(tr.GetObject(gone, OpenMode.ForRead) as Entity)));
                Assert.Null(DbProduct.GetProductFromSaved(XDataHelpersForProducts.NewFromEntity(tr.GetObject(otherDocument, OpenMode.ForRead) as Entity)));
            }
        }

        [Fact]
        public void SectionsListTheDocumentsOfTheirFolders()
        {
            // Only the mpMetall folder was given a file, by the constructor, so the other sections
            // are expected to list no documents.
            var sections = DbSectionWrapper.GetDbSections().ToList();
            Assert.Equal(new[] { "mpMetall", "mpConcrete", "mpWood", "mpMaterial", "mpOther" }, sections.Select(s => s.DbSection.Name));
            var document = Assert.Single(sections[0].DbSection.Documents);
            // SymbolCount 3 follows from the three names in "b;t;m".
            Assert.Equal(("mpMetall", 7, 3), (document.DataBaseName, document.Id, document.SymbolCount));
            Assert.Equal(2, document.Items.Elements("Item").Count());
            Assert.Empty(sections[1].DbSection.Documents);
        }

        /// <summary>
        /// Adds a 1500-long line to the current space in its own committed transaction. When values
        /// are given, the line gets extended data under the products' application name, with one
        /// string entry per value.
        /// </summary>
        private static ObjectId AddProduct(Database db, params string[] values)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var regApps = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForWrite);
                // Extended data needs its application registered; the check avoids adding a second
                // record when one drawing gets several products.
                if (!regApps.Has(XDataHelpersForProducts.AppName))
                {
                    var regApp = new RegAppTableRecord { Name = XDataHelpersForProducts.AppName };
                    regApps.Add(regApp);
                    tr.AddNewlyCreatedDBObject(regApp, true);
                }

                var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                var line = new Line(Point3d.Origin, new Point3d(1500, 0, 0));
                var id = space.AppendEntity(line);
                tr.AddNewlyCreatedDBObject(line, true);
                if (values.Length > 0)
                {
                    line.XData = new ResultBuffer(
                        new[] { new TypedValue((int)DxfCode.ExtendedDataRegAppName, XDataHelpersForProducts.AppName) }
                            .Concat(values.Select(v => new TypedValue((int)DxfCode.ExtendedDataAsciiString, v)))
                            .ToArray());
                }

                tr.Commit();
                return id;
            }
        }
    }
}
