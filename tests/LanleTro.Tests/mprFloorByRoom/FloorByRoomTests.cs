namespace LanleTro.Tests.mprFloorByRoom
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using global::mprFloorByRoom;
    using LanleTro.Tests.Revit;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class FloorByRoomTests
    {
        private const double MmInFt = 304.8;

        /// <summary>
        /// The command shows a message and opens its window (WPF, neither runs here). The window's context saves the
        /// setups on each change with the XML serializer, which can't reflect the room filter here (it holds the
        /// window it shows its dialogs over), so the test makes the setup as the context's "add" command does and
        /// fills it as the window does, takes the offset from the floor type through the context, and its "in active
        /// view" choice creates the floors of the view's rooms through the service that the context calls.
        /// </summary>
        [Theory]
        [InlineData(LeadIntoDoorType.FullWidth, 200)]
        [InlineData(LeadIntoDoorType.Center, 100)]
        [InlineData(LeadIntoDoorType.Value, 50)]
        [InlineData(LeadIntoDoorType.None, 0)]
        [InlineData(LeadIntoDoorType.FullWidth, 100, SpatialElementBoundaryLocation.Center)]
        public void RoomsOfTheViewGetFloorsOfTheSetupThatGoIntoTheirDoors(
            LeadIntoDoorType leadIntoDoorType,
            double leadMm,
            SpatialElementBoundaryLocation boundaryLocation = SpatialElementBoundaryLocation.Finish)
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            var level = doc.AddElement(new Level { Name = "L1" });
            var floorType = doc.AddElement(new FloorType { Name = "Finish 40" });
            floorType.AddParameter(BuiltInParameter.FLOOR_ATTR_DEFAULT_THICKNESS_PARAM, StorageType.Double, 40 / MmInFt, SpecTypeId.Length);
            var wallType = doc.AddElement(new WallType { Name = "Wall 200", Width = 200 / MmInFt });
            var halfWall = wallType.Width / 2;
            var corners = new[] { new XYZ(0, 0, 0), new XYZ(20, 0, 0), new XYZ(20, 10, 0), new XYZ(0, 10, 0) };
            var walls = corners.Select((c, i) => Wall.Create(
                    doc, Line.CreateBound(c, corners[(i + 1) % 4]), wallType.Id, level.Id, 10, 0, false, false))
                .ToList();
            var categories = new CategorySet();
            categories.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_Rooms));
            categories.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_Floors));
            doc.ParameterBindings.Insert(new InternalDefinition("Finish", SpecTypeId.String.Text), new InstanceBinding(categories));
            var room = doc.AddElement(new Room { Name = "Hall", LevelId = level.Id });
            room.SetBoundary(new[] { corners.Select((c, i) => ((Curve)Line.CreateBound(c, corners[(i + 1) % 4]), walls[i].Id)) });
            room.LookupParameter("Finish").Set("Tiles");
            var doorFamily = doc.AddElement(new Family { Name = "Door" });
            var doorType = doc.AddElement(new FamilySymbol
            {
                Name = "900", FamilyId = doorFamily.Id, Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Doors),
            });
            doorType.AddParameter(BuiltInParameter.DOOR_WIDTH, StorageType.Double, 900 / MmInFt, SpecTypeId.Length);
            var door = doc.Create.NewFamilyInstance(new XYZ(10, -halfWall, 0), doorType, walls[0], level, StructuralType.NonStructural);
            door.ToRoomId = room.Id;
            var uiDoc = uiApp.SetActiveDocument(doc);
            uiDoc.ActiveView = ViewPlan.Create(doc, ElementId.InvalidElementId, level.Id);
            RenbeRia.ModPlus.UiApplication = uiApp;

            // the window: a setup with the floor type, its thickness as the offset, a lead into doors and a copy rule
            var context = new Context(new List<Room>());
            var setup = new Configuration { FloorType = "Finish 40", LeadIntoDoorType = leadIntoDoorType, LeadIntoDoorValue = 50 };
            setup.ParameterCopyRules.Add(new ParameterCopyRule { From = "Finish", To = "Finish" });
            context.SetLevelOffsetFromFloorTypeThicknessCommand.Execute(setup);
            Assert.True(setup.IsValid);
            Assert.Equal(40, setup.LevelOffset);

            // "in active view": the rooms that the view shows
            var rooms = new FilteredElementCollector(doc, uiDoc.ActiveGraphicalView.Id)
                .WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_Rooms).OfType<Room>().ToList();
            new FloorCreateService().Create(new[] { setup }, new GeneralSettings { BoundaryLocation = boundaryLocation }, rooms);

            var floor = new FilteredElementCollector(doc).OfClass(typeof(Floor)).Cast<Floor>().Single();
            Assert.Equal(floorType.Id, floor.GetTypeId());
            Assert.Equal(level.Id, floor.LevelId);
            Assert.Equal(40 / MmInFt, floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).AsDouble(), 6);
            Assert.Equal("Tiles", floor.LookupParameter("Finish").AsString());

            // the outline is the room's and the lead into the door's opening: 900 mm wide, through the 200 mm wall,
            // to its middle or by the setup's value (from a boundary on the wall's centre line, half the wall less)
            var points = floor.GetProfile().Single().Select(c => c.GetEndPoint(0)).ToList();
            Assert.Equal((20 * 10) + (900 / MmInFt * leadMm / MmInFt), Area(points), 6);
            Assert.Equal(-leadMm / MmInFt, points.Min(p => p.Y), 6);
        }

        private static double Area(IList<XYZ> points) =>
            Math.Abs(points.Select((p, i) => (p.X * points[(i + 1) % points.Count].Y) - (points[(i + 1) % points.Count].X * p.Y)).Sum() / 2);
    }
}
