/*
 * Tests search and replace over a workshared model: text notes, wall type names, workset names and
 * instance parameters, plus the settings' checks for duplicate pairs and bad counters and the
 * command's availability. The constructor writes a language file with the strings the result
 * messages and names use, then makes the document with a plan active so notes have a view. Each
 * test builds elements, settings and scopes, and SearchAndReplaceAll runs the context's Search and
 * then its Replace on the same result list. Dispose restores the default language.
 */
namespace LanleTro.Tests.mibeBex
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::mibeBex;
    using global::mibeBex.SearchScopes;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using ModPlusAPI.Contexts;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Services;
    using RenbeRia.Models;
    using SearchAndReplaceCore;
    using SearchAndReplaceCore.Enum;
    using Xunit;

    /// <summary>
    /// The command opens its window (WPF, which doesn't run here) on MainContext, whose commands also hold WPF
    /// (the preview timer, the window as their parameter): the tests make the context without its window and run
    /// what its "search and replace all" runs, its search over the checked scopes and its replacement in one undo
    /// step (private, so reached by reflection, the only way to them without WPF).
    /// </summary>
    [Collection(RevitCollection.Name)]
    public sealed class MibeBexTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets a fresh application and
        /// document.
        /// </summary>
        private readonly UIApplication _uiApp = new UIApplication(new Application());
        private readonly Document _doc;

        public MibeBexTests()
        {
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "sr-SR.xml"),
                "<ModPlus><mibeBex><ss7>Type</ss7><ss11>Text</ss11><ss20>Parameter</ss20><worksetName>Workset</worksetName>" +
                "<msg2>replaced</msg2></mibeBex></ModPlus>");
            Language.SetCurrentLanguage("sr-SR");
            // Workshared, as the workset test creates a workset in it.
            _doc = new Document(_uiApp.Application) { Title = "Model", IsWorkshared = true };
            _uiApp.SetActiveDocument(_doc).ActiveView = _doc.AddElement(new ViewPlan { Name = "Plan" });
        }

        public void Dispose() => Language.SetCurrentLanguage(Language.DefaultLanguageName);

        [Fact]
        public void SearchAndReplaceAllRenamesTypesWorksetsAndTextsOfTheModelInOneUndoStep()
        {
            var note = Note("Axis W-1, axis w-2");
            var basic = _doc.AddElement(new WallType { Name = "W-Basic" });
            var brick = _doc.AddElement(new WallType { Name = "Brick" });
            var workset = Workset.Create(_doc, "W-Arch");
            var settings = Settings(new SearchReplacePair("W-", "B-"));
            var resultService = new ResultService();

            var results = SearchAndReplaceAll(settings, resultService, new TextInProject(), new TypeName(), new WorksetName());

            // The note's two matches, W-Basic and W-Arch make four results; Brick holds no "W-".
            Assert.Equal(4, results.Count);
            // The lowercase "w-2" is replaced too, so the default comparison ignores case.
            Assert.Equal("Axis B-1, axis B-2", note.Text);
            Assert.Equal("B-Basic", basic.Name);
            Assert.Equal("Brick", brick.Name);
            Assert.Equal("B-Arch", workset.Name);
            Assert.Equal(4, resultService.Count(ResultItemType.Success));
            // The note's two matches are reported together under the Text name from the language
            // file.
            Assert.Contains(resultService.Items, i => i.Message == "Text - replaced: 2");
        }

        [Fact]
        public void MatchesOfOneTextNoteAreReplacedEachInItsOwnRangeWithTheGroupsOfTheRegex()
        {
            var note = Note("Axes W-12 and W-3");
            // $1 stands for the digits the group caught, so "W-12" becomes "12/B" and "W-3"
            // becomes "3/B".
            var settings = Settings(new SearchReplacePair(@"W-(\d+)", "$1/B"));
            settings.ComparisonMode = ComparisonMode.Regex;

            var results = SearchAndReplaceAll(settings, new ResultService(), new TextInProject());

            // One result per match, two in this note.
            Assert.Equal(2, results.Count);
            Assert.Equal("Axes 12/B and 3/B", note.Text);
        }

        [Fact]
        public void MatchesInANoteThatStartsWithBlanksAreReplacedWhereTheyStand()
        {
            var inView = Note("  Axis W-1, W-2");
            var settings = Settings(new SearchReplacePair("W-", "B-"));

            SearchAndReplaceAll(settings, new ResultService(), new TextInCurrentView());

            // The two leading blanks stay and only the matches change.
            Assert.Equal("  Axis B-1, B-2", inView.Text);

            var inProject = Note("\tGrid W-3\r");
            var masked = Note("  Axis 1");
            // Replaces "W-3" in the tab-led note; the earlier note is already changed and "  Axis
            // 1" holds no "W-".
            SearchAndReplaceAll(settings, new ResultService(), new TextInProject());
            settings = Settings(new SearchReplacePair("Axis*", "Grid"));
            settings.ComparisonMode = ComparisonMode.Masks;
            // In mask mode "Axis*" covers "Axis 1" to the end, so only that part becomes "Grid"
            // and the blanks before it stay.
            SearchAndReplaceAll(settings, new ResultService(), new TextInProject());

            Assert.Equal("\tGrid B-3\r", inProject.Text);
            Assert.Equal("  Grid", masked.Text);
        }

        [Fact]
        public void CountersNumberTheResultsInTheOrderOfTheirNamesAndMatchesOfOneElementShareTheirNumber()
        {
            // The types are added in reverse so the numbering below follows their names, not the
            // order they were made.
            var second = _doc.AddElement(new WallType { Name = "W-B" });
            var first = _doc.AddElement(new WallType { Name = "W-A" });
            var note = Note("W-x W-y");
            // With this replacement "W-x" becomes "01-x": the counter gives the number and the "-"
            // after it stays.
            var settings = Settings(new SearchReplacePair("W-", "#CountN:01-"));

            SearchAndReplaceAll(settings, new ResultService(), new TypeName(), new TextInProject());

            // "Text: ..." comes before "Type: ..."
            Assert.Equal("01-x 01-y", note.Text);
            Assert.Equal("02-A", first.Name);
            Assert.Equal("03-B", second.Name);
        }

        [Fact]
        public void EmptyValuesOfTheParameterAreFilledWithTheReplacementOfTheFirstPairThatHasOne()
        {
            var empty = _doc.AddElement(new Wall());
            empty.AddParameter("Note", StorageType.String, string.Empty);
            var filled = _doc.AddElement(new Wall());
            filled.AddParameter("Note", StorageType.String, "kept");
            var floor = _doc.AddElement(new Floor());
            floor.AddParameter("Note", StorageType.String, string.Empty);
            // The first pair has an empty replacement, so the value comes from the second pair,
            // "none".
            var settings = Settings(new SearchReplacePair(string.Empty, string.Empty), new SearchReplacePair(string.Empty, "none"));
            settings.SearchEmptyValues = true;
            // Lowercase "note" still finds the parameter named "Note".
            settings.ParameterIdentifier = "note";
            // Only walls are searched, so the floor's empty Note stays empty.
            settings.ElementApplyFilter.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Walls));

            var results = SearchAndReplaceAll(settings, new ResultService(), new InstanceParameterInProject());

            // The filled wall isn't empty, so the one result is the empty wall.
            Assert.Single(results);
            Assert.Equal("none", empty.LookupParameter("Note").AsString());
            Assert.Equal("kept", filled.LookupParameter("Note").AsString());
            Assert.Equal(string.Empty, floor.LookupParameter("Note").AsString());
        }

        [Fact]
        public void PairsThatFindTheSameTextOrHoldAWrongCounterAreFlaggedAndAClonedSettingKeepsItsIdAndPairs()
        {
            var settings = new SearchSettings();
            settings.SearchReplacePairs.Add(new SearchReplacePair("Wall", "A"));
            settings.SearchReplacePairs.Add(new SearchReplacePair("WALL", "#CountN:1:0"));
            // A third, blank pair, which isn't flagged as a duplicate.
            settings.AddSearchReplacePair();

            Assert.True(settings.HasDuplicates);
            // "Wall" and "WALL" count as the same text, so both pairs are flagged.
            Assert.Equal(new[] { true, true, false }, settings.SearchReplacePairs.Select(p => p.HasDuplicate));
            Assert.Equal("#CountN:1:0", settings.InvalidCounterPlaceholder);

            settings.SearchReplacePairs[1].ToFind = "Door";
            settings.SearchReplacePairs[1].ToReplace = "#CountN:1:2";
            Assert.False(settings.HasDuplicates);
            Assert.False(settings.HasInvalidCounterPlaceholder);

            var clone = settings.Clone();
            Assert.Equal(settings.Id, clone.Id);
            Assert.Equal(settings.SearchReplacePairs.Select(p => p.ToFind), clone.SearchReplacePairs.Select(p => p.ToFind));
            // The clone's pairs are new objects carrying the same texts.
            Assert.NotSame(settings.SearchReplacePairs[0], clone.SearchReplacePairs[0]);
        }

        [Fact]
        public void TheCommandIsAvailableWithoutADocument()
        {
            var connector = new ModPlusConnector();
            Assert.Equal(typeof(Command).FullName, connector.FullClassName);
            Assert.Equal(typeof(CommandAvailability).FullName, connector.AvailabilityClassName);
            // A bare UIApplication with no document set, and the command is still available.
            Assert.True(new CommandAvailability().IsCommandAvailable(new UIApplication(new Application()), new CategorySet()));
        }

        /// <summary>
        /// A text note at the origin of the active plan, with an invalid type id.
        /// </summary>
        private TextNote Note(string text) =>
            TextNote.Create(_doc, _uiApp.ActiveUIDocument.ActiveView.Id, XYZ.Zero, text, ElementId.InvalidElementId);

        private static SearchSettings Settings(params SearchReplacePair[] pairs)
        {
            var settings = new SearchSettings();
            foreach (var pair in pairs)
                settings.SearchReplacePairs.Add(pair);
            return settings;
        }

        /// <summary>
        /// What the context's "search and replace all" runs (besides noting the document of the results, which
        /// asks WPF to requery the commands), with the given scopes checked.
        /// </summary>
        private List<SearchResultItem> SearchAndReplaceAll(SearchSettings settings, ResultService resultService, params SearchScope[] scopes)
        {
            // GetUninitializedObject skips MainContext's constructor, so no window or WPF object
            // is made; the fields set below are all the context gets.
            var context = (MainContext)RuntimeHelpers.GetUninitializedObject(typeof(MainContext));
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(MainContext).GetField("_uiApplication", flags).SetValue(context, _uiApp);
            // The backing field of the SearchScopes property, holding just the scopes passed in.
            typeof(MainContext).GetField("<SearchScopes>k__BackingField", flags).SetValue(context, new ObservableCollection<SearchScope>(scopes));
            // _configuration belongs to the base class, and GetField with NonPublic | Instance
            // does not find private fields of a base type, so it is looked up there.
            typeof(ConfigurationsContextCore<SearchSettings>).GetField("_configuration", flags).SetValue(context, settings);
            // Marks every passed scope as checked, as the user would in the window.
            foreach (var scope in scopes)
                scope.IsSelected = true;

            // ToList takes the results once, so Replace gets the same items the test then returns.
            var results = ((IEnumerable<SearchResultItem>)typeof(MainContext).GetMethod("Search", flags).Invoke(context, null)).ToList();
            typeof(MainContext).GetMethod("Replace", flags).Invoke(context, new object[] { results, resultService });
            return results;
        }
    }
}
