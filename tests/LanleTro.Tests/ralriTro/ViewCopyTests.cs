namespace LanleTro.Tests.ralriTro
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::ralriTro;
    using global::ralriTro.Enums;
    using global::ralriTro.Models;
    using global::ralriTro.Services;
    using LanleTro.Tests.ApiLibrary;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using ModPlusAPI.Services;
    using Xunit;

    /// <summary>
    /// The command opens its window (WPF), and the copy service reports its progress into the window before it
    /// copies anything, so the copying can't run here. The tests reach the start, the window's context (the tree
    /// of views it reads, the check and search rules) and the naming of the copies.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class ViewCopyTests
    {
        private readonly ApiLibraryFixture _fixture;

        public ViewCopyTests(ApiLibraryFixture fixture) => _fixture = fixture;

        [Fact]
        public void StartPutsTheCommandOnTheRibbonAvailableInProjectsOnly()
        {
            var folder = Path.Combine(_fixture.Directory, "Functions", "Revit", "ralriTro");
            Directory.CreateDirectory(folder);
            File.Copy(typeof(ModPlusConnector).Assembly.Location, Path.Combine(folder, "ralriTro.dll"), true);
            try
            {
                var uiApplication = new UIApplication(new Application());
                new LanleTro.App().OnStartup(new UIControlledApplication(uiApplication));

                var button = uiApplication.GetRibbonPanels(LanleTro.App.TabName).Single().GetItems().OfType<PushButton>()
                    .Single(b => b.Name == "ralriTro");
                Assert.Equal("ralriTro.Command", button.ClassName);
                Assert.Equal("ralriTro.CommandAvailability", button.AvailabilityClassName);
                var availability = new CommandAvailability();
                uiApplication.SetActiveDocument(new Document(uiApplication.Application) { IsFamilyDocument = true });
                Assert.False(availability.IsCommandAvailable(uiApplication, new CategorySet()));
                uiApplication.SetActiveDocument(new Document(uiApplication.Application));
                Assert.True(availability.IsCommandAvailable(uiApplication, new CategorySet()));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ViewsAreReadInTheirBrowserFoldersAndTheFreeVersionChecksAtMostThree()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application) { Title = "Views" };
            var level = doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            var planType = doc.AddElement(new ViewFamilyType { Name = "Floor Plan", ViewFamily = ViewFamily.FloorPlan });
            var plans = new[] { ("Plan 2", "Arch"), ("Plan 10", "Arch"), ("Plan 1", "Arch"), ("Beams", "Struct"), ("Columns", "Struct") }
                .Select(p =>
                {
                    var plan = ViewPlan.Create(doc, planType.Id, level.Id);
                    plan.Name = p.Item1;
                    plan.AddParameter(BuiltInParameter.VIEW_DISCIPLINE, StorageType.String, p.Item2);
                    return plan;
                }).ToList();
            doc.AddElement(new ViewPlan { Name = "Plan template", IsTemplate = true });
            BrowserOrganization.GetCurrentBrowserOrganizationForViews(doc).FolderParameterIds.Add(new ElementId(BuiltInParameter.VIEW_DISCIPLINE));
            uiApp.SetActiveDocument(doc);

            // ReadData reads the views, then makes a configuration current, whose setter gives it the window: that
            // can't load here (WPF), so it stops there, with the tree read.
            var context = Context(uiApp);
            Assert.Throws<FileNotFoundException>(() => context.ReadData(new List<ElementId> { plans[0].Id }));
            Assert.Single(context.Configurations);

            // views in the folders of the browser (views sorted by name as numbers), then schedules, then templates
            var views = context.ViewGroups[0];
            Assert.Equal(new[] { "Arch", "Struct" }, views.SubItems.OfType<BrowserGroup>().Select(g => g.Name));
            Assert.Equal(new[] { "Plan 1", "Plan 2", "Plan 10" },
                ((BrowserGroup)views.SubItems[0]).SubItems.OfType<BrowserView>().Select(v => v.Name));
            Assert.Equal("Plan template", context.ViewGroups[2].SubItems.OfType<BrowserGroup>().Single().SubItems.OfType<BrowserView>().Single().Name);

            // not bought: the views picked in Revit aren't checked, and checking the group of views leaves three
            Assert.Equal(0, context.SelectedViewsCount);
            views.IsChecked = true;
            Assert.Equal(3, context.SelectedViewsCount);
            Assert.Null(views.IsChecked);

            // a search hides the views that don't hold the text, and a group left empty
            context.SearchString = "Plan";
            Assert.False(views.SubItems[1].IsVisible);
            Assert.True(views.SubItems[0].IsVisible);
        }

        [Theory]
        [InlineData(false, false, NumberingSeparator.Dash, NumberingPosition.End, "Plan", "Plan1")]
        [InlineData(true, true, NumberingSeparator.Dash, NumberingPosition.End, "Plan-07", "Plan-08")]
        [InlineData(true, true, NumberingSeparator.Dash, NumberingPosition.Start, "07-Plan", "08-Plan")]
        [InlineData(true, false, NumberingSeparator.Space, NumberingPosition.End, "Plan 5b", "Plan 6b")]
        [InlineData(true, true, NumberingSeparator.Space, NumberingPosition.End, "Plan 9", "Plan 11")]
        public void CopyNameContinuesTheNumberOfTheViewToAFreeName(
            bool tryFindExisting, bool separate, NumberingSeparator separator, NumberingPosition position, string name, string expected)
        {
            var doc = new Document(new Application());
            doc.AddElement(new ViewPlan { Name = name });
            doc.AddElement(new ViewPlan { Name = "Plan 10" });
            var configuration = new Configuration
            {
                TryFindExistingNumbering = tryFindExisting,
                SeparateNumbering = separate,
                NumberingSeparator = separator,
                CreateSheetNameAddPosition = position
            };

            Assert.Equal(expected, NewName(doc, configuration, name, string.Empty, string.Empty, false));
        }

        [Fact]
        public void CopyNameWithoutNumberingTakesPrefixSuffixAndReplacementsAndNumbersOnlyATakenName()
        {
            var doc = new Document(new Application());
            doc.AddElement(new ViewPlan { Name = "{Level 1}" });
            doc.AddElement(new ViewPlan { Name = "P-Level 2" });
            var configuration = new Configuration { NotUseNumeric = true, ViewNameFindAndReplaceItems = { new FindAndReplace { ToFind = "1", ToReplace = "2" } } };

            // braces turn into parentheses; a free name isn't numbered, a taken one is
            Assert.Equal("(Level 2) copy", NewName(doc, configuration, "{Level 1}", string.Empty, " copy", false));
            Assert.Equal("P-Level 21", NewName(doc, configuration, "Level 1", "P-", string.Empty, false));
        }

        /// <summary>
        /// A copy of a configuration keeps the parameters of its find-and-replace items.
        /// </summary>
        [Fact]
        public void CopyOfAConfigurationKeepsTheParametersOfItsItems()
        {
            var parameter = new ViewParameter { Name = "Comments", BuiltInParameter = BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, Exists = true };
            var configuration = new Configuration();
            configuration.ViewParameterFindAndReplaceParameterItems.Add(new FindAndReplaceParameter { Parameter = parameter, ToFind = "A", ToReplace = "B" });

            var item = configuration.Clone().ViewParameterFindAndReplaceParameterItems.Single();

            Assert.Equal(parameter.Key, item.ParameterKey);
            Assert.Equal("Comments", item.ParameterName);
        }

        [Fact]
        public void AViewThatCantBeDuplicatedIsReportedWithTheNameOfTheOption()
        {
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "zz-ZZ.xml"),
                "<ModPlus><ralriTro><h74>{0}: {1}</h74><cb2>with detailing</cb2></ralriTro></ModPlus>");
            Language.SetCurrentLanguage("zz-ZZ");
            try
            {
                var service = (CopyService)RuntimeHelpers.GetUninitializedObject(typeof(CopyService));
                var check = typeof(CopyService).GetMethod("CheckViewCanDuplicate", BindingFlags.Instance | BindingFlags.NonPublic);

                var error = Assert.Throws<TargetInvocationException>(() =>
                    check.Invoke(service, new object[] { new ViewPlan { Name = "Template", IsTemplate = true }, ViewDuplicateOption.WithDetailing }));

                Assert.Equal("Template: with detailing", error.InnerException.Message);
            }
            finally
            {
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
                File.Delete(Path.Combine(Constants.LanguagesDirectory, "zz-ZZ.xml"));
            }
        }

        private static MainContext Context(UIApplication uiApp)
        {
            // The context's constructor keeps the window (and gives it to the copy service), so it can't run here:
            // the context is made uninitialized with what the constructor sets but the window and the copy service.
            var context = (MainContext)RuntimeHelpers.GetUninitializedObject(typeof(MainContext));
            void Set(string field, object value) =>
                typeof(MainContext).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(context, value);
            Set("_doc", uiApp.ActiveUIDocument.Document);
            Set("_userConfigFileUtils", new UserConfigFileUtils(ModPlusConnector.Instance));
            Set("_userSettingsService", new UserSettingsService(ModPlusConnector.Instance.Name));
            Set("_isEnabled", true);
            Set("<Configurations>k__BackingField", new ObservableCollection<Configuration>());
            Set("<ViewGroups>k__BackingField", new ObservableCollection<BrowserGroup>());
            Set("<ViewTemplates>k__BackingField", new ObservableCollection<string>());
            Set("<ViewParameters>k__BackingField", new List<ViewParameter>());
            return context;
        }

        private static string NewName(Document doc, Configuration configuration, string oldName, string prefix, string suffix, bool isCustomName)
        {
            // The copy service keeps the window, so it is made uninitialized with the document and configuration
            // that DuplicateViews sets; the naming is private to the copying, which can't run here.
            var service = (CopyService)RuntimeHelpers.GetUninitializedObject(typeof(CopyService));
            typeof(CopyService).GetField("_document", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(service, doc);
            typeof(CopyService).GetField("_configuration", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(service, configuration);
            return (string)typeof(CopyService).GetMethod("CreateViewCopyNewName", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(service, new object[] { oldName, ViewType.FloorPlan, prefix, suffix, configuration.ViewNameFindAndReplaceItems, isCustomName });
        }
    }
}
