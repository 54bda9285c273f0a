/*
 * Exercises the handler that dimensions along a picked path, on drawings built from lines. Loaded
 * fills a Configuration from the drawing inside a transaction, Run queues the typed answers and
 * calls CreateDimensionHandler.Execute, and the tests check the dimensions found in the current
 * space. A line crossing the drawn lines yields one dimension between each pair of neighbouring
 * crossings, and the Arc tool does the same along an arc. Loading also merges saved layer filters
 * with the drawing's layers and swaps in the dimension style by name. Run asserts that every
 * queued answer was read, so the answers must match what the handler asks for.
 */
namespace LanleTro.Tests.solnoriaDimByLine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::solnoriaDimByLine.Configurations;
    using global::solnoriaDimByLine.Handlers;
    using global::solnoriaDimByLine.models;
    using HostMgd.ApplicationServices;
    using LanleTro.Tests.ApiLibrary;
    using Teigha.DatabaseServices;
    using Teigha.Geometry;
    using Xunit;

    /// <summary>
    /// The command opens its window first (WPF, which doesn't run here; its context takes the window in its
    /// constructor, so it can't be made here either): the configuration is filled from the drawing as the context
    /// fills the chosen one, then the handler that the command runs after the window places the dimensions along the
    /// line picked through the jig.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class DimByLineTests
    {
        [Fact]
        public void LineAcrossLinesGetsADimensionBetweenEachTwoCrossings()
        {
            // Four vertical lines at x 0, 10, 20 and 40, each from y -10 to 10.
            var doc = NewDrawing(VerticalLines(0, 10, 20, 40));
            var configuration = Loaded(doc, new Configuration());

            // The line from (-5,0) to (50,0) crosses all four; the empty string is queued last,
            // and Run checks that it is read.
            Run(doc, configuration, "-5,0", "50,0", string.Empty);

            var dims = Dimensions(doc).Cast<RotatedDimension>().OrderBy(d => d.XLine1Point.X).ToList();
            // Gaps between neighbouring crossings: 10 - 0, 20 - 10 and 40 - 20.
            Assert.Equal(new[] { 10.0, 10.0, 20.0 }, dims.Select(d => Math.Round(d.Measurement, 6)));
            // The default style is not annotative, so neither are the dimensions.
            Assert.All(dims, d => Assert.Equal(AnnotativeStates.False, d.Annotative));
        }

        [Fact]
        public void DimensionsOfAnAnnotativeStyleTakeTheCurrentScale()
        {
            var doc = NewDrawing(VerticalLines(0, 10));
            // Makes the current dimension style annotative before the configuration is loaded.
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                ((DimStyleTableRecord)tr.GetObject(doc.Database.Dimstyle, OpenMode.ForWrite)).Annotative = AnnotativeStates.True;
                tr.Commit();
            }

            var configuration = Loaded(doc, new Configuration());

            Run(doc, configuration, "-5,0", "50,0", string.Empty);

            var dim = Assert.Single(Dimensions(doc));
            Assert.Equal(AnnotativeStates.True, dim.Annotative);
            // The dimension gets the drawing's current annotation scale as a context.
            Assert.True(dim.HasContext(doc.Database.Cannoscale));
        }

        [Fact]
        public void ConfigurationTakesTheDrawingsFiltersAndKeepsTheSavedOnes()
        {
            // The drawing's layers are 0 and the added Walls.
            var doc = NewDrawing(VerticalLines(0), "Walls");
            var configuration = new Configuration
            {
                // as read from the settings file: items made without a name are the saved ones
                LayerFilters = { new FilterItem { Name = "Old", IsEnabled = true }, new FilterItem("Gone"), new FilterItem { Name = "Walls", IsEnabled = true } },
                SelectedDimStyle = new FilterItem { Name = "Standard" }
            };

            Loaded(doc, configuration);

            var layers = configuration.LayerFilters.ToDictionary(f => f.Name);
            // Gone, made through the name constructor, is dropped; Old is a saved item and stays
            // although the drawing lacks it; 0 is added from the drawing.
            Assert.Equal(new[] { "0", "Old", "Walls" }, layers.Keys.OrderBy(n => n));
            Assert.False(layers["Old"].ExistsInCurrentDocument);
            Assert.True(layers["Walls"].ExistsInCurrentDocument);
            // Walls keeps the enabled flag of its saved item.
            Assert.True(layers["Walls"].IsEnabled);
            // Layer 0 was not saved, so it comes in disabled.
            Assert.False(layers["0"].IsEnabled);
            // The selected style is swapped for the same-named instance from DimStyles, not kept
            // as the object read from the file.
            Assert.Same(configuration.DimStyles.Single(s => s.Name == "Standard"), configuration.SelectedDimStyle);
            Assert.Equal(global::solnoriaDimByLine.Utils.Constants.Types.Count, configuration.EntityTypeFilters.Count);
            // The ByLayer colour is among the colour filters.
            Assert.Contains(configuration.ColorFilters, c => c.Name == Color().ColorNameForDisplay);
        }

        [Fact]
        public void ArcAcrossAngleZeroGetsADimensionBetweenEachTwoCrossingsAlongIt()
        {
            // radial lines crossing the circle of radius 10 at 300°, 320°, 10° and 200°
            var doc = NewDrawing(new[] { 300.0, 320, 10, 200 }.Select(a => new Line(Polar(a, 5), Polar(a, 15))).ToList());
            // With the Arc tool, the answers are the centre, the arc start and the arc end.
            var configuration = Loaded(doc, new Configuration { DimensionTool = DimensionTool.Arc });

            // centre, arc start at 300° on the first line, then counter-clockwise through 0° to 250°
            Run(doc, configuration, "0,0", Answer(Polar(300, 10)), Answer(Polar(250, 10)), string.Empty);

            // Measured counter-clockwise from the start, the crossings lie at 300, 320, 370 and
            // 560 degrees, giving gaps of 20, 50 and 190. Arc length is 10 × angle in radians,
            // e.g. 20° gives about 3.490659.
            var dims = Dimensions(doc).Cast<ArcDimension>().ToList();
            Assert.Equal(
                new[] { 20.0, 50.0, 190.0 }.Select(d => Math.Round(10 * d * Math.PI / 180, 6)),
                dims.Select(d => Math.Round(d.Measurement, 6)).OrderBy(m => m));
        }

        /// <summary>
        /// Point at the given radius and angle in degrees, in the XY plane.
        /// </summary>
        private static Point3d Polar(double degrees, double radius) =>
            new Point3d(radius * Math.Cos(degrees * Math.PI / 180), radius * Math.Sin(degrees * Math.PI / 180), 0);

        /// <summary>
        /// Invariant culture with round-trip format, so the editor gets a dot as decimal separator
        /// and the exact coordinates, whatever the machine's culture.
        /// </summary>
        private static string Answer(Point3d point) =>
            string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:R},{1:R}", point.X, point.Y);

        /// <summary>
        /// ByLayer colour, index 256, whose display name is searched for among the colour filters.
        /// </summary>
        private static Teigha.Colors.Color Color() => Teigha.Colors.Color.FromColorIndex(Teigha.Colors.ColorMethod.ByLayer, 256);

        private static List<Line> VerticalLines(params double[] xs) =>
            xs.Select(x => new Line(new Point3d(x, -10, 0), new Point3d(x, 10, 0))).ToList();

        /// <summary>
        /// New drawing with the named layers added and the lines appended to the current space in
        /// one committed transaction.
        /// </summary>
        private static Document NewDrawing(List<Line> lines, params string[] layers)
        {
            var doc = Application.DocumentManager.Add("dim-by-line.dwg");
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var layerTable = (LayerTable)tr.GetObject(doc.Database.LayerTableId, OpenMode.ForWrite);
                foreach (var name in layers)
                {
                    var layer = new LayerTableRecord { Name = name };
                    layerTable.Add(layer);
                    tr.AddNewlyCreatedDBObject(layer, true);
                }

                var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                foreach (var line in lines)
                {
                    space.AppendEntity(line);
                    tr.AddNewlyCreatedDBObject(line, true);
                }

                tr.Commit();
            }

            return doc;
        }

        /// <summary>Fills the configuration from the drawing as the window's context does when it is chosen.</summary>
        private static Configuration Loaded(Document doc, Configuration configuration)
        {
            // LoadFromDocument runs while a transaction is open on the drawing.
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                configuration.LoadFromDocument();
                tr.Commit();
            }

            return configuration;
        }

        /// <summary>
        /// Every answer is queued before Execute, and the final check fails if the handler reads
        /// fewer answers than were given.
        /// </summary>
        private static void Run(Document doc, Configuration configuration, params string[] answers)
        {
            foreach (var answer in answers)
                doc.Editor.Answers.Enqueue(answer);
            new CreateDimensionHandler().Execute(configuration);
            Assert.Empty(doc.Editor.Answers);
        }

        /// <summary>
        /// Every Dimension in the current space, read as in the other tests.
        /// </summary>
        private static List<Dimension> Dimensions(Document doc)
        {
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                return space.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Dimension>().ToList();
            }
        }
    }
}
