/*
 * Tests mprApartmentViews' view creation service and its arc trimming helper on the test library's
 * Revit model. The first test sets up a level, a floor plan view family type, a view template and
 * a wall type. It builds rooms through Room, each closed by four walls and given an "Apartment"
 * parameter, and groups them into two apartments by hand. It then checks the name mask rules and
 * unique naming, creates the plans, checks their names, template and crop boxes through AssertBox,
 * and runs the service again to see the same views updated. The second test trims an arc that
 * crosses 180 degrees.
 */
namespace LanleTro.Tests.mprApartmentViews
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.UI;
    using global::mprApartmentViews.Enums;
    using global::mprApartmentViews.Models;
    using global::mprApartmentViews.Services;
    using LanleTro.Tests.Revit;
    using Xunit;

    /// <summary>
    /// The command opens its window (WPF, which doesn't run here), whose view model groups the rooms into apartments
    /// by the chosen parameter and hands the checked ones to the creation service: the test does that with two
    /// apartments.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class ApartmentViewsTests
    {
        [Fact]
        public void EachApartmentGetsAPlanNamedByTheMaskAndCroppedToItsRoomsAndWalls()
        {
            // The document is made active in the UI application, and that application is handed to
            // RenbeRia.ModPlus before the service runs.
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            uiApp.SetActiveDocument(doc);
            RenbeRia.ModPlus.UiApplication = uiApp;
            var level = doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            doc.AddElement(new ViewFamilyType { Name = "Floor Plan", ViewFamily = ViewFamily.FloorPlan });
            var template = doc.AddElement(new ViewPlan { Name = "Apartments", IsTemplate = true });
            var wallType = doc.AddElement(new WallType { Name = "Wall 200", Width = 0.5 });

            // a room of 20 x 10 ft in walls 0.5 ft wide, and two rooms side by side
            var single = Room(doc, level, wallType, "1", new XYZ(0, 0, 0), new XYZ(20, 10, 0));
            // These two rooms touch at x = 40. Both are tagged "2", so they form one apartment,
            // and its crop has to cover both rooms.
            var left = Room(doc, level, wallType, "2", new XYZ(30, 0, 0), new XYZ(40, 10, 0));
            var right = Room(doc, level, wallType, "2", new XYZ(40, 0, 0), new XYZ(50, 10, 0));

            Assert.True(ApartmentViewCreationService.IsViewNameMaskValid("Apt <Apartment>"));
            // The placeholder in angle brackets is accepted, while a colon in the mask makes it
            // invalid.
            Assert.False(ApartmentViewCreationService.IsViewNameMaskValid("Apt: <Apartment>"));
            var apartments = new[]
            {
                new Apartment { ApartmentIdValue = "1", Rooms = new ObservableCollection<Room> { single }, IsSelected = true },
                new Apartment { ApartmentIdValue = "2", Rooms = new ObservableCollection<Room> { left, right }, IsSelected = true },
            };
            var used = new HashSet<string>();
            Assert.Equal("Apt 1", ApartmentViewCreationService.BuildViewName(apartments[0], "Apt <Apartment>"));
            // Both calls share the same set. The first returns the name unchanged and the set then
            // holds it, so the second call on "Apt 1" gets " (2)".
            Assert.Equal("Apt 1", ApartmentViewCreationService.ResolveUniqueViewName("Apt 1", used));
            Assert.Equal("Apt 1 (2)", ApartmentViewCreationService.ResolveUniqueViewName("Apt 1", used));

            // The local used set is not passed in here, so the service names the plans "Apt 1" and
            // "Apt 2" by itself.
            new ApartmentViewCreationService().CreateViews(doc, apartments, template.Id, "Apt <Apartment>");

            var plans = apartments.Select(a => (ViewPlan)doc.GetElement(a.ViewId)).ToList();
            Assert.Equal(new[] { "Apt 1", "Apt 2" }, plans.Select(p => p.Name));
            Assert.All(apartments, a => Assert.Equal(ApartmentViewPresence.Created, a.Presence));
            Assert.All(plans, p => Assert.Equal(template.Id, p.ViewTemplateId));

            // the room moved out to the walls' outer faces; the two rooms in the rectangle around them and their walls
            AssertBox(plans[0], new XYZ(-0.5, -0.5, 0), new XYZ(20.5, 10.5, 0));
            // The single room, 0..20 by 0..10, grows by the 0.5 wall width on each side to
            // -0.5..20.5 by -0.5..10.5. The pair, spanning 30..50, gives 29.5..50.5.
            AssertBox(plans[1], new XYZ(29.5, -0.5, 0), new XYZ(50.5, 10.5, 0));

            // a second run updates the same views
            new ApartmentViewCreationService().CreateViews(doc, apartments, ElementId.InvalidElementId, "Apt <Apartment>");
            // Each apartment's ViewId still points to the plan made by the first run, now marked
            // Updated.
            Assert.Equal(plans.Select(p => p.Id), apartments.Select(a => a.ViewId));
            Assert.All(apartments, a => Assert.Equal(ApartmentViewPresence.Updated, a.Presence));
        }

        [Fact]
        public void AnArcAcrossTheHalfTurnTrimmedAtItsStartKeepsTheShortSpan()
        {
            // an arc from 175 to 200 degrees, its start moved to 182 degrees, past the half turn
            const double degree = System.Math.PI / 180;
            var arc = Arc.Create(XYZ.Zero, 1, 175 * degree, 200 * degree, XYZ.BasisX, XYZ.BasisY);
            var target = new XYZ(System.Math.Cos(182 * degree), System.Math.Sin(182 * degree), 0);

            var trimmed = global::mprApartmentViews.Helpers.GeometryHelper.GetArcTrimmedOrExtended(arc, target);

            // The arc runs from 175 to 200 degrees. Trimming its start to 182 leaves 200 - 182 =
            // 18 degrees, and on a unit radius the length equals the angle, 18 * pi / 180, rather
            // than the 342 degrees of the long way round.
            Assert.Equal(18 * degree, trimmed.Length, 6);
            Assert.True(trimmed.GetEndPoint(0).IsAlmostEqualTo(target));
            Assert.True(trimmed.GetEndPoint(1).IsAlmostEqualTo(arc.GetEndPoint(1)));
        }

        private static void AssertBox(View view, XYZ min, XYZ max)
        {
            // The crop shape must be a single loop. Its tessellated points give only the bounding
            // rectangle, so the loop's own shape is not checked, only its extent to 6 places.
            var points = view.GetCropRegionShapeManager().GetCropShape().Single().SelectMany(c => c.Tessellate()).ToList();
            Assert.Equal(min.X, points.Min(p => p.X), 6);
            Assert.Equal(min.Y, points.Min(p => p.Y), 6);
            Assert.Equal(max.X, points.Max(p => p.X), 6);
            Assert.Equal(max.Y, points.Max(p => p.Y), 6);
        }

        private static Room Room(Document doc, Level level, WallType wallType, string apartment, XYZ min, XYZ max)
        {
            var corners = new[] { min, new XYZ(max.X, min.Y, 0), max, new XYZ(min.X, max.Y, 0) };
            // The corners run counterclockwise, and (i + 1) % 4 joins the last corner back to the
            // first. Each wall is 10 high at base offset 0 and is centred on the room's edge.
            var walls = corners.Select((c, i) => Wall.Create(doc, Line.CreateBound(c, corners[(i + 1) % 4]), wallType.Id, level.Id, 10, 0, false, false)).ToList();
            var room = doc.AddElement(new Room { Name = "Room", LevelId = level.Id, LimitOffset = 10 });
            // The room's boundary is one loop made of the four walls' location curves, each paired
            // with its wall's id.
            room.SetBoundary(new[] { walls.Select(w => ((Curve)((LocationCurve)w.Location).Curve, w.Id)) });
            room.AddParameter("Apartment", StorageType.String, apartment);
            return room;
        }
    }
}
