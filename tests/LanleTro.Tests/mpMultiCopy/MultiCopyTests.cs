/*
 * Tests MultiCopyCommand on a drawing with one circle of radius 5 at the origin. Answers queued on
 * the editor give the objects, the base point, the mode with its value and the end point. The
 * centres of all circles afterwards show where the copies landed, with the original at 0.
 */
namespace LanleTro.Tests.mpMultiCopy
{
    using System.Linq;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using global::mpMultiCopy;
    using LanleTro.Tests.ApiLibrary;
    using Xunit;

    [Collection(ApiLibraryCollection.Name)]
    public class MultiCopyTests
    {
        [Fact]
        public void DivideCopiesTheObjectsToTheEndsOfEqualParts()
        {
            var (doc, circle) = Drawing();
            // The circle is picked by its handle. Divide into 4 between 0,0 and 100,0 places
            // copies at 25, 50, 75 and 100.
            foreach (var answer in new[] { circle.Handle.ToString(), "0,0", "Divide", "4", "100,0" })
                doc.Editor.Answers.Enqueue(answer);

            MultiCopyCommand.Start();

            Assert.Equal(new[] { 0.0, 25, 50, 75, 100 }, CircleCentres(doc));
        }

        [Theory]
        [InlineData("100,0", new[] { 0.0, 30, 60, 90 })]
        [InlineData("60,0", new[] { 0.0, 30, 60 })]
        [InlineData("20,0", new[] { 0.0 })]
        public void MarkCopiesTheObjectsEverySpacingThatFitsOnTheLine(string endPoint, double[] centres)
        {
            var (doc, circle) = Drawing();
            // The circle is preselected here, so the answers start at the base point. With Mark
            // every 30, an end at 100 gives 30, 60 and 90, and an end at 60 gives exactly 60. An
            // end at 20 is shorter than the spacing, so no copy is made.
            doc.Editor.SetImpliedSelection(new[] { circle.ObjectId });
            foreach (var answer in new[] { "0,0", "Mark", "30", endPoint })
                doc.Editor.Answers.Enqueue(answer);

            MultiCopyCommand.Start();

            Assert.Equal(centres, CircleCentres(doc));
        }

        private static (Document Doc, Circle Circle) Drawing()
        {
            var doc = Application.DocumentManager.Add("multi-copy.dwg");
            var db = doc.Database;
            using var tr = db.TransactionManager.StartTransaction();
            var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
            var circle = new Circle(Point3d.Origin, Vector3d.ZAxis, 5);
            space.AppendEntity(circle);
            tr.AddNewlyCreatedDBObject(circle, true);
            tr.Commit();
            return (doc, circle);
        }

        private static double[] CircleCentres(Document doc)
        {
            using var tr = doc.Database.TransactionManager.StartTransaction();
            var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
            // Centres are rounded to 6 decimals and sorted, so the order of creation does not
            // matter.
            return space.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Circle>()
                .Select(c => System.Math.Round(c.Center.X, 6)).OrderBy(x => x).ToArray();
        }
    }
}
