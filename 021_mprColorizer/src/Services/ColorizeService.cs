/*
 * Applies the colors defined by a Configuration's conditions to Revit elements in a set of views.
 * It works in one of two ways: it writes per-element graphic overrides into each view, or it
 * builds parameter filters and attaches them, with overrides, to a view or a view template.
 * Callers fill Views before calling ColorizeElements, StandardColorSchema or CreateTemplate,
 * because all three loop over it. A StandardCondition gives one style to everything its filter
 * matches, while a ByParameterValuesCondition gives one style per listed parameter value. Filter
 * rules are built by CreateRules and GetFilterRule, then combined by CreateFilter and
 * CreateElementFilterFromFilterRules, and every style passes through GetOverrideGraphicSettings.
 * The class opens no Revit transaction, though the Revit API requires one for these model changes.
 */
using Autodesk.Revit.DB;
using RenbeRia;
using RenbeRia.Enums;
using RenbeRia.Models;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.IO;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using mprColorizer.Enums;
using mprColorizer.Extensions;
using mprColorizer.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using MessageBoxIcon = ModPlusAPI.Windows.MessageBoxIcon;
using String = ModPlusAPI.IO.String;

namespace mprColorizer.Services
{
    public class ColorizeService
    {
        /// <summary>
        /// Captured once, from the active UI document, when the service is constructed. Every later
        /// call works on this document, even if the user has since switched to another one.
        /// </summary>
        private readonly Document _doc;
        /// <summary>
        /// Does all element collection and parameter lookup. No method here queries elements
        /// directly, apart from the name and pattern collectors.
        /// </summary>
        private readonly GetElementService _getElementService;
        /// <summary>
        /// Receives the errors raised by GetFilterRule. The category mismatch errors in
        /// SetPropertiesToTemplate go instead to the ResultService passed into CreateTemplate.
        /// </summary>
        private readonly ResultService _resultService;
        /// <summary>
        /// Fallback fill pattern, used wherever a condition or row has no fill pattern of its own.
        /// It is the first FillPatternElement in collector order, not chosen by name, and it is
        /// InvalidElementId when the document has no fill patterns.
        /// </summary>
        private readonly ElementId _firstPatternId;

        public ColorizeService(ResultService resultService)
        {
            // The document is read through the ModPlus static UI application, so constructing the
            // service needs an active UI document.
            _doc = ModPlus.UiApplication.ActiveUIDocument.Document;

            _resultService = resultService;
            _getElementService = new GetElementService();
            Views = new List<View>();
            // The null-conditional and null-coalescing pair turns an empty collector into
            // InvalidElementId instead of throwing.
            _firstPatternId = new FilteredElementCollector(_doc)
                .OfClass(typeof(FillPatternElement)).OfType<FillPatternElement>().FirstOrDefault()?.Id
                              ?? ElementId.InvalidElementId;
        }

        /// <summary>
        /// Starts empty. ColorizeElements, StandardColorSchema and CreateTemplate each iterate this
        /// list, so they change nothing until views are added.
        /// </summary>
        public List<View> Views { get; }

        /// <summary>
        /// Выбор элементов в текущем виде
        /// </summary>
        public void SelectElements(Configuration config)
        {
            // Collects matches from every condition into one list. When conditions overlap, the
            // same id can appear more than once.
            var elementIds = new List<ElementId>();
            foreach (var condition in config.Conditions)
            {
                // Searches only the current view, unlike ColorizeElements, which searches every
                // view in Views.
                var elements = _getElementService.GetElementsByFilterInCurrentView(condition.ElementApplyFilter);
                if (!elements.Any())
                    continue;

                // Conditions with no matches are skipped before this point, so they add nothing
                // and do not stop the loop.
                elementIds.AddRange(elements.Select(e => e.Id));
            }

            // Selection and zooming happen only when at least one condition matched. Otherwise the
            // user gets the localized alert and the current selection is left unchanged.
            if (elementIds.Any())
            {
                ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(elementIds);
                ModPlus.UiApplication.ActiveUIDocument.ShowElements(elementIds);
            }
            else
                MessageBox.Show(Language.GetItem("t28"), MessageBoxIcon.Alert);
        }

        /// <summary>
        /// Выбор элементов в текущем виде (для предпросмотра)
        /// </summary>
        public void SelectElements(BaseCondition condition)
        {
            // Preview form for a single condition. It selects the same kind of elements as the
            // configuration overload, but from one filter only.
            var elements = _getElementService.GetElementsByFilterInCurrentView(condition.ElementApplyFilter);

            if (elements.Any())
            {
                // The id list is projected twice, once to select the elements and once to zoom to
                // them.
                ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(elements.Select(e => e.Id).ToList());
                ModPlus.UiApplication.ActiveUIDocument.ShowElements(elements.Select(e => e.Id).ToList());
            }
            else
                MessageBox.Show(Language.GetItem("t28"), MessageBoxIcon.Alert);
        }

