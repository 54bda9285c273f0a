namespace LanleTro.Tests.solnoriaMultiScale
{
    using System.Linq;
    using System.Reflection;
    using global::solnoriaMultiScale;
    using HostMgd.ApplicationServices;
    using LanleTro.Tests.ApiLibrary;
    using Teigha.DatabaseServices;
    using Teigha.Geometry;
    using Xunit;

    /// <summary>
    /// The command asks for the objects and shows its settings window in one method, which can't be compiled here
    /// (it makes the window, and WPF doesn't run here), so nothing of it runs before the window either. What it does
    /// after the window with the Copy option runs here: the objects are copied, and the copies are scaled.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class MultiScaleTests
    {
        [Fact]
        public void WithCopyTheSelectedObjectsAreCopiedIntoTheCurrentSpace()
        {
            var doc = Application.DocumentManager.Add("multi-scale.dwg");
            ObjectId id;
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                var line = new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)) { Layer = "0", ColorIndex = 1 };
                id = space.AppendEntity(line);
                tr.AddNewlyCreatedDBObject(line, true);
                tr.Commit();
            }

            var copies = (ObjectId[])typeof(Command)
                .GetMethod("SetCopy", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { new[] { id } });

            var copyId = Assert.Single(copies);
            Assert.NotEqual(id, copyId);
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                Assert.Equal(new[] { id, copyId }, space.Cast<ObjectId>());
                var copy = (Line)tr.GetObject(copyId, OpenMode.ForRead);
                Assert.Equal(new Point3d(10, 0, 0), copy.EndPoint);
                Assert.Equal(1, copy.ColorIndex);
            }
        }
    }
}
