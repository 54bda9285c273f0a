namespace LanleTro.Tests.peldeNia
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using global::peldeNia;
    using global::peldeNia.Models;
    using global::peldeNia.Services;
    using global::peldeNia.Standards;
    using HostMgd.ApplicationServices;
    using LanleTro.Tests.ApiLibrary;
    using Teigha.Colors;
    using Teigha.DatabaseServices;
    using Teigha.Geometry;
    using Teigha.LayerManager;
    using Teigha.Runtime;
    using Xunit;

    /// <summary>
    /// The command opens the add-in's window (WPF, which can't open here): the window lists the
    /// user's standards and adds the chosen ones to the drawing through the services run here.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class StandardsTests
    {
        /// <summary>
        /// The command is located through the connector: its FullClassName gives the type, and the
        /// one method whose CommandMethod GlobalName equals the connector's Name is the command.
        /// </summary>
        [Fact]
        public void CommandNamedByTheConnectorStopsAtTheStandardsWindow()
        {
            // A drawing is opened first so the command has a document to work on.
            Application.DocumentManager.Add("standards.dwg");
            var type = typeof(ModPlusConnector).Assembly.GetType(ModPlusConnector.Instance.FullClassName);
            var start = type.GetMethods().Single(m => m.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName == ModPlusConnector.Instance.Name);

            // ThrowsAny also accepts exceptions derived from FileNotFoundException; reaching it is
            // taken as reaching the window, which can't be created here.
            Assert.ThrowsAny<FileNotFoundException>(start.CreateDelegate<Action>(Activator.CreateInstance(type)));
        }

        [Fact]
        public void StandardsKeptInTheUsersFileAreAddedToADrawingAndMadeCurrent()
        {
            // Fills the storage files that the four listing calls below read.
            SaveStandardsOfASourceDrawing();

            // what the window lists when it opens
            var layersLists = LayersFunctions.GetListOfLayers();
            var dimStyles = DimStyleFunctions.GetListOfDimStyles();
            var mLeaderStyles = MLeaderStyleFunctions.GetListOfMLeaderStyles();
            // The text-style file was saved empty, so GOST reaches this list through the style
            // items that carry it, such as the dim styles passed in.
            var textStyles = TextStyleFunctions.GetListOfTextStyles(dimStyles);
            Assert.Equal(new[] { "Walls" }, layersLists.Select(l => l.Name));
            Assert.Equal(new[] { "GOST-DIM" }, dimStyles.Select(s => s.Name));
            Assert.Equal(new[] { "GOST-ML" }, mLeaderStyles.Select(s => s.Name));
            Assert.Equal(new[] { "GOST" }, textStyles.Select(s => s.Name));

            var doc = Application.DocumentManager.Add("target.dwg");
            // The third flag, the one that overwrites existing layers as the next test shows, is
            // off because the target drawing starts without these layers.
            StandardCreationService.AddStandardsToDwg(layersLists, textStyles, dimStyles, mLeaderStyles, false, true, false);
            // GOST, GOST-DIM and GOST-ML become current, which is how the checks below find them
            // through db.Textstyle, db.Dimstyle and db.MLeaderstyle.
            StandardCreationService.SetCurrentStyles(true, "GOST", "GOST-DIM", "GOST-ML", ObjectId.Null);

            var db = doc.Database;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                // The layer is looked up by its own name, A-WALL, not by its list's name "Walls";
                // it keeps the source's color 1, lock and lineweight.
                var wall = (LayerTableRecord)tr.GetObject(layers["A-WALL"], OpenMode.ForRead);
                Assert.Equal(1, wall.Color.ColorIndex);
                Assert.True(wall.IsLocked);
                Assert.Equal(LineWeight.LineWeight050, wall.LineWeight);

                var textStyle = (TextStyleTableRecord)tr.GetObject(db.Textstyle, OpenMode.ForRead);
                Assert.Equal("GOST", textStyle.Name);
                Assert.Equal(0.8, textStyle.XScale, 9);

                var dimStyle = (DimStyleTableRecord)tr.GetObject(db.Dimstyle, OpenMode.ForRead);
                Assert.Equal("GOST-DIM", dimStyle.Name);
                // The dim style points at the target's current GOST, so its text-style reference
                // was remapped to the copy in the target drawing rather than kept as the source
                // id.
                Assert.Equal(db.Textstyle, dimStyle.Dimtxsty);
                Assert.Equal(3.5, dimStyle.Dimtxt, 9);

                var mLeaderStyle = (MLeaderStyle)tr.GetObject(db.MLeaderstyle, OpenMode.ForRead);
                Assert.Equal("GOST-ML", mLeaderStyle.Name);
                Assert.Equal(db.Textstyle, mLeaderStyle.TextStyleId);
            }
        }

        [Fact]
        public void ExistingLayersChangeOnlyWhenUpdatingAndOnlyNewOnesJoinTheGroup()
        {
            var doc = Application.DocumentManager.Add("update.dwg");
            var db = doc.Database;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
                // A-DOOR already exists with color 3, so the list below meets one existing layer
                // and one new one.
                var existing = new LayerTableRecord { Name = "A-DOOR", Color = Color.FromColorIndex(ColorMethod.ByAci, 3) };
                layers.Add(existing);
                tr.AddNewlyCreatedDBObject(existing, true);
                tr.Commit();
            }

            var list = new LayersList
            {
                Name = "Doors",
                Selected = true,
                CanDelete = true,
                Layers = new List<LayerData>
                {
                    new LayerData { Name = "A-DOOR", Color = Color.FromColorIndex(ColorMethod.ByAci, 5), IsPlottable = true },
                    new LayerData { Name = "A-DOOR-TAG", Color = Color.FromColorIndex(ColorMethod.ByAci, 6), IsPlottable = true }
                }
            };
            var none = new List<TextStyleItem>();

            // With the third flag off, A-DOOR keeps color 3 while A-DOOR-TAG is created with its
            // color 6.
            StandardCreationService.AddStandardsToDwg(new[] { list }, none, new List<DimStyleItem>(), new List<MLeaderStyleItem>(), true, false, false);
            Assert.Equal(3, LayerColor(db, "A-DOOR"));
            Assert.Equal(6, LayerColor(db, "A-DOOR-TAG"));
            // The group's name is the list's name, and it takes in only the layer this call
            // created, not the existing A-DOOR.
            var group = Assert.Single(db.LayerFilters.Root.NestedFilters.OfType<LayerGroup>());
            Assert.Equal("Doors", group.Name);
            Assert.Equal(new[] { LayerId(db, "A-DOOR-TAG") }, group.LayerIds.Cast<ObjectId>());

            // With the third flag on, the existing A-DOOR is overwritten from the list, so 3
            // becomes 5.
            StandardCreationService.AddStandardsToDwg(new[] { list }, none, new List<DimStyleItem>(), new List<MLeaderStyleItem>(), false, false, true);
            Assert.Equal(5, LayerColor(db, "A-DOOR"));

            // A deselected list is skipped: A-DOOR-TAG stays 6 though its data now says 1 and
            // updating is on.
            list.Selected = false;
            list.Layers[1].Color = Color.FromColorIndex(ColorMethod.ByAci, 1);
            StandardCreationService.AddStandardsToDwg(new[] { list }, none, new List<DimStyleItem>(), new List<MLeaderStyleItem>(), false, false, true);
            Assert.Equal(6, LayerColor(db, "A-DOOR-TAG"));
        }

        [Fact]
        public void OnlyDeletableItemsAreKeptAndTheyReadBackAsTheyWereSaved()
        {
            var kept = new LayersList { Name = "Mine", CanDelete = true, Selected = true, Layers = new List<LayerData>() };
            var builtIn = new LayersList { Name = "Fixed", CanDelete = false, Selected = true, Layers = new List<LayerData>() };
            // Only lists with CanDelete set are written, so "Fixed" is dropped and only "Mine"
            // reads back, with its flags and its empty layer list.
            LayersFunctions.SaveLayersToStorageFile(new List<LayersList> { builtIn, kept });

            var read = Assert.Single(LayersFunctions.GetListOfLayers());
            Assert.Equal("Mine", read.Name);
            Assert.True(read.Selected);
            Assert.True(read.CanDelete);
            Assert.Empty(read.Layers);
        }

        [Fact]
        public void StylesSavedUnderACommaDecimalCultureReadBackAsTheyWere()
        {
            Application.DocumentManager.MdiActiveDocument = Application.DocumentManager.Add("culture.dwg");
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE the decimal separator is a comma, so 0.8 would be written as "0,8" if
            // the XML used the current culture; finally restores the culture for other tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var source = new TextStyleTableRecord { Name = "GOST", FileName = "isocpeur.shx", XScale = 0.8, TextSize = 2.5 };
                source.SetPaperOrientation(true);
                // Record to data, to XML, back to data and to a new record, so each of these
                // conversions is exercised under the comma culture.
                var text = source.ToData().ToXml().GetTextStyleData().CreateRecord();
                Assert.Equal(PaperOrientationStates.True, text.PaperOrientation);
                Assert.Equal(0.8, text.XScale, 9);
                Assert.Equal(2.5, text.TextSize, 9);

                var dim = new DimStyleTableRecord { Name = "GOST-DIM", Dimtxt = 3.5 }.ToData().ToXml(null).GetDimStyleData();
                Assert.Equal(3.5, dim.Dimtxt, 9);

                var mLeader = new MLeaderStyle { BlockScale = new Scale3d(0.5), ArrowSize = 2.5 }.ToData().ToXml(null).GetMLeaderStyleData();
                // Scale3d(0.5) is uniform, so all three components must come back as 0.5.
                Assert.Equal(new[] { 0.5, 0.5, 0.5 }, new[] { mLeader.BlockScale.X, mLeader.BlockScale.Y, mLeader.BlockScale.Z });
                Assert.Equal(2.5, mLeader.ArrowSize, 9);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SeparateArrowsOfADimStyleReadBackBesideItsSharedArrow()
        {
            Application.DocumentManager.MdiActiveDocument = Application.DocumentManager.Add("arrows.dwg");
            // Dimsah turns on separate arrowheads, so Dimblk1 and Dimblk2 are kept alongside the
            // shared Dimblk arrow.
            var source = new DimStyleTableRecord
            {
                Name = "GOST-DIM",
                Dimsah = true,
                Dimblk = StandardHelpers.GetArrowObjectId("_Oblique", "Dimblk"),
                Dimblk1 = StandardHelpers.GetArrowObjectId("_Dot", "Dimblk1"),
                Dimblk2 = StandardHelpers.GetArrowObjectId("_ArchTick", "Dimblk2")
            };

            var dim = source.ToData().ToXml(null).GetDimStyleData();
            Assert.True(dim.Dimsah);
            // Each separate arrow reads back as the same block id it was saved with.
            Assert.Equal(new[] { source.Dimblk1, source.Dimblk2 }, new[] { dim.Dimblk1, dim.Dimblk2 });
        }

        /// <summary>
        /// Builds source.dwg with one layer, a text style, and a dim style and a multileader style
        /// that both refer to that text style. It then writes all four storage files from it and
        /// makes it the active document.
        /// </summary>
        private static void SaveStandardsOfASourceDrawing()
        {
            var doc = Application.DocumentManager.Add("source.dwg");
            var db = doc.Database;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
                var wall = new LayerTableRecord
                {
                    Name = "A-WALL",
                    Color = Color.FromColorIndex(ColorMethod.ByAci, 1),
                    IsLocked = true,
                    IsPlottable = true,
                    LineWeight = LineWeight.LineWeight050
                };
                layers.Add(wall);
                tr.AddNewlyCreatedDBObject(wall, true);

                var textStyles = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForWrite);
                var gost = new TextStyleTableRecord { Name = "GOST", FileName = "isocpeur.shx", XScale = 0.8 };
                // The id is kept so the dim and multileader styles can refer to this text style.
                var gostId = textStyles.Add(gost);
                tr.AddNewlyCreatedDBObject(gost, true);

                var dimStyles = (DimStyleTable)tr.GetObject(db.DimStyleTableId, OpenMode.ForWrite);
                var dimStyle = new DimStyleTableRecord { Name = "GOST-DIM", Dimtxt = 3.5, Dimtxsty = gostId };
                dimStyles.Add(dimStyle);
                tr.AddNewlyCreatedDBObject(dimStyle, true);

                var mLeaderStyle = new MLeaderStyle { TextStyleId = gostId };
                // The multileader style is stored in the drawing under the name GOST-ML rather
                // than through a table like the others.
                mLeaderStyle.PostMLeaderStyleToDb(db, "GOST-ML");
                tr.AddNewlyCreatedDBObject(mLeaderStyle, true);
                tr.Commit();

                // The data is taken after Commit, still inside the using block, so the stored
                // objects are read as committed.
                var textStyleData = gost.ToData();
                LayersFunctions.SaveLayersToStorageFile(new List<LayersList>
                {
                    new LayersList { Name = "Walls", CanDelete = true, Selected = true, Layers = new List<LayerData> { wall.ToData() } }
                });
                DimStyleFunctions.SaveDimStylesToStorageFile(new List<DimStyleItem>
                {
                    new DimStyleItem { DimStyle = dimStyle.ToData(), TextStyle = textStyleData, CanDelete = true, Selected = true }
                });
                MLeaderStyleFunctions.SaveMLeaderStylesToStorageFile(new List<MLeaderStyleItem>
                {
                    new MLeaderStyleItem { Name = "GOST-ML", MLeaderStyle = mLeaderStyle.ToData(), TextStyle = textStyleData, CanDelete = true, Selected = true }
                });
                // Saving an empty list replaces any earlier text-style file, so GOST can only be
                // listed through the dim and multileader items.
                TextStyleFunctions.SaveTextStylesToStorageFile(new List<TextStyleItem>());
            }

            Application.DocumentManager.MdiActiveDocument = doc;
        }

        /// <summary>
        /// Returns the layer's ACI color index, reading it in its own transaction.
        /// </summary>
        private static short LayerColor(Database db, string name)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                return ((LayerTableRecord)tr.GetObject(LayerId(db, name), OpenMode.ForRead)).Color.ColorIndex;
            }
        }

        /// <summary>
        /// Finds the layer's id by name through the layer table's indexer.
        /// </summary>
        private static ObjectId LayerId(Database db, string name)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                return ((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead))[name];
            }
        }
    }
}
