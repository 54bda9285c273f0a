/*
 * Builds small models in memory, saves filter configurations through the organisation settings
 * service, and then drives the panel context's filter commands to check what ends up selected.
 * Each test calls NewModel first to get an active plan view and the static application, saves the
 * configurations, and only then creates the context, which takes its configuration from what was
 * saved. The test at the end checks a configuration on its own, with no model.
 */
namespace LanleTro.Tests.mprFilterSelection
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::mprFilterSelection;
    using global::mprFilterSelection.Contexts;
    using global::mprFilterSelection.Enums;
    using global::mprFilterSelection.Models;
    using LanleTro.Tests.Revit;
    using ModPlusAPI.Services;
    using RenbeRia.Models;
    using Xunit;
    using ViewType = global::mprFilterSelection.Enums.ViewType;

    [Collection(RevitCollection.Name)]
    public class FilterSelectionTests
    {
        /// <summary>
        /// The command opens its window (WPF, which doesn't run here) over the panel's context. The context takes the
        /// saved configuration of the plan views, and a filter's button selects what passes the filter: in the active
        /// view or in the whole model.
        /// </summary>
        [Fact]
        public void FilterButtonSelectsTheWallsOfTheViewOrOfTheModel()
        {
            var (uiApp, doc, plan) = NewModel();
            var wallInView = doc.AddElement(new Wall());
            var wallElsewhere = doc.AddElement(new Wall());
            // Hiding the second wall in the plan is what makes the active-view result differ from
            // the whole-model one.
            plan.HideElements(new List<ElementId> { wallElsewhere.Id });
            // A floor is not in the Walls filter's category, so neither command may select it.
            doc.AddElement(new Floor());
            // Two configurations of different view types are saved; with a floor plan active, the
            // context is expected to pick "Plans" even though it is saved second.
            SaveConfigurations(
                new Configuration { Name = "3D", ViewType = ViewType.ThreeD, Filters = { Filter("Floors", BuiltInCategory.OST_Floors) } },
                new Configuration { Name = "Plans", ViewType = ViewType.FloorPlan, Filters = { Filter("Walls", BuiltInCategory.OST_Walls) } });

            var context = new PanelContext();
            Assert.True(context.IsEnabled);
            Assert.Equal("Plans", context.Configuration.Name);
            // Select mode replaces the current selection with the elements that pass the filter.
            context.SelectionMode = SelectionMode.Select;
            var walls = context.Configuration.Filters.Single();

            context.InvokeFilterOnActiveViewCommand.Execute(walls);
            Assert.Equal(new[] { wallInView.Id }, uiApp.ActiveUIDocument.Selection.GetElementIds());
            context.InvokeFilterInAllDocumentCommand.Execute(walls);
            // The ids are ordered because only the set of the model's walls is asserted, not the
            // order the command returns them in.
            Assert.Equal(new[] { wallInView.Id, wallElsewhere.Id }, uiApp.ActiveUIDocument.Selection.GetElementIds().OrderBy(id => id.Value));
            context.Dispose();
        }

        /// <summary>
        /// The selection modes: pass from the selection, leave out of it, or add to it.
        /// </summary>
        [Theory]
        [InlineData(SelectionMode.SelectFromSelected, new[] { 0 })]
        [InlineData(SelectionMode.ExcludeFromCurrentSelection, new[] { 2 })]
        [InlineData(SelectionMode.AddToCurrentSelection, new[] { 0, 1, 2 })]
        public void SelectionModesWorkOnTheCurrentSelection(SelectionMode mode, int[] selected)
        {
            var (uiApp, doc, _) = NewModel();
            var elements = new Element[] { doc.AddElement(new Wall()), doc.AddElement(new Wall()), doc.AddElement(new Floor()) };
            SaveConfigurations(new Configuration { Name = "Any", Filters = { Filter("Walls", BuiltInCategory.OST_Walls) } });
            var selection = uiApp.ActiveUIDocument.Selection;
            // The selection holds wall 0 and the floor, and wall 1 stays unselected. Passing from
            // the selection keeps wall 0 ({0}), leaving out removes the matching wall ({2}), and
            // adding joins both walls ({0, 1, 2}).
            selection.SetElementIds(new List<ElementId> { elements[0].Id, elements[2].Id });

            var context = new PanelContext { SelectionMode = mode };
            context.InvokeFilterOnActiveViewCommand.Execute(context.Configuration.Filters.Single());

            Assert.Equal(selected.Select(i => elements[i].Id), selection.GetElementIds().OrderBy(id => id.Value));
            context.Dispose();
        }

        /// <summary>
        /// Leaving out of the selection what all matches leaves nothing selected.
        /// </summary>
        [Fact]
        public void ExcludeWhenEverySelectedElementMatchesClearsTheSelection()
        {
            var (uiApp, doc, _) = NewModel();
            var walls = new Element[] { doc.AddElement(new Wall()), doc.AddElement(new Wall()) };
            SaveConfigurations(new Configuration { Name = "Any", Filters = { Filter("Walls", BuiltInCategory.OST_Walls) } });
            var selection = uiApp.ActiveUIDocument.Selection;
            // Every selected element is a wall, so each one matches the filter.
            selection.SetElementIds(walls.Select(w => w.Id).ToList());

            var context = new PanelContext { SelectionMode = SelectionMode.ExcludeFromCurrentSelection };
            context.InvokeFilterOnActiveViewCommand.Execute(context.Configuration.Filters.Single());

            Assert.Empty(selection.GetElementIds());
            context.Dispose();
        }

        /// <summary>
        /// Without a bought licence a configuration keeps three filters; the others are kept aside and written back.
        /// </summary>
        [Fact]
        public void WithoutLicenceOnlyThreeFiltersAreShownAndTheOthersAreKept()
        {
            var configuration = new Configuration();
            // Five filters are two more than the three that are kept without a licence.
            for (var i = 0; i < 5; i++)
                configuration.Filters.Add(new Filter { Name = "F" + i });

            // Hiding keeps the first three in order; restoring puts the two kept aside back,
            // giving a count of five again.
            configuration.HideNotAllowedFilters();
            Assert.Equal(new[] { "F0", "F1", "F2" }, configuration.Filters.Select(f => f.Name));
            configuration.RestoreNotAllowedFilters();
            Assert.Equal(5, configuration.Filters.Count);
        }

        private static (UIApplication UiApp, Document Doc, ViewPlan Plan) NewModel()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application) { Title = "Model" };
            var plan = doc.AddElement(new ViewPlan { Name = "Plan" });
            uiApp.SetActiveDocument(doc).ActiveView = plan;
            // The application is stored in a static property, so each test sets it to its own
            // model before any context is made.
            RenbeRia.ModPlus.UiApplication = uiApp;
            return (uiApp, doc, plan);
        }

        private static Filter Filter(string name, BuiltInCategory category)
        {
            var filter = new Filter { Name = name };
            // The filter matches by one built-in category only.
            filter.ElementApplyFilter.Categories.Add(new RevitBuiltInCategory(category));
            return filter;
        }

        /// <summary>
        /// The configurations are stored under the "Configurations" name, and the context reads
        /// them there when it is created, so this must run before the context is built.
        /// </summary>
        private static void SaveConfigurations(params Configuration[] configurations) =>
            new OrgSettingsService(ModPlusConnector.Instance).Save(configurations.ToList(), "Configurations");
    }
}
