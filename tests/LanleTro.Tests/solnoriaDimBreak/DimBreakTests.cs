/*
 * Drives the dimension-break command through the editor's answer queue. Run queues a selection of
 * ids and then one point string per pick before calling Start, and the tests then read every
 * Dimension in the current space. Rotated, aligned and angular dimensions are split at a pick into
 * two pieces that sum to the original; the original is erased and the pieces are added. Picks off
 * the dimension, or repeated at the same point, change nothing. NewDrawing and Append write the
 * dimensions in committed transactions, so the command sees them when it starts.
 */
namespace LanleTro.Tests.solnoriaDimBreak
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using HostMgd.ApplicationServices;
    using LanleTro.Tests.ApiLibrary;
    using Teigha.DatabaseServices;
    using Teigha.Geometry;
    using Xunit;

    /// <summary>
    /// The command: dimensions are selected, then each pick splits the dimension under it into two at the picked
    /// point, until Esc.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class DimBreakTests
    {
        [Fact]
        public void PickedRotatedDimensionIsSplitAtThePoint()
        {
            // Horizontal dimension from x 0 to 100, with its dimension line at y 20.
            var doc = NewDrawing(out var id, new RotatedDimension(0, new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(50, 20, 0), string.Empty, ObjectId.Null));

            Run(doc, id, "40,10");

            var dims = Dimensions(doc);
            // The pick 40,10 splits it into 0..40 and 40..100: the original is erased and the two
            // pieces measure 40 and 60.
            Assert.True(id.IsErased);
            Assert.Equal(new[] { 40.0, 60.0 }, dims.Select(d => Math.Round(d.Measurement, 6)).OrderBy(m => m));
            Assert.All(dims, d => Assert.True(d.Visible));
            var left = dims.Cast<RotatedDimension>().Single(d => d.XLine1Point == Point3d.Origin);
            // The left piece's second extension line point is the pick itself, not its projection
            // on the measured axis.
            Assert.Equal(new Point3d(40, 10, 0), left.XLine2Point);
        }

        [Fact]
        public void PickOutsideTheDimensionsLeavesThem()
        {
            var doc = NewDrawing(out var id, new RotatedDimension(0, new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(50, 20, 0), string.Empty, ObjectId.Null));

            // x 150 lies outside 0..100, so nothing is split.
            Run(doc, id, "150,10");

            Assert.False(id.IsErased);
            Assert.Equal(id, Assert.Single(Dimensions(doc)).ObjectId);
            Assert.True(Assert.Single(Dimensions(doc)).Visible);
        }

        [Fact]
        public void AlignedDimensionIsSplitToo()
        {
            var doc = NewDrawing(out var id, new AlignedDimension(new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(50, 20, 0), string.Empty, ObjectId.Null));

            // Here the pick lies on the measured axis itself.
            Run(doc, id, "40,0");

            Assert.True(id.IsErased);
            Assert.Equal(new[] { 40.0, 60.0 }, Dimensions(doc).Select(d => Math.Round(d.Measurement, 6)).OrderBy(m => m));
        }

        [Fact]
        public void AngularDimensionIsSplitAlongThePickedDirection()
        {
            // 90° between the X and Y axes, split by a pick 30° off the X axis: 30° and 60°
            var doc = NewDrawing(out var id, new Point3AngularDimension(
                Point3d.Origin, new Point3d(100, 0, 0), new Point3d(0, 100, 0), new Point3d(35.355, 35.355, 0), string.Empty, ObjectId.Null));

            // The pick is 60 from the vertex at 30°: 60 cos 30° ≈ 51.961524 and 60 sin 30° = 30.
            Run(doc, id, "51.961524,30");

            Assert.True(id.IsErased);
            // Angular measurements are in radians and are converted to degrees here.
            Assert.Equal(new[] { 30.0, 60.0 }, Dimensions(doc).Select(d => Math.Round(d.Measurement * 180 / Math.PI, 4)).OrderBy(m => m));
        }

        [Fact]
        public void AngularDimensionOverHalfATurnKeepsItsArcPointOnTheTurn()
        {
            // 270° from the X axis round to the -Y axis, split 30° off the X axis: the 240° half's arc point is
            // 0.3 of the way round from the pick, at 30° + 72° = 102°
            var doc = NewDrawing(out var id, new Point3AngularDimension(
                Point3d.Origin, new Point3d(100, 0, 0), new Point3d(0, -100, 0), new Point3d(-70.710678, 70.710678, 0), string.Empty, ObjectId.Null));

            Run(doc, id, "51.961524,30");

            // Of the two halves, 30° and 270 - 30 = 240°, this takes the larger.
            var wide = Dimensions(doc).Cast<Point3AngularDimension>().Single(d => Math.Round(d.Measurement * 180 / Math.PI, 4) == 240);
            Assert.Equal(102, Math.Atan2(wide.ArcPoint.Y, wide.ArcPoint.X) * 180 / Math.PI, 4);
        }

        [Fact]
        public void PickAtThePreviousPointDoesNotSplitAgain()
        {
            var doc = NewDrawing(out var id, new RotatedDimension(0, new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(50, 20, 0), string.Empty, ObjectId.Null));

            // The second pick at 40,10 repeats the previous one and is ignored; 70,10 then splits
            // the 60 piece (40..100) into 30 and 30, giving 30, 30 and 40.
            Run(doc, id, "40,10", "40,10", "70,10");

            Assert.Equal(new[] { 30.0, 30.0, 40.0 }, Dimensions(doc).Select(d => Math.Round(d.Measurement, 6)).OrderBy(m => m));
        }

        [Fact]
        public void SecondPickOnTheDimensionLineBreaksTheHalfUnderIt()
        {
            var doc = NewDrawing(out var id, new RotatedDimension(0, new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(50, 20, 0), string.Empty, ObjectId.Null));

            // Picks on the dimension line: 30 splits 0..100 into 30 and 70, then 70 falls on the
            // 30..100 piece and splits it into 40 and 30.
            Run(doc, id, "30,20", "70,20");

            // Sorted by left end, the pieces are 0..30, 30..70 and 70..100.
            var dims = Dimensions(doc).Cast<RotatedDimension>().OrderBy(d => Math.Min(d.XLine1Point.X, d.XLine2Point.X)).ToList();
            Assert.Equal(new[] { 30.0, 40.0, 30.0 }, dims.Select(d => Math.Round(d.Measurement, 6)));
        }

        [Fact]
        public void OnePickOnEachOfTwoDimensionsBreaksBoth()
        {
            var doc = NewDrawing(out var first, new RotatedDimension(0, new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(50, 20, 0), string.Empty, ObjectId.Null));
            // Second dimension far to the right, at x 200..300, with its line at y 50.
            var second = Append(doc, new RotatedDimension(0, new Point3d(200, 0, 0), new Point3d(300, 0, 0), new Point3d(250, 50, 0), string.Empty, ObjectId.Null));
            // Both ids are selected in one answer, and each pick lands at the middle of one
            // dimension line.
            doc.Editor.Answers.Enqueue(new[] { first, second });
            doc.Editor.Answers.Enqueue("50,20");
            doc.Editor.Answers.Enqueue("250,50");

            new global::solnoriaDimBreak.Command().Start();

            Assert.True(first.IsErased);
            Assert.True(second.IsErased);
            // Each 100 split at its middle gives four pieces of 50.
            Assert.Equal(new[] { 50.0, 50.0, 50.0, 50.0 }, Dimensions(doc).Select(d => Math.Round(d.Measurement, 6)));
            // each dimension's halves stay on its own dimension line
            Assert.All(Dimensions(doc).Cast<RotatedDimension>(), d => Assert.Equal(d.XLine1Point.X < 150 ? 20 : 50, d.DimLinePoint.Y, 6));
        }

        /// <summary>
        /// Opens a new drawing and adds the dimension to its current space; id returns the new
        /// object.
        /// </summary>
        private static Document NewDrawing(out ObjectId id, Dimension dimension)
        {
            var doc = Application.DocumentManager.Add("dim-break.dwg");
            id = Append(doc, dimension);
            return doc;
        }

        /// <summary>
        /// Appends the entity to the current space and commits, so later transactions and the
        /// command can read it.
        /// </summary>
        private static ObjectId Append(Document doc, Dimension dimension)
        {
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                var id = space.AppendEntity(dimension);
                tr.AddNewlyCreatedDBObject(dimension, true);
                tr.Commit();
                return id;
            }
        }

        /// <summary>
        /// The selection answer goes first, since the dimensions are selected before any pick; each
        /// point string then answers one pick.
        /// </summary>
        private static void Run(Document doc, ObjectId id, params string[] points)
        {
            doc.Editor.Answers.Enqueue(new[] { id });
            foreach (var point in points)
                doc.Editor.Answers.Enqueue(point);
            new global::solnoriaDimBreak.Command().Start();
        }

        /// <summary>
        /// Reads every Dimension in the current space through a read-only transaction that is not
        /// committed.
        /// </summary>
        private static List<Dimension> Dimensions(Document doc)
        {
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                return space.Cast<ObjectId>().Select(i => tr.GetObject(i, OpenMode.ForRead)).OfType<Dimension>().ToList();
            }
        }
    }
}
