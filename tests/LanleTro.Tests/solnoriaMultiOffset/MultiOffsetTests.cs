namespace LanleTro.Tests.solnoriaMultiOffset
{
    using System;
    using System.Linq;
    using global::solnoriaMultiOffset.Parsing;
    using global::solnoriaMultiOffset.Services;
    using global::solnoriaMultiOffset.Utils;
    using HostMgd.ApplicationServices;
    using LanleTro.Tests.ApiLibrary;
    using Teigha.DatabaseServices;
    using Teigha.Geometry;
    using Xunit;

    /// <summary>
    /// The command opens its window first (WPF, which doesn't run here), so the job is run as the window runs
    /// it: the curves the command selects, the typed text through the parser, and Apply through the service.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class MultiOffsetTests
    {
        [Fact]
        public void PickFirstPolylineIsOffsetByTheTypedDistances()
        {
            var doc = Application.DocumentManager.Add("multi-offset.dwg");
            var db = doc.Database;
            ObjectId polylineId;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                var polyline = new Polyline();
                polyline.AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);
                polyline.AddVertexAt(1, new Point2d(100, 0), 0, 0, 0);
                polyline.AddVertexAt(2, new Point2d(100, 50), 0, 0, 0);
                polylineId = space.AppendEntity(polyline);
                tr.AddNewlyCreatedDBObject(polyline, true);
                tr.Commit();
            }

            doc.Editor.SetImpliedSelection(new[] { polylineId });
            var sources = SelectionUtils.GetSourceEntities(doc);
            new OffsetService().AddOffsetsToDrawing(doc, sources, new OffsetDistanceParser().Parse("10 5"));

            using (var tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                var offsets = space.Cast<ObjectId>().Where(id => id != polylineId)
                    .Select(id => (Polyline)tr.GetObject(id, OpenMode.ForRead)).ToList();

                // 10 and 10 + 5, both to one side: the first segment moves off the X axis by those distances.
                Assert.Equal(new[] { 10.0, 15.0 }, offsets.Select(p => Math.Abs(p.GetPoint2dAt(0).Y)).OrderBy(y => y));
                Assert.All(offsets, p => Assert.Equal(3, p.NumberOfVertices));
            }
        }

        [Fact]
        public void TheDocumentedExampleGivesItsDistances()
        {
            var distances = new OffsetDistanceParser().Parse("=-200;=200;100;50;25;-20;-10;-5");

            Assert.Equal(new[] { 100.0, 150, 175, -20, -30, -35, 200, -200 }, distances.Distances);
        }
    }
}
