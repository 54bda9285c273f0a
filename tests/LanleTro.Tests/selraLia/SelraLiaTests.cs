/*
 * Checks the level-reassignment service on an in-memory Revit document built by Model, with levels
 * L1, L2 and L3 at elevations 0, 10 and 20. Each test adds walls, floors or windows whose level
 * parameters and bounding boxes agree, then builds a Configuration holding one SettingModel that
 * names a base-level choice and a top-level choice. It calls SetLevelService.SetLevels and checks
 * the returned tuple and the element parameters. Model stores the UIApplication in a static
 * property, so every test builds its model first and each call replaces the one stored before.
 * Tests in one xUnit collection don't run in parallel.
 */
namespace LanleTro.Tests.selraLia
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::selraLia.Enums;
    using global::selraLia.Models;
    using global::selraLia.Services;
    using LanleTro.Tests.Revit;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Services;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class SelraLiaTests
    {
        /// <summary>
        /// The command opens its window (WPF, which doesn't run here) on a context whose split button runs the rules
        /// of the configuration through the level service, with the levels that the context lists: the test runs the
        /// service as the button's "whole project" part does.
        /// </summary>
        [Fact]
        public void ElementsMoveToTheClosestLevelKeepingTheirHeight()
        {
            var doc = Model(out var l1, out var l2, out var l3);
            // Wall from L1 to L3 with base offset 12, so its box spans 12 to 20 and its base lies
            // nearest L2 at 10.
            var wall = Wall(doc, l1, l3, baseOffset: 12, topOffset: 0);
            var floor = doc.AddElement(new Floor { LevelId = l1.Id });
            // The floor's level, height above level and box must agree: 0 + 9 = 9 is the top of
            // its box, nearer L2 at 10 than L1 at 0.
            floor.AddParameter(BuiltInParameter.LEVEL_PARAM, StorageType.ElementId, l1.Id);
            floor.AddParameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, StorageType.Double, 9.0, SpecTypeId.Length);
            floor.ModelBoundingBox = new BoundingBoxXYZ { Min = new XYZ(0, 0, 8.5), Max = new XYZ(5, 5, 9) };

            var service = new GetElementService();
            // The first two entries are the closest-level and unchanged-level options, and the
            // model's real levels follow, so levels[0] and levels[1] are the options the setting
            // names.
            var levels = new[] { service.GetClosestLevelModel(), service.GetFakeLevelModel() }.Concat(service.GetLevelsInModel()).ToList();
            // The setting stores option names, so the names are given before the setting is built.
            levels[0].Name = "closest";
            levels[1].Name = "unchanged";
            var configuration = new Configuration();
            // Base goes to the closest level; the top stays as it is.
            configuration.Settings.Add(new SettingModel
            {
                SelectedLevelName = levels[0].Name, SelectedLevelType = LevelType.Closest,
                SelectedTopLevelName = levels[1].Name, SelectedTopLevelType = LevelType.Fake,
            });
            var results = new ResultService();

            // Whole-project scope, unlike Run below, which uses the active view.
            var changed = new SetLevelService().SetLevels(ScopeType.InProject, configuration, results, levels);

            // Item1 lists the changed elements in the order they were created; Item2 stays empty
            // here, while in the next test it holds the wall whose top is unbound.
            Assert.Equal(new[] { wall.Id, floor.Id }, changed.Item1);
            Assert.Empty(changed.Item2);
            Assert.Equal(l2.Id, wall.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT).AsElementId());
            // Base moves from L1 to L2, so the offset becomes 12 - 10 = 2 to keep the base at 12.
            Assert.Equal(2, wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).AsDouble(), 6);
            Assert.Equal(l3.Id, wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).AsElementId());
            Assert.Equal(l2.Id, floor.get_Parameter(BuiltInParameter.LEVEL_PARAM).AsElementId());
            // Height above level becomes 9 - 10 = -1, which leaves the floor at elevation 9.
            Assert.Equal(-1, floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).AsDouble(), 6);
        }

        /// <summary>
        /// The closest level below or above is searched from the box of the element, a top level only above the
        /// base; unbinding the top of a wall keeps its height.
        /// </summary>
        [Fact]
        public void TopLevelsAreSearchedAboveTheBaseAndAnUnboundTopKeepsTheHeight()
        {
            var doc = Model(out var l1, out var l2, out var l3);
            // Wall from L1 to L2 with base offset 1, so its box spans 1 to 10.
            var low = Wall(doc, l1, l2, baseOffset: 1, topOffset: 0);
            var service = new GetElementService();
            var results = new ResultService();

            Run(results, service.GetClosestBelowLevelModel(), service.GetClosestAboveLevelModel());

            // the box is 1..10: the level below 1 is L1, where the base is already; the level above 10 is L3
            Assert.Equal(l1.Id, low.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT).AsElementId());
            Assert.Equal(l3.Id, low.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).AsElementId());
            // The top moves from L2 to L3, so its offset becomes 10 - 20 = -10, keeping the top at
            // 10.
            Assert.Equal(-10, low.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET).AsDouble(), 6);
            // Exactly one result item, a warning, is recorded for this run.
            Assert.Equal(ResultItemType.Warning, results.Items.Single().Type);

            // A fresh document and service for the second case.
            doc = Model(out l1, out _, out l3);
            // Top at 20 - 3 = 17.
            var high = Wall(doc, l1, l3, baseOffset: 0, topOffset: -3);
            service = new GetElementService();

            // Base left as it is, top unbound.
            var unbound = Run(new ResultService(), service.GetFakeLevelModel(), service.GetNoBindLevelModel());

            Assert.Equal(new[] { high.Id }, unbound.Item2);
            Assert.Equal(ElementId.InvalidElementId, high.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).AsElementId());
            // With no top level, the wall's height parameter takes 17 - 0 = 17, so its top stays
            // at 17.
            Assert.Equal(17, high.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble(), 6);
        }

        /// <summary>
        /// A window moved to the closest level keeps its height through its sill height.
        /// </summary>
        [Fact]
        public void AWindowMovedToAnotherLevelKeepsItsHeightBySillHeight()
        {
            var doc = Model(out var l1, out var l2, out _);
            var windowType = doc.AddElement(new FamilySymbol
            {
                Name = "1200", FamilyId = doc.AddElement(new Family { Name = "Window" }).Id,
                Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Windows),
            });
            // The window is placed on L1. Its level and sill parameters are added by hand, and its
            // box starts at the sill, 12.
            var window = doc.Create.NewFamilyInstance(XYZ.Zero, windowType, l1, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
            window.AddParameter(BuiltInParameter.FAMILY_LEVEL_PARAM, StorageType.ElementId, l1.Id);
            window.AddParameter(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM, StorageType.Double, 12.0, SpecTypeId.Length);
            window.ModelBoundingBox = new BoundingBoxXYZ { Min = new XYZ(0, 0, 12), Max = new XYZ(4, 1, 16) };
            var service = new GetElementService();
            var results = new ResultService();

            // Closest to the box from 12 to 16 is L2 at 10.
            var changed = Run(results, service.GetClosestLevelModel(), service.GetFakeLevelModel());

            Assert.Equal(new[] { window.Id }, changed.Item1);
            Assert.Empty(results.Items);
            Assert.Equal(l2.Id, window.get_Parameter(BuiltInParameter.FAMILY_LEVEL_PARAM).AsElementId());
            // Sill goes from 12 to 12 - 10 = 2, so the window stays at 12.
            Assert.Equal(2, window.get_Parameter(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM).AsDouble(), 6);
        }

        /// <summary>
        /// Runs the service in active-view scope with one setting built from the two given models,
        /// which are also the only level options passed in; it returns the SetLevels tuple
        /// unchanged.
        /// </summary>
        private static System.Tuple<List<ElementId>, List<ElementId>> Run(ResultService results, LevelModel level, LevelModel topLevel)
        {
            // the names of the options come from the language file, which the tests don't have
            level.Name = "base";
            topLevel.Name = "top";
            var configuration = new Configuration();
            configuration.Settings.Add(new SettingModel
            {
                SelectedLevelName = level.Name, SelectedLevelType = level.LevelType,
                SelectedTopLevelName = topLevel.Name, SelectedTopLevelType = topLevel.LevelType,
            });
            return new SetLevelService().SetLevels(ScopeType.InActiveView, configuration, results, new List<LevelModel> { level, topLevel });
        }

        /// <summary>
        /// New document with L1, L2 and L3 at 0, 10 and 20 and a plan view as its active view.
        /// </summary>
        private static Document Model(out Level l1, out Level l2, out Level l3)
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            l1 = doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            l2 = doc.AddElement(new Level { Name = "L2", Elevation = 10 });
            l3 = doc.AddElement(new Level { Name = "L3", Elevation = 20 });
            uiApp.SetActiveDocument(doc).ActiveView = doc.AddElement(new ViewPlan { Name = "Plan" });
            // Static and shared by all tests here; each call replaces the application the previous
            // test set.
            RenbeRia.ModPlus.UiApplication = uiApp;
            return doc;
        }

        /// <summary>
        /// Creates a wall 10 long along X on the bottom level and adds its top constraint and top
        /// offset. The box is set by hand to match the parameters, e.g. L1, L3, 12, 0 gives z from
        /// 12 to 20.
        /// </summary>
        private static Wall Wall(Document doc, Level bottom, Level top, double baseOffset, double topOffset)
        {
            var wall = Autodesk.Revit.DB.Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), bottom.Id, false);
            wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).Set(baseOffset);
            wall.AddParameter(BuiltInParameter.WALL_HEIGHT_TYPE, StorageType.ElementId, top.Id);
            wall.AddParameter(BuiltInParameter.WALL_TOP_OFFSET, StorageType.Double, topOffset, SpecTypeId.Length);
            wall.ModelBoundingBox = new BoundingBoxXYZ
            {
                Min = new XYZ(0, 0, bottom.Elevation + baseOffset),
                Max = new XYZ(10, 1, top.Elevation + topOffset),
            };
            return wall;
        }
    }
}
