namespace LanleTro.Tests.mprVisibility
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::mprVisibility;
    using global::mprVisibility.Contexts;
    using global::mprVisibility.Enums;
    using global::mprVisibility.Models;
    using global::mprVisibility.Utils;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using Xunit;

    /// <summary>
    /// The add-in's panel (WPF, which doesn't run here) shows a part at a time; a part fills its tree from the active
    /// view and logs the time to the panel's control, so the tests build the tree items as the parts do, and run the
    /// commands that the items' check boxes and buttons run, with the items as the bindings give them.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class VisibilityTests
    {
        /// <summary>
        /// The add-in registers its pane at the first idle time; the pane's control is WPF, which doesn't load here,
        /// so the test registers the pane under the add-in's id with a provider of its own.
        /// </summary>
        [Fact]
        public void CommandShowsAndHidesThePanel()
        {
            var (uiApp, _, _) = NewModel();
            Assert.True(new CommandAvailability().IsCommandAvailable(uiApp, new CategorySet()));
            var id = new DockablePaneId(PanelRegistration.PanelGuid);
            uiApp.RegisterDockablePane(id, "Visibility", new HiddenPane());

            var pane = uiApp.GetDockablePane(id);
            Assert.Equal(Result.Succeeded, Execute(uiApp));
            Assert.True(pane.IsShown());
            Assert.Equal(Result.Succeeded, Execute(uiApp));
            Assert.False(pane.IsShown());
        }

        [Fact]
        public void CheckBoxesOfCategoriesHideAndShowThemOnTheView() => WithLanguage(() =>
        {
            var (_, doc, plan) = NewModel();
            var walls = Category.GetCategory(doc, BuiltInCategory.OST_Walls);
            var doors = Category.GetCategory(doc, BuiltInCategory.OST_Doors);
            var frames = doc.Settings.Categories.NewSubcategory(doors, "Frames");
            var model = ModelCategories(walls, doors);
            var context = new CategoriesPartContext();

            // a category
            Toggle(context.TreeItemCheckStatusChangedCommand, model.Categories.First());
            Assert.False(walls.get_Visible(plan));
            Assert.True(doors.get_Visible(plan));

            // the group: its categories and their subcategories
            Toggle(context.TreeItemCheckStatusChangedCommand, model);
            Assert.False(doors.get_Visible(plan));
            Assert.False(frames.get_Visible(plan));
            Assert.All(model.Categories, c => Assert.False(c.IsVisibleOnCurrentView));
            Toggle(context.TreeItemCheckStatusChangedCommand, model);
            Assert.True(walls.get_Visible(plan) && doors.get_Visible(plan) && frames.get_Visible(plan));
        });

        /// <summary>
        /// On a view whose template controls the model categories the setting says where a change goes: to the
        /// template, to the view in its temporary view properties mode, or nowhere (the check box goes back).
        /// </summary>
        [Theory]
        [InlineData(nameof(ViewWithTemplateBehavior.ChangeTemplate), true, false, false)]
        [InlineData(nameof(ViewWithTemplateBehavior.EnableTemporaryMode), false, true, true)]
        [InlineData(nameof(ViewWithTemplateBehavior.DisableModification), true, true, false)]
        public void TemplateOfTheViewTakesTheChangeAsTheSettingSays(
            string setting, bool visibleOnView, bool visibleInTemplate, bool temporaryMode) => WithLanguage(() =>
        {
            var behavior = Enum.Parse<ViewWithTemplateBehavior>(setting);
            var (_, doc, plan) = NewModel();
            var template = doc.AddElement(new ViewPlan { Name = "Template", IsTemplate = true });
            plan.ViewTemplateId = template.Id;
            var walls = Category.GetCategory(doc, BuiltInCategory.OST_Walls);
            UseSetting(behavior);
            try
            {
                var model = ModelCategories(walls);
                Assert.True(model.IsVisibleMessageAboutTemplate);

                Toggle(new CategoriesPartContext().TreeItemCheckStatusChangedCommand, model.Categories.Single());

                Assert.Equal(visibleOnView, walls.get_Visible(plan));
                Assert.Equal(visibleInTemplate, walls.get_Visible(template));
                Assert.Equal(temporaryMode, plan.IsTemporaryViewPropertiesModeEnabled());
                Assert.Equal(behavior == ViewWithTemplateBehavior.DisableModification, model.Categories.Single().IsVisibleOnCurrentView);

                // a template that leaves the model categories to its views doesn't take part
                template.SetNonControlledTemplateParameterIds(new List<ElementId> { new ElementId(BuiltInParameter.VIS_GRAPHICS_MODEL) });
                Assert.Same(plan, ViewUtils.GetTargetViewForWrite(ViewGraphicsOverrideType.Model));
            }
            finally
            {
                UseSetting(null);
            }
        });

        /// <summary>
        /// A link type hides with its instances; a change of a selected item goes to the other selected ones.
        /// </summary>
        [Fact]
        public void CheckBoxesOfLinksHideThemOnTheView() => WithLanguage(() =>
        {
            var (_, doc, plan) = NewModel();
            var linkType = doc.AddElement(new RevitLinkType { Name = "Arch.rvt" });
            var first = RevitLinkInstance.Create(doc, linkType.Id);
            var second = RevitLinkInstance.Create(doc, linkType.Id);
            var typeItem = new LinkTypeWrapper(linkType) { IsVisibleOnCurrentView = true };
            var items = new[] { first, second }.Select(i => new LinkInstanceWrapper(i, i.Name) { IsVisibleOnCurrentView = true }).ToList();
            items.ForEach(typeItem.LinkInstances.Add);
            var context = new LinksPartContext();

            Toggle(context.TreeItemCheckStatusChangedCommand, items[0], items.Cast<object>().ToArray());
            Assert.True(first.IsHidden(plan) && second.IsHidden(plan));

            Toggle(context.TreeItemCheckStatusChangedCommand, typeItem);
            Assert.True(linkType.IsHidden(plan));
            Assert.Empty(typeItem.LinkInstances);
            Toggle(context.TreeItemCheckStatusChangedCommand, typeItem);
            Assert.False(linkType.IsHidden(plan));
            Assert.Equal(2, typeItem.LinkInstances.Count);
        });

        [Fact]
        public void CheckBoxesOfCadLinksAndPointCloudsHideThemOnTheView() => WithLanguage(() =>
        {
            var (_, doc, plan) = NewModel();
            var categories = doc.Settings.Categories;
            var drawing = categories.NewSubcategory(Category.GetCategory(doc, BuiltInCategory.OST_ImportObjectStyles), "Plan.dwg");
            var layer = categories.NewSubcategory(drawing, "A-WALL");
            var cadLink = doc.AddElement(new CADLinkType { Name = "Plan.dwg", Category = drawing });
            var cadItem = new CadLinkWrapper(cadLink) { IsVisibleOnCurrentView = true };
            cadItem.AddCategory(new CategoryWrapper(layer) { IsVisibleOnCurrentView = true });
            var cloud = doc.AddElement(new PointCloudInstance { Name = "Survey" });
            var cloudItem = new PointCloudWrapper(cloud) { IsVisibleOnCurrentView = true };

            Toggle(new CadLinksPartContext().TreeItemCheckStatusChangedCommand, cadItem.SubCategories.Single());
            Assert.False(layer.get_Visible(plan));
            Assert.True(drawing.get_Visible(plan));
            Toggle(new CadLinksPartContext().TreeItemCheckStatusChangedCommand, cadItem);
            Assert.False(drawing.get_Visible(plan));

            Toggle(new PointCloudsPartContext().TreeItemCheckStatusChangedCommand, cloudItem);
            Assert.True(cloud.IsHidden(plan));
            Assert.Empty(cloudItem.Content);
        });

        /// <summary>
        /// Hiding the selected worksets keeps their visibility on the view, and showing them gives it back.
        /// </summary>
        [Fact]
        public void ButtonsOfWorksetsHideThemAndShowThemAsTheyWere() => WithLanguage(() =>
        {
            var (_, doc, plan) = NewModel();
            doc.IsWorkshared = true;
            var walls = Workset.Create(doc, "Walls");
            var doors = Workset.Create(doc, "Doors");
            plan.SetWorksetVisibility(doors.Id, WorksetVisibility.Visible);
            var items = new[] { walls, doors }.Select(w => new WorksetWrapper(w) { VisibilityOnCurrentView = plan.GetWorksetVisibility(w.Id) }).ToList();
            var context = new WorksetsPartContext();
            var selected = new MultiBindingValues(new object[] { items.Cast<object>().ToList() });

            context.HideCommand.Execute(selected);
            Assert.Equal(WorksetVisibility.Hidden, plan.GetWorksetVisibility(walls.Id));
            Assert.Equal(WorksetVisibility.Hidden, plan.GetWorksetVisibility(doors.Id));
            context.ShowCommand.Execute(selected);
            Assert.Equal(WorksetVisibility.UseGlobalSetting, plan.GetWorksetVisibility(walls.Id));
            Assert.Equal(WorksetVisibility.Visible, plan.GetWorksetVisibility(doors.Id));
            Assert.Equal(new[] { WorksetVisibility.UseGlobalSetting, WorksetVisibility.Visible }, items.Select(i => i.VisibilityOnCurrentView));
        });

        /// <summary>
        /// The search box of the worksets part keeps in the list the worksets whose name holds the text.
        /// </summary>
        [Fact]
        public void SearchOfWorksetsKeepsTheMatchingOnes() => WithLanguage(() =>
        {
            var (_, doc, _) = NewModel();
            doc.IsWorkshared = true;
            var context = new WorksetsPartContext();
            foreach (var workset in new[] { Workset.Create(doc, "Walls"), Workset.Create(doc, "Doors") })
                context.Worksets.Add(new WorksetWrapper(workset));

            context.SearchValue = "WAL";
            Assert.Equal(new[] { true, false }, context.Worksets.Select(w => w.IsVisible));
            context.SearchValue = string.Empty;
            Assert.All(context.Worksets, w => Assert.True(w.IsVisible));
        });

        /// <summary>
        /// A subcategory that matches the search is shown under its category, which stays in the tree.
        /// </summary>
        [Fact]
        public void SearchOfCategoriesShowsAMatchingSubcategoryWithItsCategory()
        {
            var (_, doc, _) = NewModel();
            var doors = Category.GetCategory(doc, BuiltInCategory.OST_Doors);
            doc.Settings.Categories.NewSubcategory(doors, "Frames");
            var context = new CategoriesPartContext();
            context.Categories.Add(ModelCategories(Category.GetCategory(doc, BuiltInCategory.OST_Walls), doors));

            context.SearchValue = "fram";

            var categories = context.Categories.Single().Categories.ToList();
            Assert.False(categories[0].IsVisible);
            Assert.True(categories[1].IsVisible);
            Assert.True(categories[1].SubCategories.Single().IsVisible);
        }

        [Fact]
        public void WithoutLicenceThePanelShowsTheNoLicenceMessage()
        {
            var registration = new RegistrationContext();
            registration.CheckRegistration();
            Assert.True(registration.IsVisibleNoLicenseMessage);
            Assert.False(registration.IsVisibleTrialVersionMessage);
        }

        private static (UIApplication UiApp, Document Doc, ViewPlan Plan) NewModel()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application) { Title = "Model" };
            var plan = doc.AddElement(new ViewPlan { Name = "Plan" });
            uiApp.SetActiveDocument(doc).ActiveView = plan;
            RenbeRia.ModPlus.UiApplication = uiApp;
            return (uiApp, doc, plan);
        }

        private static Result Execute(UIApplication uiApp)
        {
            var message = string.Empty;
            return new Command().Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
        }

        /// <summary>The group of model categories as the categories part builds it for the active view.</summary>
        private static CategoryTypeWrapper ModelCategories(params Category[] categories)
        {
            var model = new CategoryTypeWrapper(CategoryType.Model)
            {
                IsVisibleMessageAboutTemplate = ViewUtils.IsControlledByViewTemplate(ViewGraphicsOverrideType.Model, out var view)
            };
            foreach (var category in categories)
            {
                var item = new CategoryWrapper(category, view);
                item.CheckVisibility(view);
                model.AddCategory(item);
            }

            model.ChangeIsVisibleOnCurrentViewByCategories();
            return model;
        }

        /// <summary>A click on the item's check box: its binding turns the item, then the command gets the item and the
        /// selected items.</summary>
        private static void Toggle(System.Windows.Input.ICommand command, BaseVisItem item, params object[] selected)
        {
            item.IsVisibleOnCurrentView = !item.IsVisibleOnCurrentView;
            command.Execute(new MultiBindingValues(new object[] { item, selected.ToList() }));
        }

        /// <summary>
        /// The template setting is read from the panel's main context, whose constructor takes the Revit window's
        /// dispatcher (WPF): an uninitialized one holds the settings here (null: none).
        /// </summary>
        private static void UseSetting(ViewWithTemplateBehavior? behavior)
        {
            MainContext context = null;
            if (behavior != null)
            {
                context = (MainContext)RuntimeHelpers.GetUninitializedObject(typeof(MainContext));
                typeof(MainContext).GetField("<SettingsContext>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance)!
                    .SetValue(context, new SettingsContext { ViewWithTemplateBehavior = behavior.Value });
            }

            typeof(MainContext).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, context);
        }

        private class HiddenPane : IDockablePaneProvider
        {
            public void SetupDockablePane(DockablePaneProviderData data) => data.VisibleByDefault = false;
        }

        /// <summary>The transactions are named from the language file.</summary>
        private static void WithLanguage(Action test)
        {
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "vs-VS.xml"),
                "<ModPlus><mprVisibility><t18>Categories</t18><t19>Links</t19><t20>CAD</t20><t21>Worksets</t21><t22>Clouds</t22></mprVisibility></ModPlus>");
            Language.SetCurrentLanguage("vs-VS");
            try
            {
                test();
            }
            finally
            {
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
            }
        }
    }
}
