namespace LanleTro.Tests.drasaTro
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::drasaTro;
    using global::drasaTro.Models;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using ModPlusAPI.Services;
    using Xunit;

    /// <summary>
    /// The command opens its window (WPF, which can't open here) and the window's context reads the views when the
    /// window has rendered. The context's constructor keeps the window, so it can't be compiled here: the test makes
    /// the context uninitialized and sets what the constructor sets (but the window), then does what the tabs do up
    /// to opening, closing or selecting the views, whose methods close or hide the window and so can't run here.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class ViewsBrowserTests
    {
        [Fact]
        public void PreselectedViewIsAddedToFavoritesAndKeptInTheSetOfTheDocument()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application) { Title = "Browser test" };
            var plan10 = doc.AddElement(new ViewPlan { Name = "Plan 10" });
            var plan2 = doc.AddElement(new ViewPlan { Name = "Plan 2" });
            var plan1 = doc.AddElement(new ViewPlan { Name = "Plan 1" });
            var uiDoc = uiApp.SetActiveDocument(doc);
            uiDoc.ActiveView = plan1;
            RenbeRia.ModPlus.UiApplication = uiApp;

            var context = Context(uiApp);
            context.ReadData(new List<ElementId> { plan2.Id });

            var allViews = Assert.Single(context.ViewGroups, g => g.IsVisible);
            Assert.Equal(new[] { "FloorPlan: Plan 1", "FloorPlan: Plan 2", "FloorPlan: Plan 10" }, allViews.SubItems.Select(i => i.Name));
            Assert.Null(allViews.IsChecked);
            Assert.Equal(new[] { "FloorPlan: Plan 1" }, context.OpenViews.SelectMany(g => g.GetAllBrowserViews()).Select(v => v.Name));

            context.SelectedTabIndex = 1;
            context.SearchStringViewGroups = "plan 1";
            Assert.Equal(new[] { "FloorPlan: Plan 1", "FloorPlan: Plan 10" }, allViews.GetAllBrowserViews().Where(v => v.IsVisible).Select(v => v.Name));
            context.SearchStringViewGroups = string.Empty;
            Assert.Equal(1, context.SelectedViewsCount);
            context.AddToFavoriteViews.Execute(null);
            Assert.Equal(new long[] { plan2.Id.Value }, context.Configuration.ViewIds);
            Assert.Equal(new[] { "FloorPlan: Plan 2" }, context.FavoriteViews.SelectMany(g => g.GetAllBrowserViews()).Select(v => v.Name));

            context.SaveSettings();
            var reopened = Context(uiApp);
            reopened.ReadData(new List<ElementId>());
            Assert.Equal(new[] { "FloorPlan: Plan 2" }, reopened.FavoriteViews.SelectMany(g => g.GetAllBrowserViews()).Select(v => v.Name));
        }

        private static MainContext Context(UIApplication uiApp)
        {
            var context = (MainContext)RuntimeHelpers.GetUninitializedObject(typeof(MainContext));
            void Set(string field, object value) =>
                typeof(MainContext).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(context, value);
            Set("_doc", uiApp.ActiveUIDocument.Document);
            Set("_uIApplication", uiApp);
            Set("_userConfigFileUtils", new UserConfigFileUtils(ModPlusConnector.Instance));
            Set("_userSettingsService", new UserSettingsService("Settings", "FavoriteViews"));
            Set("_isEnabled", true);
            Set("<Configurations>k__BackingField", new ObservableCollection<Configuration>());
            Set("<ViewGroups>k__BackingField", new ObservableCollection<BrowserGroup>());
            Set("<OpenViews>k__BackingField", new ObservableCollection<BrowserGroup>());
            context.FavoriteViews = new ObservableCollection<BrowserGroup>();
            return context;
        }
    }
}
