/*
 * Applies color overrides to Revit elements, either as per-element graphic overrides in a list of
 * views or as parameter filters added to view templates. Each public operation walks the
 * configuration's conditions and gets matching elements or parameters through GetElementService. A
 * StandardCondition uses one fixed set of colors and patterns, while a ByParameterValuesCondition
 * supplies colors per element or per listed parameter value. Filters are built from CreateRules,
 * or from a single equality rule, through CreateFilter and CreateElementFilterFromFilterRules, and
 * GetOverrideGraphicSettings turns the colors into override settings on both paths. The Views list
 * is the shared state: it starts empty and must be filled before ColorizeElements, CreateTemplate
 * or StandardColorSchema has any view to work on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia;
using RenbeRia.Enums;
using RenbeRia.Models;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Windows;
using mprColorizer.Enums;
using mprColorizer.Extensions;
using mprColorizer.Models;
using String = ModPlusAPI.IO.String;

namespace mprColorizer.Services
{
    /// <summary>
    /// Methods for colorize source code elements
    /// </summary>
    public class ColorizeService
    {
        /// <summary>
        /// The active document, captured once at construction; every collector, category lookup and
        /// filter creation in this class runs against it.
        /// </summary>
        private readonly Document _doc;
        /// <summary>
        /// Finds elements and parameters that match an ElementApplyFilter; every public method goes
        /// through it.
        /// </summary>
        private readonly GetElementService _getElementService;
        /// <summary>
        /// Receives the errors raised while building single filter rules in GetFilterRule; the
        /// template methods report their other errors through the result service passed to them
        /// instead.
        /// </summary>
        private readonly ModPlusAPI.Services.ResultService _resultService;
        /// <summary>
        /// Id of the first FillPatternElement returned by the collector, or InvalidElementId when
        /// the document has none; used whenever a condition leaves its fill pattern unset.
        /// </summary>
        private readonly ElementId _firstPatternId;

        /// <summary>
        /// Colorize Revit elements service
        /// </summary>
        /// <param name="resultService">Result service for save messages and show in result dialog window</param>
        public ColorizeService(ModPlusAPI.Services.ResultService resultService)
        {
            // Requires an active UI document at construction; because the field is readonly, the
            // service stays bound to that document for its whole life.
            _doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            _resultService = resultService;
            _getElementService = new GetElementService();
            // Starts empty; callers must add the target views before colorizing, resetting or
            // creating templates, otherwise those loops have no view to act on.
            Views = new List<View>();

            // The lookup runs once per service instance, so all conditions and all views share the
            // same fallback pattern.
            _firstPatternId = new FilteredElementCollector(_doc)
                                  .OfClass(typeof(FillPatternElement)).OfType<FillPatternElement>()
                                  .FirstOrDefault()?.Id
                              ?? ElementId.InvalidElementId;
        }

        /// <summary>
        /// Представления, в которых выполняется перекраска
        /// </summary>
        public List<View> Views { get; }

        /// <summary>
        /// Выбрать элементы из конфигурации
        /// </summary>
        /// <param name="config">Конфигурация</param>
        public void SelectElements(Configuration config)
        {
            // Ids from every condition go into one list so a single SetElementIds call replaces
            // the selection; an element matched by two conditions is added twice.
            var elementsIds = new List<ElementId>();
            foreach (var condition in config.Conditions)
            {
                // Only the current view is searched here, unlike the colorize and reset methods,
                // which search the Views list.
                var elements = _getElementService.GetElementsByFilterInCurrentView(condition.ElementApplyFilter);

                if (!elements.Any())
                    continue;

                elementsIds.AddRange(elements.Select(e => e.Id));
            }

            // When no condition matched anything, the selection is left as it was and a localized
            // alert keyed "t28" is shown instead.
            if (elementsIds.Any())
            {
                // SetElementIds replaces the current selection, then ShowElements brings the same
                // elements into view.
                ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(elementsIds);
                ModPlus.UiApplication.ActiveUIDocument.ShowElements(elementsIds);
            }
            else
                MessageBox.Show(Language.GetItem("t28"), MessageBoxIcon.Alert);
        }

        /// <summary>
        /// Выбрать элементы из условия
        /// </summary>
        /// <param name="condition">Условие</param>
        public void SelectElements(BaseCondition condition)
        {
            // Same lookup as the configuration overload but for a single condition, still limited
            // to the current view.
            var elements = _getElementService.GetElementsByFilterInCurrentView(condition.ElementApplyFilter);

            if (elements.Any())
            {
                // The id list is built separately for each call; both calls receive the same ids.
                ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(elements.Select(e => e.Id).ToList());
                ModPlus.UiApplication.ActiveUIDocument.ShowElements(elements.Select(e => e.Id).ToList());
            }
            else
                MessageBox.Show(Language.GetItem("t28"), MessageBoxIcon.Alert);
        }

        /// <summary>
        /// Перекрасить элементы
        /// </summary>
        /// <param name="config">Конфигурация</param>
        public void ColorizeElements(Configuration config)
        {
            /*
             * Каждое условие независимо от других.
             * Таким образом когда одно условие не срабатывает - следующие могут перекрасить элемент.
             * В итоге цвет элемента может быть цветом не первого условия, а последнего сработавшего
             */
            foreach (var condition in config.Conditions)
            {
                // The lookup receives the whole Views list; each returned element is then
                // overridden in every view of that list.
                var elements = _getElementService.GetElementsByFilterInViews(condition.ElementApplyFilter, Views);

                if (!elements.Any())
                    continue;

                // A StandardCondition applies one fixed set of colors, patterns, transparency and
                // zone to every matched element.
                if (condition is StandardCondition standardCondition)
                {
                    foreach (var element in elements)
                    {
                        foreach (var view in Views)
                        {
                            // Starting from the view's current overrides means fields outside the
                            // condition's colorize zone survive: an Edges condition changes only
                            // line color and pattern and keeps any fill set earlier by another
                            // condition.
                            view.SetElementOverrides(
                                element.Id,
                                GetOverrideGraphicSettings(
                                    view.GetElementOverrides(element.Id),
                                    standardCondition.FillPattern.ElementId,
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
                    // Here the color is computed per element; elements for which GetColor returns
                    // null are left untouched in every view.
                    foreach (var element in elements)
                    {
                        var color = byParameterValuesCondition.GetColor(element);

                        if (!color.HasValue)
                            continue;

                        // Unset values fall back: the fill pattern to the document's first fill
                        // pattern, the line pattern to InvalidElementId, the edge color to the
                        // fill color, so an element without an edge color gets edges in its fill
                        // color.
                        var colorizeFillPattern = byParameterValuesCondition.GetFillPattern(element)?.Id ?? _firstPatternId;
                        var colorizeLinePattern = byParameterValuesCondition.GetLinePattern(element)?.Id ?? ElementId.InvalidElementId;
                        var colorEdges = byParameterValuesCondition.GetColorEdges(element) ?? color.Value;
                        // Transparency has no fallback; whatever GetTransparency returns is passed
                        // on unchanged.
                        var transparency = byParameterValuesCondition.GetTransparency(element);

                        // The per-element values are computed once, then written to each view
                        // merged with that view's existing overrides for the element.
                        foreach (var view in Views)
                        {
                            view.SetElementOverrides(
                                element.Id,
                                GetOverrideGraphicSettings(
                                    view.GetElementOverrides(element.Id),
                                    colorizeFillPattern, 
                                    colorizeLinePattern, 
                                    color.Value.GetRevitColor(),
                                    colorEdges.GetRevitColor(),
                                    transparency, 
                                    condition.ColorizeZone));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Создать шаблоны или добавить фильтры к существующим
        /// </summary>
        /// <param name="config">Конфигурация</param>
        /// <param name="resultService">Сервис вывода сообщений</param>
        public void CreateTemplate(Configuration config, ModPlusAPI.Services.ResultService resultService)
        {
            // With no conditions nothing is created, not even a new template.
            if (!config.Conditions.Any())
                return;

            var existedFilterNames = new HashSet<string>();
            // existedFilterNames here collects the names of view templates, non-type View elements
            // with IsTemplate set; it only serves to make new template names unique and is not
            // passed to the filter code.
            foreach (var name in new FilteredElementCollector(_doc)
                         .WhereElementIsNotElementType()
                         .OfClass(typeof(View))
                         .OfType<View>()
                         .Where(v => v.IsTemplate).Select(i => i.Name))
            {
                existedFilterNames.Add(name);
            }

            // SetPropertiesToTemplate is called once per view and collects the document's filters
            // again on each call.
            foreach (var view in Views)
            {
                View modifiableView = null;
                // In AddFilterToExist mode the view's assigned template is edited when there is
                // one, which also affects every other view using that template; without a template
                // the filters go straight onto the view itself.
                if (config.TemplateMode == TemplateMode.AddFilterToExist)
                {
                    modifiableView = view.ViewTemplateId == ElementId.InvalidElementId
                        ? view
                        : _doc.GetElement(view.ViewTemplateId) as View;
                }
                else if (config.TemplateMode == TemplateMode.CreateNew)
                {
                    // In CreateNew mode a new template is made from the view's current settings.
                    modifiableView = view.CreateViewTemplate();

                    // убираем все фильтры
                    modifiableView.GetFilters().ToList().ForEach(f => modifiableView.RemoveFilter(f));

                    // Template names start at "mprColorizer" and get numbered suffixes: with
                    // "mprColorizer" and "mprColorizer_1" taken the result is "mprColorizer_2".
                    // Adding the chosen name keeps two views of the same run from getting the same
                    // template name.
                    var viewTemplateName = GetUniqueName("mprColorizer", existedFilterNames);
                    modifiableView.Name = viewTemplateName;
                    existedFilterNames.Add(viewTemplateName);

                    // Assigning the new template to the source view makes the filters added below
                    // take effect in that view.
                    view.ViewTemplateId = modifiableView.Id;
                }

                // Filters and overrides are written to the first argument; the original view is
                // only read, for filter overrides in the by-parameter branch.
                SetPropertiesToTemplate(modifiableView, view, config, resultService);
            }
        }

        /// <summary>
        /// Обнулить перекраску
        /// </summary>
        /// <param name="config">Конфигурация</param>
        public void StandardColorSchema(Configuration config)
        {
            // Only elements that currently match some condition lose their overrides; elements
            // colorized earlier that no longer match keep their colors.
            foreach (var condition in config.Conditions)
            {
                var elements = _getElementService.GetElementsByFilterInViews(condition.ElementApplyFilter, Views);

                if (!elements.Any())
                    continue;

                // A default OverrideGraphicSettings carries no overrides, so writing it clears
                // every element override in the view, including ones not set by this service; one
                // instance is reused for all elements of a condition.
                var overrideGraphicSettings = new OverrideGraphicSettings();

                foreach (var element in elements)
                {
                    foreach (var view in Views)
                        view.SetElementOverrides(element.Id, overrideGraphicSettings);
                }
            }
        }

        /// <summary>
        /// Adds one filter per StandardCondition and one per non-empty value of each
        /// ByParameterValuesCondition to templateView, each with its graphic overrides, then
        /// optionally changes the display style. Filters are matched by name so the overwrite
        /// setting can update existing ones instead of creating new ones.
        /// </summary>
        private void SetPropertiesToTemplate(
            View templateView,
            View view,
            Configuration config,
            ModPlusAPI.Services.ResultService resultService)
        {
            // Fetched once per call; filters created during the call are appended, so a later
            // condition with the same name in overwrite mode reuses them instead of creating
            // another.
            var parameterFilterElements = new FilteredElementCollector(_doc)
                .OfClass(typeof(ParameterFilterElement))
                .OfType<ParameterFilterElement>().ToList();

            // This set holds filter names and grows as names are chosen, so in non-overwrite mode
            // two conditions of one call never get the same name.
            var existedFilterNames = new HashSet<string>();
            foreach (var name in parameterFilterElements.Select(i => i.Name))
            {
                existedFilterNames.Add(name);
            }

            foreach (var condition in config.Conditions)
            {
                if (condition is StandardCondition standardCondition)
                {
                    // Parameters found on the filter's elements, keyed by name; CreateRules looks
                    // parameter names up in this dictionary.
                    var parameters = _getElementService.GetParametersFromElements(condition.ElementApplyFilter);

                    // Every category of the condition becomes a filter category; the rule
                    // parameters must apply to all of them, otherwise filter creation throws the
                    // exception handled below.
                    var categoryIds = condition.ElementApplyFilter.Categories
                        .Select(i => Category.GetCategory(_doc, i.SourceBuiltInCategory).Id).ToList();

                    // Conditions without a FilterName share the default name, so in non-overwrite
                    // mode they come out as mprColorizer_Filter, mprColorizer_Filter_1 and so on.
                    var filterName = string.IsNullOrEmpty(standardCondition.FilterName)
                        ? "mprColorizer_Filter"
                        : standardCondition.FilterName;

                    // In overwrite mode the name is kept as is, so an existing filter with exactly
                    // that name is found and updated below.
                    if (!config.IsOverwriteExistingFilters)
                        filterName = GetUniqueName(filterName, existedFilterNames);

                    existedFilterNames.Add(filterName);

                    // A failing rule is reported and dropped; if no rule survives, CreateFilter
                    // returns null and the condition gets no filter.
                    var rulesResult = CreateRules(condition.ElementApplyFilter, parameters);
                    var elementFilter = CreateFilter(rulesResult, condition.ElementApplyFilter.EqualityParametersMatchType);

                    if (elementFilter is null)
                        continue;

                    // Создание и применение фильтров
                    try
                    {
                        ParameterFilterElement filter = null;
                        if (config.IsOverwriteExistingFilters)
                        {
                            /*
                             * Вариант переопределения существующих фильтров - проверить наличие так как по новому
                             * и если есть - переопределить, иначе - создать новый, чтобы будучи примененным к выбранным
                             * видам - перезаписался бы собой.
                             * В противном случае будет несколько одинраковых фильтров и они затрут перекраску друг друга
                             */
                            var existed = parameterFilterElements.FirstOrDefault(i => i.Name == filterName);
                            if (existed is not null)
                            {
                                // Updating categories and element filter keeps the filter's id, so
                                // templates already using it stay attached and pick up the new
                                // rules.
                                existed.SetCategories(categoryIds);
                                existed.SetElementFilter(elementFilter);
                                filter = existed;
                            }
                        }

                        if (filter is null)
                        {
                            // Reached for every name in non-overwrite mode, and in overwrite mode
                            // when no filter with that name exists yet.
                            filter = ParameterFilterElement.Create(_doc, filterName, categoryIds, elementFilter);

                            parameterFilterElements.Add(filter);
                        }

                        // The contains check keeps a reused filter from being added to the
                        // template a second time.
                        if (!templateView.GetFilters().Contains(filter.Id))
                            templateView.AddFilter(filter.Id);

                        // An empty fill pattern falls back to the document's first fill pattern;
                        // the line pattern has no fallback.
                        var colorizeFillPattern = standardCondition.FillPattern.IsEmpty
                            ? _firstPatternId
                            : standardCondition.FillPattern.ElementId;
                        var colorizeLinePattern = standardCondition.LinePattern.ElementId;

                        // The template's current overrides for this filter are the starting point,
                        // so a reused filter keeps its settings outside the condition's colorize
                        // zone.
                        templateView.SetFilterOverrides(
                            filter.Id,
                            GetOverrideGraphicSettings(
                                templateView.GetElementOverrides(filter.Id),
                                colorizeFillPattern,
                                colorizeLinePattern,
                                standardCondition.Color.GetRevitColor(),
                                standardCondition.ColorEdges.GetRevitColor(),
                                standardCondition.Transparency,
                                condition.ColorizeZone));
                    }
                    catch (Exception e)
                    {
                        /*
                         * Выводим уникальные имена параметров с такими именами параметров не подходящих для
                         * выбранных категорий - опишем в документации
                         */
                        if (e is Autodesk.Revit.Exceptions.ArgumentException
                            && e.Message.Contains(
                                "One of the given rules refers to a parameter that does not apply to this filter's categories"))
                        {
                            // Every parameter name in the condition's dictionary is reported, not
                            // only the rejected one. An exception of another type or message is
                            // caught with no report, and the loop moves on to the next condition.
                            foreach (var name in parameters.Select(t => t.Key))
                            {
                                resultService.Add(Language.GetItem("t21"), name, ModPlusAPI.Enums.ResultItemType.Error);
                            }
                        }
                    }
                }
                else if (condition is ByParameterValuesCondition byParameterValuesCondition)
                {
                    /*
                     * Несколько условий по раздным параметрам (параметр1 - фон1, параметр2 - фон 2 и тд)
                     * поэтому для каждого условия по-своему
                     */
                    var parameterName = byParameterValuesCondition.ElementApplyFilter.EqualityParameters
                        .First().Name;
                    // Only the first equality parameter is used for the per-value filters, and
                    // First throws when the list is empty. Its name is read beforehand so the
                    // error below can still name it when the parameter is not found.
                    var parameter = _getElementService.GetParameter(byParameterValuesCondition.ElementApplyFilter);
                    if (parameter is null)
                    {
                        resultService.Add(
                            string.Format(Language.GetItem("e2"), parameterName),
                            ModPlusAPI.Enums.ResultItemType.Error);
                        continue;
                    }

                    // A parameter that cannot be used in filters yields InvalidElementId; the
                    // whole condition is then skipped with one error.
                    var parameterIdInt = _getElementService.GetParameterIdForFilter(parameter);
                    if (parameterIdInt == ElementId.InvalidElementId)
                    {
                        resultService.Add(Language.GetItem("t21"), parameter.Definition.Name, ModPlusAPI.Enums.ResultItemType.Error);
                        continue;
                    }

                    // Computed once and shared by every per-value filter of this condition.
                    var filterCategoryIds = byParameterValuesCondition.ElementApplyFilter.Categories
                        .Select(i => Category.GetCategory(_doc, i.SourceBuiltInCategory).Id).ToList();

                    // Each non-empty value gets its own filter and its own colors; entries with an
                    // empty value are ignored.
                    foreach (var parameterColor in byParameterValuesCondition.ParameterColors
                                 .Where(p => !string.IsNullOrEmpty(p.Value)))
                    {
                        // The generated name joins the category display names, the parameter name
                        // and the value, for example "Walls, Doors - Mark = A".
                        var filterName = $"{string.Join(", ", byParameterValuesCondition.ElementApplyFilter.Categories.Select(c => c.DisplayName))} - {byParameterValuesCondition.ElementApplyFilter.EqualityParameters.First().Name} = {parameterColor.Value}";
                        // In overwrite mode a custom FilterName replaces the generated one
                        // unchanged; otherwise whichever name applies is made unique against the
                        // filter names seen so far.
                        if (config.IsOverwriteExistingFilters)
                        {
                            filterName = string.IsNullOrEmpty(parameterColor.FilterName)
                                ? filterName
                                : parameterColor.FilterName;
                        }
                        else
                        {
                            filterName = string.IsNullOrEmpty(parameterColor.FilterName)
                                ? GetUniqueName(filterName, existedFilterNames)
                                : GetUniqueName(parameterColor.FilterName, existedFilterNames);
                        }

                        existedFilterNames.Add(filterName);

                        // Only MainRules is filled, with exactly one equality rule, so no OR
                        // subset is involved here.
                        var rulesResult = new RulesResult();

                        // Double parameters are compared after conversion with ToInternal, with a
                        // tolerance of 0.001, and integer parameters as whole numbers. An ElementId
                        // parameter falls back to a string rule when its id cannot be resolved.
                        // Every other case becomes a string equality rule on the raw value.
                        if (parameter.StorageType == StorageType.Double
                            && String.TryToDouble(parameterColor.Value, out double d))
                        {
                            var paramValue = d.ToInternal(parameter);
                            rulesResult.MainRules.Add(ParameterFilterRuleFactory.CreateEqualsRule(
                                parameterIdInt,
                                paramValue,
                                0.001));
                        }
                        else if (parameter.StorageType == StorageType.Integer
                                 && int.TryParse(parameterColor.Value, out int i))
                        {
                            rulesResult.MainRules.Add(ParameterFilterRuleFactory.CreateEqualsRule(
                                parameterIdInt,
                                i));
                        }
                        else if (parameter.StorageType == StorageType.ElementId &&
                                 _getElementService.GetParameterElementIdValue(
                                     byParameterValuesCondition.ElementApplyFilter.Categories
                                         .Select(c => c.SourceBuiltInCategory)
                                         .ToList(),
                                     parameter.Definition.Name,
                                     parameterColor.Value) is { } id
                                 && id != ElementId.InvalidElementId)
                        {
                            // A resolved id is compared as an ElementId rule, not as text.
                            rulesResult.MainRules.Add(ParameterFilterRuleFactory.CreateEqualsRule(
                                parameterIdInt,
                                id));
                        }
                        else
                        {
                            rulesResult.MainRules.Add(ParameterFilterRuleFactory.CreateEqualsRule(
                                parameterIdInt,
                                parameterColor.Value));
                        }

                        // Every branch above adds one rule, so the result is never null here; the
                        // match type only decides whether that rule is wrapped in an AND or an OR
                        // filter.
                        var elementFilter = CreateFilter(rulesResult, condition.ElementApplyFilter.EqualityParametersMatchType);
                        if (elementFilter is null)
                            continue;

                        try
                        {
                            ParameterFilterElement filter = null;

                            if (config.IsOverwriteExistingFilters)
                            {
                                // Same reuse rule as for standard conditions: in overwrite mode a
                                // filter with this exact name is updated in place.
                                var existed = parameterFilterElements.FirstOrDefault(i => i.Name == filterName);
                                if (existed is not null)
                                {
                                    existed.SetCategories(filterCategoryIds);
                                    existed.SetElementFilter(elementFilter);
                                    filter = existed;
                                }
                            }

                            if (filter is null)
                            {
                                filter = ParameterFilterElement.Create(
                                    _doc,
                                    filterName,
                                    filterCategoryIds,
                                    elementFilter);

                                // Appending lets a later value or condition with the same name
                                // reuse this filter in overwrite mode.
                                parameterFilterElements.Add(filter);
                            }

                            if (!templateView.GetFilters().Contains(filter.Id))
                                templateView.AddFilter(filter.Id);

                            // Each value entry carries its own patterns, colors and transparency;
                            // only the fill pattern falls back to the document's first pattern.
                            var colorizeFillPattern = parameterColor.FillPattern.IsEmpty
                                ? _firstPatternId
                                : parameterColor.FillPattern.ElementId;
                            var colorizeLinePattern = parameterColor.LinePattern.ElementId;

                            templateView.SetFilterOverrides(
                                filter.Id,
                                GetOverrideGraphicSettings(
                                    view.GetElementOverrides(filter.Id),
                                    colorizeFillPattern,
                                    colorizeLinePattern,
                                    parameterColor.Color.GetRevitColor(),
                                    parameterColor.ColorEdges.GetRevitColor(),
                                    parameterColor.Transparency,
                                    condition.ColorizeZone));
                        }
                        catch (Exception e)
                        {
                            /*
                             * Выводим уникальные имена параметров с такими именами параметров не подходящих для
                             * выбранных категорий - опишем в документации
                             */
                            if (e is Autodesk.Revit.Exceptions.ArgumentException
                                && e.Message.Contains("One of the given rules refers to a parameter that does not apply to this filter's categories"))
                            {
                                // Only the single parameter is reported, since the rule of this
                                // filter uses that parameter alone; other exceptions are caught
                                // with no report.
                                resultService.Add(
                                    Language.GetItem("t21"),
                                    parameter.Definition.Name,
                                    ModPlusAPI.Enums.ResultItemType.Error);
                            }
                        }
                    }
                }
            }

            // Runs once per template after all filters are added, and only when requested and when
            // the view allows its display style to change.
            if (config.ChangeViewDisplayStyle && templateView.CanModifyDisplayStyle())
                templateView.DisplayStyle = DisplayStyle.ShadingWithEdges;
        }

        /// <summary>
        /// Создание подходящих правил (<see cref="FilterRule"/>) для фильтра
        /// </summary>
        /// <param name="elementApplyFilter">Фильтр подходящих элементов</param>
        /// <param name="parameters">Словарь параметров. Ключ - имя параметра.</param>
        /// <remarks>
        /// 
        /// В Revit нельзя создать фильтр, подходящий для условий, имеющих разные значения одного и того же свойства,
        /// например do_not_disturb=1 & do_not_disturb=0 & any. Так как при этом создаётся фильтр, который должен срабатывать
        /// при проверках A & B. Решение данной проблемы:
        /// 
        /// https://knowledge.autodesk.com/ru/support/revit/troubleshooting/caas/sfdcarticles/sfdcarticles/RUS/Creating-a-logical-OR-filter-of-two-element-filters.html
        /// 
        /// добавить в фильтр правил - новую группу правил, по которой создавать левую часть уравнения. Пример приведён здесь
        /// 
        /// https://help.autodesk.com/view/RVT/2023/ENU/?guid=Revit_API_Revit_API_Developers_Guide_Automation_Filters_Introducing_and_Using_ParameterFilterElement_To_create_a_ParameterFilterElement_for_an_AND_filter_html
        /// </remarks>
        private RulesResult CreateRules(
            ElementApplyFilter elementApplyFilter,
            Dictionary<string, Parameter> parameters)
        {
            // Rules that must all hold go to MainRules; a parameter with several values becomes
            // its own list in SubSetRules, later joined with OR, so the parameter may match any of
            // its values.
            var rulesResult = new RulesResult();
            // Passed down so ElementId values can be resolved among elements of these categories.
            var categories = elementApplyFilter.Categories
                .Select(c => c.SourceBuiltInCategory).ToList();

            // Groups are flattened one level: their sub-conditions are treated like top-level
            // parameters and the grouping itself is not kept.
            var equalityParameters = new List<EqualityParameterValue>();
            foreach (var eqParameter in elementApplyFilter.EqualityParameters)
            {
                if (eqParameter.IsGroup)
                    equalityParameters.AddRange(eqParameter.SubConditions);
                else
                    equalityParameters.Add(eqParameter);
            }

            foreach (var eqParameter in equalityParameters)
            {
                // For example, Mark with values A and B yields the subset [Mark = A, Mark = B],
                // while a parameter with a single value yields one main rule.
                if (eqParameter.Values.Count > 1)
                {
                    var subSetRules = new List<FilterRule>();
                    foreach (var eqParameterValue in eqParameter.Values)
                    {
                        var rule = GetFilterRule(
                            categories,
                            parameters,
                            eqParameter.Name,
                            eqParameterValue,
                            eqParameter.StringValues,
                            eqParameter.EqualityType);

                        // A failing value is already reported and skipped; the subset keeps the
                        // others and is added even if empty, in which case CreateFilter drops it.
                        if (rule is null)
                            continue;

                        subSetRules.Add(rule);
                    }

                    rulesResult.SubSetRules.Add(subSetRules);
                }
                else
                {
                    // A parameter without values adds no rule and no message.
                    if (eqParameter.Values.Count == 0)
                        continue;

                    var rule = GetFilterRule(
                        categories,
                        parameters,
                        eqParameter.Name,
                        eqParameter.Values.First(),
                        eqParameter.StringValues,
                        eqParameter.EqualityType);

                    if (rule is null)
                        continue;

                    rulesResult.MainRules.Add(rule);
                }
            }

            return rulesResult;
        }

        /// <summary>
        /// Get a filter rule
        /// </summary>
        /// <param name="categories">A collection of building categories appropriate for the filter</param>
        /// <param name="parameters">Dictionary of parameters. Key - parameter name</param>
        /// <param name="parameterName">Parameter name</param>
        /// <param name="parameterValue">Parameter value</param>
        /// <param name="fullFilterValue">Full filter value. Used when error.</param>
        /// <param name="compareType">A type of comparison for the filter rule</param>
        private FilterRule GetFilterRule(
            IList<BuiltInCategory> categories,
            Dictionary<string, Parameter>parameters,
            string parameterName,
            string parameterValue,
            string fullFilterValue,
            ParameterEqualityType compareType)
        {
            // Checks run in order: parameter known, usable in filters, value not empty, comparison
            // not HasNoValue. The first failure adds a localized error through the constructor's
            // result service and returns null, which the caller skips.
            if (!parameters.TryGetValue(parameterName, out var parameter))
            {
                _resultService.Add(
                    string.Format(Language.GetItem("e2"), parameterName),
                    ModPlusAPI.Enums.ResultItemType.Error);
                return null;
            }

            var parameterIdForFilter = _getElementService.GetParameterIdForFilter(parameter);
            if (parameterIdForFilter == ElementId.InvalidElementId)
            {
                _resultService.Add(Language.GetItem("t21"), parameterName, ModPlusAPI.Enums.ResultItemType.Error);
                return null;
            }

            // The message uses the full filter text, so it shows the whole entry rather than the
            // empty piece.
            if (string.IsNullOrEmpty(parameterValue))
            {
                _resultService.Add(
                    string.Format(Language.GetItem("e3"), fullFilterValue),
                    ModPlusAPI.Enums.ResultItemType.Error);
                return null;
            }

            // HasNoValue is rejected because no value-based rule is built for it here.
            if (compareType == ParameterEqualityType.HasNoValue)
            {
                _resultService.Add(
                    string.Format(Language.GetItem("e4"), fullFilterValue),
                    ModPlusAPI.Enums.ResultItemType.Error);
                return null;
            }

            // The ordered and inequality comparisons try storage types in the same order: Double,
            // Integer, ElementId, then text; a value that does not parse for the parameter's
            // storage type falls through to a string rule.
            switch (compareType)
            {
                case ParameterEqualityType.GreaterThan:
                    if (parameter.StorageType == StorageType.Double
                        && String.TryToDouble(parameterValue, out double doubleGreater))
                    {
                        // The number is read in the parameter's own unit and converted to internal
                        // units, compared with a tolerance of 0.001; for a length in millimetres,
                        // 1000 becomes about 3.28 feet.
                        var v = UnitUtils.ConvertToInternalUnits(doubleGreater, parameter.GetUnitTypeId());
                        return ParameterFilterRuleFactory.CreateGreaterRule(parameterIdForFilter, v, 0.001);
                    }
                    else if (parameter.StorageType == StorageType.Integer
                             && int.TryParse(parameterValue, out int intGreaterValue))
                    {
                        // Integer values need an exact int; "2.5" fails int.TryParse and ends up
                        // as a string rule.
                        return ParameterFilterRuleFactory.CreateGreaterRule(parameterIdForFilter, intGreaterValue);
                    }
                    else if (parameter.StorageType == StorageType.ElementId
                             && _getElementService.GetParameterElementIdValue(
                                 categories,
                                 parameterName,
                                 parameterValue) is { } idValue)
                    {
                        // Any non-null id returned by the lookup is used as is.
                        return ParameterFilterRuleFactory.CreateGreaterRule(parameterIdForFilter, idValue);
                    }
                    else
                    {
                        return ParameterFilterRuleFactory.CreateGreaterRule(parameterIdForFilter, parameterValue);
                    }

                // Same storage-type cascade as GreaterThan, producing greater-or-equal rules.
                case ParameterEqualityType.GreaterOrEqualThan:
                    if (parameter.StorageType == StorageType.Double
                        && String.TryToDouble(parameterValue, out double doubleGreaterOrEqual))
                    {
                        var v = UnitUtils.ConvertToInternalUnits(doubleGreaterOrEqual, parameter.GetUnitTypeId());
                        return ParameterFilterRuleFactory.CreateGreaterOrEqualRule(parameterIdForFilter, v, 0.001);
                    }
                    else if (parameter.StorageType == StorageType.Integer
                             && int.TryParse(parameterValue, out int intGreaterOrEqualValue))
                    {
                        return ParameterFilterRuleFactory.CreateGreaterOrEqualRule(parameterIdForFilter, intGreaterOrEqualValue);
                    }
                    else if (parameter.StorageType == StorageType.ElementId
                             && _getElementService.GetParameterElementIdValue(
                                 categories,
                                 parameterName,
                                 parameterValue) is { } idValue)
                    {
                        return ParameterFilterRuleFactory.CreateGreaterOrEqualRule(parameterIdForFilter, idValue);
                    }
                    else
                    {
                        return ParameterFilterRuleFactory.CreateGreaterOrEqualRule(parameterIdForFilter, parameterValue);
                    }
                // Same cascade, producing less-than rules.
                case ParameterEqualityType.LessThan:
                    if (parameter.StorageType == StorageType.Double
                        && String.TryToDouble(parameterValue, out double doubleLess))
                    {
                        var v = UnitUtils.ConvertToInternalUnits(doubleLess, parameter.GetUnitTypeId());
                        return ParameterFilterRuleFactory.CreateLessRule(parameterIdForFilter, v, 0.001);
                    }
                    else if (parameter.StorageType == StorageType.Integer && int.TryParse(parameterValue, out int intLessValue))
                    {
                        return ParameterFilterRuleFactory.CreateLessRule(parameterIdForFilter, intLessValue);
                    }
                    else if (parameter.StorageType == StorageType.ElementId
                             && _getElementService.GetParameterElementIdValue(
                                 categories,
                                 parameterName,
                                 parameterValue) is { } idValue)
                    {
                        return ParameterFilterRuleFactory.CreateLessRule(parameterIdForFilter, idValue);
                    }
                    else
                    {
                        return ParameterFilterRuleFactory.CreateLessRule(parameterIdForFilter, parameterValue);
                    }
                // Same cascade, producing less-or-equal rules.
                case ParameterEqualityType.LessOrEqualThan:
                    if (parameter.StorageType == StorageType.Double
                        && String.TryToDouble(parameterValue, out double doubleLessOrEqual))
                    {
                        var v = UnitUtils.ConvertToInternalUnits(doubleLessOrEqual, parameter.GetUnitTypeId());
                        return ParameterFilterRuleFactory.CreateLessOrEqualRule(parameterIdForFilter, v, 0.001);
                    }
                    else if (parameter.StorageType == StorageType.Integer
                             && int.TryParse(parameterValue, out int intLessOrEqualValue))
                    {
                        return ParameterFilterRuleFactory.CreateLessOrEqualRule(parameterIdForFilter, intLessOrEqualValue);
                    }
                    else if (parameter.StorageType == StorageType.ElementId
                             && _getElementService.GetParameterElementIdValue(
                                 categories,
                                 parameterName,
                                 parameterValue) is { } idValue)
                    {
                        return ParameterFilterRuleFactory.CreateLessOrEqualRule(parameterIdForFilter, idValue);
                    }
                    else
                    {
                        return ParameterFilterRuleFactory.CreateLessOrEqualRule(parameterIdForFilter, parameterValue);
                    }
                // Same cascade, producing not-equals rules.
                case ParameterEqualityType.Different:
                    if (parameter.StorageType == StorageType.Double
                        && String.TryToDouble(parameterValue, out double doubleDifferentValue))
                    {
                        var v = UnitUtils.ConvertToInternalUnits(doubleDifferentValue, parameter.GetUnitTypeId());
                        return ParameterFilterRuleFactory.CreateNotEqualsRule(parameterIdForFilter, v, 0.001);
                    }
                    else if (parameter.StorageType == StorageType.Integer
                             && int.TryParse(parameterValue, out int intDifferentValue))
                    {
                        return ParameterFilterRuleFactory.CreateNotEqualsRule(parameterIdForFilter, intDifferentValue);
                    }
                    else if (parameter.StorageType == StorageType.ElementId
                             && _getElementService.GetParameterElementIdValue(
                                 categories,
                                 parameterName,
                                 parameterValue) is { } idValue)
                    {
                        return ParameterFilterRuleFactory.CreateNotEqualsRule(parameterIdForFilter, idValue);
                    }
                    else
                    {
                        return ParameterFilterRuleFactory.CreateNotEqualsRule(parameterIdForFilter, parameterValue);
                    }
                // Contains and NotContains always compare text, whatever the parameter's storage
                // type.
                case ParameterEqualityType.Contains:
                    return ParameterFilterRuleFactory.CreateContainsRule(parameterIdForFilter, parameterValue);
                case ParameterEqualityType.NotContains:
                    return ParameterFilterRuleFactory.CreateNotContainsRule(parameterIdForFilter, parameterValue);
                // Equality and any other comparison value not listed above end up here and build
                // equals rules.
                default:
                    if (parameter.StorageType == StorageType.Double
                        && String.TryToDouble(parameterValue, out double doubleEqualValue))
                    {
                        var v = UnitUtils.ConvertToInternalUnits(doubleEqualValue, parameter.GetUnitTypeId());
                        return ParameterFilterRuleFactory.CreateEqualsRule(parameterIdForFilter, v, 0.001);
                    }
                    else if (parameter.StorageType == StorageType.Integer
                             && int.TryParse(parameterValue, out int intEqualValue))
                    {
                        return ParameterFilterRuleFactory.CreateEqualsRule(parameterIdForFilter, intEqualValue);
                    }
                    else if (parameter.StorageType == StorageType.ElementId
                             && _getElementService.GetParameterElementIdValue(
                                 categories,
                                 parameterName,
                                 parameterValue) is { } idValue)
                    {
                        return ParameterFilterRuleFactory.CreateEqualsRule(parameterIdForFilter, idValue);
                    }
                    else
                    {
                        return ParameterFilterRuleFactory.CreateEqualsRule(parameterIdForFilter, parameterValue);
                    }
            }
        }

        /// <summary>
        /// Wraps each rule in an ElementParameterFilter, appends the extra filters and joins
        /// everything with AND when allAny is All, otherwise with OR; returns null when there is
        /// nothing to join.
        /// </summary>
        private ElementFilter CreateElementFilterFromFilterRules(List<FilterRule> rules, AllAny allAny, List<ElementFilter> additionalFilters = null)
        {
            var filters = new List<ElementFilter>();
            foreach (var rule in rules)
            {
                var filter = new ElementParameterFilter(rule);

                filters.Add(filter);
            }

            if (additionalFilters is not null)
            {
                filters.AddRange(additionalFilters);
            }

            if (!filters.Any())
                return null;

            return allAny == AllAny.All
                ? new LogicalAndFilter(filters)
                : new LogicalOrFilter(filters);
        }

        // RulesResult содержит информацию об основных условиях и дополнительных (true=1 and true=0)
        // дополнительные условия составляют дополнительный фильтр типа логического ИЛИ с элементами разных параметров
        // так как Revit не позволяет применить фильтр с элементами одинаковых параметров в одной ветви ИЛИ.
        private ElementFilter CreateFilter(RulesResult rulesResult, AllAny allAny)
        {
            // Each subset is OR-joined on its own, then all subset filters join the main rules
            // under the condition's match type; main rules [Width > 100] with All and subset [Mark
            // = A, Mark = B] give AND(Width > 100, OR(Mark = A, Mark = B)).
            var addSubsetFilters = new List<ElementFilter>();
            foreach (var subSet in rulesResult.SubSetRules)
            {
                var subSetFilter = CreateElementFilterFromFilterRules(subSet, AllAny.Any);
                if (subSetFilter is not null)
                    addSubsetFilters.Add(subSetFilter);
            }

            // Returns null only when there are no main rules and no non-empty subsets.
            return CreateElementFilterFromFilterRules(rulesResult.MainRules, allAny, addSubsetFilters);
        }

        /// <summary>
        /// Suffixes always attach to the original name, not to the last candidate, so the first
        /// free one of name, name_1, name_2 is returned; the set is not changed here, so callers
        /// add the result themselves.
        /// </summary>
        private string GetUniqueName(string currentName, HashSet<string> existedNames)
        {
            string newName = currentName;
            var i = 1;
            while (existedNames.Contains(newName))
            {
                newName = $"{currentName}_{i}";
                i++;
            }

            return newName;
        }

        /// <summary>
        /// Changes the passed settings in place and returns the same object; callers pass current
        /// overrides so untouched fields keep their values.
        /// </summary>
        private OverrideGraphicSettings GetOverrideGraphicSettings(
            OverrideGraphicSettings overrideGraphicSettings,
            ElementId patternId,
            ElementId lineId,
            Color color,
            Color colorEdges,
            int transparency,
            ColorizeZone colorizeZone)
        {
            // All sets surface and cut patterns for foreground and background, both line colors
            // and patterns, and surface transparency.
            if (colorizeZone == ColorizeZone.All)
            {
                overrideGraphicSettings.SetSurfaceForegroundPatternColor(color);
                overrideGraphicSettings.SetSurfaceForegroundPatternId(patternId);
                overrideGraphicSettings.SetSurfaceBackgroundPatternColor(color);
                overrideGraphicSettings.SetSurfaceBackgroundPatternId(patternId);
                overrideGraphicSettings.SetCutForegroundPatternId(patternId);
                overrideGraphicSettings.SetCutForegroundPatternColor(color);
                overrideGraphicSettings.SetCutBackgroundPatternId(patternId);
                overrideGraphicSettings.SetCutBackgroundPatternColor(color);
                overrideGraphicSettings.SetCutLineColor(colorEdges);
                overrideGraphicSettings.SetProjectionLineColor(colorEdges);
                overrideGraphicSettings.SetCutLinePatternId(lineId);
                overrideGraphicSettings.SetProjectionLinePatternId(lineId);
                overrideGraphicSettings.SetSurfaceTransparency(transparency);
            }
            else if (colorizeZone == ColorizeZone.Edges)
            {
                // Edges changes only cut and projection line color and pattern.
                overrideGraphicSettings.SetCutLineColor(colorEdges);
                overrideGraphicSettings.SetProjectionLineColor(colorEdges);
                overrideGraphicSettings.SetCutLinePatternId(lineId);
                overrideGraphicSettings.SetProjectionLinePatternId(lineId);
            }
            else if (colorizeZone == ColorizeZone.Zone)
            {
                // Zone sets surface and cut patterns and transparency but leaves the lines alone.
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

            // Any other colorize zone value returns the settings unchanged.
            return overrideGraphicSettings;
        }
    }
}
