/*
 * Runs the elevation command's work without its window. The private fence selection is called by
 * reflection, with the editor's queued point answers standing in for the user. SetElevation
 * repeats the command's loop over the chosen objects and calls ElevationSetter for each one. Every
 * test builds a fresh drawing through Add and reads the results back through Read, each in its own
 * transaction.
 */
namespace LanleTro.Tests.mpSetHeight
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Geometry;
    using global::mpSetHeight;
    using global::mpSetHeight.Enum;
    using LanleTro.Tests.ApiLibrary;
    using Xunit;

    /// <summary>
    /// The command asks its first question in the method that also opens the settings window, so
    /// on Linux it stops there; its job is run here as it goes on: the settings the window binds
    /// to, the fence selection and the elevation setter.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class SetHeightTests
    {
        [Fact]
        public void SelectedObjectsGoToTheElevationOfTheSettings()
        {
            var settings = new Settings { Mode = Mode.Single, ReferencePointType = ReferencePointType.Bottom, IsFlattenOn = false, Elevation = 12.5 };
            var doc = Application.DocumentManager.Add("set-height.dwg");
            var line = Add(doc.Database, new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)));
            var circle = Add(doc.Database, new Circle(new Point3d(20, 0, 3), Vector3d.ZAxis, 2));

            // The asserts expect a new Settings to carry the values set on the one above: the line
            // goes from Z 0 and the circle from Z 3 to 12.5, and both come back Ok.
            Assert.Equal(new[] { EntityStatus.Ok, EntityStatus.Ok }, SetElevation(new[] { line, circle }, new Settings()));

            Assert.Equal(12.5, settings.Elevation);
            Assert.Equal(12.5, Read<Line>(line).StartPoint.Z);
            Assert.Equal(12.5, Read<Line>(line).EndPoint.Z);
            Assert.Equal(12.5, Read<Circle>(circle).Center.Z);
        }

        [Fact]
        public void FenceSelectionListsObjectsInTheOrderTheFenceCrossesThem()
        {
            var doc = Application.DocumentManager.Add("set-height-fence.dwg");
            // drawn from right to left, so the drawing holds them in the other order
            var far = Add(doc.Database, new Line(new Point3d(30, -5, 0), new Point3d(30, 5, 0)));
            var middle = Add(doc.Database, new Line(new Point3d(20, -5, 0), new Point3d(20, 5, 0)));
            var near = Add(doc.Database, new Line(new Point3d(10, -5, 0), new Point3d(10, 5, 0)));
            // This line at X 50 lies beyond the fence's end at X 40, so it must not be selected.
            Add(doc.Database, new Line(new Point3d(50, -5, 0), new Point3d(50, 5, 0)));

            // The two answers are the fence's start and end: a segment from (0,0) to (40,0) that
            // crosses the lines at X 10, 20 and 30.
            doc.Editor.Answers.Enqueue(new Point3d(0, 0, 0));
            doc.Editor.Answers.Enqueue(new Point3d(40, 0, 0));
            List<ObjectId> ids;
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                // The method is private and static, so it is reached by reflection. It is expected
                // to return the ids in crossing order, near to far, not in the order the drawing
                // holds them.
                ids = (List<ObjectId>)typeof(Command)
                    .GetMethod("SelectByLineIntersection", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { doc.Editor, tr });
            }

            Assert.Equal(new[] { near, middle, far }, ids);

            // incremental mode: the n-th changed object gets elevation + step * n
            new Settings { Mode = Mode.Incremental, Elevation = 10, Step = 2 };
            // With elevation 10 and step 2, the Ok objects counted 0, 1 and 2 get 10, 12 and 14.
            SetElevation(ids, new Settings());
            Assert.Equal(new[] { 10.0, 12.0, 14.0 }, ids.Select(id => Read<Line>(id).StartPoint.Z));
        }

        [Fact]
        public void ReferencePointDecidesWhichPartOfTheObjectGetsTheElevation()
        {
            var doc = Application.DocumentManager.Add("set-height-reference.dwg");
            // Three identical lines rising from Z 2 to Z 6, one for each reference point.
            var ids = Enumerable.Range(0, 3)
                .Select(_ => Add(doc.Database, new Line(new Point3d(0, 0, 2), new Point3d(10, 0, 6))))
                .ToList();

            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                // Bottom moves the lowest Z 2 to 10, a shift of +8 that gives 10 and 14. Middle
                // moves the middle Z 4 to 10, a shift of +6 that gives 8 and 12. Top moves Z 6 to
                // 10, a shift of +4 that gives 6 and 10.
                ElevationSetter.SetElevation((Entity)tr.GetObject(ids[0], OpenMode.ForWrite), 10, false, ReferencePointType.Bottom);
                ElevationSetter.SetElevation((Entity)tr.GetObject(ids[1], OpenMode.ForWrite), 10, false, ReferencePointType.Middle);
                ElevationSetter.SetElevation((Entity)tr.GetObject(ids[2], OpenMode.ForWrite), 10, false, ReferencePointType.Top);
                tr.Commit();
            }

            // the line keeps its slope: its lowest point, middle or highest point goes to 10
            Assert.Equal(new[] { 10.0, 8.0, 6.0 }, ids.Select(id => Read<Line>(id).StartPoint.Z));
            Assert.Equal(new[] { 14.0, 12.0, 10.0 }, ids.Select(id => Read<Line>(id).EndPoint.Z));
        }

        [Fact]
        public void FlatteningLaysATiltedPolylineOnTheElevationAndRefusesAVerticalOne()
        {
            var doc = Application.DocumentManager.Add("set-height-flatten.dwg");
            var sloped = Add(doc.Database, new Line(new Point3d(0, 0, 2), new Point3d(10, 0, 6)));
            // The first segment is an arc with bulge 0.5. The normal (0,1,-1) points partly
            // downward, so seen from above the arc turns opposite to its own-plane sign; keeping
            // that look on a +Z normal gives the -0.5 asserted below.
            var tilted = new Polyline();
            tilted.AddVertexAt(0, new Point2d(0, 0), 0.5, 0, 0);
            tilted.AddVertexAt(1, new Point2d(10, 0), 0, 0, 0);
            tilted.Normal = new Vector3d(0, 1, -1);
            var tiltedId = Add(doc.Database, tilted);
            var vertical = new Polyline();
            vertical.AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);
            vertical.AddVertexAt(1, new Point2d(10, 0), 0, 0, 0);
            // A normal along X puts the polyline in a vertical plane, which has no shape in plan;
            // the setter is expected to refuse it with InVerticalPlane.
            vertical.Normal = Vector3d.XAxis;
            var verticalId = Add(doc.Database, vertical);

            List<Point3d> before;
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var p = (Polyline)tr.GetObject(tiltedId, OpenMode.ForRead);
                // These are the world points of the vertices before flattening; the flattened
                // vertices must keep their X and Y.
                before = Enumerable.Range(0, p.NumberOfVertices).Select(p.GetPoint3dAt).ToList();
            }

            // With flattening on, the sloped line loses its slope, and both ends go to 3 instead
            // of shifting together.
            var statuses = SetElevation(new[] { sloped, tiltedId, verticalId }, new Settings { Elevation = 3, IsFlattenOn = true, Mode = Mode.Single });

            Assert.Equal(new[] { EntityStatus.Ok, EntityStatus.Ok, EntityStatus.InVerticalPlane }, statuses);
            Assert.Equal(3, Read<Line>(sloped).StartPoint.Z);
            Assert.Equal(3, Read<Line>(sloped).EndPoint.Z);
            var flat = Read<Polyline>(tiltedId);
            Assert.True(flat.Normal.IsEqualTo(Vector3d.ZAxis));
            for (var i = 0; i < before.Count; i++)
            {
                // each vertex keeps its place in plan and the arc bows the same way seen from above
                Assert.True(flat.GetPoint3dAt(i).IsEqualTo(new Point3d(before[i].X, before[i].Y, 3)));
            }

            Assert.Equal(-0.5, flat.GetBulgeAt(0), 9);
        }

        /// <summary>
        /// The loop of the command over the chosen objects, with the heights of the settings.
        /// </summary>
        private static List<EntityStatus> SetElevation(IEnumerable<ObjectId> ids, Settings settings)
        {
            var statuses = new List<EntityStatus>();
            // The tests expect the drawing they just added to be the active document.
            var db = Application.DocumentManager.MdiActiveDocument.Database;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Count grows only for Ok objects, so a refused object uses no step. For example,
                // Ok, InVerticalPlane, Ok at elevation 10 with step 2 gives 10 and then 12.
                var count = 0;
                foreach (var id in ids)
                {
                    var entity = (Entity)tr.GetObject(id, OpenMode.ForWrite);
                    var newZ = settings.Mode == Mode.Incremental ? settings.Elevation + (settings.Step * count) : settings.Elevation;
                    var status = ElevationSetter.SetElevation(entity, newZ, settings.IsFlattenOn, settings.ReferencePointType);
                    if (status == EntityStatus.Ok)
                        count++;
                    statuses.Add(status);
                }

                // One commit covers all objects, so their changes land together.
                tr.Commit();
            }

            return statuses;
        }

        /// <summary>
        /// Commits in its own transaction so the returned id can be opened by the later
        /// transactions of the test.
        /// </summary>
        private static ObjectId Add(Database db, Entity entity)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                var id = space.AppendEntity(entity);
                tr.AddNewlyCreatedDBObject(entity, true);
                tr.Commit();
                return id;
            }
        }

        /// <summary>
        /// Opens the object for reading in a short transaction of its database; the tests only read
        /// coordinates from the object it returns.
        /// </summary>
        private static T Read<T>(ObjectId id)
            where T : Entity
        {
            using (var tr = id.Database.TransactionManager.StartTransaction())
            {
                return (T)tr.GetObject(id, OpenMode.ForRead);
            }
        }
    }
}
