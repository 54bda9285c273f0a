/*
 * Each test builds a plan document with NewPlan, adds walls with extruded solids, grids, model
 * lines or a linked reference plane, and runs them through the add-in's geometry service.
 * DimensionByLine does what the service does with two picked points: it projects them onto the cut
 * plane, processes each element with the handlers its category has in the current configuration,
 * then collects the dimension's references. The configuration lives in one user settings file, so
 * the tests delete it first and in finally blocks, and a configuration saved by one test never
 * becomes the default of the next. Other tests cover saving from the settings window, loop work
 * over queued picks, the ribbon buttons and migration of the old settings file.
 */
namespace LanleTro.Tests.mprDimByLine
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::mprDimByLine.Contexts;
    using global::mprDimByLine.Enum;
    using global::mprDimByLine.Services;
    using LanleTro.Tests.ApiLibrary;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using ModPlusAPI.Services;
    using RenbeRia.Utils;
    using Xunit;

    /// <summary>
    /// The command's service (DimensionsByLineService.DoWork) with its picks, and its geometry service with the work
    /// line picked in a plan and the settings the command reads.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class DimByLineTests
    {
        /// <summary>
        /// SettingsContext reads and writes this file; deleting it makes the next context start
        /// from the default configuration.
        /// </summary>
        private static readonly string SettingsFile = new UserSettingsService("mprDimByLine").FileName;

        private readonly ApiLibraryFixture _fixture;

        /// <summary>
        /// The fixture's Directory is where the launcher looks for add-in assemblies under
        /// Functions/Revit, as the ribbon test relies on.
        /// </summary>
        public DimByLineTests(ApiLibraryFixture fixture) => _fixture = fixture;

        [Fact]
        public void LineAcrossWallsAGridAndAModelLineGetsTheWallSidesTheGridAndTheLine()
        {
            File.Delete(SettingsFile);
            var (uiApp, doc) = NewPlan();
            // 200 / 304.8 turns 200 mm into Revit's feet, about 0.656 ft, so each wall side is
            // about 0.328 ft from its line.
            var wallType = doc.AddElement(new WallType { Name = "200", Width = 200 / 304.8 });
            var wall1 = WallWithSolid(doc, wallType, new XYZ(0, 0, 0), new XYZ(0, 20, 0));
            var wall2 = WallWithSolid(doc, wallType, new XYZ(10, 0, 0), new XYZ(10, 20, 0));
            var grid = Grid.Create(doc, Line.CreateBound(new XYZ(5, 0, 0), new XYZ(5, 20, 0)));
            grid.ModelGeometry.Add(grid.Curve);
            var line = doc.Create.NewModelCurve(Line.CreateBound(new XYZ(7, 0, 0), new XYZ(7, 20, 0)), null);

            // The line at y = 5 crosses wall1's sides near x = ±0.328, the grid at 5, the model
            // line at 7 and wall2's sides near 10 ± 0.328.
            var references = DimensionByLine(uiApp, new XYZ(-5, 5, 0), new XYZ(15, 5, 0), wall1, wall2, grid, line);

            // Two references per wall (its two sides), one for the grid and one for the line; both
            // lists are sorted by id so the order the service returns doesn't matter.
            Assert.Equal(
                new[] { wall1.Id, wall1.Id, wall2.Id, wall2.Id, grid.Id, line.Id }.OrderBy(id => id.Value),
                references.Select(r => r.ElementId).OrderBy(id => id.Value));
        }

        [Fact]
        public void FacesSeenOneOverAnotherInThePlanGiveOneReference()
        {
            File.Delete(SettingsFile);
            var (uiApp, doc) = NewPlan();
            var wallType = doc.AddElement(new WallType { Name = "200", Width = 200 / 304.8 });
            var wall = WallWithSolid(doc, wallType, new XYZ(0, 0, 0), new XYZ(0, 20, 0));
            // The second wall sits 20 ft above the first on the same plan line, so in the plan its
            // sides fall on the lower wall's sides.
            var upperWall = WallWithSolid(doc, wallType, new XYZ(0, 0, 20), new XYZ(0, 20, 20));

            var references = DimensionByLine(uiApp, new XYZ(-5, 5, 0), new XYZ(5, 5, 0), wall, upperWall);

            // Four faces, two per wall, seen as two lines in the plan give only two references.
            Assert.Equal(2, references.Count);
        }

        /// <summary>
        /// The window saves on closing the configuration chosen in it and its categories' switches, and the next
        /// run's context takes them: with walls switched off only the grid and the line are dimensioned.
        /// </summary>
        [Fact]
        public void ConfigurationChosenInTheSettingsWindowWithItsSwitchesIsTheNextRunsOne()
        {
            File.Delete(SettingsFile);
            var (uiApp, doc) = NewPlan();
            var wallType = doc.AddElement(new WallType { Name = "200", Width = 200 / 304.8 });
            var wall = WallWithSolid(doc, wallType, new XYZ(0, 0, 0), new XYZ(0, 20, 0));
            var grid = Grid.Create(doc, Line.CreateBound(new XYZ(5, 0, 0), new XYZ(5, 20, 0)));
            grid.ModelGeometry.Add(grid.Curve);
            var line = doc.Create.NewModelCurve(Line.CreateBound(new XYZ(7, 0, 0), new XYZ(7, 20, 0)), null);
            var window = new SettingsContext();
            // The clone gets its own Id so it is saved as a separate configuration beside the
            // default one.
            var other = window.CurrentConfiguration.Clone();
            other.Id = System.Guid.NewGuid();
            other.Name = "Without walls";
            window.Configurations.Add(other);
            try
            {
                window.CurrentConfiguration = other;
                other.CategoryHandlers.Single(h => h.Name == CategoryHandlerName.Walls).DimIt = false;
                // Saves both the chosen configuration and its switched-off walls handler to the
                // settings file.
                window.SaveSettings();

                // A new context reads the file again, so this shows the choice was written, not
                // just kept in memory.
                Assert.Equal("Without walls", new SettingsContext().CurrentConfiguration.Name);
                Assert.Equal(
                    new[] { grid.Id, line.Id },
                    DimensionByLine(uiApp, new XYZ(-5, 5, 0), new XYZ(15, 5, 0), wall, grid, line).Select(r => r.ElementId).OrderBy(id => id.Value));
            }
            finally
            {
                // Without this, "Without walls" would be the configuration every later test starts
                // from.
                File.Delete(SettingsFile);
            }
        }

        /// <summary>
        /// With work in a loop set, the command takes one work line after another until a pick is cancelled.
        /// </summary>
        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 2)]
        public void LoopWorkTakesWorkLinesUntilThePickIsCancelled(bool loopWork, int dimensions)
        {
            File.Delete(SettingsFile);
            var (uiApp, doc) = NewPlan();
            var wallType = doc.AddElement(new WallType { Name = "200", Width = 200 / 304.8 });
            WallWithSolid(doc, wallType, new XYZ(0, 0, 0), new XYZ(0, 20, 0));
            WallWithSolid(doc, wallType, new XYZ(10, 0, 0), new XYZ(10, 20, 0));
            var settings = new SettingsContext { PreviewLine = false, LoopWork = loopWork };
            try
            {
                // Each work line takes two picks: the first pair gives the line at y = 5, the
                // second the line at y = 8; without loop work the second pair is never read, and
                // with it the loop ends at the pick after them.
                foreach (var point in new[] { new XYZ(-5, 5, 0), new XYZ(15, 5, 0), new XYZ(-5, 8, 0), new XYZ(15, 8, 0) })
                    uiApp.ActiveUIDocument.Selection.Picks.Enqueue(point);

                // an add-in not bought shows its advertisement after the work: a WPF window, which stops here
                Assert.ThrowsAny<FileNotFoundException>(() => new DimensionsByLineService(uiApp, settings).DoWork());

                // The dimensions are made before the advertisement window throws, so they are
                // still in the document.
                Assert.Equal(dimensions, new FilteredElementCollector(doc).OfClass(typeof(Dimension)).Count());
            }
            finally
            {
                File.Delete(SettingsFile);
            }
        }

        /// <summary>
        /// The launcher puts the settings sub-command's button after the command's, and the button's class runs up to
        /// its window (WPF, not here).
        /// </summary>
        [Fact]
        public void SettingsSubCommandIsOnTheRibbonAfterTheCommand()
        {
            var folder = Path.Combine(_fixture.Directory, "Functions", "Revit", "mprDimByLine");
            Directory.CreateDirectory(folder);
            // The launcher loads add-ins from this folder, so the test copies the add-in's own
            // built assembly there.
            File.Copy(typeof(global::mprDimByLine.ModPlusConnector).Assembly.Location, Path.Combine(folder, "mprDimByLine.dll"), true);
            try
            {
                var uiApp = new UIApplication(new Application());
                // OnStartup builds the add-in tab and its panel, which the buttons are then read
                // from.
                new LanleTro.App().OnStartup(new UIControlledApplication(uiApp));

                // Only the buttons whose classes belong to this add-in are kept, in the order the
                // panel holds them.
                var buttons = uiApp.GetRibbonPanels(LanleTro.App.TabName).Single().GetItems().OfType<PushButton>()
                    .Where(b => b.ClassName.StartsWith("mprDimByLine.")).ToList();
                Assert.Equal(
                    new[] { ("mprDimByLine", "mprDimByLine.Command"), ("mprDimByLineSettings", "mprDimByLine.SettingsCommand") },
                    buttons.Select(b => (b.Name, b.ClassName)));
                // The button's assembly path and class name are loaded and created the way a click
                // would run them.
                var command = (IExternalCommand)System.Activator.CreateInstance(
                    System.Reflection.Assembly.LoadFrom(buttons[1].AssemblyName).GetType(buttons[1].ClassName, true));
                var message = string.Empty;
                Assert.ThrowsAny<FileNotFoundException>(() => command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet()));
            }
            finally
            {
                // Removing the folder keeps this add-in off the ribbon built by any later launcher
                // test.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SettingsOfTheEarlierVersionAreTakenOverAndGetTheNewCategories()
        {
            File.Delete(SettingsFile);
            var oldFile = Path.Combine(Constants.UserDataDirectory, "DimConfigurations", "PlanDimensionsSettings.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(oldFile));
            // One configuration with an Id and three categories (one of them not a known handler
            // name), and one with an empty Id.
            File.WriteAllText(oldFile, @"<Settings><ByLineConfigurations>
  <ByLineConfiguration Id=""7a3c6a52-6f3e-4b8e-9a51-0c1d2e3f4a5b"" Name=""Walls only"">
    <Category Name=""Walls"" DimIt=""true"" BySideFaces=""false"" ByCenter=""true"" />
    <Category Name=""Curtain Walls: Panels"" DimIt=""true"" />
    <Category Name=""Unknown"" DimIt=""true"" />
  </ByLineConfiguration>
  <ByLineConfiguration Id="""" Name=""No id"" />
</ByLineConfigurations></Settings>");
            try
            {
                // Migrate reads the old file, writes its configurations into the new settings file
                // and removes the old one.
                MigrateConfigurationService.Migrate();
                var configuration = new SettingsContext().CurrentConfiguration;

                Assert.False(File.Exists(oldFile));
                Assert.Equal("Walls only", configuration.Name);
                // Handlers missing from the old file are added, one per CategoryHandlerName value,
                // so older settings still get every category.
                Assert.Equal(System.Enum.GetValues(typeof(CategoryHandlerName)).Length, configuration.CategoryHandlers.Count);
                var walls = configuration.CategoryHandlers.Single(h => h.Name == CategoryHandlerName.Walls);
                Assert.True(walls.DimIt && walls.ByCenter && !walls.BySideFaces);
                // Only the two known categories marked in the old file are switched on; the
                // unknown name adds nothing.
                Assert.Equal(
                    new[] { CategoryHandlerName.Walls, CategoryHandlerName.CurtainWallsPanels },
                    configuration.CategoryHandlers.Where(h => h.DimIt).Select(h => h.Name).OrderBy(n => n));
            }
            finally
            {
                File.Delete(SettingsFile);
            }
        }

        /// <summary>
        /// A reference plane of a link moved 20 ft along X is checked against the work line where the link puts it:
        /// at x = 5 in the host it crosses the line and becomes the dimension's base.
        /// </summary>
        [Fact]
        public void ReferencePlaneOfAMovedLinkIsCheckedWhereTheLinkPutsIt()
        {
            File.Delete(SettingsFile);
            var (uiApp, doc) = NewPlan();
            var linkDoc = new Document(uiApp.Application) { Title = "Link" };
            // The plane runs along Y at x = -15 in the link; the link's 20 ft shift puts it at x =
            // 5 in the host, between the work line's ends at -5 and 15.
            var plane = linkDoc.AddElement(new ReferencePlane { BubbleEnd = new XYZ(-15, 0, 0), FreeEnd = new XYZ(-15, 20, 0), Normal = XYZ.BasisX });
            var link = doc.AddElement(new RevitLinkInstance { Transform = Transform.CreateTranslation(new XYZ(20, 0, 0)) });
            var workPlane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, 4));
            var service = new SummaryGeometryService(uiApp, Line.CreateBound(new XYZ(-5, 5, 4), new XYZ(15, 5, 4)), workPlane);

            var handlers = new SettingsContext().CurrentConfiguration.CategoryHandlers
                .Where(h => plane.Category.Is(h.Definition.BuiltInCategory)).ToList();
            // Passing the link's transform makes the service check the plane where the link puts
            // it, not at its own x = -15.
            service.ProcessElement(plane, handlers, link.GetTransform(), link);

            // A non-null line means the plane was found on the work line and taken as its base.
            Assert.NotNull(service.GetImprovedWorkLine());
        }

        /// <summary>
        /// What the service does with the two picked points: the work line on the plan's cut plane, each element with
        /// the handlers of its category from the current settings, then the references of the dimension.
        /// </summary>
        private static List<Reference> DimensionByLine(UIApplication uiApp, XYZ first, XYZ second, params Element[] elements)
        {
            var settings = new SettingsContext();
            // The work plane at z = 4 stands for the plan's cut plane; picks at z = 0 land on it
            // after projection.
            var plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, 4));
            var service = new SummaryGeometryService(uiApp, Line.CreateBound(plane.ProjectOnto(first), plane.ProjectOnto(second)), plane);
            foreach (var element in elements)
            {
                // An element whose category has no handler in the configuration gets an empty
                // list.
                var handlers = settings.CurrentConfiguration.CategoryHandlers
                    .Where(h => element.Category.Is(h.Definition.BuiltInCategory))
                    .ToList();
                // The identity transform and null link mean the element is processed in the host's
                // own coordinates.
                service.ProcessElement(element, handlers, Transform.Identity, null);
            }

            // The references are read only after the work line has been built from the elements
            // processed.
            Assert.NotNull(service.GetImprovedWorkLine());
            return service.GetReferences().Cast<Reference>().ToList();
        }

        private static Wall WallWithSolid(Document doc, WallType wallType, XYZ start, XYZ end)
        {
            // The wall gets no level; its outline and solid come only from the start and end
            // points given.
            var wall = Wall.Create(doc, Line.CreateBound(start, end), wallType.Id, ElementId.InvalidElementId, 10, 0, false, false);
            // Orientation is across the wall, so for the wall from (0, 0) to (0, 20) the corners
            // lie about 0.328 ft either side of x = 0.
            var across = wall.Orientation * (wallType.Width / 2);
            var corners = new[] { start + across, end + across, end - across, start - across };
            // The index (i + 1) % 4 closes the loop: the fourth corner's line ends at the first
            // corner.
            var loop = CurveLoop.Create(corners.Select((c, i) => (Curve)Line.CreateBound(c, corners[(i + 1) % 4])).ToList());
            // The solid is extruded 10 ft up from the wall line's height, so a wall at z = 0
            // reaches the cut plane at z = 4.
            wall.ModelGeometry.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisZ, 10));
            return wall;
        }

        private static (UIApplication, Document) NewPlan()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application) { Title = "Plan" };
            var level = doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            // The plan is made on the level with no view family type.
            var view = ViewPlan.Create(doc, ElementId.InvalidElementId, level.Id);
            uiApp.SetActiveDocument(doc).ActiveView = view;
            // The add-in code reads the application through this static, so every new plan points
            // it at its own application.
            RenbeRia.ModPlus.UiApplication = uiApp;
            return (uiApp, doc);
        }
    }
}