        /// <summary>
        /// For each condition, gathers matching elements across all views in Views. It then reads,
        /// modifies and writes back the override for every element in every view, so settings that
        /// the chosen zone does not touch keep their current values.
        /// </summary>
        public void ColorizeElements(Configuration config)
        {
            foreach (var condition in config.Conditions)
            {
                // Each element returned here is overridden in every view of Views, not only in the
                // view where it was found.
                var elements = _getElementService.GetElementsByFilterInViews(condition.ElementApplyFilter, Views);
                if (!elements.Any())
                    continue;

                // A standard condition gives all its elements the same colors and patterns. An
                // empty fill pattern is replaced by the document's first fill pattern, so a
                // surface color still shows.
                if (condition is StandardCondition standardCondition)
                {
                    foreach (var element in elements)
                    {
                        foreach (var view in Views)
                        {
                            view.SetElementOverrides(
                                element.Id,
                                GetOverrideGraphicSettings(
                                    view.GetElementOverrides(element.Id),
                                    standardCondition.FillPattern.IsEmpty
                                        ? _firstPatternId
                                        : standardCondition.FillPattern.ElementId,
                                    standardCondition.LinePattern.ElementId,
                                    standardCondition.Color.GetRevitColor(),
                                    standardCondition.ColorEdges.GetRevitColor(),
                                    standardCondition.Transparency,
                                    standardCondition.ColorizeZone));
                        }
                    }
                }
                else if (condition is ByParameterValuesCondition byParameterValuesCondition)
                {
                    // The style is worked out per element from its parameter value, once per
                    // element, before the view loop.
                    foreach (var element in elements)
                    {
                        var color = byParameterValuesCondition.GetColor(element);
                        // An element whose value maps to no color is skipped, so any override it
                        // already has stays in place.
                        if (!color.HasValue)
                            continue;

                        // Missing parts fall back in turn: the fill pattern to the document's
                        // first pattern, the line pattern to InvalidElementId, and the edge color
                        // to the fill color. For example, a row with a red fill and no edge color
                        // gives red edges.
                        var fillId = byParameterValuesCondition.GetFillPattern(element)?.Id ?? _firstPatternId;
                        var lineId = byParameterValuesCondition.GetLinePattern(element)?.Id
                                     ?? ElementId.InvalidElementId;
                        var edgeColor = byParameterValuesCondition.GetColorEdges(element) ?? color.Value;
                        var transparency = byParameterValuesCondition.GetTransparency(element);

                        foreach (var view in Views)
                        {
                            view.SetElementOverrides(
                                element.Id,
                                GetOverrideGraphicSettings(
                                    view.GetElementOverrides(element.Id),
                                    fillId,
                                    lineId,
                                    color.Value.GetRevitColor(),
                                    edgeColor.GetRevitColor(),
                                    transparency,
                                    condition.ColorizeZone));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when the configuration has no conditions. Otherwise it prepares one view or
        /// template per entry in Views and fills it through SetPropertiesToTemplate.
        /// </summary>
        public void CreateTemplate(Configuration config, ResultService resultService)
        {
            if (!config.Conditions.Any())
                return;

            // Получим все имена существующих шаблонов
            var existedTemplates = new HashSet<string>();
            // Seeds the name set with every existing template name, so templates created in this
            // call never reuse one.
            foreach (var templateName in new FilteredElementCollector(_doc).WhereElementIsNotElementType()
                         .OfClass(typeof(View)).OfType<View>().Where(v => v.IsTemplate).Select(i => i.Name))
            {
                existedTemplates.Add(templateName);
            }

            foreach (var view in Views)
            {
                View modifiableView = null;

                switch (config.TemplateMode)
                {
                    // If the view has no template, filters go on the view itself. If it has one,
                    // they go on that template, which changes every view using the same template.
                    case TemplateMode.AddFilterToExist:
                        modifiableView = view.ViewTemplateId == ElementId.InvalidElementId
                            ? view
                            : _doc.GetElement(view.ViewTemplateId) as View;
                        break;
                    // Creates a fresh template from the view and strips every inherited filter, so
                    // it holds only the filters added next. Its name is made unique and recorded,
                    // and the template is assigned back to the source view.
                    case TemplateMode.CreateNew:
                        modifiableView = view.CreateViewTemplate();
                        modifiableView.GetFilters().ToList().ForEach(f => modifiableView.RemoveFilter(f));
                        // For example, with "mprColorizer" already taken, the first new template
                        // becomes "mprColorizer_1". Recording the name on the next line makes the
                        // next view in the loop get "mprColorizer_2".
                        string name = GetUniqueName("mprColorizer", existedTemplates);
                        modifiableView.Name = name;
                        existedTemplates.Add(name);
                        view.ViewTemplateId = modifiableView.Id;
                        break;
                }

                // The source view is passed alongside the template, because the by-value branch
                // reads its starting overrides from it.
                SetPropertiesToTemplate(modifiableView, view, config, resultService);
            }
        }

        /// <summary>
        /// Resets coloring by writing a default OverrideGraphicSettings for each matched element in
        /// every view. This clears all of that element's per-element overrides in those views, not
        /// only the ones ColorizeElements set. Elements that match no condition are left as they
        /// are.
        /// </summary>
        public void StandardColorSchema(Configuration config)
        {
            foreach (var condition in config.Conditions)
            {
                var elements = _getElementService.GetElementsByFilterInViews(condition.ElementApplyFilter, Views);
                if (!elements.Any())
                    continue;

                // One empty settings object is reused for every element and view, since it carries
                // no values.
                var ogs = new OverrideGraphicSettings();
                foreach (var element in elements)
                {
                    foreach (var view in Views)
                    {
                        view.SetElementOverrides(element.Id, ogs);
                    }
                }
            }
        }

        /// <summary>
        /// Builds parameter filters for each condition, adds them to templateView and sets their
        /// overrides. All existing parameter filters are collected once per call. That list and the
        /// name set grow as filters are created, so later conditions in the same call can find, or
        /// avoid, names made earlier.
        /// </summary>
        private void SetPropertiesToTemplate(View templateView, View view, Configuration config, ResultService resultService)
        {
            var parameterFilterElements = new FilteredElementCollector(_doc)
                .OfClass(typeof(ParameterFilterElement)).OfType<ParameterFilterElement>().ToList();

            // Holds the names of all parameter filters in the document, not only those on this
            // template. Unique names are therefore unique document-wide.
            var templateFilters = new HashSet<string>();
            foreach (var templateName in parameterFilterElements.Select(i => i.Name))
            {
                templateFilters.Add(templateName);
            }

            foreach (var condition in config.Conditions)
            {
                if (condition is StandardCondition standardCondition)
                {
                    // Collects the parameters the filter's equality rules refer to, keyed by name.
                    // CreateRules looks rules up in this dictionary.
                    var parameters = _getElementService.GetParametersFromElements(condition.ElementApplyFilter);
                    // Turns each configured built-in category into the document's category id,
                    // which is the form ParameterFilterElement expects.
                    var categories = condition.ElementApplyFilter.Categories
                        .Select(i => Category.GetCategory(_doc, i.SourceBuiltInCategory).Id).ToList();

                    var baseFilterName = string.IsNullOrEmpty(standardCondition.FilterName)
                        ? "mprColorizer_Filter"
                        : standardCondition.FilterName;

                    // In overwrite mode the base name is reused as is, so an existing filter with
                    // that name is updated below. Otherwise a suffix is added: with
                    // "mprColorizer_Filter" and "mprColorizer_Filter_1" present, the result is
                    // "mprColorizer_Filter_2".
                    string filterName = config.IsOverwriteExistingFilters
                        ? baseFilterName
                        : GetUniqueName(baseFilterName, templateFilters);

                    // Recorded even in overwrite mode, where the HashSet simply ignores a repeat.
                    // This keeps later unique names clear of it.
                    templateFilters.Add(filterName);

                    // Rules that cannot be built are reported by GetFilterRule and left out. A
                    // null filter means none survived, and the condition is then skipped without
                    // creating a filter.
                    var rules = CreateRules(condition.ElementApplyFilter, parameters);
                    var filter = CreateFilter(rules, condition.ElementApplyFilter.EqualityParametersMatchType);

                    if (filter == null)
                    {
                        continue;
                    }

                    try
                    {
                        ParameterFilterElement parameterFilterElement = null;
                        // In overwrite mode, a filter with the same name gets its categories and
                        // rules replaced in place. Its id stays the same, so views and templates
                        // that already use it keep it.
                        if (config.IsOverwriteExistingFilters)
                        {
                            var existParameterFilter = parameterFilterElements.FirstOrDefault(i => i.Name == filterName);
                            if (existParameterFilter != null)
                            {
                                existParameterFilter.SetCategories(categories);
                                existParameterFilter.SetElementFilter(filter);
                                parameterFilterElement = existParameterFilter;
                            }
                        }

                        if (parameterFilterElement == null)
                        {
                            // The new filter is added to the list, so a later condition with the
                            // same name in this call updates it instead of creating a second one.
                            parameterFilterElement = ParameterFilterElement.Create(_doc, filterName, categories, filter);
                            parameterFilterElements.Add(parameterFilterElement);
                        }

                        // Avoids adding the same filter to the template twice when it already
                        // carries an overwritten filter.
                        if (!templateView.GetFilters().Contains(parameterFilterElement.Id))
                            templateView.AddFilter(parameterFilterElement.Id);

                        var fillId = standardCondition.FillPattern.IsEmpty
                            ? _firstPatternId
                            : standardCondition.FillPattern.ElementId;

                        var lineId = standardCondition.LinePattern.ElementId;

                        // The override is set on the filter within the template, so it applies to
                        // every element the filter matches in views using that template.
                        templateView.SetFilterOverrides(
                            parameterFilterElement.Id,
                            GetOverrideGraphicSettings(
                                templateView.GetElementOverrides(parameterFilterElement.Id),
                                fillId,
                                lineId,
                                standardCondition.Color.GetRevitColor(),
                                standardCondition.ColorEdges.GetRevitColor(),
                                standardCondition.Transparency,
                                standardCondition.ColorizeZone));
                    }
                    catch (Exception ex)
                    {
                        // Only the category mismatch argument exception is reported, as one error
                        // per parameter name used by the condition. It is recognized by its
                        // message text. Any other exception is caught and the condition
                        // contributes nothing further.
                        if (ex is Autodesk.Revit.Exceptions.ArgumentException
                            && ex.Message.Contains(
                                "One of the given rules refers to a parameter that does not apply to this filter's categories"))
                        {
                            foreach (var param in parameters.Select(t => t.Key))
                            {
                                resultService.Add(
                                    Language.GetItem("t21"),
                                    param,
                                    ResultItemType.Error);
                            }
                        }
                    }
                }
                else if (condition is ByParameterValuesCondition conditionByParameter)
                {
                    // A by-value condition compares a single parameter, and each non-empty value
                    // row becomes its own filter with its own style.
                    var parameter = _getElementService.GetParameter(conditionByParameter.ElementApplyFilter);
                    var categories = conditionByParameter.ElementApplyFilter.Categories
                        .Select(i => Category.GetCategory(_doc, i.SourceBuiltInCategory).Id).ToList();

                    foreach (var parameterColor in conditionByParameter.ParameterColors
                                 .Where(p => !string.IsNullOrEmpty(p.Value)))
                    {
                        // The generated name joins category names, the first equality parameter
                        // and the value. For example, Walls and Floors with Mark equal to A gives
                        // "Walls, Floors - Mark = A". At least one equality parameter is required
                        // here.
                        string filterName =
                            string.Join(", ",
                                conditionByParameter.ElementApplyFilter.Categories.Select(c => c.DisplayName))
                            + " - "
                            + conditionByParameter.ElementApplyFilter.EqualityParameters.First().Name
                            + " = "
                            + parameterColor.Value;

                        // A custom row name replaces the generated one. Only outside overwrite
                        // mode is either name made unique.
                        if (config.IsOverwriteExistingFilters)
                        {
                            filterName = string.IsNullOrEmpty(parameterColor.FilterName)
                                ? filterName
                                : parameterColor.FilterName;
                        }
                        else
                        {
                            filterName = string.IsNullOrEmpty(parameterColor.FilterName)
                                ? GetUniqueName(filterName, templateFilters)
                                : GetUniqueName(parameterColor.FilterName, templateFilters);
                        }

                        templateFilters.Add(filterName);

                        // Only main rules are built, one equality rule per row, with no OR
                        // subsets.
                        var rules = new RulesResult();

                        // The value is tried as a double, converted to internal units with a
                        // tolerance of 0.001, then as an integer, then as an element id. Text that
                        // fails to parse falls through to the text rule: a Double parameter with
                        // value "abc" gets a case-sensitive string equality.
                        if (parameter.StorageType == StorageType.Double
                            && String.TryToDouble(parameterColor.Value, out var parameterValueDouble))
                        {
                            var value = parameterValueDouble.ToInternal(parameter);
                            rules.MainRules.Add(ParameterFilterRuleFactory.CreateEqualsRule(parameter.Id, value, 0.001));
                        }
                        else if (parameter.StorageType == StorageType.Integer
                                 && int.TryParse(parameterColor.Value, out var parameterValueInt))
                        {
                            rules.MainRules.Add(ParameterFilterRuleFactory.CreateEqualsRule(parameter.Id,
                                parameterValueInt));
                        }
                        else if (parameter.StorageType == StorageType.ElementId)
                        {
                            // The element id is looked up from this row's value. If no valid id
                            // is found, the rule falls back to comparing the text value.
                            var elementIdValue = _getElementService.GetParameterElementIdValue(
                                conditionByParameter.ElementApplyFilter.Categories
                                    .Select(c => c.SourceBuiltInCategory)
                                    .ToList(),
                                parameter.Definition.Name,
                                parameterColor.Value);
                            if (elementIdValue != null && elementIdValue != ElementId.InvalidElementId)
                            {
                                rules.MainRules.Add(
                                    ParameterFilterRuleFactory.CreateEqualsRule(parameter.Id, elementIdValue));
                            }
                            else
                            {
                                rules.MainRules.Add(ParameterFilterRuleFactory.CreateEqualsRule(parameter.Id,
                                    parameterColor.Value, true));
                            }
                        }
                        else
                        {
                            rules.MainRules.Add(ParameterFilterRuleFactory.CreateEqualsRule(parameter.Id,
                                parameterColor.Value, true));
                        }

                        // Combines the single rule using the condition's match type.
                        var filter = CreateFilter(rules,
                            condition.ElementApplyFilter.EqualityParametersMatchType);

                        if (filter == null)
                        {
                            continue;
                        }

                        try
                        {
                            ParameterFilterElement parameterFilterElement = null;
                            // Same reuse-or-create logic as the standard branch, keyed by the
                            // final filter name.
                            if (config.IsOverwriteExistingFilters)
                            {
                                var existParameterFilter =
                                    parameterFilterElements.FirstOrDefault(i => i.Name == filterName);
                                if (existParameterFilter != null)
                                {
                                    existParameterFilter.SetCategories(categories);
                                    existParameterFilter.SetElementFilter(filter);
                                    parameterFilterElement = existParameterFilter;
                                }
                            }

                            if (parameterFilterElement == null)
                            {
                                parameterFilterElement = ParameterFilterElement.Create(
                                    _doc,
                                    filterName,
                                    categories,
                                    filter);
                                parameterFilterElements.Add(parameterFilterElement);
                            }

                            if (!templateView.GetFilters().Contains(parameterFilterElement.Id))
                                templateView.AddFilter(parameterFilterElement.Id);

                            // Patterns come from the row, with the document's first fill pattern
                            // standing in for an empty one.
                            var fillId = parameterColor.FillPattern.IsEmpty
                                ? _firstPatternId
                                : parameterColor.FillPattern.ElementId;

                            var lineId = parameterColor.LinePattern.ElementId;

                            // Color, edge color and transparency come from the row, while the zone
                            // comes from the condition as a whole.
                            templateView.SetFilterOverrides(
                                parameterFilterElement.Id,
                                GetOverrideGraphicSettings(
                                    view.GetElementOverrides(parameterFilterElement.Id),
                                    fillId,
                                    lineId,
                                    parameterColor.Color.GetRevitColor(),
                                    parameterColor.ColorEdges.GetRevitColor(),
                                    parameterColor.Transparency,
                                    condition.ColorizeZone));
                        }
                        catch (Exception ex)
                        {
                            // Reports the one compared parameter when Revit rejects it for the
                            // filter's categories.
                            if (ex is Autodesk.Revit.Exceptions.ArgumentException &&
                                ex.Message.Contains(
                                    "One of the given rules refers to a parameter that does not apply to this filter's categories"))
                            {
                                resultService.Add(Language.GetItem("t21"), parameter.Definition.Name,
                                    ResultItemType.Error);
                            }
                        }
                    }
                }
            }

            // Настройка отображения визуального стиля
            if (config.ChangeViewDisplayStyle)
                if (templateView.CanModifyDisplayStyle())
                    templateView.DisplayStyle = DisplayStyle.ShadingWithEdges;
        }

        /// <summary>
        /// Создает список основных и подправил на основе заданных примарических значений (фильтров "равно")
        /// </summary>
        /// <param name="elementApplyFilter">Фильтр выбора доступных элементов</param>
        /// <param name="parameters">Список параметров участвующих в фильтрации</param>
        private RulesResult CreateRules(
            ElementApplyFilter elementApplyFilter,
            Dictionary<string, Parameter> parameters)
        {
            // Produces two sets of rules: main rules with one value each, and OR subsets for
            // parameters with several values. CreateFilter later combines them.
            var result = new RulesResult();
            // Built-in categories are passed down for element id lookups in GetFilterRule.
            var categories = elementApplyFilter.Categories.Select(c => c.SourceBuiltInCategory).ToList();

            var equalityParameters = new List<EqualityParameterValue>();
            foreach (var equalityValue in elementApplyFilter.EqualityParameters)
            {
                // Groups are flattened one level: a group adds its sub-conditions and not itself.
                // Sub-conditions are not checked for nested groups.
                if (equalityValue.IsGroup)
                    equalityParameters.AddRange(equalityValue.SubConditions);
                else
                    equalityParameters.Add(equalityValue);
            }

            // Основные фильтры
            foreach (var equalityParameter in equalityParameters)
            {
                // Several values for one parameter become alternatives. For example, Name with
                // values A and B gives the subset (Name = A, Name = B), which is later combined
                // with OR.
                if (equalityParameter.Values.Count > 1)
                {
                    // Под-группа фильтров с подстановкой "ИЛИ" между фильтрами, сформированными по равенству
                    var subSet = new List<FilterRule>();
                    foreach (var value in equalityParameter.Values)
                    {
                        var filterRule = GetFilterRule(
                            categories,
                            parameters,
                            equalityParameter.Name,
                            value,
                            equalityParameter.StringValues,
                            equalityParameter.EqualityType);
                        // A value that fails to produce a rule is dropped, so the subset can end
                        // up empty. CreateFilter then discards it.
                        if (filterRule == null)
                        {
                            continue;
                        }

                        subSet.Add(filterRule);
                    }

                    result.SubSetRules.Add(subSet);
                }
                else
                {
                    // A parameter with no values contributes no rule.
                    if (equalityParameter.Values.Count == 0)
                        continue;

                    var filterRule = GetFilterRule(
                        categories,
                        parameters,
                        equalityParameter.Name,
                        equalityParameter.Values.First(),
                        equalityParameter.StringValues,
                        equalityParameter.EqualityType);

                    if (filterRule == null)
                    {
                        continue;
                    }

                    // A single-value parameter goes into the main rules, which are combined
                    // according to the match type.
                    result.MainRules.Add(filterRule);
                }
            }

            return result;
        }

        private FilterRule GetFilterRule(
            IList<BuiltInCategory> categories,
            Dictionary<string, Parameter> parameters,
            string parameterName,
            string parameterValue,
            string fullFilterValue,
            ParameterEqualityType compareType)
        {
            // Checks run in order: unknown parameter, empty value, then the unsupported BeginWith
            // type. Each logs a localized error to _resultService and returns null, and callers
            // skip a null rule.
            if (!parameters.TryGetValue(parameterName, out var parameter))
            {
                _resultService.Add(
                    string.Format(Language.GetItem("e2"), parameterName),
                    ResultItemType.Error);
                return null;
            }

            if (string.IsNullOrEmpty(parameterValue))
            {
                _resultService.Add(
                    string.Format(Language.GetItem("e3"), fullFilterValue),
                    ResultItemType.Error);
                return null;
            }

            if (compareType == ParameterEqualityType.BeginWith)
            {
                _resultService.Add(
                    string.Format(Language.GetItem("e4"), fullFilterValue),
                    ResultItemType.Error);
                return null;
            }

            // Each ordered comparison tries, in turn, a double converted from the parameter's
            // display units, an integer, an element id lookup, and finally a case-sensitive text
            // rule. For example, a length parameter shown in millimetres with value "1500" becomes
            // 4.9213 feet internally, compared with a tolerance of 0.001.
            switch (compareType)
            {
                case ParameterEqualityType.Greater:
                    // Больше
                    if (parameter.StorageType == StorageType.Double
                        && String.TryToDouble(parameterValue, out var greaterDoubleCoefficient))
                    {
                        var value = UnitUtils.ConvertToInternalUnits(greaterDoubleCoefficient, parameter.GetUnitTypeId());
                        return ParameterFilterRuleFactory.CreateGreaterRule(parameter.Id, value, 0.001);
                    }

                    if (parameter.StorageType == StorageType.Integer && int.TryParse(parameterValue, out var greaterint))
                    {
                        return ParameterFilterRuleFactory.CreateGreaterRule(parameter.Id, greaterint);
                    }

                    {
                        // The element id lookup runs only for ElementId parameters. A null result,
                        // or any other storage type left at this point, falls back to the text
                        // rule.
                        ElementId elementIdValue = null;
                        if (parameter.StorageType == StorageType.ElementId)
                        {
                            elementIdValue = _getElementService.GetParameterElementIdValue(
                                categories,
                                parameterName,
                                parameterValue);
                        }

                        if (elementIdValue != null)
                        {
                            return ParameterFilterRuleFactory.CreateGreaterRule(
                                parameter.Id,
                                elementIdValue);
                        }

                        // Reached as well by a Double or Integer parameter whose text does not
                        // parse as a number.
                        return ParameterFilterRuleFactory.CreateGreaterRule(
                            parameter.Id, parameterValue, true);
                    }

                case ParameterEqualityType.GreaterOrEqual:
                    // Больше или равно
                    if (parameter.StorageType == StorageType.Double
                        && String.TryToDouble(parameterValue, out var greaterOrEqualDoubleCoefficient))
                    {
                        var value = UnitUtils.ConvertToInternalUnits(greaterOrEqualDoubleCoefficient, parameter.GetUnitTypeId());
                        return ParameterFilterRuleFactory.CreateGreaterOrEqualRule(parameter.Id, value, 0.001);
                    }

                    if (parameter.StorageType == StorageType.Integer
                        && int.TryParse(parameterValue, out var greaterOrEqualint))
                    {
                        return ParameterFilterRuleFactory.CreateGreaterOrEqualRule(parameter.Id, greaterOrEqualint);
                    }

                    {
                        ElementId elementIdValue = null;
                        if (parameter.StorageType == StorageType.ElementId)
                        {
                            elementIdValue = _getElementService.GetParameterElementIdValue(
                                categories,
                                parameterName,
                                parameterValue);
                        }

                        if (elementIdValue != null)
                        {
                            return ParameterFilterRuleFactory.CreateGreaterOrEqualRule(
                                parameter.Id,
                                elementIdValue);
                        }

                        return ParameterFilterRuleFactory.CreateGreaterOrEqualRule(
                            parameter.Id, parameterValue, true);
                    }

                case ParameterEqualityType.Less:
                    // Меньше
                    if (parameter.StorageType == StorageType.Double
                        && String.TryToDouble(parameterValue, out var lessDoubleCoefficient))
                    {
                        var value = UnitUtils.ConvertToInternalUnits(lessDoubleCoefficient, parameter.GetUnitTypeId());
                        return ParameterFilterRuleFactory.CreateLessRule(parameter.Id, value, 0.001);
                    }

                    if (parameter.StorageType == StorageType.Integer && int.TryParse(parameterValue, out var lessint))
                    {
                        return ParameterFilterRuleFactory.CreateLessRule(parameter.Id, lessint);
                    }

                    {
                        ElementId elementIdValue = null;
                        if (parameter.StorageType == StorageType.ElementId)
                        {
                            elementIdValue = _getElementService.GetParameterElementIdValue(
                                categories,
                                parameterName,
                                parameterValue);
                        }

                        if (elementIdValue != null)
                        {
                            return ParameterFilterRuleFactory.CreateLessRule(
                                parameter.Id,
                                elementIdValue);
                        }

                        return ParameterFilterRuleFactory.CreateLessRule(
                            parameter.Id, parameterValue, true);
                    }

                case ParameterEqualityType.LessOrEqual:
                    // Меньше или равно
                    if (parameter.StorageType == StorageType.Double
                        && String.TryToDouble(parameterValue, out var lessOrEqualDoubleCoefficient))
                    {
                        var value = UnitUtils.ConvertToInternalUnits(lessOrEqualDoubleCoefficient, parameter.GetUnitTypeId());
                        return ParameterFilterRuleFactory.CreateLessOrEqualRule(parameter.Id, value, 0.001);
                    }

                    if (parameter.StorageType == StorageType.Integer
                        && int.TryParse(parameterValue, out var lessOrEqualint))
                    {
                        return ParameterFilterRuleFactory.CreateLessOrEqualRule(parameter.Id, lessOrEqualint);
                    }

                    {
                        ElementId elementIdValue = null;
                        if (parameter.StorageType == StorageType.ElementId)
                        {
                            elementIdValue = _getElementService.GetParameterElementIdValue(
                                categories,
                                parameterName,
                                parameterValue);
                        }

                        if (elementIdValue != null)
                        {
                            return ParameterFilterRuleFactory.CreateLessOrEqualRule(
                                parameter.Id,
                                elementIdValue);
                        }

                        return ParameterFilterRuleFactory.CreateLessOrEqualRule(
                            parameter.Id, parameterValue, true);
                    }

                case ParameterEqualityType.NotEquals:
                    // Не равно
                    if (parameter.StorageType == StorageType.Double
                        && String.TryToDouble(parameterValue, out var notEqDoubleCoefficient))
                    {
                        var value = UnitUtils.ConvertToInternalUnits(notEqDoubleCoefficient, parameter.GetUnitTypeId());
                        return ParameterFilterRuleFactory.CreateNotEqualsRule(parameter.Id, value, 0.001);
                    }

                    if (parameter.StorageType == StorageType.Integer && int.TryParse(parameterValue, out var notEqint))
                    {
                        return ParameterFilterRuleFactory.CreateNotEqualsRule(parameter.Id, notEqint);
                    }

                    {
                        ElementId elementIdValue = null;
                        if (parameter.StorageType == StorageType.ElementId)
                        {
                            elementIdValue = _getElementService.GetParameterElementIdValue(
                                categories,
                                parameterName,
                                parameterValue);
                        }

                        if (elementIdValue != null)
                        {
                            return ParameterFilterRuleFactory.CreateNotEqualsRule(
                                parameter.Id,
                                elementIdValue);
                        }

                        return ParameterFilterRuleFactory.CreateNotEqualsRule(parameter.Id, parameterValue, true);
                    }

                // Contains and NotContains always build text rules, whatever the parameter's
                // storage type.
                case ParameterEqualityType.Contains:
                    // Содержит
                    return ParameterFilterRuleFactory.CreateContainsRule(parameter.Id, parameterValue, true);
                case ParameterEqualityType.NotContains:
                    // Не содержит
                    return ParameterFilterRuleFactory.CreateNotContainsRule(parameter.Id, parameterValue, true);
                // Equals, and any comparison type not listed above, take this branch.
                default:
                    // Равно = Equal
                    if (parameter.StorageType == StorageType.Double
                        && String.TryToDouble(parameterValue, out var equalDoubleCoefficient))
                    {
                        var value = UnitUtils.ConvertToInternalUnits(equalDoubleCoefficient, parameter.GetUnitTypeId());
                        return ParameterFilterRuleFactory.CreateEqualsRule(parameter.Id, value, 0.001);
                    }

                    if (parameter.StorageType == StorageType.Integer && int.TryParse(parameterValue, out var equalInt))
                    {
                        return ParameterFilterRuleFactory.CreateEqualsRule(parameter.Id, equalInt);
                    }

                    {
                        ElementId elementIdValue = null;
                        if (parameter.StorageType == StorageType.ElementId)
                        {
                            elementIdValue = _getElementService.GetParameterElementIdValue(
                                categories,
                                parameterName,
                                parameterValue);
                        }

                        if (elementIdValue != null)
                        {
                            return ParameterFilterRuleFactory.CreateEqualsRule(
                                parameter.Id,
                                elementIdValue);
                        }

                        return ParameterFilterRuleFactory.CreateEqualsRule(
                            parameter.Id, parameterValue, true);
                    }
            }
        }

        private ElementFilter CreateElementFilterFromFilterRules(
            List<FilterRule> rules,
            AndOr allAny,
            List<ElementFilter> additionalFilters = null)
        {
            // Wraps each rule in a parameter filter, appends any prebuilt filters, and returns
            // null when the result is empty. For example, two main rules plus one OR subset under
            // And give a LogicalAndFilter of three filters.
            var filters = new List<ElementFilter>();
            foreach (var filterRule in rules)
            {
                var parameterFilter = new ElementParameterFilter(filterRule);
                filters.Add(parameterFilter);
            }

            if (additionalFilters != null)
            {
                filters.AddRange(additionalFilters);
            }

            if (!filters.Any())
                return null;

            // The cast makes both branches of the conditional the same type.
            ElementFilter elementFilter = allAny == AndOr.Or
                ? new LogicalOrFilter(filters)
                : (ElementFilter)new LogicalAndFilter(filters);
            return elementFilter;
        }

        /// <summary>
        /// Each OR subset becomes one OR filter, and the main rules are then combined with those
        /// subset filters under the match type. For example, with And: Mark = 1 AND (Name = A OR
        /// Name = B).
        /// </summary>
        private ElementFilter CreateFilter(RulesResult rulesResult, AndOr allAny)
        {
            var subFilters = new List<ElementFilter>();
            foreach (var subSetRule in rulesResult.SubSetRules)
            {
                var subFilter = CreateElementFilterFromFilterRules(subSetRule, AndOr.Or);
                if (subFilter != null)
                    subFilters.Add(subFilter);
            }

            return CreateElementFilterFromFilterRules(rulesResult.MainRules, allAny, subFilters);
        }

        /// <summary>
        /// Получение уникального имени не совпадающего с именами из отдельного списка
        /// </summary>
        /// <param name="currentName">Имя для проверки</param>
        /// <param name="existedNames">Список существующих имен</param>
        private string GetUniqueName(string currentName, HashSet<string> existedNames)
        {
            // The suffix always attaches to the original name and counts up from 1. For example,
            // with "X" and "X_1" taken, the result is "X_2". The result is not added to the set,
            // so callers record it themselves.
            string newName = currentName;
            var n = 1;
            while (existedNames.Contains(newName))
            {
                newName = $"{currentName}_{n}";
                n++;
            }

            return newName;
        }

        // Формирование Выражения "Переопределение графики" для выделения элемента цветом, штриховкой, линией и прозрачностью
        private OverrideGraphicSettings GetOverrideGraphicSettings(
            OverrideGraphicSettings overrideGraphicSettings,
            ElementId patternId,
            ElementId lineId,
            Color color,
            Color colorEdges,
            int transparency,
            ColorizeZone colorizeZone)
        {
            // All sets surface and cut patterns, line color, line pattern and transparency.
            // Edges sets only line color and pattern. Zone sets only patterns
            // and transparency. Any other zone changes nothing.
            if (colorizeZone == ColorizeZone.All)
            {
                // Foreground and background get the same color and pattern on both surfaces and
                // cuts.
                overrideGraphicSettings.SetSurfaceForegroundPatternColor(color);
                overrideGraphicSettings.SetSurfaceForegroundPatternId(patternId);
                overrideGraphicSettings.SetSurfaceBackgroundPatternColor(color);
                overrideGraphicSettings.SetSurfaceBackgroundPatternId(patternId);
                overrideGraphicSettings.SetCutForegroundPatternId(patternId);
                overrideGraphicSettings.SetCutForegroundPatternColor(color);
                overrideGraphicSettings.SetCutBackgroundPatternId(patternId);
                overrideGraphicSettings.SetCutBackgroundPatternColor(color);
                // Edge color and line pattern are set for both cut and projection lines.
                overrideGraphicSettings.SetCutLineColor(colorEdges);
                overrideGraphicSettings.SetProjectionLineColor(colorEdges);
                overrideGraphicSettings.SetCutLinePatternId(lineId);
                overrideGraphicSettings.SetProjectionLinePatternId(lineId);
                // Transparency is passed through unchanged. Revit accepts values from 0 to 100.
                overrideGraphicSettings.SetSurfaceTransparency(transparency);
            }
            else if (colorizeZone == ColorizeZone.Edges)
            {
                // Surface and cut fills are left as they were in the incoming settings.
                overrideGraphicSettings.SetCutLineColor(colorEdges);
                overrideGraphicSettings.SetProjectionLineColor(colorEdges);
                overrideGraphicSettings.SetCutLinePatternId(lineId);
                overrideGraphicSettings.SetProjectionLinePatternId(lineId);
            }
            else if (colorizeZone == ColorizeZone.Zone)
            {
                // Line colors and line patterns are left as they were in the incoming settings.
                overrideGraphicSettings.SetSurfaceForegroundPatternColor(color);
                overrideGraphicSettings.SetSurfaceForegroundPatternId(patternId);
                overrideGraphicSettings.SetSurfaceBackgroundPatternColor(color);
                overrideGraphicSettings.SetSurfaceBackgroundPatternId(patternId);
                overrideGraphicSettings.SetCutForegroundPatternColor(color);
                overrideGraphicSettings.SetCutForegroundPatternId(patternId);
                overrideGraphicSettings.SetCutBackgroundPatternColor(color);
                overrideGraphicSettings.SetCutBackgroundPatternId(patternId);
                overrideGraphicSettings.SetSurfaceTransparency(transparency);
            }

            // The incoming object is changed in place and returned. Callers pass the current
            // overrides, so settings outside the chosen zone are kept.
            return overrideGraphicSettings;
        }
    }
}
