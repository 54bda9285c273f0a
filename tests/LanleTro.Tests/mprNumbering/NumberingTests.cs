namespace LanleTro.Tests.mprNumbering
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using global::mprNumbering.Context;
    using global::mprNumbering.Enums;
    using global::mprNumbering.Models;
    using global::mprNumbering.Services;
    using LanleTro.Tests.Revit;
    using ModPlusAPI.Services;
    using RenbeRia.Enums;
    using RenbeRia.Models;
    using RenbeRia.Utils;
    using RenbeRia.ViewModels;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class NumberingTests
    {
        /// <summary>
        /// The command opens its window (WPF, which doesn't run here) over the numbering context; the test makes the
        /// context as the command does (without the window) and loads it as the window's Loaded does. The elements
        /// selected before the command are numbered into their Mark by their position on the plan: rows from the top,
        /// left to right in each (a row holds what lies within a millimetre of its line), with the prefix of the configuration; the next value is kept to continue from.
        /// </summary>
        [Fact]
        public void SelectedElementsAreNumberedByTheirPositionOnThePlan()
        {
            var (uiApp, doc, plan) = NewModel();
            var points = new[] { new XYZ(10, 0, 0), new XYZ(0, 0, 0), new XYZ(5, 10.002, 0), new XYZ(0, 10, 0) };
            var elements = points.Select(p => Instance(doc, p)).ToList();

            var context = new NumberingContext(uiApp, plan, elements);
            context.OnLoadedCommand.Execute(null);
            var inView = Assert.IsType<InViewContext>(context.CurrentContext);
            var configuration = inView.Configuration;
            Assert.Equal(NumberingMode.InView, configuration.Mode);
            Assert.True(configuration.Parameter.IsMatchBuiltInParameter(BuiltInParameter.ALL_MODEL_MARK));
            configuration.Prefix = "C-";
            Assert.True(inView.CanNumerate, inView.WhyCantNumerate);
            inView.NumerateCommand.Execute(null);

            Assert.Equal(new[] { "C-4", "C-3", "C-2", "C-1" }, elements.Select(Mark));
            Assert.Equal("5", inView.ContinuationValue.Value);
            context.OnClosedCommand.Execute(null);
        }

        /// <summary>
        /// With the prefix taken from a parameter, each number starts with that parameter's value of its element and
        /// the delimiter (a parameter with no value adds neither).
        /// </summary>
        [Fact]
        public void APrefixTakenFromAParameterStartsEachNumber()
        {
            var (uiApp, doc, plan) = NewModel();
            var elements = new[] { "A", "B", string.Empty }.Select((comments, i) =>
            {
                var element = Instance(doc, new XYZ(i * 10, 0, 0));
                element.LookupParameter("Comments").Set(comments);
                return element;
            }).ToList();

            var context = new NumberingContext(uiApp, plan, elements);
            context.OnLoadedCommand.Execute(null);
            var inView = Assert.IsType<InViewContext>(context.CurrentContext);
            var configuration = inView.Configuration;
            configuration.PrefixSuffixSource = PrefixSuffixSource.Parameter;
            configuration.ParameterForPrefix = configuration.PrefixSuffixParameters.Single(p => p.Name == "Comments");
            configuration.PrefixParameterDelimiter = "/";
            inView.NumerateCommand.Execute(null);

            // not closed: the configuration with this prefix is not saved for the other tests
            Assert.Equal(new[] { "A/1", "B/2", "3" }, elements.Select(Mark));
        }

        /// <summary>
        /// In a schedule the rows are numbered in the schedule's order (sorted here by the comments), grouped by the
        /// level with the numbering restarting in each group.
        /// </summary>
        [Fact]
        public void ScheduleRowsAreNumberedInTheirOrderAndRestartInEachGroup()
        {
            var (uiApp, doc, _) = NewModel();
            var level1 = doc.AddElement(new Level { Name = "L1" });
            var level2 = doc.AddElement(new Level { Name = "L2" });
            var elements = new[] { ("b", level1), ("a", level2), ("c", level1), ("d", level2) }
                .Select((c, i) =>
                {
                    var element = Instance(doc, new XYZ(i, 0, 0));
                    element.LookupParameter("Comments").Set(c.Item1);
                    element.LookupParameter("Level name").Set(c.Item2.Name);
                    return element;
                })
                .ToList();
            var schedule = ViewSchedule.CreateSchedule(doc, new ElementId(BuiltInCategory.OST_GenericModel));
            var definition = schedule.Definition;
            definition.AddField(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.ALL_MODEL_MARK));
            var comments = definition.AddField(ScheduleFieldType.Instance, elements[0].LookupParameter("Comments").Id);
            definition.AddSortGroupField(new ScheduleSortGroupField(comments.FieldId));
            uiApp.ActiveUIDocument.ActiveView = schedule;

            var context = new NumberingContext(uiApp, schedule, new List<Element>());
            context.OnLoadedCommand.Execute(null);
            var inSchedule = Assert.IsType<InScheduleContext>(context.CurrentContext);
            var configuration = inSchedule.Configuration;
            Assert.True(configuration.Parameter.IsMatchBuiltInParameter(BuiltInParameter.ALL_MODEL_MARK));
            configuration.GroupByParameter = true;
            configuration.ParameterForGrouping = inSchedule.GroupParameters.Single(p => p.Name == "Level name");
            configuration.InGroupBehaviour = InGroupBehaviour.Reset;
            Assert.True(inSchedule.CanNumerate, inSchedule.WhyCantNumerate);
            inSchedule.NumerateCommand.Execute(null);

            // rows by comments: a (L2), b (L1), c (L1), d (L2)
            Assert.Equal(new[] { "1", "1", "2", "2" }, elements.Select(Mark));
            context.OnClosedCommand.Execute(null);
        }

        /// <summary>
        /// A composite number counts like a meter: the first part changes when the last one passes its limit and
        /// starts again; parts keep the width and the case of their start values.
        /// </summary>
        [Fact]
        public void CompositeNumberCountsLikeAMeter()
        {
            var configuration = new NumberingConfiguration { NumberKind = NumberKind.Composite, Mask = "{a}-{01}" };
            configuration.MaskParts[1].Limit = "03";
            configuration.MaskParts[1].Step = 2;

            Assert.True(CompositeNumberGenerator.TryCreate(
                configuration.Mask, configuration.MaskParts, AlphabetUtils.GetAlphabet(Alphabet.Latin, string.Empty), out var generator, out var error), error);
            Assert.Equal(new[] { "a-01", "a-03", "b-01", "b-03", "c-01" }, generator.GetValues(5));
            Assert.False(CompositeNumberMask.TryParse("{1a}", out _, out _));
        }

        /// <summary>
        /// Letters go on as the column headings of a table (after Z - AA), with a step taken from the sequence.
        /// </summary>
        [Fact]
        public void LettersGoOnAfterTheLastLetterOfTheAlphabet()
        {
            Assert.Equal(new[] { "Y", "Z", "AA", "AB" }, AlphabetUtils.GetValues("Y", 4, Alphabet.Latin, string.Empty));
            Assert.Equal(new[] { "x", "y" }, AlphabetUtils.GetValues("x", 2, Alphabet.User, "XYZ"));

            var data = new InViewNumerateData(new NumberingConfiguration { StartValue = "A", Step = 2, CurrentAlphabet = Alphabet.Latin, Parameter = Text() }, string.Empty);
            Assert.Equal(new[] { "A", "C", "E" }, NumerateService.GetValues(data, 3).Select(v => v.Text));
        }

        /// <summary>
        /// Numbers keep the width and the decimals of the start value and the step.
        /// </summary>
        [Fact]
        public void NumbersKeepTheFormatOfTheStartValueAndStep()
        {
            var data = new InViewNumerateData(new NumberingConfiguration { StartValue = "007,5", Step = 0.25, Parameter = Text() }, string.Empty);
            Assert.Equal(new[] { "007,50", "007,75", "008,00" }, NumerateService.GetValues(data, 3).Select(v => v.Text));
        }

        /// <summary>
        /// Groups: one number a group, or a numbering through the groups in the descending order of their values.
        /// </summary>
        [Theory]
        [InlineData(InGroupBehaviour.OneNumberPerGroup, new[] { 0, 1, 0, 1 })]
        [InlineData(InGroupBehaviour.ThroughWithSortingDescending, new[] { 2, 0, 3, 1 })]
        public void GroupsAreNumberedByTheirBehaviour(InGroupBehaviour behaviour, int[] positions)
        {
            var (_, doc, _) = NewModel();
            var items = new[] { "1", "2", "1", "2" }
                .Select((g, i) => new NumerateService.NumberingItem(new ElementWrapper(Instance(doc, new XYZ(i, 0, 0))), g))
                .ToList();
            var data = new InViewNumerateData(
                new NumberingConfiguration { Parameter = Text(), GroupByParameter = true, ParameterForGrouping = Text(), InGroupBehaviour = behaviour },
                string.Empty);

            var result = NumerateService.GetPositions(data, items);

            Assert.Equal(positions, items.Select(i => result.Single(r => r.Item == i).Position));
        }

        /// <summary>
        /// The settings of the earlier versions become configurations of the two modes, once.
        /// </summary>
        [Fact]
        public void EarlierSettingsBecomeConfigurationsOfTheirModes()
        {
            var service = new UserSettingsService(global::mprNumbering.ModPlusConnector.Instance.Name);
            System.IO.File.Delete(service.FileName);
            var legacy = new Settings { UserAlphabet = "XYZ" };
            legacy.InViewConfigurations.Add(new InViewConfiguration { Name = "Doors", StartValue = "A", LocationOrder = LocationOrder.TopToBottomLeftToRight });
            legacy.InScheduleConfigurations.Add(new InScheduleConfiguration { Name = "Rooms", Prefix = "R" });
            legacy.SelectedInScheduleConfiguration = legacy.InScheduleConfigurations[0];
            service.Set(legacy, nameof(Settings));

            LegacySettingsConverter.Convert();
            LegacySettingsConverter.Convert();

            var configurations = service.Get<List<NumberingConfiguration>>("Configurations");
            Assert.Equal(new[] { ("Doors", NumberingMode.InView), ("Rooms", NumberingMode.InSchedule) }, configurations.Select(c => (c.Name, c.Mode)));
            Assert.Equal(LocationOrder.TopToBottomLeftToRight, configurations[0].LocationOrder);
            Assert.Equal("R", configurations[1].Prefix);
            var local = service.Get<LocalSettings>();
            Assert.Equal(("XYZ", "Rooms"), (local.UserAlphabet, local.SelectedInScheduleConfiguration));
            System.IO.File.Delete(service.FileName);
        }

        /// <summary>
        /// The element filter's conditions are edited in RenbeRia's editor over copies: a condition edited there
        /// (Comments outer -> inner) and one removed (Level name) reach the filter when OK is pressed and the filter
        /// control merges the editor's list, keeping each condition's own object; the picks then take only the
        /// elements that match, and only they are numbered.
        /// </summary>
        [Fact]
        public void EditedAndRemovedConditionsReachTheFilterThatTakesTheElementsToNumber()
        {
            var (uiApp, doc, plan) = NewModel();
            var elements = new[] { ("outer", "L1"), ("inner", "L1"), ("inner", "L2") }
                .Select((c, i) =>
                {
                    var element = Instance(doc, new XYZ(i * 5, 0, 0));
                    element.LookupParameter("Comments").Set(c.Item1);
                    element.LookupParameter("Level name").Set(c.Item2);
                    return element;
                })
                .ToList();
            var context = new NumberingContext(uiApp, plan, new List<Element>());
            context.OnLoadedCommand.Execute(null);
            var inView = Assert.IsType<InViewContext>(context.CurrentContext);
            var configuration = inView.Configuration;
            var filter = configuration.ElementApplyFilter;
            var invalid = new List<string>();
            filter.SetParametersFromStringRepresentation("Comments Equals outer & Level name Equals L2", ref invalid);
            var comments = filter.EqualityParameters[0];

            var editor = Editor(filter);
            editor.EqualityParameterValues[0].StringValues = "inner";
            editor.RemoveConditionCommand.Execute(editor.EqualityParameterValues[1]);
            editor.Accept();
            MergeAsTheFilterControlDoes(filter, editor);

            Assert.Same(comments, Assert.Single(filter.EqualityParameters));
            Assert.Equal("Comments Equals inner", filter.EqualityParametersString);
            uiApp.ActiveUIDocument.Selection.Picks.Enqueue(elements);
            inView.SelectElementsCommand.Execute(null);
            inView.NumerateCommand.Execute(null);
            Assert.Equal(new[] { string.Empty, configuration.Prefix + "1", configuration.Prefix + "2" }, elements.Select(Mark));
        }

        /// <summary>
        /// A special name that the editor's name control lists (TopZ, with its Z option on) is evaluated by the
        /// filter: the top of the element's box, in millimetres.
        /// </summary>
        [Fact]
        public void SpecialNameOfTheNameControlIsEvaluatedByTheFilter()
        {
            var (_, doc, _) = NewModel();
            var low = Instance(doc, new XYZ(0, 0, 0));
            var high = Instance(doc, new XYZ(5, 0, 10));
            var filter = new ElementApplyFilter();

            var editor = Editor(filter);
            editor.AddConditionCommand.Execute(null);
            var condition = editor.EqualityParameterValues.Single();
            // the name that the control's list holds and its Selected event puts into the row
            condition.Name = "TopZ";
            condition.EqualityType = ParameterEqualityType.GreaterOrEqual;
            condition.StringValues = "3000";
            editor.Accept();
            MergeAsTheFilterControlDoes(filter, editor);

            Assert.False(filter.IsMatch(low));
            Assert.True(filter.IsMatch(high));
        }

        /// <summary>
        /// The editor combines conditions: set to "any" (Or) the filter takes the elements that meet either of its two
        /// conditions; a group added there and edited again (a second condition, Or) keeps its own object in the filter,
        /// which takes what meets either of the group's conditions. Only the elements taken are numbered. A filter that
        /// disables groups is offered none.
        /// </summary>
        [Fact]
        public void AnyOfTheConditionsOrOfAGroupsConditionsTakesTheElementsToNumber()
        {
            var (uiApp, doc, plan) = NewModel();
            var elements = new[] { "a", "b", "c" }.Select((comments, i) =>
            {
                var element = Instance(doc, new XYZ(i * 5, 0, 0));
                element.LookupParameter("Comments").Set(comments);
                return element;
            }).ToList();
            var context = new NumberingContext(uiApp, plan, new List<Element>());
            context.OnLoadedCommand.Execute(null);
            var inView = Assert.IsType<InViewContext>(context.CurrentContext);
            var filter = inView.Configuration.ElementApplyFilter;
            var prefix = inView.Configuration.Prefix;
            void Edit(System.Action<EqualityParametersEditViewModel> edit)
            {
                var editor = Editor(filter);
                edit(editor);
                editor.Accept();
                MergeAsTheFilterControlDoes(filter, editor);
            }

            IEnumerable<string> Numbered()
            {
                elements.ForEach(e => e.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).Set(string.Empty));
                uiApp.ActiveUIDocument.Selection.Picks.Enqueue(elements);
                inView.SelectElementsCommand.Execute(null);
                inView.NumerateCommand.Execute(null);
                return elements.Select(Mark);
            }

            Edit(editor =>
            {
                foreach (var value in new[] { "a", "b" })
                {
                    editor.AddConditionCommand.Execute(null);
                    editor.EqualityParameterValues.Last().Name = "Comments";
                    editor.EqualityParameterValues.Last().StringValues = value;
                }

                editor.EqualityParametersMatchType = AndOr.Or;
            });
            Assert.Equal(new[] { prefix + "1", prefix + "2", string.Empty }, Numbered());

            Edit(editor =>
            {
                editor.RemoveConditionCommand.Execute(editor.EqualityParameterValues[1]);
                editor.RemoveConditionCommand.Execute(editor.EqualityParameterValues[0]);
                editor.AddGroupCommand.Execute(null);
                editor.AddSubConditionCommand.Execute(editor.EqualityParameterValues[0]);
                editor.EqualityParameterValues[0].SubConditions[0].Name = "Comments";
                editor.EqualityParameterValues[0].SubConditions[0].StringValues = "b";
            });
            var group = Assert.Single(filter.EqualityParameters);
            Edit(editor =>
            {
                var editedGroup = editor.EqualityParameterValues[0];
                editor.AddSubConditionCommand.Execute(editedGroup);
                editedGroup.SubConditions[1].Name = "Comments";
                editedGroup.SubConditions[1].StringValues = "c";
                editedGroup.SubConditionsMatchType = AndOr.Or;
            });
            Assert.Same(group, Assert.Single(filter.EqualityParameters));
            Assert.Equal("(Comments Equals b | Comments Equals c)", filter.EqualityParametersString);
            Assert.Equal(new[] { string.Empty, prefix + "1", prefix + "2" }, Numbered());

            filter.DisableGroupEqualityParameters = true;
            Assert.False(Editor(filter).AddGroupCommand.CanExecute(null));
        }

        private static (UIApplication UiApp, Document Doc, ViewPlan Plan) NewModel()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application) { Title = "Model" };
            var plan = doc.AddElement(new ViewPlan { Name = "Plan" });
            uiApp.SetActiveDocument(doc).ActiveView = plan;
            RenbeRia.ModPlus.UiApplication = uiApp;
            var categories = new CategorySet();
            categories.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_GenericModel));
            foreach (var name in new[] { "Comments", "Level name" })
                doc.ParameterBindings.Insert(new InternalDefinition(name, SpecTypeId.String.Text), new InstanceBinding(categories));
            return (uiApp, doc, plan);
        }

        private static FamilyInstance Instance(Document doc, XYZ point)
        {
            var symbol = doc.GetElement(doc.GetDefaultFamilyTypeId(new ElementId(BuiltInCategory.OST_GenericModel))) as FamilySymbol;
            if (symbol == null)
            {
                var family = doc.AddElement(new Family { Name = "Box" });
                symbol = doc.AddElement(new FamilySymbol
                {
                    Name = "Box", FamilyId = family.Id, Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_GenericModel),
                });
                doc.SetDefaultFamilyTypeId(new ElementId(BuiltInCategory.OST_GenericModel), symbol.Id);
            }

            var instance = doc.Create.NewFamilyInstance(point, symbol, StructuralType.NonStructural);
            instance.AddParameter(BuiltInParameter.ALL_MODEL_MARK, StorageType.String, string.Empty);
            return instance;
        }

        /// <summary>
        /// The editor as ElementApplyFilterControl.BtParameters_OnClick makes it, with the control's options (all on
        /// by default).
        /// </summary>
        private static EqualityParametersEditViewModel Editor(ElementApplyFilter filter) =>
            new EqualityParametersEditViewModel(
                filter,
                ElementApplyFilter.SearchParameterNamesFromInstancesInCurrentDocument(filter.Categories).ToList(),
                true, true, true, true, true, true, true, true, true, true);

        /// <summary>
        /// What ElementApplyFilterControl.BtParameters_OnClick does with the editor's list after OK (the control is
        /// WPF, which doesn't load here): drops the conditions the editor dropped, adds the new ones that aren't
        /// empty, keeps the others' own objects, in the editor's order.
        /// </summary>
        private static void MergeAsTheFilterControlDoes(ElementApplyFilter filter, EqualityParametersEditViewModel editor)
        {
            var values = editor.EqualityParameterValues;
            for (var i = filter.EqualityParameters.Count - 1; i >= 0; i--)
            {
                if (values.All(v => v.UniqName != filter.EqualityParameters[i].UniqName))
                    filter.EqualityParameters.RemoveAt(i);
            }

            foreach (var value in values.Where(v => v.IsGroup ? v.SubConditions.Count > 0 : v.Name.Length > 0 || v.StringValues.Length > 0))
            {
                if (filter.EqualityParameters.All(p => p.UniqName != value.UniqName))
                    filter.EqualityParameters.Add(value);
            }

            foreach (var parameter in filter.EqualityParameters)
                parameter.Index = values.IndexOf(values.First(v => v.UniqName == parameter.UniqName));
            filter.EqualityParameters = new ObservableCollection<EqualityParameterValue>(filter.EqualityParameters.OrderBy(p => p.Index));
            filter.EqualityParametersMatchType = editor.EqualityParametersMatchType;
        }

        private static string Mark(Element element) => element.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).AsString();

        private static ExtParameter Text() => new ExtParameter(new Family().AddParameter("Text", StorageType.String, string.Empty));
    }
}
