/*
 * Tests of dimensioning along a picked line or arc. Each test builds a fresh drawing of lines,
 * fills a configuration from that drawing, queues the points a user would enter and runs the
 * dimension handler, then reads back the dimensions of the current space. NewDrawing and Loaded
 * each commit their own transaction before Run, and Dimensions reads in a separate transaction
 * afterwards. Expected values come from the gaps between the line positions, or from 30° steps on
 * an arc of radius 50.
 */
namespace LanleTro.Tests.mpDimByLine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using global::mpDimByLine.Configurations;
    using global::mpDimByLine.Handlers;
    using global::mpDimByLine.Utils;
    using LanleTro.Tests.ApiLibrary;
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
            // Lines at x = 0, 10, 20 and 40, each running from y = -10 to 10, so the horizontal
            // pick line at y = 0 crosses all four.
            var doc = NewDrawing(VerticalLines(0, 10, 20, 40));
            var configuration = Loaded(doc, new Configuration());

            // First point, second point, and the empty answer that ends the last prompt the
            // handler asks. Crossings at 0, 10, 20 and 40 give the spans 10, 10 and 20, starting
            // at x = 0, 10 and 20.
            Run(doc, configuration, "-5,0", "50,0", string.Empty);

            var dims = Dimensions(doc).Cast<RotatedDimension>().OrderBy(d => d.XLine1Point.X).ToList();
            // Rounding to six places absorbs floating error in the intersection points.
            Assert.Equal(new[] { 10.0, 10.0, 20.0 }, dims.Select(d => Math.Round(d.Measurement, 6)));
            Assert.Equal(new[] { 0.0, 10.0, 20.0 }, dims.Select(d => Math.Round(d.XLine1Point.X, 6)));
            // The dimension line sits the default offset below the picked line, which runs along y
            // = 0.
            Assert.All(dims, d => Assert.Equal(-Constants.DefaultDimensionLineOffset, d.DimLinePoint.Y, 6));
        }

        [Fact]
        public void EqualNeighbourDimensionsAreGrouped()
        {
            var doc = NewDrawing(VerticalLines(0, 10, 20, 40));
            // With grouping, the equal neighbours 10 and 10 become one dimension of 20 whose text
            // reads "2x10". The last span of 20 keeps an empty text override, so it shows its own
            // measurement.
            var configuration = Loaded(doc, new Configuration { GroupDimensions = true });

            Run(doc, configuration, "-5,0", "50,0", string.Empty);

            var dims = Dimensions(doc).Cast<RotatedDimension>().OrderBy(d => d.XLine1Point.X).ToList();
            Assert.Equal(new[] { 20.0, 20.0 }, dims.Select(d => Math.Round(d.Measurement, 6)));
            Assert.Equal("2x10", dims[0].DimensionText);
            Assert.True(string.IsNullOrEmpty(dims[1].DimensionText));
        }

        [Fact]
        public void LinesOnALayerLeftOutOfTheFilterAreNotMeasured()
        {
            var lines = VerticalLines(0, 10, 20, 40);
            // The line at x = 10 moves to the extra layer that NewDrawing creates. The filter list
            // read from the drawing therefore holds both "0" and "Hidden".
            lines[1].Layer = "Hidden";
            var doc = NewDrawing(lines, "Hidden");
            var configuration = Loaded(doc, new Configuration { UseLayerFilters = true });
            // Only layer 0 is enabled, so the crossings left are 0, 20 and 40, giving the spans 20
            // and 20.
            configuration.LayerFilters.Single(f => f.Name == "0").IsEnabled = true;

            Run(doc, configuration, "-5,0", "50,0", string.Empty);

            Assert.Equal(new[] { 20.0, 20.0 }, Dimensions(doc).Select(d => Math.Round(d.Measurement, 6)));
        }

        [Fact]
        public void ArcAcrossRaysGetsArcDimensionsAndEqualOnesAreGrouped()
        {
            // Rays at 0°, 30°, 60° and 90°; the arc of radius 50 runs from -10° to 100°
            var rays = new[] { 0.0, 30, 60, 90 }
                .Select(a => new Line(Point3d.Origin, new Point3d(100 * Math.Cos(a * Math.PI / 180), 100 * Math.Sin(a * Math.PI / 180), 0)))
                .ToList();
            var doc = NewDrawing(rays);
            var configuration = Loaded(doc, new Configuration { DimensionTool = DimensionTool.Arc });

            // Answers are the arc's centre, its start and end points, and the closing empty
            // answer. The three 30° spans on radius 50 each measure 50·π/6 ≈ 26.18.
            Run(doc, configuration, "0,0", Polar(50, -10), Polar(50, 100), string.Empty);

            Assert.Equal(3, Dimensions(doc).OfType<ArcDimension>().Count());

            // The first drawing's Line objects already belong to that drawing's database, so the
            // second drawing gets new lines with the same ends.
            doc = NewDrawing(rays.Select(r => new Line(r.StartPoint, r.EndPoint)).ToList());
            configuration = Loaded(doc, new Configuration { DimensionTool = DimensionTool.Arc, GroupDimensions = true });

            Run(doc, configuration, "0,0", Polar(50, -10), Polar(50, 100), string.Empty);

            var grouped = Assert.Single(Dimensions(doc).OfType<ArcDimension>());
            // Grouping merges the three equal arc spans into one dimension whose text counts them.
            Assert.Equal("3x26.18", grouped.DimensionText);
        }

        [Fact]
        public void ArcThroughTheZeroAngleIsDimensionedAlongTheArc()
        {
            // Rays at -30°, 0°, 30° and 60°; the arc of radius 50 runs from -60° to 80°
            var rays = new[] { -30.0, 0, 30, 60 }
                .Select(a => new Line(Point3d.Origin, new Point3d(100 * Math.Cos(a * Math.PI / 180), 100 * Math.Sin(a * Math.PI / 180), 0)))
                .ToList();
            var doc = NewDrawing(rays);
            var configuration = Loaded(doc, new Configuration { DimensionTool = DimensionTool.Arc });

            // The arc starts at -60°, so it passes through 0° on the way to 80°. The rays at -30°,
            // 0°, 30° and 60° must still be ordered along the arc, giving three equal spans.
            Run(doc, configuration, "0,0", Polar(50, -60), Polar(50, 80), string.Empty);

            Assert.Equal(new[] { 26.18, 26.18, 26.18 }, Dimensions(doc).Select(d => Math.Round(d.Measurement, 2)));
        }

        /// <summary>
        /// Invariant formatting keeps a point as the decimal separator, since a culture's decimal
        /// comma would be confused with the comma between the coordinates.
        /// </summary>
        private static string Polar(double radius, double degrees) =>
            FormattableString.Invariant($"{radius * Math.Cos(degrees * Math.PI / 180)},{radius * Math.Sin(degrees * Math.PI / 180)}");

        private static List<Line> VerticalLines(params double[] xs) =>
            xs.Select(x => new Line(new Point3d(x, -10, 0), new Point3d(x, 10, 0))).ToList();

        private static Document NewDrawing(List<Line> lines, params string[] layers)
        {
            var doc = Application.DocumentManager.Add("dim-by-line.dwg");
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                // The extra layers are added to the layer table so that the configuration's layer
                // filters, read from the drawing, include them.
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
            // LoadFromDocument reads the drawing, so it runs inside a transaction.
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                configuration.LoadFromDocument();
                tr.Commit();
            }

            return configuration;
        }

        private static void Run(Document doc, Configuration configuration, params string[] answers)
        {
            // Answers are consumed in the order the handler prompts.
            foreach (var answer in answers)
                doc.Editor.Answers.Enqueue(answer);
            new CreateDimensionHandler().Execute(configuration);
            // Asserting the queue is empty makes a missing prompt fail the test, since that
            // prompt's answer would be left over.
            Assert.Empty(doc.Editor.Answers);
        }

        private static List<Dimension> Dimensions(Document doc)
        {
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                // Only objects derived from Dimension are kept, so the source lines are left out.
                return space.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Dimension>().ToList();
            }
        }
    }
}
