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
            var doc = NewDrawing(out var id, new RotatedDimension(0, new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(50, 20, 0), string.Empty, ObjectId.Null));

            Run(doc, id, "40,10");

            var dims = Dimensions(doc);
            Assert.True(id.IsErased);
            Assert.Equal(new[] { 40.0, 60.0 }, dims.Select(d => Math.Round(d.Measurement, 6)).OrderBy(m => m));
            Assert.All(dims, d => Assert.True(d.Visible));
            var left = dims.Cast<RotatedDimension>().Single(d => d.XLine1Point == Point3d.Origin);
            Assert.Equal(new Point3d(40, 10, 0), left.XLine2Point);
        }

        [Fact]
        public void PickOutsideTheDimensionsLeavesThem()
        {
            var doc = NewDrawing(out var id, new RotatedDimension(0, new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(50, 20, 0), string.Empty, ObjectId.Null));

            Run(doc, id, "150,10");

            Assert.False(id.IsErased);
            Assert.Equal(id, Assert.Single(Dimensions(doc)).ObjectId);
            Assert.True(Assert.Single(Dimensions(doc)).Visible);
        }

        [Fact]
        public void AlignedDimensionIsSplitToo()
        {
            var doc = NewDrawing(out var id, new AlignedDimension(new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(50, 20, 0), string.Empty, ObjectId.Null));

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

            Run(doc, id, "51.961524,30");

            Assert.True(id.IsErased);
            Assert.Equal(new[] { 30.0, 60.0 }, Dimensions(doc).Select(d => Math.Round(d.Measurement * 180 / Math.PI, 4)).OrderBy(m => m));
        }

        [Fact]
        public void PickAtThePreviousPointDoesNotSplitAgain()
        {
            var doc = NewDrawing(out var id, new RotatedDimension(0, new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(50, 20, 0), string.Empty, ObjectId.Null));

            Run(doc, id, "40,10", "40,10", "70,10");

            Assert.Equal(new[] { 30.0, 30.0, 40.0 }, Dimensions(doc).Select(d => Math.Round(d.Measurement, 6)).OrderBy(m => m));
        }

        private static Document NewDrawing(out ObjectId id, Dimension dimension)
        {
            var doc = Application.DocumentManager.Add("dim-break.dwg");
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                id = space.AppendEntity(dimension);
                tr.AddNewlyCreatedDBObject(dimension, true);
                tr.Commit();
            }

            return doc;
        }

        private static void Run(Document doc, ObjectId id, params string[] points)
        {
            doc.Editor.Answers.Enqueue(new[] { id });
            foreach (var point in points)
                doc.Editor.Answers.Enqueue(point);
            new global::solnoriaDimBreak.Command().Start();
        }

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
