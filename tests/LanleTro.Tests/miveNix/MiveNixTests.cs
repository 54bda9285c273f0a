namespace LanleTro.Tests.miveNix
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.UI;
    using global::miveNix.Models;
    using global::miveNix.Services;
    using global::miveNix.Services.Failures;
    using global::miveNix.Services.Failures.Actions;
    using global::miveNix.Services.Failures.Extensions;
    using global::miveNix.Services.Failures.Internal;
    using global::miveNix.Services.Failures.Models;
    using global::miveNix.Services.TreeBuilderService;
    using global::miveNix.ViewModels;
    using global::miveNix.WipeOptions;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class MiveNixTests
    {
        /// <summary>
        /// The command opens its window (WPF, which doesn't run here) over the main context: the test checks the
        /// options of the general wipe as the tree's check boxes do and runs its "wipe" command. The unplaced room,
        /// the filter no view applies, the schedule on no sheet and the line pattern nothing uses go; their placed
        /// and used fellows stay, and each option reports how many it removed.
        /// </summary>
        [Fact]
        public void GeneralWipeRemovesTheUnusedAndUnplacedElementsOfTheCheckedOptions()
        {
            var (doc, view) = NewDocument();
            var level = doc.AddElement(new Level { Name = "L1" });
            var placedRoom = doc.AddElement(new Room { Name = "Hall", LevelId = level.Id, Location = new LocationPoint(XYZ.Zero) });
            placedRoom.SetBoundary(new[] { Square(10).Select(c => (c, ElementId.InvalidElementId)) });
            var unplacedRoom = doc.AddElement(new Room { Name = "Store", LevelId = level.Id });
            var usedFilter = ParameterFilterElement.Create(doc, "Walls", new List<ElementId>());
            var unusedFilter = ParameterFilterElement.Create(doc, "Doors", new List<ElementId>());
            view.AddFilter(usedFilter.Id);
            var placedSchedule = ViewSchedule.CreateSchedule(doc, new ElementId(BuiltInCategory.OST_Walls));
            var unplacedSchedule = ViewSchedule.CreateSchedule(doc, new ElementId(BuiltInCategory.OST_Doors));
            var sheet = doc.AddElement(new ViewSheet { Name = "A1" });
            ScheduleSheetInstance.Create(doc, sheet.Id, placedSchedule.Id, XYZ.Zero);
            var usedPattern = LinePatternElement.Create(doc, new LinePattern("Dash"));
            var unusedPattern = LinePatternElement.Create(doc, new LinePattern("Dot"));
            doc.Settings.Categories.get_Item(BuiltInCategory.OST_Walls).SetLinePatternId(usedPattern.Id, GraphicsStyleType.Projection);

            var context = new MainContext(doc);
            Assert.Equal(new[] { "Store" }, context.UnplacedRooms.Items.Select(r => r.Name));
            foreach (var node in context.WipeOptionsTree.OfType<TreeNode>())
                node.IsChecked = true;
            context.WipeCommand.Execute(null);

            Assert.All(new Element[] { unplacedRoom, unusedFilter, unplacedSchedule, unusedPattern }, e => Assert.Null(doc.GetElement(e.Id)));
            Assert.All(new Element[] { placedRoom, usedFilter, placedSchedule, usedPattern }, e => Assert.NotNull(doc.GetElement(e.Id)));
            Assert.Equal(4, context.Results.Count);
            Assert.All(context.Results, r => Assert.Equal(ResultItemType.Success, r.MessageType));
            Assert.Empty(context.UnplacedRooms.Items);
        }

        /// <summary>
        /// A list of the cleaner: the search hides what doesn't match, and the "remove selected" button removes the
        /// selected rows that the search leaves visible, through the failure service.
        /// </summary>
        [Fact]
        public void ProjectParametersListRemovesTheSelectedVisibleOnes()
        {
            var (doc, _) = NewDocument();
            var categories = new CategorySet();
            categories.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_Walls));
            foreach (var name in new[] { "Finish", "Fire rating", "Mark 2" })
                doc.ParameterBindings.Insert(new InternalDefinition(name, SpecTypeId.String.Text), new InstanceBinding(categories));
            var context = new MainContext(doc).ProjectParameters;
            Assert.Equal(new[] { "Finish", "Fire rating", "Mark 2" }, context.Items.Select(p => p.Name));

            context.SearchText = "fi";
            Assert.Equal(new[] { true, true, false }, context.Items.Select(p => p.IsVisible));
            context.RemoveSelectedCommand.Execute(context.Items.Where(p => p.Name != "Fire rating").ToList());

            Assert.Equal(new[] { "Fire rating", "Mark 2" }, context.Items.Select(p => p.Name));
        }

        /// <summary>
        /// The usages of a line pattern are reported by kind, each with the view, category or filter of its message.
        /// </summary>
        [Fact]
        public void LinePatternUsagesAreFoundInObjectStylesViewOverridesAndFilters()
        {
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "lp-LP.xml"),
                "<ModPlus><miveNix><lpm2>Object style {0}</lpm2><lpm5>Object style {0}: {1}</lpm5>" +
                "<lpm13>Template {0}: {1}</lpm13><lpm26>View {0}, filter {1}</lpm26></miveNix></ModPlus>");
            Language.SetCurrentLanguage("lp-LP");
            try
            {
                var (doc, view) = NewDocument();
                var pattern = LinePatternElement.Create(doc, new LinePattern("Dash"));
                var walls = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Walls);
                walls.SetLinePatternId(pattern.Id, GraphicsStyleType.Cut);
                var template = doc.AddElement(new ViewPlan { Name = "Plan template", IsTemplate = true });
                template.SetCategoryOverrides(walls.Id, new OverrideGraphicSettings().SetProjectionLinePatternId(pattern.Id));
                var filter = ParameterFilterElement.Create(doc, "Doors", new List<ElementId>());
                view.SetFilterOverrides(filter.Id, new OverrideGraphicSettings().SetCutLinePatternId(pattern.Id));

                var wrapper = WipeItemsCollector.GetLinePatterns(doc, false).Single();

                Assert.True(wrapper.IsUsed);
                Assert.Equal(new[] { "Object style Walls", "View Level 1, filter Doors", "Template Plan template: Walls" }, wrapper.Usages);
            }
            finally
            {
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
            }
        }

        /// <summary>
        /// Before an action runs, pinned elements and members of groups are taken out of it and reported with the
        /// task that prepares them (unpin, ungroup); the others are removed.
        /// </summary>
        [Fact]
        public void PinnedAndGroupedElementsAreKeptAndReportedWithTheirPreparingTasks()
        {
            var (doc, _) = NewDocument();
            var free = doc.AddElement(new ModelLine { Name = "free" });
            var pinned = doc.AddElement(new ModelLine { Name = "pinned", Pinned = true });
            var group = doc.AddElement(new Group { Name = "G" });
            var grouped = doc.AddElement(new ModelLine { Name = "grouped", GroupId = group.Id, Pinned = true });
            var registry = new ActionKeyRegistry(doc);
            var diagnostics = new FailureDiagnostics(doc, registry);

            var collected = diagnostics.TryCollectFailures(
                new HashSet<ElementId> { free.Id, pinned.Id, grouped.Id }, registry.RemoveByIdsKey,
                FailureTransactionMode.SilentCollect, out var failures, out var status, "Remove");

            Assert.True(collected);
            Assert.Equal(TransactionStatus.Committed, status);
            Assert.Null(doc.GetElement(free.Id));
            Assert.NotNull(doc.GetElement(pinned.Id));
            Assert.NotNull(doc.GetElement(grouped.Id));
            var groupedFailure = failures.Single(f => f.DefinitionId == CustomFailureIds.InGroupFailures);
            Assert.Equal(new[] { grouped.Id }, groupedFailure.FailingElementIds);
            Assert.Equal((BuiltInActionId.UngroupByIds.ToString(), group.Id),
                (groupedFailure.PrepareTasks.Single().ActionId, groupedFailure.PrepareTasks.Single().ElementIds.Single()));
            var pinnedFailure = failures.Single(f => f.DefinitionId == CustomFailureIds.PinnedFailures);
            Assert.Equal(new[] { pinned.Id }, pinnedFailure.FailingElementIds);
            Assert.Equal(BuiltInActionId.UnpinByIds.ToString(), pinnedFailure.PrepareTasks.Single().ActionId);
            Assert.All(failures, f => Assert.Equal(BuiltInActionId.RemoveByIds.ToString(), f.FailureActionId));
        }

        /// <summary>
        /// Snapshots of one failure merge with the union of their elements; an element reported by several failures
        /// stays with the most important one (an exception before a pinned element).
        /// </summary>
        [Fact]
        public void SameFailuresMergeAndAnElementStaysWithItsMostImportantFailure()
        {
            var a = new ElementId(1);
            var b = new ElementId(2);
            var c = new ElementId(3);
            var snapshots = new List<FailureSnapshot>
            {
                FailureSnapshot.FromPinnedElements(new HashSet<ElementId> { a, b }),
                FailureSnapshot.FromPinnedElements(new HashSet<ElementId> { b, c }),
            };
            snapshots.CollapseSameSnapshots();
            Assert.Equal(new[] { a, b, c }, snapshots.Single().FailingElementIds.OrderBy(id => id.Value));

            snapshots.Add(FailureSnapshot.FromException(new System.InvalidOperationException(), b));
            var normalized = snapshots.NormalizeFailureSnapshots();

            Assert.Equal(new[] { a, c }, normalized.Single(s => s.DefinitionId == CustomFailureIds.PinnedFailures).FailingElementIds.OrderBy(id => id.Value));
            Assert.Equal(new[] { b }, normalized.Single(s => s.DefinitionId == CustomFailureIds.Exceptions).FailingElementIds);
        }

        /// <summary>
        /// The general wipe's tree: a group's box checks its options, one option unchecked makes the group's box
        /// indeterminate, and a search shows and expands only the groups with a matching option.
        /// </summary>
        [Fact]
        public void WipeOptionsTreeChecksByGroupAndSearchShowsMatchingGroups()
        {
            var (doc, _) = NewDocument();
            var context = new MainContext(doc);
            var spatial = context.WipeOptionsTree.OfType<TreeNode>().Single(n => n.Name == "gSpatialElements");

            spatial.IsChecked = true;
            Assert.All(spatial.Children, o => Assert.True(o.IsChecked));
            spatial.Children.First().IsChecked = false;
            Assert.Null(spatial.IsChecked);

            context.SearchText = "schedules";
            var visible = context.WipeOptionsTree.OfType<TreeNode>().Where(n => n.IsVisible).ToList();
            Assert.Equal(new[] { "gViews" }, visible.Select(n => n.Name));
            Assert.True(visible.Single().IsExpanded);
        }

        /// <summary>
        /// The general wipe's tree holds each option directly under its group, one level deep.
        /// </summary>
        [Fact]
        public void WipeOptionsTreeHoldsTheOptionsDirectlyUnderTheirGroups()
        {
            var (doc, _) = NewDocument();
            var context = new MainContext(doc);

            Assert.All(context.WipeOptionsTree, group =>
                Assert.All(Assert.IsType<TreeNode>(group).Children, option => Assert.Same(group, Assert.IsAssignableFrom<WipeOption>(option).Parent)));
        }

        /// <summary>
        /// Instances of chosen types go over to the default type; a type reset to default takes the name and values
        /// of the default type of a new project.
        /// </summary>
        [Fact]
        public void TypesAreReassignedToAndResetByTheDefaultType()
        {
            var (doc, _) = NewDocument();
            var standard = doc.AddElement(new WallType { Name = "Generic - 200mm" });
            var custom = doc.AddElement(new WallType { Name = "Brick 380" });
            doc.SetDefaultElementTypeId(ElementTypeGroup.WallType, standard.Id);
            var wall = doc.AddElement(new Wall());
            wall.ChangeTypeId(custom.Id);
            standard.Name = "My walls";
            standard.AddParameter("Comments", StorageType.String, "changed");
            doc.Application.DocumentCreated += (_, e) =>
            {
                var template = e.Document;
                var type = template.AddElement(new WallType { Name = "Generic - 200mm" });
                type.AddParameter("Comments", StorageType.String, string.Empty);
                template.SetDefaultElementTypeId(ElementTypeGroup.WallType, type.Id);
            };

            using (var transaction = new Transaction(doc, "Default"))
            {
                transaction.Start();
                var moved = DefaultTypeManager.ReassignElementsToDefaultType(new HashSet<ElementId> { custom.Id }, standard);
                var reset = DefaultTypeManager.GetDefaultElementTypeByGroup(doc, new ElementTypeKey(ElementTypeGroup.WallType));
                transaction.Commit();

                Assert.Equal(new[] { wall.Id }, moved);
                Assert.Same(standard, reset);
            }

            Assert.Equal(standard.Id, wall.GetTypeId());
            Assert.Equal("Generic - 200mm", standard.Name);
            Assert.Equal(string.Empty, standard.LookupParameter("Comments").AsString());
        }

        private static (Document Doc, View View) NewDocument()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application) { Title = "Model" };
            var view = doc.AddElement(new ViewPlan { Name = "Level 1" });
            uiApp.SetActiveDocument(doc).ActiveView = view;
            RenbeRia.ModPlus.UiApplication = uiApp;
            return (doc, view);
        }

        private static IEnumerable<Curve> Square(double size)
        {
            var corners = new[] { XYZ.Zero, new XYZ(size, 0, 0), new XYZ(size, size, 0), new XYZ(0, size, 0) };
            return corners.Select((c, i) => (Curve)Line.CreateBound(c, corners[(i + 1) % 4]));
        }
    }
}
