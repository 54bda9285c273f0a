/*
 * Builds small Revit models in memory (a room closed by four walls, slabs, a body-less column, a
 * moved link) and drives the lanvaZo services the way the command's window hands them work. The
 * room tests pass TaskData lists to CreateElementService.CreateViews with a ResultService that
 * gathers problems, then count the sections and sheets left in the document. The floor tests run
 * ElementSelectionService.SetDependentFloors on a wall's wrapper and check which slab it set as
 * TopFloor. The private builders at the end give every wall, room and slab an extruded solid as
 * its model geometry.
 */
namespace LanleTro.Tests.lanvaZo
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.UI;
    using global::lanvaZo.Models;
    using global::lanvaZo.Services;
    using global::lanvaZo.Wrappers;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Services;
    using Xunit;

    /// <summary>
    /// The command opens its window (WPF, which doesn't run here), where the rooms, walls or columns are picked and
    /// the settings set; its "create" button hands a task a picked element to the service: the test does that.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class DevelopmentsTests
    {
        [Fact]
        public void EachWallOfARoomGetsASectionCroppedToItAndTheViewsGoOnANewSheet()
        {
            // Writes a language file holding the tr1 entry and makes it current before anything
            // runs; the finally block puts back the default language so later tests in the
            // collection don't run under it.
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "lz-LZ.xml"),
                "<ModPlus><lanvaZo><tr1>Developments</tr1></lanvaZo></ModPlus>");
            Language.SetCurrentLanguage("lz-LZ");
            try
            {
                var uiApp = new UIApplication(new Application());
                var doc = new Document(uiApp.Application);
                var room = HallOfFourWalls(doc);
                var uiDoc = uiApp.SetActiveDocument(doc);
                uiDoc.ActiveView = doc.AddElement(new ViewPlan { Name = "Plan" });

                // IsRoom selects the room mode and CreateSheet asks for a sheet; ProjectionLength
                // is in millimetres, which is why the far offset is turned from feet with 304.8
                // below.
                var settings = new UserSettings
                {
                    IsRoom = true,
                    ProjectionLength = 1000,
                    TemplateModel = new RevitElementModel { Id = ElementId.InvalidElementId },
                    SheetModel = new RevitElementModel { CreateSheet = true },
                };
                var results = new ResultService();
                new CreateElementService(uiDoc).CreateViews(
                    new List<TaskData> { new TaskData { Wrapper = WrapperFactory.CreateWrapper(room), UserSettings = settings } },
                    results);

                // No result items at all, so no wall's task reported anything.
                Assert.Empty(results.Items);
                var sections = new FilteredElementCollector(doc).OfClass(typeof(ViewSection)).Cast<ViewSection>().ToList();
                // One section per boundary wall, four walls in the hall.
                Assert.Equal(4, sections.Count);

                // each looks square at its wall, as deep as the projection length
                Assert.Equal(
                    new[] { "(-1,0,0)", "(0,-1,0)", "(0,1,0)", "(1,0,0)" },
                    sections.Select(v => $"({v.ViewDirection.X:0},{v.ViewDirection.Y:0},{v.ViewDirection.Z:0})").OrderBy(d => d));
                // The far offset is stored in feet: 1000 mm is about 3.28084 ft, and 3.28084 ×
                // 304.8 gives back 1000 to six decimals.
                Assert.All(sections, v => Assert.Equal(1000, v.get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR).AsDouble() * 304.8, 6));
                var sheet = Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>());
                // Both id lists are ordered by Value so the order the views were placed in doesn't
                // matter, only that the sheet holds exactly the four sections.
                Assert.Equal(sections.Select(s => s.Id).OrderBy(i => i.Value), sheet.GetAllPlacedViews().OrderBy(i => i.Value));
            }
            finally
            {
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
            }
        }

        [Fact]
        public void AColumnWithoutABodyPickedFirstLeavesTheRoomPickedAfterItItsSections()
        {
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "lz-LZ.xml"),
                "<ModPlus><lanvaZo><tr1>Developments</tr1></lanvaZo></ModPlus>");
            Language.SetCurrentLanguage("lz-LZ");
            try
            {
                var uiApp = new UIApplication(new Application());
                var doc = new Document(uiApp.Application);
                var room = HallOfFourWalls(doc);
                // a column drawn by a line alone, without a body: its task reports an error
                var column = doc.AddElement(new FamilyInstance { Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Columns) });
                // The only geometry is this vertical line at x = 30, clear of the room.
                column.ModelGeometry.Add(Line.CreateBound(new XYZ(30, 0, 0), new XYZ(30, 0, 10)));
                var uiDoc = uiApp.SetActiveDocument(doc);
                uiDoc.ActiveView = doc.AddElement(new ViewPlan { Name = "Plan" });

                // Unlike the first test, IsRoom is left unset and SheetModel has an invalid id
                // rather than CreateSheet.
                var settings = new UserSettings
                {
                    ProjectionLength = 1000,
                    TemplateModel = new RevitElementModel { Id = ElementId.InvalidElementId },
                    SheetModel = new RevitElementModel { Id = ElementId.InvalidElementId },
                };
                var results = new ResultService();
                // The column's task comes first, so the room's four sections prove that its error
                // does not stop the task after it.
                new CreateElementService(uiDoc).CreateViews(
                    new List<TaskData>
                    {
                        new TaskData { Wrapper = WrapperFactory.CreateWrapper(column), UserSettings = settings, IsMultipleSelection = true },
                        new TaskData { Wrapper = WrapperFactory.CreateWrapper(room), UserSettings = settings, IsMultipleSelection = true },
                    },
                    results);

                // Exactly one error item, the column's; the room adds none.
                Assert.Single(results.Items, i => i.Type == ResultItemType.Error);
                Assert.Equal(4, new FilteredElementCollector(doc).OfClass(typeof(ViewSection)).Count());
            }
            finally
            {
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
            }
        }

        [Fact]
        public void TheFloorNearestAboveAWallIsItsTopFloor()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            var level = doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            // A wall 20 ft along x on level L1, given a 10 ft high body so its top is at z = 10.
            var wall = Wall.Create(doc, Line.CreateBound(new XYZ(0, 0, 0), new XYZ(20, 0, 0)), level.Id, false);
            wall.ModelGeometry.Add(Solid(((LocationCurve)wall.Location).Curve, 10));
            // two slabs over the wall: the one just above its top, then one a storey higher
            var slabs = new[] { 10.0, 20.0 }.Select(z => Slab(doc, -5, 25, z)).ToList();
            var uiDoc = uiApp.SetActiveDocument(doc);

            var wrapper = WrapperFactory.CreateWrapper(wall);
            new ElementSelectionService(uiDoc).SetDependentFloors(new List<Wrapper> { wrapper });

            // Both slabs span x = -5 to 25 over the wall; the one with its bottom at 10 is closer
            // to the wall top than the one at 20.
            Assert.Equal(slabs[0].Id, wrapper.TopFloor.RevitElement.Id);
        }

        [Fact]
        public void AWallOfAMovedLinkFindsTheFloorAboveWhereItIsShown()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            // The linked model, with its own level and wall in its own coordinates, x = 0 to 20.
            var link = new Document(uiApp.Application) { Title = "Arch", PathName = "/models/Arch.rvt" };
            var level = link.AddElement(new Level { Name = "L1", Elevation = 0 });
            var wall = Wall.Create(link, Line.CreateBound(new XYZ(0, 0, 0), new XYZ(20, 0, 0)), level.Id, false);
            wall.ModelGeometry.Add(Solid(((LocationCurve)wall.Location).Curve, 10));
            var linkType = RevitLinkType.Create(doc, ModelPathUtils.ConvertUserVisiblePathToModelPath(link.PathName), null);
            var instance = RevitLinkInstance.Create(doc, linkType.ElementId);
            // Shifting the instance 500 ft along x shows the wall at x = 500 to 520 in the host,
            // which the slab from 495 to 525 covers; in the link's own coordinates nothing covers
            // it.
            instance.Transform = Transform.CreateTranslation(new XYZ(500, 0, 0));
            // the host's slab over the wall where the link shows it
            var slab = Slab(doc, 495, 525, 10);
            var uiDoc = uiApp.SetActiveDocument(doc);

            var wrapper = WrapperFactory.CreateWrapper(wall, instance);
            new ElementSelectionService(uiDoc).SetDependentFloors(new List<Wrapper> { wrapper });

            // With ?. a TopFloor left null fails the comparison instead of throwing.
            Assert.Equal(slab.Id, wrapper.TopFloor?.RevitElement.Id);
        }

        /// <summary>A 20 x 10 ft room "Hall" bounded by four walls 10 ft high, with a section view type.</summary>
        private static Room HallOfFourWalls(Document doc)
        {
            var level = doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            // A section view family type, which the section tests need in the document.
            doc.AddElement(new ViewFamilyType { Name = "Section", ViewFamily = ViewFamily.Section });
            var corners = new[] { new XYZ(0, 0, 0), new XYZ(20, 0, 0), new XYZ(20, 10, 0), new XYZ(0, 10, 0) };
            // (i + 1) % 4 closes the loop: the fourth wall runs from (0, 10) back to (0, 0).
            var walls = corners.Select((c, i) => Wall.Create(doc, Line.CreateBound(c, corners[(i + 1) % 4]), level.Id, false)).ToList();
            foreach (var wall in walls)
                wall.ModelGeometry.Add(Solid(((LocationCurve)wall.Location).Curve, 10));
            var room = doc.AddElement(new Room { Name = "Hall", LevelId = level.Id, LimitOffset = 10 });
            // One boundary loop, each curve paired with the id of the wall that bounds it.
            room.SetBoundary(new[] { walls.Select(w => ((Curve)((LocationCurve)w.Location).Curve, w.Id)) });
            // The same four curves as a closed loop, extruded 10 ft up to give the room its solid.
            var outline = CurveLoop.Create(walls.Select(w => ((LocationCurve)w.Location).Curve).ToList());
            room.ModelGeometry.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { outline }, XYZ.BasisZ, 10));
            return room;
        }

        /// <summary>A slab 1 ft thick from x = minX to maxX and y = -5 to 5 ft, its bottom at z.</summary>
        private static Floor Slab(Document doc, double minX, double maxX, double z)
        {
            var floor = doc.AddElement(new Floor());
            var footprint = new[] { new XYZ(minX, -5, z), new XYZ(maxX, -5, z), new XYZ(maxX, 5, z), new XYZ(minX, 5, z) };
            // Same wrap as the room: the last edge runs from (minX, 5) back to (minX, -5).
            var outline = CurveLoop.Create(footprint.Select((c, i) => (Curve)Line.CreateBound(c, footprint[(i + 1) % 4])).ToList());
            floor.ModelGeometry.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { outline }, XYZ.BasisZ, 1));
            return floor;
        }

        /// <summary>The wall's body: its location line widened by 0.25 ft to each side, up to the height.</summary>
        private static Solid Solid(Curve axis, double height)
        {
            var start = axis.GetEndPoint(0);
            var end = axis.GetEndPoint(1);
            // For the wall from (0, 0) to (20, 0) the direction is (1, 0, 0); crossed with Z that
            // gives (0, -1, 0), scaled to (0, -0.25, 0), so the body spans y = -0.25 to 0.25.
            var side = (end - start).Normalize().CrossProduct(XYZ.BasisZ) * 0.25;
            var footprint = CurveLoop.Create(new List<Curve>
            {
                Line.CreateBound(start - side, end - side),
                Line.CreateBound(end - side, end + side),
                Line.CreateBound(end + side, start + side),
                Line.CreateBound(start + side, start - side),
            });
            return GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { footprint }, XYZ.BasisZ, height);
        }
    }
}
