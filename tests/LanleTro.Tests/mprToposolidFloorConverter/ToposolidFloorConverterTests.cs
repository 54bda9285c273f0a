/*
 * Runs the command's conversion between floors and toposolids in both directions without its
 * message box or results window. Each test builds a document with a level, a floor type and a
 * toposolid type and models the sources inside one committed transaction. It then calls Convert,
 * which sets the command's private fields by reflection and invokes its private conversion on the
 * two lists. The first test checks that every source is deleted and that its replacement keeps the
 * height offset, the shape point and the outline position. The second checks that a hosted
 * toposolid with only very short edges is left in place and that no floor appears.
 */
namespace LanleTro.Tests.mprToposolidFloorConverter
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::mprToposolidFloorConverter;
    using LanleTro.Tests.Revit;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class ToposolidFloorConverterTests
    {
        /// <summary>
        /// The command reads the picked floors and toposolids, asks in a message box (WPF, which doesn't run here)
        /// whether to delete the sources, then converts them in its private conversion: the test sets the command's
        /// state as its start does and runs the conversion with the answer "yes" (reflection: no other path).
        /// </summary>
        [Fact]
        public void FloorsBecomeToposolidsAndToposolidsFloorsWithTheirOutlinesOffsetsAndPoints()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            var level = doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            var floorType = doc.AddElement(new FloorType { Name = "Floor" });
            doc.SetDefaultElementTypeId(ElementTypeGroup.FloorType, floorType.Id);
            var topoType = doc.AddElement(new HostObjAttributes { Name = "Topo", Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Toposolid) });
            topoType.AddParameter(BuiltInParameter.TOPOSOLID_THICKNESS_PARAM, StorageType.Double, 5.0, SpecTypeId.Length);
            uiApp.SetActiveDocument(doc).ActiveView = doc.AddElement(new ViewPlan { Name = "Plan" });
            RenbeRia.ModPlus.UiApplication = uiApp;

            Floor floor;
            Toposolid topo;
            // The sources are created and committed in their own transaction, so the conversion
            // starts from elements that already exist in the document.
            using (var t = new Transaction(doc, "Model"))
            {
                t.Start();
                // The floor's square spans 0 to 10 feet in X and Y, is raised 1.0 above the level
                // and has one shape point 0.5 high at its middle.
                floor = Floor.Create(doc, new List<CurveLoop> { Square(0) }, floorType.Id, level.Id);
                floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).Set(1.0);
                floor.GetSlabShapeEditor().DrawPoint(new XYZ(5, 5, 0.5));
                // The toposolid's square spans 20 to 30, so the outline's minimum X shows which
                // source each new element came from; its offset is 2.0 and its point is 3 high.
                topo = Toposolid.Create(doc, new List<CurveLoop> { Square(20) }, topoType.Id, level.Id);
                topo.get_Parameter(BuiltInParameter.TOPOSOLID_HEIGHTABOVELEVEL_PARAM).Set(2.0);
                topo.GetSlabShapeEditor().DrawPoint(new XYZ(25, 25, 3));
                t.Commit();
            }

            // Both lists go into one call, so a single run converts in both directions.
            Convert(doc, floorType, topoType, new List<Floor> { floor }, new List<Toposolid> { topo });

            // Both sources are invalid afterwards because the delete answer was set to true.
            Assert.False(floor.IsValidObject);
            Assert.False(topo.IsValidObject);
            // Single works only because the source toposolid is deleted, leaving only the
            // converted floor.
            var newTopo = new FilteredElementCollector(doc).OfClass(typeof(Toposolid)).Cast<Toposolid>().Single();
            // The floor's offset of 1.0, its point height of 0.5 and its minimum X of 0 all carry
            // over to the new toposolid.
            Assert.Equal(1.0, newTopo.get_Parameter(BuiltInParameter.TOPOSOLID_HEIGHTABOVELEVEL_PARAM).AsDouble());
            Assert.Equal(new[] { 0.5 }, newTopo.GetSlabShapeEditor().SlabShapeVertices.Select(v => v.Position.Z));
            Assert.Equal(0, Outline(doc, newTopo.SketchId).Min(p => p.X));
            // The new floor takes the toposolid's values instead: offset 2.0, point height 3.0 and
            // minimum X 20.
            var newFloor = new FilteredElementCollector(doc).OfClass(typeof(Floor)).Cast<Floor>().Single();
            Assert.Equal(2.0, newFloor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).AsDouble());
            Assert.Equal(new[] { 3.0 }, newFloor.GetSlabShapeEditor().SlabShapeVertices.Select(v => v.Position.Z));
            Assert.Equal(20, Outline(doc, newFloor.SketchId).Min(p => p.X));
        }

        /// <summary>
        /// A toposolid on a host whose geometry gives no floor (its edges are all shorter than the short curve
        /// tolerance) is reported (in the results window, which doesn't load here) and isn't deleted.
        /// </summary>
        [Fact]
        public void AToposolidThatGivesNoFloorIsKept()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            var level = doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            var floorType = doc.AddElement(new FloorType { Name = "Floor" });
            var topoType = doc.AddElement(new HostObjAttributes { Name = "Topo", Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Toposolid) });
            uiApp.SetActiveDocument(doc).ActiveView = doc.AddElement(new ViewPlan { Name = "Plan" });
            RenbeRia.ModPlus.UiApplication = uiApp;

            Toposolid topo;
            using (var t = new Transaction(doc, "Model"))
            {
                t.Start();
                var host = Toposolid.Create(doc, new List<CurveLoop> { Square(0) }, topoType.Id, level.Id);
                topo = Toposolid.Create(doc, new List<CurveLoop> { Square(20) }, topoType.Id, level.Id);
                topo.HostTopoId = host.Id;
                // The added extrusion has a base only 0.001 feet on a side, so every one of its
                // edges is that short.
                topo.ModelGeometry.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { Square(20, 0.001) }, XYZ.BasisZ, 1));
                t.Commit();
            }

            // MethodBase.Invoke wraps any exception thrown inside the conversion in a
            // TargetInvocationException; the lines after it check the state the document is left
            // in.
            Assert.Throws<TargetInvocationException>(() => Convert(doc, floorType, topoType, new List<Floor>(), new List<Toposolid> { topo }));

            // The toposolid is still valid even though the delete answer was yes, and no floor of
            // any kind was created.
            Assert.True(topo.IsValidObject);
            Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(Floor)));
        }

        /// <summary>
        /// The argument x is used for both corner coordinates, so Square(20) runs from (20,20) to
        /// (30,30); the four lines are closed, each ending where the next one starts.
        /// </summary>
        private static CurveLoop Square(double x, double size = 10) => CurveLoop.Create(new List<Curve>
        {
            Line.CreateBound(new XYZ(x, x, 0), new XYZ(x + size, x, 0)),
            Line.CreateBound(new XYZ(x + size, x, 0), new XYZ(x + size, x + size, 0)),
            Line.CreateBound(new XYZ(x + size, x + size, 0), new XYZ(x, x + size, 0)),
            Line.CreateBound(new XYZ(x, x + size, 0), new XYZ(x, x, 0)),
        });

        /// <summary>
        /// Each closed loop is read by the start point of every curve, so each corner is counted
        /// exactly once; Min over X then gives the outline's smallest X.
        /// </summary>
        private static IEnumerable<XYZ> Outline(Document doc, ElementId sketchId) =>
            ((Sketch)doc.GetElement(sketchId)).Profile.OfType<CurveArray>().SelectMany(a => a.OfType<Curve>()).Select(c => c.GetEndPoint(0));

        /// <summary>
        /// The command's private conversion, with the command's state set as its start sets it and the answer "yes"
        /// to deleting the sources.
        /// </summary>
        private static void Convert(Document doc, FloorType floorType, HostObjAttributes topoType, List<Floor> floors, List<Toposolid> toposolids)
        {
            // The command's tolerance comes from the application, the same value the short edges
            // of the second test are measured against.
            var command = new Command { ShortCurveTolerance = doc.Application.ShortCurveTolerance };
            Set(command, "_doc", doc);
            // The floor type is stored as its ElementId, while the toposolid type is stored as the
            // element itself.
            Set(command, "_floorType", floorType.Id);
            Set(command, "_toposolidType", topoType);
            Set(command, "_deleteSource", true);
            typeof(Command).GetMethod("ConvertElements", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(command, new object[] { floors, toposolids });
        }

        /// <summary>
        /// GetField only finds non-public instance fields; if a name is missing it returns null,
        /// and SetValue then throws a NullReferenceException.
        /// </summary>
        private static void Set(Command command, string field, object value) =>
            typeof(Command).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(command, value);
    }
}
