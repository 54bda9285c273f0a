namespace LanleTro.Tests.mprColorizer
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::mprColorizer.Models;
    using global::mprColorizer.Services;
    using LanleTro.Tests.Revit;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Services;
    using RenbeRia.Models;
    using RenbeRia.Models.Internal.ViewsTree;
    using RenbeRia.Utils;
    using RenbeRia.ViewModels.Internal;
    using Xunit;

    /// <summary>
    /// The colourizer asks RenbeRia's views selection for the views to colour; its window (WPF, which doesn't run here)
    /// shows the tree of the views selection context, whose rows' check boxes run the context's commands with the row
    /// and all rows. The tests check the rows and run those commands as the window's bindings do.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class ViewsSelectionTests
    {
        /// <summary>
        /// A folder of the browser checked in the tree gives its views to the colourizer. The colouring reads the
        /// conditions' WPF colours, which don't load here, so the colourizer's reset of the colours is run over the views.
        /// </summary>
        [Fact]
        public void ViewsOfACheckedFolderAreTheViewsTheColorizerWorksOn()
        {
            var (doc, plans) = NewModel(("Plan 1", "Arch"), ("Plan 2", "Arch"), ("Beams", "Struct"));
            var wall = doc.AddElement(new Wall());
            foreach (var plan in plans)
                plan.SetElementOverrides(wall.Id, new OverrideGraphicSettings().SetProjectionLineColor(new Color(255, 0, 0)));

            var context = new ViewsSelectionContext(true, false, false, true, null);
            var arch = context.Items.OfType<TreeGroup>().Single(g => g.Name == "Arch");
            arch.IsSelected = true;
            context.BrowserGroupCheckStatusChangedCommand.Execute(new MultiBindingValues(new object[] { arch, context.Rows }));

            // the views as the colourizer's main context takes them from the selection
            var service = new ColorizeService(new ResultService());
            service.Views.AddRange(context.SelectedViewIds.Select(doc.GetElement).OfType<View>());
            var configuration = new Configuration();
            configuration.Conditions.Add(new WallsCondition());
            service.StandardColorSchema(configuration);

            Assert.Equal(new[] { "Plan 1", "Plan 2" }, service.Views.Select(v => v.Name));
            Assert.Equal(new[] { false, false, true }, plans.Select(p => p.GetElementOverrides(wall.Id).ProjectionLineColor.IsValid));
        }

        [Fact]
        public void CheckingAViewThatStandsTwiceChecksItsOtherRowOnly()
        {
            var (_, plans) = NewModel(("Plan 1", "Arch"), ("Plan 2", "Arch"));
            var context = new ViewsSelectionContext(true, false, false, true, null);
            var rows = context.Rows.OfType<TreeView>().ToList();
            var first = rows.Single(r => r.Id == plans[0].Id);
            var twin = new TreeView(plans[0], false);

            first.IsSelected = true;
            context.BrowserViewCheckStatusChangedCommand.Execute(new MultiBindingValues(new object[] { first, context.Rows.Append(twin).ToList() }));

            Assert.True(twin.IsSelected);
            Assert.False(rows.Single(r => r.Id == plans[1].Id).IsSelected);
        }

        /// <summary>Plans in folders of the browser by their discipline, and a template, in the active document.</summary>
        private static (Document Doc, List<ViewPlan> Plans) NewModel(params (string Name, string Discipline)[] plans)
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application) { Title = "Model" };
            var views = plans.Select(p =>
            {
                var plan = doc.AddElement(new ViewPlan { Name = p.Name });
                plan.AddParameter(BuiltInParameter.VIEW_DISCIPLINE, StorageType.String, p.Discipline);
                return plan;
            }).ToList();
            doc.AddElement(new ViewPlan { Name = "Template", IsTemplate = true });
            BrowserOrganization.GetCurrentBrowserOrganizationForViews(doc).FolderParameterIds.Add(new ElementId(BuiltInParameter.VIEW_DISCIPLINE));
            uiApp.SetActiveDocument(doc).ActiveView = views[0];
            RenbeRia.ModPlus.UiApplication = uiApp;
            return (doc, views);
        }

        /// <summary>A condition on the walls without colours.</summary>
        private sealed class WallsCondition : BaseCondition
        {
            public override ElementApplyFilter ElementApplyFilter { get; set; } = new ElementApplyFilter
            {
                Categories = { new RevitBuiltInCategory(BuiltInCategory.OST_Walls) }
            };
        }
    }
}
