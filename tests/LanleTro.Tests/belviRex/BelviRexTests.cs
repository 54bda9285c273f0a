/*
 * Drives the parts of belviRex that run without WPF against an in-process Revit model. These are
 * formula folding, startup from the launcher, automation from an XML instruction, and processing
 * runs in fill and check mode for self, host, room and many-to-many strategies. The tests also
 * cover rule copying, link selection and transforms, the match preview, favorite fields, number
 * separators, synchronization and base point elevations. Each test gets a new application and a
 * document titled Walls with an active plan, and resets belviRex's shared Interop settings.
 * Configuration builds a one-rule configuration, Element adds elements with Mark and Comments, and
 * Run processes a configuration over the whole document.
 */
namespace LanleTro.Tests.belviRex
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.UI;
    using Expression.Core.Enums;
    using global::belviRex;
    using global::belviRex.Enums;
    using global::belviRex.Formula;
    using global::belviRex.Models;
    using global::belviRex.Models.Wrappers;
    using global::belviRex.Services;
    using global::belviRex.View;
    using global::belviRex.View.Controls;
    using ICSharpCode.AvalonEdit.Document;
    using ICSharpCode.AvalonEdit.Folding;
    using LanleTro.Tests.ApiLibrary;
    using LanleTro.Tests.Revit;
    using ModPlusAPI.Services;
    using RenbeRia.Enums;
    using RenbeRia.Models;
    using Xunit;

    /// <summary>
    /// belviRex fills parameters of elements by formulas, strategy by strategy (a strategy relates each target element
    /// to its source: itself, its host, its room ...). Its window and palette are WPF and stop here; the processing
    /// behind them runs on its own: as another add-in starts it (Automation.Execute, from an XML instruction and a
    /// configuration file) and as the window's run does (ProcessingRunner on a configuration).
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class BelviRexTests
    {
        /// <summary>
        /// Gives the temp data folder, where the add-in copy, automation files and favorites file
        /// are written.
        /// </summary>
        private readonly ApiLibraryFixture _fixture;
        private readonly UIApplication _uiApp;
        private readonly Document _doc;

        public BelviRexTests(ApiLibraryFixture fixture)
        {
            _fixture = fixture;
            // The collection runs one test at a time, so building the application, the document
            // and the shared settings here keeps each test apart from the one before.
            _uiApp = new UIApplication(new Application());
            _doc = new Document(_uiApp.Application) { Title = "Walls", PathName = "/models/Walls.rvt" };
            _uiApp.SetActiveDocument(_doc).ActiveView = _doc.AddElement(new ViewPlan { Name = "L1" });
            // RenbeRia's application class is process-wide. Pointing it at this test's application
            // lets belviRex find _doc as the active document.
            RenbeRia.ModPlus.UiApplication = _uiApp;
            // Fresh common settings and an empty list of user function names, so a separator,
            // favorite or synchronization setting changed in one test does not carry into the
            // next.
            Interop.CommonSettings = new CommonSettings();
            Interop.FunctionNameMapEntries = new List<FunctionNameMapEntry>();
        }

        [Fact]
        public void FormulaEditorFoldsACallAndAnArrayThatRunOverSeveralLines()
        {
            // In "$[A]=Join(\n{1,\n2})" the ( is at offset 9 and the ) at 17, the { at 11 and the
            // } at 16. Each folding runs from an opening bracket to just past its closing one,
            // which gives (9,18) and (11,17).
            var document = new TextDocument("$[A]=Join(\n{1,\n2})");
            var manager = new FoldingManager(document);

            new FormulaFoldingStrategy().UpdateFoldings(manager, document);

            Assert.Equal(new[] { (9, 18), (11, 17) }, manager.AllFoldings.Select(f => (f.StartOffset, f.EndOffset)));
        }

        [Fact]
        public void StartsFromTheLauncherAndTheCommandStopsAtItsWindow()
        {
            // The launcher loads Revit add-ins from Functions\Revit\<name> under the data folder,
            // so belviRex's own assembly is copied there as belviRex.dll.
            var folder = Path.Combine(_fixture.Directory, "Functions", "Revit", "belviRex");
            Directory.CreateDirectory(folder);
            File.Copy(typeof(ModPlusConnector).Assembly.Location, Path.Combine(folder, "belviRex.dll"), true);
            var uiApp = new UIApplication(new Application());
            try
            {
                // A successful startup builds the launcher's ribbon tab, with belviRex's buttons
                // among its items.
                Assert.Equal(Result.Succeeded, new LanleTro.App().OnStartup(new UIControlledApplication(uiApp)));
                // the palette is registered at the first idle time: its control is WPF, so the handler stops there
                uiApp.RaiseIdling();

                // Only push buttons whose names start with belviRex are kept, in the order the
                // panel holds them.
                var buttons = uiApp.GetRibbonPanels(LanleTro.App.TabName).Single().GetItems().OfType<PushButton>()
                    .Where(b => b.Name.StartsWith("belviRex")).ToList();
                Assert.Equal(new[] { "belviRex.Command", "belviRex.InstructionCommand" }, buttons.Select(b => b.ClassName));
                Assert.Equal("belviRex.CommandAvailability", buttons[0].AvailabilityClassName);
            }
            finally
            {
                // The copied add-in is removed even if an assertion above fails.
                Directory.Delete(folder, true);
            }

            // Availability needs an active document: a new application has none, while _uiApp has
            // _doc active.
            Assert.False(new CommandAvailability().IsCommandAvailable(new UIApplication(new Application()), new CategorySet()));
            Assert.True(new CommandAvailability().IsCommandAvailable(_uiApp, new CategorySet()));
            var message = string.Empty;
            // Both commands go on to open a WPF window, and reaching it shows up here as
            // FileNotFoundException.
            Assert.ThrowsAny<FileNotFoundException>(() => new Command().Execute(new ExternalCommandData(_uiApp), ref message, new ElementSet()));
            Assert.ThrowsAny<FileNotFoundException>(() => new InstructionCommand().Execute(new ExternalCommandData(_uiApp), ref message, new ElementSet()));
        }

        [Fact]
        public void AutomationFillsParametersByAConfigurationFileAndSavesTheReportAndLog()
        {
            // Only the wall is in OST_Walls, the target category. The floor shows that elements of
            // other categories are left as they were.
            var wall = Element(new Wall(), "W-1");
            var other = Element(new Floor(), "F-1");
            var folder = Directory.CreateDirectory(Path.Combine(_fixture.Directory, "belviRex-automation")).FullName;
            var file = Path.Combine(folder, "configurations.xml");
            var configuration = Configuration(StrategyType.Self, "$[Comments]=Wall $[Mark]", BuiltInCategory.OST_Walls);
            configuration.Name = "Marks";
            // Stores the list under the root name Configurations in the file that the
            // instruction's ConfigurationFile names.
            new UserSettingsService("belviRex").SetToFile(file, new List<Configuration> { configuration }, "Configurations");

            // The Configuration element picks the configuration by name, so "Marks" must match the
            // name set above.
            var result = Automation.Execute($@"<Automation Version=""1"">
  <LogFolder>{folder}</LogFolder>
  <ResultFolder>{folder}</ResultFolder>
  <ResultFormat>Txt</ResultFormat>
  <Mode>Fill</Mode>
  <CollectFromLinkedFiles>false</CollectFromLinkedFiles>
  <ConfigurationFile>{file}</ConfigurationFile>
  <Configuration Name=""Marks"" />
</Automation>");

            Assert.Equal("Success", result);
            Assert.Equal("Wall W-1", Comments(wall));
            Assert.Equal(string.Empty, Comments(other));
            // Report and log names start with the document title, Walls. The report name also ends
            // with the configuration name and the .txt of the Txt format.
            Assert.Single(Directory.GetFiles(folder, "Walls_*_Marks.txt"));
            Assert.Single(Directory.GetFiles(folder, "Walls_*.log"));
            // After the run the document is no longer modifiable, so the run's changes are no
            // longer open.
            Assert.False(_doc.IsModifiable);

            // an instruction naming no known configuration fails and changes nothing
            Assert.Equal("Failed", Automation.Execute(
                $"<Automation><LogFolder>{folder}</LogFolder><ResultFolder>{folder}</ResultFolder><ResultFormat>Txt</ResultFormat>" +
                $"<Mode>Fill</Mode><CollectFromLinkedFiles>false</CollectFromLinkedFiles><ConfigurationFile>{file}</ConfigurationFile>" +
                "<Configuration Name=\"Sizes\" /></Automation>"));
        }

        [Fact]
        public void CheckModeComparesWithoutWriting()
        {
            // Both walls hold "Wall W-1" in Comments: right for mark W-1, wrong for W-2, whose
            // formula gives "Wall W-2".
            var right = Element(new Wall(), "W-1", "Wall W-1");
            var wrong = Element(new Wall(), "W-2", "Wall W-1");

            // the report's texts from the language file: the passed check and the failed one with the expected value
            File.WriteAllText(Path.Combine(ModPlusAPI.Constants.LanguagesDirectory, "be-BE.xml"),
                "<ModPlus><belviRex><msg36>{1} is {0}</msg36><msg37>{1} is {0}, not {2}</msg37></belviRex></ModPlus>");
            // In these texts {0} is the current value, {1} the parameter and {2} the value the
            // formula expects, as the asserted messages show.
            ModPlusAPI.Language.SetCurrentLanguage("be-BE");
            try
            {
                // check: true evaluates the same formula as a comparison and writes nothing.
                var report = Run(Configuration(StrategyType.Self, "$[Comments]=Wall $[Mark]", BuiltInCategory.OST_Walls), check: true);

                // Single at each level: one strategy, one rule and one expression, whose events
                // hold one result for each wall.
                var events = report.StrategyReports.Single().RuleReports.Single().ExpressionReports.Single().Events;
                Assert.Equal(
                    new[] { $"Success Comments is Wall W-1: {right.Id}", $"Failed Comments is Wall W-1, not Wall W-2: {wrong.Id}" },
                    events.Select(e => $"{e.EventType} {e.Message}: {string.Join(",", e.ElementIds)}"));
            }
            finally
            {
                ModPlusAPI.Language.SetCurrentLanguage(ModPlusAPI.Language.DefaultLanguageName);
            }

            // The failed check left the wrong wall's Comments as they were.
            Assert.Equal("Wall W-1", Comments(wrong));
        }

        [Fact]
        public void HostedElementsTakeTheirHostsValuesAndTheHostGathersTheirs()
        {
            var wall = Element(new Wall(), "W-7");
            // A family type in the Windows category, so its instances are the targets of the rule.
            var symbol = _doc.AddElement(new FamilySymbol { Name = "900x1200", Category = Category(BuiltInCategory.OST_Windows) });
            // Three windows hosted by wall W-7, two of them sharing the mark OK-2.
            var windows = new[] { "OK-2", "OK-1", "OK-2" }
                .Select(mark => Element(new FamilyInstance { Symbol = symbol, HostId = wall.Id, Location = new LocationPoint(XYZ.Zero) }, mark))
                .ToList();

            // The first line writes each window's Comments from its host's Mark. In the write-back
            // line, the windows' Marks on the right are joined into the host's Comments. Trace:
            // OK-2, OK-1, OK-2 with ds become OK-1;OK-2.
            Run(Configuration(StrategyType.InHost, "$[Comments]=@[Mark]\nJOIN(@[Comments],;,ds)=$[Mark]", BuiltInCategory.OST_Windows), check: false);

            Assert.All(windows, w => Assert.Equal("W-7", Comments(w)));
            Assert.Equal("OK-1;OK-2", Comments(wall));
        }

        [Fact]
        public void ElementsInARoomTakeItsValuesAndThoseOutsideAreLeft()
        {
            // The room's level is L1 at elevation 0. The room's boundary is a 5000 mm square at
            // the origin, and its limit offset of 3000 mm is turned into feet by dividing by
            // 304.8.
            var level = _doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            var room = Element(new Room { Name = "Office", LevelId = level.Id }, "101");
            room.SetBoundary(new[] { Square(0, 0, 5000).Select(c => (c, ElementId.InvalidElementId)) });
            room.LimitOffset = 3000 / 304.8;
            var symbol = _doc.AddElement(new FamilySymbol { Name = "Desk", Category = Category(BuiltInCategory.OST_Furniture) });
            FamilyInstance Desk(double x) =>
                Element(new FamilyInstance { Symbol = symbol, Location = new LocationPoint(new XYZ(x / 304.8, 1000 / 304.8, 0)) }, "D");
            // At x 2000 mm and y 1000 mm the first desk lies inside the square. At x 7000 mm the
            // second lies outside it.
            var inside = Desk(2000);
            var outside = Desk(7000);

            // InRoom takes as source the room that holds each target, so only the inside desk is
            // filled.
            Run(Configuration(StrategyType.InRoom, "$[Comments]=Room @[Mark]", BuiltInCategory.OST_Furniture), check: false);

            Assert.Equal("Room 101", Comments(inside));
            Assert.Equal(string.Empty, Comments(outside));
        }

        [Fact]
        public void CopiedRulesKeepTheirFiltersConditionsAndFormula()
        {
            // Two categories, an Or match, a begin-with condition with two values, and an And
            // group of a presence and a comparison cover every part of the string form.
            var rule = new Rule { Id = 3, Name = "Doors" };
            rule.TargetElementFilter.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Doors));
            rule.TargetElementFilter.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Windows));
            rule.TargetElementFilter.EqualityParametersMatchType = AndOr.Or;
            rule.TargetElementFilter.EqualityParameters.Add(new EqualityParameterValue
            {
                Name = "Mark", EqualityType = ParameterEqualityType.BeginWith, StringValues = "D-;OK-"
            });
            var group = new EqualityParameterValue { IsGroup = true, SubConditionsMatchType = AndOr.And };
            group.SubConditions.Add(new EqualityParameterValue { Name = "Fire rating", EqualityType = ParameterEqualityType.Presence });
            group.SubConditions.Add(new EqualityParameterValue { Name = "Width", EqualityType = ParameterEqualityType.GreaterOrEqual, StringValues = "900" });
            rule.TargetElementFilter.EqualityParameters.Add(group);
            rule.Formula.Value = "$[Comments]=@[Mark]";

            var copy = new Rule();
            // The copy is made only through the rule's string form, read back with a strategy
            // type.
            copy.SetFromStringRepresent(rule.GetStringRepresent(), StrategyType.InHost);

            Assert.Equal("Doors", copy.Name);
            Assert.Equal("$[Comments]=@[Mark]", copy.Formula.Value);
            Assert.Equal(
                new[] { BuiltInCategory.OST_Doors, BuiltInCategory.OST_Windows },
                copy.TargetElementFilter.Categories.Select(c => c.BuiltInCategory));
            Assert.Equal(AndOr.Or, copy.TargetElementFilter.EqualityParametersMatchType);
            // Equal condition text shows every condition survives, the group included. The next
            // lines spot-check the split values and the group's parts.
            Assert.Equal(rule.TargetElementFilter.EqualityParametersString, copy.TargetElementFilter.EqualityParametersString);
            // StringValues separated by ; come back split into Values.
            Assert.Equal(new[] { "D-", "OK-" }, copy.TargetElementFilter.EqualityParameters[0].Values);
            Assert.True(copy.TargetElementFilter.EqualityParameters[1].IsGroup);
            Assert.Equal(ParameterEqualityType.GreaterOrEqual, copy.TargetElementFilter.EqualityParameters[1].SubConditions[1].EqualityType);
        }

        [Fact]
        public void AFormulaTypedInTheEditorWithItsFieldsIsWhatTheRuleFills()
        {
            var wall = Element(new Wall(), "W-1");
            // The formula starts empty; it is given only through the editor's fields below.
            var configuration = Configuration(StrategyType.Self, string.Empty, BuiltInCategory.OST_Walls);
            var formula = configuration.Strategies[0].Rules[0].Formula;

            // the editor binds EditValue and EditFields; its OK validates them, then the strategy takes them in
            formula.EditValue = "$[Comments]=<Kind> $[Mark]";
            formula.EditFields.Add(new Field { Key = "Kind", Value = "Wall" });
            // The expressions are built with the Self strategy's answer about having a source
            // element, so validation parses them as the run will.
            Assert.All(formula.GetEditExpressions(StrategyBehavior.HasSourceElement(StrategyType.Self), false), e =>
            {
                e.Validate();
                Assert.True(e.IsValid, e.InvalidMessage);
            });
            // Copying EditValue into Value and a clone of the field into Fields is what the run
            // reads. Without it the rule would still hold the empty formula.
            formula.Value = formula.EditValue;
            formula.Fields.Add(formula.EditFields[0].Clone());
            Run(configuration, check: false);

            Assert.Equal("Wall W-1", Comments(wall));
        }

        [Fact]
        public void AGroupKeySortedByItsSortValueOrdersTheGroup()
        {
            var walls = new[] { "B", "A", "C" }.Select(mark => Element(new Wall(), mark)).ToList();
            // GIndex writes each element's position in its group, counted from 1.
            var configuration = Configuration(StrategyType.Self, "$[Comments]=GIndex()", BuiltInCategory.OST_Walls);
            // Every wall has the key Walls, so all three form one group, sorted by Mark into A, B,
            // C.
            configuration.Strategies[0].Rules[0].TargetGroupKey = new GroupKey { Value = "Walls", Sort = true, SortValue = "$[Mark]" };

            Run(configuration, check: false);

            // In creation order the walls are B, A and C, so their indexes read 2, 1 and 3.
            Assert.Equal(new[] { "2", "1", "3" }, walls.Select(Comments));
        }

        [Fact]
        public void OnlyTheLinkTypesLeftCheckedGiveTheirElements()
        {
            // Two linked models, Arch and Struct, each with one wall. Each gets a link type and
            // one instance in the host document.
            foreach (var name in new[] { "Arch", "Struct" })
            {
                var link = new Document(_uiApp.Application) { Title = name, PathName = $"/models/{name}.rvt" };
                link.AddElement(new Wall());
                var type = RevitLinkType.Create(_doc, ModelPathUtils.ConvertUserVisiblePathToModelPath(link.PathName), null);
                RevitLinkInstance.Create(_doc, type.ElementId);
            }

            var context = new SelectLinkTypesContext(SelectionService.GetRevitLinkTypes().ToList());
            // The search leaves only Struct visible. Uncheck All affects visible types only, and
            // clearing the search shows both again with only Arch still checked.
            context.SearchValue = "struct";
            context.UncheckAllCommand.Execute(null);
            context.SearchValue = string.Empty;
            // what the run takes from the window, and stores in the model for the palette's runs
            var chosen = context.LinkTypes.Where(t => t.IsChecked && t.IsVisible).Select(t => t.Id).ToList();
            // The chosen ids are stored in the document as text separated by commas, and
            // LoadSavedLinkTypeIds reads them back as the same list.
            new DataStorageService().Save(_doc, string.Join(",", chosen));

            var elements = SelectionService.GetElementsFromLinks(new List<BuiltInCategory> { BuiltInCategory.OST_Walls }, chosen);
            Assert.Equal(new[] { "Arch" }, elements.Select(e => e.Document.Title));
            Assert.Equal(chosen, SelectionService.LoadSavedLinkTypeIds(_doc));
        }

        [Fact]
        public void ALinkOutsideAnyDesignOptionGivesItsElementsWhileAnOptionIsActive()
        {
            // An active design option in the host document; the link belongs to no option.
            _doc.AddElement(new DesignOption { Name = "Option 1", IsActive = true });
            var link = new Document(_uiApp.Application) { Title = "Arch", PathName = "/models/Arch.rvt" };
            link.AddElement(new Wall());
            RevitLinkInstance.Create(_doc, RevitLinkType.Create(_doc, ModelPathUtils.ConvertUserVisiblePathToModelPath(link.PathName), null).ElementId);

            // With null link type ids, the walls of the only link are still collected.
            var elements = SelectionService.GetElementsFromLinks(new List<BuiltInCategory> { BuiltInCategory.OST_Walls }, null);

            Assert.Equal(new[] { "Arch" }, elements.Select(e => e.Document.Title));
        }

        [Fact]
        public void AnElementOfATurnedLinkIsBoxedWhereTheLinkPutsIt()
        {
            var link = new Document(_uiApp.Application) { Title = "Arch", PathName = "/models/Arch.rvt" };
            // In link coordinates the wall's box runs from 0 to 10 along X, 0 to 1 along Y and 0
            // to 3 along Z.
            var wall = link.AddElement(new Wall { ModelBoundingBox = new BoundingBoxXYZ { Min = XYZ.Zero, Max = new XYZ(10, 1, 3) } });
            var instance = RevitLinkInstance.Create(_doc, RevitLinkType.Create(_doc, ModelPathUtils.ConvertUserVisiblePathToModelPath(link.PathName), null).ElementId);
            // A quarter turn about Z maps (x, y) to (-y, x). The box becomes X from -1 to 0 and Y
            // from 0 to 10.
            instance.Transform = Transform.CreateRotation(XYZ.BasisZ, System.Math.PI / 2);

            // turned a quarter round the origin, the wall runs along Y on the negative side of X
            var box = new ElementWrapper(wall, instance).BoundingBox;

            // This probe, X -0.6 to -0.4 and Y 4 to 6, lies inside the turned box.
            Assert.True(box.Intersects(new BoundingBoxWrapper(new XYZ(-0.6, 4, 1), new XYZ(-0.4, 6, 2))));
            // This probe lies inside the unturned box but outside the turned one, so missing it
            // shows the link's transform is applied.
            Assert.False(box.Intersects(new BoundingBoxWrapper(new XYZ(4, -0.6, 1), new XYZ(6, -0.4, 2))));
        }

        /// <summary>
        /// The match key editor's preview (its window binds Groups, Summary, ErrorMessage, IsEmptyResult and the links
        /// check box) over the context that the editor's factory builds: sources and targets grouped by key value,
        /// unmatched groups first, and the links check box collects again with the linked model's elements.
        /// </summary>
        [Fact]
        public void TheMatchPreviewGroupsElementsByKeyValueAndTakesLinkedFilesWhenAsked()
        {
            // Sources: walls marked A, B, A. Targets: floors A and C, and the linked floor B
            // counts only once links are collected.
            foreach (var mark in new[] { "A", "B", "A" })
                Element(new Wall(), mark);
            foreach (var mark in new[] { "A", "C" })
                Element(new Floor(), mark);
            var link = new Document(_uiApp.Application) { Title = "Arch", PathName = "/models/Arch.rvt" };
            link.AddElement(new Floor()).AddParameter("Mark", StorageType.String, "B");
            RevitLinkInstance.Create(_doc, RevitLinkType.Create(_doc, ModelPathUtils.ConvertUserVisiblePathToModelPath(link.PathName), null).ElementId);
            // Floors are the targets, and walls are added as sources below. Document mode keeps
            // the first collection to the host document.
            var configuration = Configuration(StrategyType.ManyToMany, "$[Comments]=@[Mark]", BuiltInCategory.OST_Floors);
            configuration.SelectionMode = SelectionMode.Document;
            // The preview reads the current configuration through Interop, so it is set here.
            Interop.CurrentConfiguration = configuration;
            var strategy = configuration.Strategies[0];
            var rule = strategy.Rules[0];
            rule.SourceElementFilter.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Walls));
            // Groups sources by their Mark and targets by theirs.
            var matchKey = new MatchKey { Source = new GroupKey { Value = "@[Mark]" }, Target = new GroupKey { Value = "$[Mark]" } };

            // the summary's text from the language file
            File.WriteAllText(Path.Combine(ModPlusAPI.Constants.LanguagesDirectory, "bm-BM.xml"),
                "<ModPlus><belviRex><t203>{0} groups, {1} matched, {2} sources, {3} targets</t203></belviRex></ModPlus>");
            ModPlusAPI.Language.SetCurrentLanguage("bm-BM");
            try
            {
                var context = new MatchPreviewContext(strategy, rule, matchKey);

                string Groups() => string.Join(" ", context.Groups.Select(g => $"{g.DisplayValue}:{g.SourceCount}/{g.TargetCount}"));
                // Trace: A has 2 walls and 1 floor, B 1 wall and no floor, C no wall and 1 floor.
                // Unmatched B and C come before matched A, so 3 groups, 1 matched, 3 sources, 2
                // targets.
                Assert.Equal("B:1/0 C:0/1 A:2/1", Groups());
                Assert.Equal("3 groups, 1 matched, 3 sources, 2 targets", context.Summary);
                Assert.False(context.HasError, context.ErrorMessage);
                Assert.False(context.IsEmptyResult);

                // Turning links on collects again: the linked floor B now meets wall B. Only C
                // stays unmatched, and the targets rise to 3.
                context.IsCollectFromLinks = true;
                Assert.Equal("C:0/1 A:2/1 B:1/1", Groups());
                Assert.Equal("3 groups, 2 matched, 3 sources, 3 targets", context.Summary);
            }
            finally
            {
                ModPlusAPI.Language.SetCurrentLanguage(ModPlusAPI.Language.DefaultLanguageName);
            }
        }

        [Fact]
        public void FavoriteFieldsAreSavedOnClosingAndReadBack()
        {
            var context = new FavoriteFieldsContext();
            // Adds one empty field, filled next as a user would type it.
            context.AddNewFieldCommand.Execute(null);
            context.Fields[0].Key = "Kind";
            context.Fields[0].Value = "Wall";
            var closing = new CancelEventArgs();
            // The closing command gets the event arguments; it must not cancel the close.
            context.OnClosingCommand.Execute(closing);

            // the main window keeps the common settings in its configurations file and loads them at the next start
            var file = Path.Combine(_fixture.Directory, "belviRex-favorites.xml");
            // The settings go to the file and come back into a new instance. So the fields that
            // the next context shows come from the file, not from the old object.
            new UserSettingsService("belviRex").SetToFile(file, Interop.CommonSettings, nameof(CommonSettings));
            Interop.CommonSettings = new CommonSettings();
            Interop.CommonSettings.SetFrom(new UserSettingsService("belviRex").GetFromFile<CommonSettings>(file, nameof(CommonSettings)));

            Assert.False(closing.Cancel);
            Assert.Equal(new[] { "Kind=Wall" }, new FavoriteFieldsContext().Fields.Select(f => $"{f.Key}={f.Value}"));
        }

        [Fact]
        public void NumbersAreWrittenWithTheSeparatorOfTheSettings()
        {
            var wall = Element(new Wall(), "W-1");

            // the settings panel of the main window edits Interop.CommonSettings
            Interop.CommonSettings.NumberSeparator = NumberSeparator.Comma;
            // {5/2} evaluates to 2.5, which is written as "2,5" with the comma set just above.
            Run(Configuration(StrategyType.Self, "$[Comments]={5/2}", BuiltInCategory.OST_Walls), check: false);

            Assert.Equal("2,5", Comments(wall));
        }

        [Fact]
        public void ARunAsksToSynchronizeOnlyWhenTheSettingsSaySo()
        {
            // The document is made workshared. With the default settings, AskAndSynchronize still
            // records no synchronization.
            _doc.IsWorkshared = true;
            var changed = new List<string>();
            // Collects the property names that the shared settings raise.
            Interop.CommonSettings.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            SynchronizationService.AskAndSynchronize();
            Assert.Empty(_doc.Synchronizations);

            // the main window loads the saved settings into the instance that its settings panel shows, and tells it
            Interop.CommonSettings.SetFrom(new CommonSettings { AskSynchronizationBeforeRun = true, SaveLocalFile = false });
            // An empty property name is the PropertyChanged signal that all properties changed,
            // which lets a bound settings panel refresh.
            Assert.Contains(string.Empty, changed);
            // the question is a WPF window: the run stops at it
            Assert.ThrowsAny<FileNotFoundException>(SynchronizationService.AskAndSynchronize);
        }

        /// <summary>
        /// The export menu of the strategies (a popup of the window, WPF) opens from its button only when the
        /// configuration has strategies to export; the button opens it and closes it again.
        /// </summary>
        [Fact]
        public void TheStrategiesExportMenuOpensOnlyWhenThereAreStrategies()
        {
            var configuration = new Configuration();
            // A new configuration has no strategies, so the command cannot run.
            Assert.False(configuration.SwitchIsOpenExportStrategiesPopupCommand.CanExecute(null));

            configuration.Strategies.Add(new Strategy { StrategyType = StrategyType.Self });
            configuration.SwitchIsOpenExportStrategiesPopupCommand.Execute(null);
            Assert.True(configuration.IsOpenExportStrategiesPopup);
            // A second Execute turns the popup flag back off.
            configuration.SwitchIsOpenExportStrategiesPopupCommand.Execute(null);
            Assert.False(configuration.IsOpenExportStrategiesPopup);
        }

        /// <summary>
        /// Elevations are measured from the project base point where it stands at each run, also after it was moved.
        /// </summary>
        [Fact]
        public void ElevationsFollowTheProjectBasePointWhenItIsMoved()
        {
            var basePoint = BasePoint.GetProjectBasePoint(_doc);
            // With the base point raised 1000 mm, Z values of 0 and 10 feet (3048 mm) measure
            // -1000 and 2048 from it.
            basePoint.Position = new XYZ(0, 0, 1000 / 304.8);
            Assert.Equal((-1000, 2048), GeometryHelper.GetZRangeInMm(new[] { 0.0, 10.0 }, "W-1"));

            basePoint.Position = XYZ.Zero;
            // Back at zero the range is 0 to 3048 mm, so the base point is read again at each
            // call.
            Assert.Equal((0, 3048), GeometryHelper.GetZRangeInMm(new[] { 0.0, 10.0 }, "W-1"));
        }

        /// <summary>
        /// Prepares the configuration, then runs all its strategies over the whole document with
        /// silent progress. check true compares, and false writes.
        /// </summary>
        private global::belviRex.Models.Report.Report Run(Configuration configuration, bool check)
        {
            ConfigurationPrepareService.Prepare(configuration);
            return new ProcessingRunner(configuration, SelectionMode.Document, check)
                .Run(configuration.Strategies.ToList(), new ViewSwitcher(SelectionMode.Document), null, SilentProcessingProgress.Instance);
        }

        /// <summary>
        /// One checked strategy of the given type with one checked rule, Id 1, whose target filter
        /// is the single given category.
        /// </summary>
        private static Configuration Configuration(StrategyType strategyType, string formula, BuiltInCategory targetCategory)
        {
            var rule = new Rule { Id = 1, IsChecked = true };
            rule.TargetElementFilter.Categories.Add(new RevitBuiltInCategory(targetCategory));
            rule.Formula.Value = formula;
            var strategy = new Strategy { StrategyType = strategyType, IsChecked = true };
            strategy.Rules.Add(rule);
            var configuration = new Configuration();
            configuration.Strategies.Add(strategy);
            return configuration;
        }

        /// <summary>
        /// Adds the element to _doc with string Mark and Comments parameters. Comments starts empty
        /// unless given, so an element the run leaves alone reads as an empty string.
        /// </summary>
        private T Element<T>(T element, string mark, string comments = "")
            where T : Element
        {
            _doc.AddElement(element);
            element.AddParameter("Mark", StorageType.String, mark);
            element.AddParameter("Comments", StorageType.String, comments);
            return element;
        }

        private static string Comments(Element element) => element.LookupParameter("Comments").AsString();

        /// <summary>
        /// The document's category object for a built-in category, as the family types here need.
        /// </summary>
        private Category Category(BuiltInCategory category) => _doc.Settings.Categories.get_Item(category);

        /// <summary>
        /// Four lines of a closed square given in millimetres and turned into feet. The index
        /// modulo 4 joins the last corner back to the first.
        /// </summary>
        private static IEnumerable<Curve> Square(double x, double y, double size)
        {
            var corners = new[] { new XYZ(x, y, 0), new XYZ(x + size, y, 0), new XYZ(x + size, y + size, 0), new XYZ(x, y + size, 0) }
                .Select(p => p / 304.8).ToList();
            return corners.Select((p, i) => (Curve)Line.CreateBound(p, corners[(i + 1) % 4]));
        }
    }
}
