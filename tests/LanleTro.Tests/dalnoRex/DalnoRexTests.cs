namespace LanleTro.Tests.dalnoRex
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::dalnoRex.Enums;
    using global::dalnoRex.Models;
    using global::dalnoRex.Models.EditActions;
    using global::dalnoRex.Models.Presets;
    using global::dalnoRex.PartContexts;
    using global::dalnoRex.Services;
    using global::dalnoRex.ViewModels;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Services;
    using RenbeRia.Models;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class DalnoRexTests
    {
        /// <summary>
        /// The command opens its window (WPF, which doesn't run here). The section "create parameters in the project"
        /// makes a row as its "add" button does (through the parameter factory), the row is filled as its cells do,
        /// and its "execute" button creates it through the service it calls: a bound instance parameter of the walls,
        /// with the default value set on them.
        /// </summary>
        [Fact]
        public void ParameterIsCreatedInTheProjectBoundToTheCategoriesWithItsDefaultValue()
        {
            var doc = ActivateNewDocument(false);
            var wall = doc.AddElement(new Wall());
            var factory = new ParameterFactory();
            var parameter = factory.CreateProjectCustomParameter();
            parameter.Name = "Mark 2";
            parameter.DataType = factory.GetParameterDataTypeModels().First(t => t.DataType == SpecTypeId.String.Text);
            parameter.Group = factory.GetParameterGroupModels(false).First(g => g.ParameterGroup == GroupTypeId.Text);
            parameter.IsCreateForInstance = true;
            parameter.SetCategories(new[] { new RevitBuiltInCategory(BuiltInCategory.OST_Walls) });
            parameter.DefaultValue = "A-1";

            var result = new CreateParameterService().CreateOrUpdateProjectParameter(parameter);

            Assert.Equal(global::dalnoRex.Enums.CreateParameterResult.Created, result);
            var definition = doc.ParameterBindings.ForwardIterator();
            Assert.True(definition.MoveNext());
            Assert.Equal("Mark 2", definition.Key.Name);
            var binding = Assert.IsType<InstanceBinding>(definition.Current);
            Assert.Equal(new[] { "Walls" }, binding.Categories.OfType<Category>().Select(c => c.Name));
            Assert.Equal("A-1", wall.LookupParameter("Mark 2").AsString());
        }

        /// <summary>
        /// The section "create parameters in families" with an opened family: the row is created in the family, then
        /// its value is set in every type, then its formula, as the section's run does family by family.
        /// </summary>
        [Fact]
        public void ParameterIsCreatedInTheFamilyWithItsValueInEveryTypeAndThenItsFormula()
        {
            var doc = ActivateNewDocument(true);
            doc.FamilyManager.NewType("600");
            doc.FamilyManager.NewType("900");
            var family = new FamilyWrapper(doc);
            var familyManagerService = family.GetFamilyManagerService();
            var factory = new ParameterFactory();
            var service = new CreateParameterService();
            var resultService = new ResultService();

            var width = Row(factory, "Depth", "300");
            var height = Row(factory, "Height", string.Empty);
            height.Value.Formula = "Depth * 2";
            var created = new[] { width, height }
                .Select(p => service.CreateFamiliyParameter(family, p, familyManagerService, resultService))
                .ToList();
            foreach (var info in created)
                service.SetFamilyParameterValue(info, familyManagerService, resultService);
            foreach (var info in created)
                service.SetFamilyParameterFormula(info, familyManagerService, resultService);

            Assert.Equal(new[] { ResultItemType.Success, ResultItemType.Success }, resultService.Items.Take(2).Select(i => i.Type));
            var depth = doc.FamilyManager.get_Parameter("Depth");
            Assert.All(doc.FamilyManager.Types, t => Assert.Equal(300 / 304.8, t.AsDouble(depth).Value, 6));
            Assert.Equal("Depth * 2", doc.FamilyManager.get_Parameter("Height").Formula);
        }

        /// <summary>
        /// A checked family row with all its fields filled that becomes a type-level report parameter, or an
        /// instance image parameter, can't be created, so it is unchecked and the section's run leaves it out.
        /// </summary>
        [Fact]
        public void CheckedFamilyRowThatCannotBeCreatedIsUnchecked()
        {
            var factory = new ParameterFactory();
            var report = Row(factory, "Depth", string.Empty);
            report.IsCreateForInstance = false;
            report.IsChecked = true;
            report.ReportParameter = true;
            var image = Row(factory, "Photo", string.Empty);
            image.IsChecked = true;
            image.DataType = factory.GetParameterDataTypeModels().First(t => t.IsImage);

            Assert.False(report.CanCreate);
            Assert.False(report.IsChecked);
            Assert.False(image.CanCreate);
            Assert.False(image.IsChecked);
        }

        /// <summary>
        /// The section "edit parameters in families" queues actions on the rows and runs them family by family
        /// through the executor: the parameter is renamed, moved to another group, made an instance parameter and
        /// given a formula; a removed parameter is gone.
        /// </summary>
        [Fact]
        public void QueuedActionsAreAppliedToTheFamilyParameter()
        {
            var doc = ActivateNewDocument(true);
            doc.FamilyManager.NewType("Type 1");
            var depth = doc.FamilyManager.AddParameter("Depth", GroupTypeId.Geometry, SpecTypeId.Length, false);
            var old = doc.FamilyManager.AddParameter("Old", GroupTypeId.Data, SpecTypeId.Length, false);
            var familyManagerService = new FamilyWrapper(doc).GetFamilyManagerService();
            var textGroup = new ParameterGroupModel(GroupTypeId.Text);
            var resultService = new ResultService();
            var executor = new EditActionExecutor(familyManagerService);
            // the shared parameter file context is for replacing with shared parameters only (and touches WPF)
            SpfContext spfContext = null;

            executor.Execute(
                depth,
                new List<BaseEditAction>
                {
                    new RenameAction("Length"), new ChangeGroupAction(textGroup), new MakeInstanceAction(),
                    new ChangeFormulaAction("1000 mm"),
                },
                "Family",
                spfContext,
                resultService);
            executor.Execute(old, new List<BaseEditAction> { new RemoveAction() }, "Family", spfContext, resultService);

            Assert.DoesNotContain(resultService.Items, i => i.Type == ResultItemType.Error);
            var parameter = Assert.Single(doc.FamilyManager.GetParameters());
            Assert.Equal("Length", parameter.Definition.Name);
            Assert.Equal(GroupTypeId.Text, parameter.Definition.GetGroupTypeId());
            Assert.True(parameter.IsInstance);
            Assert.Equal("1000 mm", parameter.Formula);
        }

        /// <summary>
        /// A lock queued before another action on the same family parameter: the parameter is locked and the
        /// following action still finds it.
        /// </summary>
        [Fact]
        public void ActionQueuedAfterALockIsAppliedToTheSameParameter()
        {
            var doc = ActivateNewDocument(true);
            doc.FamilyManager.NewType("Type 1");
            var depth = doc.FamilyManager.AddParameter("Depth", GroupTypeId.Geometry, SpecTypeId.Length, false);
            var resultService = new ResultService();

            new EditActionExecutor(new FamilyWrapper(doc).GetFamilyManagerService()).Execute(
                depth,
                new List<BaseEditAction> { new LockAction(), new ChangeFormulaAction("1000 mm") },
                "Family",
                null,
                resultService);

            Assert.DoesNotContain(resultService.Items, i => i.Type == ResultItemType.Error);
            Assert.True(depth.IsLocked);
            Assert.Equal("1000 mm", depth.Formula);
        }

        /// <summary>
        /// The main command runs with no document too (families from files), the family editor sub-command only in a
        /// family document; its window's context works through the family manager service, whose changes go through
        /// transactions that report a failure in a WPF message (so they are not reached here).
        /// </summary>
        [Fact]
        public void MainCommandRunsWithoutDocumentAndFamilyEditorInAFamilyDocumentOnly()
        {
            var uiApp = new UIApplication(new Application());
            var main = new global::dalnoRex.CommandAvailability();
            var familyEditor = new global::dalnoRex.FamilyEditorCommandAvailability();
            Assert.True(main.IsCommandAvailable(uiApp, null));
            Assert.False(familyEditor.IsCommandAvailable(uiApp, null));

            ActivateNewDocument(false);
            Assert.False(familyEditor.IsCommandAvailable(RenbeRia.ModPlus.UiApplication, null));
            ActivateNewDocument(true);
            Assert.True(familyEditor.IsCommandAvailable(RenbeRia.ModPlus.UiApplication, null));
            Assert.Equal(
                new[] { "dalnoRex.FamilyEditorCommand" },
                global::dalnoRex.ModPlusConnector.Instance.SubClassNames);
        }

        /// <summary>
        /// Saving a preset (its dialog is WPF) with an organization storage set in the organization's settings: the
        /// dialog's context shows the storage selector, and the preset saved with the organization storage chosen in
        /// it is written to the organization's folder of its section, not to the user's.
        /// </summary>
        [Fact]
        public void PresetSavedWithTheOrganizationStorageIsWrittenToTheOrganizationsFolder()
        {
            var storage = Path.Combine(Constants.UserDataDirectory, "dalnoRex organization storage");
            var organizationFile = Path.Combine(Constants.UserDataDirectory, "dalnoRex organization.xml");
            Directory.CreateDirectory(storage);
            File.WriteAllText(organizationFile, $"<Config><Settings><dalnoRex Storage=\"{storage}\" /></Settings></Config>");
            try
            {
                Variables.OrganizationConfigFilePath = organizationFile;
                var presets = new PresetsContext();
                var context = new SavePresetContext(_ => { }, () => { }, true, true, presets.OrgStorageHasAccess, _ => Enumerable.Empty<string>())
                {
                    Name = "Walls",
                    PresetStorageType = PresetStorageType.Organization,
                };

                presets.WritePreset(new CreateInProjectPreset(), PartContextType.CreateParametersInProject, context);

                Assert.True(context.IsVisiblePresetStorageTypeSelector);
                Assert.False(context.IsVisibleMessageAboutNoAccess);
                Assert.True(File.Exists(Path.Combine(storage, "CreateInProject", "Walls.xml")));
                Assert.False(File.Exists(Path.Combine(Constants.UserDataDirectory, "ParametersStorage", "CreateInProject", "Walls.xml")));
            }
            finally
            {
                Variables.OrganizationConfigFilePath = string.Empty;
                File.Delete(organizationFile);
                Directory.Delete(storage, true);
            }
        }

        /// <summary>
        /// Choosing families from the project browser (its tree is WPF): a family checked among the families
        /// selected in the tree checks the other selected ones, as the tree's check boxes run the context's command
        /// with the row and the tree's selected items; a family out of the selection is left as it is.
        /// </summary>
        [Fact]
        public void FamilyCheckedInTheProjectBrowserTreeChecksTheOtherSelectedFamilies()
        {
            var doc = ActivateNewDocument(false);
            var category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_GenericModel);
            foreach (var name in new[] { "A", "B", "C" })
                doc.AddElement(new Family { Name = name, FamilyCategory = category });
            var categories = new FamilyCollectorService(RenbeRia.ModPlus.UiApplication).GetFamiliesForProjectBrwoser();
            var context = new ProjectBrowserSelectFamiliesContext(() => { }, () => { }, categories);
            var families = categories.Single().Families;
            var selected = new List<object> { families[0], families[1] };

            families[0].IsChecked = true;
            context.TreeItemCheckStatusChangedCommand.Execute(new MultiBindingValues(new object[] { families[0], selected }));

            Assert.Equal(new[] { true, true, false }, families.Select(f => f.IsChecked));
            Assert.Equal(2, context.SelectedFamiliesCount);
        }

        /// <summary>
        /// The header filter of the "default value" column of "create parameters in the project" (its popup is WPF):
        /// a value unticked and applied hides its rows from the section's view, whose filter reads the rows' visibility;
        /// "check all" and applied shows them again. The section and the filter are built as their constructors build
        /// them, but for their collection views (WPF).
        /// </summary>
        [Fact]
        public void ValueUntickedInTheColumnHeaderFilterHidesItsRowsUntilAllAreTickedAgain()
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            var section = (CreateInProjectContext)RuntimeHelpers.GetUninitializedObject(typeof(CreateInProjectContext));
            var rows = new ObservableCollection<global::dalnoRex.Models.ParameterModels.BaseTableParameter>();
            typeof(BasePartContext).GetField("<Parameters>k__BackingField", flags).SetValue(section, rows);
            var items = new ObservableCollection<HeaderFilterItem>();
            var filter = (HeaderFilterContext)RuntimeHelpers.GetUninitializedObject(typeof(HeaderFilterContext));
            typeof(HeaderFilterContext).GetField("_items", flags).SetValue(filter, items);
            typeof(HeaderFilterContext).GetField("_valuePropertyName", flags).SetValue(filter, "DefaultValue");
            typeof(HeaderFilterContext).GetField("_visiblePropertyName", flags).SetValue(filter, "IsVisibleByDefaultValue");
            rows.CollectionChanged += (NotifyCollectionChangedEventHandler)typeof(HeaderFilterContext)
                .GetMethod("SourceParameterModelCollectionOnCollectionChanged", flags).CreateDelegate(typeof(NotifyCollectionChangedEventHandler), filter);
            typeof(CreateInProjectContext).GetField("<DefaultValueHeaderContext>k__BackingField", flags).SetValue(section, filter);
            var factory = new ParameterFactory();
            foreach (var value in new[] { "A", "B", "A" })
            {
                var row = factory.CreateProjectCustomParameter();
                row.Name = "P" + rows.Count;
                row.DefaultValue = value;
                rows.Add(row);
            }

            var searchParameter = typeof(CreateInProjectContext).GetMethod("SearchParameter", flags);
            bool[] Shown() => rows.Select(r => (bool)searchParameter.Invoke(section, new object[] { r })).ToArray();
            items.Single(i => i.DisplayName == "A").IsTempChecked = false;
            filter.ApplyFilterCommand.Execute(null);
            Assert.Equal(new[] { false, true, false }, Shown());

            filter.CheckAllCommand.Execute(null);
            filter.ApplyFilterCommand.Execute(null);
            Assert.Equal(new[] { true, true, true }, Shown());
        }

        private static global::dalnoRex.Models.ParameterModels.Create.CreateFamilyParameter Row(
            ParameterFactory factory, string name, string value)
        {
            var row = factory.CreateFamilyParameter();
            row.Name = name;
            row.DataType = factory.GetParameterDataTypeModels().First(t => t.DataType == SpecTypeId.Length);
            row.Group = factory.GetParameterGroupModels(true).First(g => g.ParameterGroup == GroupTypeId.Geometry);
            row.Value.Value = value;
            return row;
        }

        private static Document ActivateNewDocument(bool isFamily)
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application) { Title = isFamily ? "Family" : "Model", IsFamilyDocument = isFamily };
            if (isFamily)
                doc.OwnerFamily = new Family { Name = "Family", FamilyCategory = doc.Settings.Categories.get_Item(BuiltInCategory.OST_GenericModel) };
            uiApp.SetActiveDocument(doc);
            RenbeRia.ModPlus.UiApplication = uiApp;
            return doc;
        }
    }
}
