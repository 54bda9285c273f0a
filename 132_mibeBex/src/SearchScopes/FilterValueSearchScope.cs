/*
 * Searches the filter values of every schedule in the document and yields one editable result per
 * matching filter. Search walks each schedule's filters by index, and ProcessFilter routes each
 * filter to a handler for its value kind. Strings match as stored, integers as numbers or
 * localized yes/no words, doubles as six-decimal text in the parameter's units, and element ids by
 * the referenced element's name. Each result stores the schedule, the filter index and the value
 * kind. ReplaceFilterValue uses these to parse the user's text back into the same kind and write
 * it into the schedule definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;

namespace mibeBex.SearchScopes
{
    /// <inheritdoc/>
    public class FilterValueSearchScope : SearchScope
    {
        private const double DoubleTolerance = 0.0001;

        /// <inheritdoc/>
        public override string Name => "FilterValueSearchScope";

        /// <inheritdoc/>
        public override string DisplayName => Language.GetItem("specificationFilter");

        /// <inheritdoc />
        public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
        {
            // The schedule-to-sheet map is built once per search and shared by every display
            // label, rather than rebuilt for each filter.
            var doc = uiApplication.ActiveUIDocument.Document;
            var sheetMap = Utils.BuildScheduleSheetMap(doc);

            var schedules = GetAllSchedules(uiApplication, searchSettings);
            foreach (var schedule in schedules)
            {
                var scheduleDefinition = schedule.Definition;
                // A filter's position in this list identifies it for later replacement, so the
                // loop index is passed through to the result.
                IList<ScheduleFilter> filters = scheduleDefinition.GetFilters();

                for (var filterIndex = 0; filterIndex < filters.Count; filterIndex++)
                {
                    var filter = filters[filterIndex];
                    var searchResult = ProcessFilter(schedule, filter, filterIndex, searchSettings, doc, sheetMap);
                    if (searchResult is null)
                        continue;

                    yield return searchResult;
                }
            }
        }

        private static IEnumerable<ViewSchedule> GetAllSchedules(UIApplication uiApplication, SearchSettings searchSettings)
        {
            return GetCollector(uiApplication, searchSettings, isByView: false)
                .OfClass(typeof(ViewSchedule))
                .OfType<ViewSchedule>();
        }

        /// <summary>
        /// The value-kind checks run in the order string, integer, double, element id, and the
        /// first true one wins. A filter that reports none of these kinds yields null and is
        /// skipped.
        /// </summary>
        private SearchResultItems.FilterValueSearchResultItem ProcessFilter(
            ViewSchedule schedule,
            ScheduleFilter filter,
            int filterIndex,
            SearchSettings searchSettings,
            Document doc,
            Dictionary<ElementId, string> sheetMap)
        {
            if (filter.IsStringValue)
                return ProcessStringFilter(schedule, filter, filterIndex, searchSettings, sheetMap);

            if (filter.IsIntegerValue)
                return ProcessIntegerFilter(schedule, filter, filterIndex, searchSettings, doc, sheetMap);

            if (filter.IsDoubleValue)
                return ProcessDoubleFilter(schedule, filter, filterIndex, searchSettings, sheetMap);

            if (filter.IsElementIdValue)
                return ProcessElementFilter(schedule, filter, filterIndex, searchSettings, doc, sheetMap);

            return null;
        }

        private SearchResultItems.FilterValueSearchResultItem ProcessStringFilter(
            ViewSchedule schedule,
            ScheduleFilter filter,
            int filterIndex,
            SearchSettings searchSettings,
            Dictionary<ElementId, string> sheetMap)
        {
            // Empty string filter values are not searched.
            var stringValue = filter.GetStringValue();
            if (string.IsNullOrEmpty(stringValue))
                return null;

            var searchResult = IsMatchSearchCriteria(stringValue, searchSettings);
            if (searchResult == null)
                return null;

            // The field is looked up only after a match, to label the result with its column name.
            var scheduleField = schedule.Definition.GetField(filter.FieldId);
            var displayName = CreateDisplayName(schedule, scheduleField.GetName(), stringValue, sheetMap);

            return new SearchResultItems.FilterValueSearchResultItem(
                schedule,
                displayName,
                searchResult,
                DisplayName,
                schedule,
                filterIndex,
                FilterValueType.String,
                ReplaceFilterValue);
        }

        private SearchResultItems.FilterValueSearchResultItem ProcessIntegerFilter(
            ViewSchedule schedule,
            ScheduleFilter filter,
            int filterIndex,
            SearchSettings searchSettings,
            Document doc,
            Dictionary<ElementId, string> sheetMap)
        {
            // Integer values have no empty case, so every integer filter is converted to display
            // text and tested.
            var intValue = filter.GetIntegerValue();
            var scheduleField = schedule.Definition.GetField(filter.FieldId);
            // Yes/no fields are shown as localized words. For example, a value of 1 on a yes/no
            // field is searched as the localized "yes", while 42 on an ordinary integer field is
            // searched as "42".
            var isYesNo = IsYesNoParameter(scheduleField, doc);
            var displayValue = GetIntegerDisplayValue(intValue, isYesNo);

            var searchResult = IsMatchSearchCriteria(displayValue, searchSettings);
            if (searchResult == null)
                return null;

            var displayName = CreateDisplayName(schedule, scheduleField.GetName(), displayValue, sheetMap);

            return new SearchResultItems.FilterValueSearchResultItem(
                schedule,
                displayName,
                searchResult,
                DisplayName,
                schedule,
                filterIndex,
                FilterValueType.Integer,
                ReplaceFilterValue);
        }

        private SearchResultItems.FilterValueSearchResultItem ProcessDoubleFilter(
            ViewSchedule schedule,
            ScheduleFilter filter,
            int filterIndex,
            SearchSettings searchSettings,
            Dictionary<ElementId, string> sheetMap)
        {
            // The raw value is in Revit internal units. It is converted with the unit of a
            // parameter found among the schedule's elements, or left as is when no such parameter
            // is found.
            var doubleValue = filter.GetDoubleValue();
            var scheduleField = schedule.Definition.GetField(filter.FieldId);
            var parameter = FindParameter(scheduleField);
            var displayedValue = ConvertFromInternalUnits(doubleValue, parameter);
            // F6 always gives six decimals and uses the current culture. For example, internal 1.0
            // in a millimetre parameter converts to 304.8 and is searched as "304.800000", with
            // the culture's decimal separator.
            var displayValue = displayedValue.ToString("F6");

            var searchResult = IsMatchSearchCriteria(displayValue, searchSettings);
            if (searchResult == null)
                return null;

            var displayName = CreateDisplayName(schedule, scheduleField.GetName(), displayValue, sheetMap);

            return new SearchResultItems.FilterValueSearchResultItem(
                schedule,
                displayName,
                searchResult,
                DisplayName,
                schedule,
                filterIndex,
                FilterValueType.Double,
                ReplaceFilterValue);
        }

        private SearchResultItems.FilterValueSearchResultItem ProcessElementFilter(
            ViewSchedule schedule,
            ScheduleFilter filter,
            int filterIndex,
            SearchSettings searchSettings,
            Document doc,
            Dictionary<ElementId, string> sheetMap)
        {
            // An invalid id means the filter points at no element, so it is skipped. A filter
            // whose element is missing or has no name is skipped too.
            var elementId = filter.GetElementIdValue();
            if (elementId == ElementId.InvalidElementId)
                return null;

            var element = doc.GetElement(elementId);
            if (element?.Name is null)
                return null;

            // The search text is matched against the element's name, not its id, and a replacement
            // must also supply a name.
            var searchResult = IsMatchSearchCriteria(element.Name, searchSettings);
            if (searchResult == null)
                return null;

            var scheduleField = schedule.Definition.GetField(filter.FieldId);
            var displayName = CreateDisplayName(schedule, scheduleField.GetName(), element.Name, sheetMap);

            return new SearchResultItems.FilterValueSearchResultItem(
                schedule,
                displayName,
                searchResult,
                DisplayName,
                schedule,
                filterIndex,
                FilterValueType.Element,
                ReplaceFilterValue);
        }

        /// <summary>
        /// The label has the form "&lt;schedule name&gt;&lt;sheet text&gt; - &lt;field&gt;:
        /// &lt;value&gt;", where the sheet text comes from the shared map.
        /// </summary>
        private static string CreateDisplayName(
            ViewSchedule schedule,
            string fieldName,
            string value,
            Dictionary<ElementId, string> sheetMap)
        {
            var sheetString = Utils.GetScheduleSheetDisplay(schedule, sheetMap);
            return $"{schedule.Name}{sheetString} - {fieldName}: {value}";
        }

        /// <summary>
        /// Only a field whose ParameterId resolves to a ParameterElement with a definition can be
        /// recognised as yes/no. Every other field returns false.
        /// </summary>
        private static bool IsYesNoParameter(ScheduleField field, Document doc)
        {
            var parameterElement = doc.GetElement(field.ParameterId);

            if (parameterElement is not ParameterElement paramElem || paramElem.GetDefinition() is null)
                return false;

            var dataType = paramElem.GetDefinition().GetDataType();
            return dataType == SpecTypeId.Boolean.YesNo;
        }

        /// <summary>
        /// For a yes/no field, any value other than 1 reads as "no".
        /// </summary>
        private static string GetIntegerDisplayValue(int value, bool isYesNo)
        {
            if (!isYesNo)
                return value.ToString();

            return value == 1
                ? Language.GetItem("yes")
                : Language.GetItem("no");
        }

        /// <summary>
        /// This is the inverse of ConvertFromInternalUnits. With no parameter, the value passes
        /// through unchanged; otherwise it is converted from the parameter's unit into internal
        /// units.
        /// </summary>
        private static double ConvertToInternalUnits(double value, Parameter parameter)
        {
            if (parameter is null)
                return value;

            return UnitUtils.ConvertToInternalUnits(value, parameter.GetUnitTypeId());
        }

        private static double ConvertFromInternalUnits(double value, Parameter parameter)
        {
            if (parameter is null)
                return value;

            return UnitUtils.ConvertFromInternalUnits(value, parameter.GetUnitTypeId());
        }

        /// <summary>
        /// Scans the elements of the schedule's view and returns the first parameter whose Id
        /// equals the field's ParameterId, which supplies the unit for conversion. It returns null
        /// when the schedule cannot be iterated or no element carries the parameter, and callers
        /// then use the value as is. Cost grows with the number of elements in the schedule.
        /// </summary>
        private static Parameter FindParameter(ScheduleField field)
        {
            var schedule = field.Schedule;
            var doc = schedule.Document;

            // The view-scoped collector below needs a view that is valid for element iteration.
            // Any other schedule returns null up front.
            if (!FilteredElementCollector.IsViewValidForElementIteration(doc, schedule.Id))
                return null;

            var collector = new FilteredElementCollector(field.Schedule.Document, field.Schedule.Id);

            foreach (var element in collector)
            {
                foreach (var parameter in element.Parameters.OfType<Parameter>())
                {
                    if (parameter.Id == field.ParameterId)
                        return parameter;
                }
            }

            return null;
        }

        /// <summary>
        /// Re-reads the schedule's current filters, edits the one at filterIndex according to the
        /// recorded value kind, and writes it back with SetFilter. Empty input, or an index past
        /// the end of the list, leaves the schedule untouched.
        /// </summary>
        private static void ReplaceFilterValue(ViewSchedule schedule, int filterIndex, FilterValueType valueType, string newValue)
        {
            if (string.IsNullOrEmpty(newValue))
                return;

            var scheduleDefinition = schedule.Definition;
            IList<ScheduleFilter> filters = scheduleDefinition.GetFilters();
            // The filters are read again here, so an index that is no longer within the list is
            // ignored.
            if (filterIndex >= Enumerable.Count(filters))
                return;

            var scheduleFilter = filters[filterIndex];

            switch (valueType)
            {
                case FilterValueType.String:
                    // String values are written as typed, with no conversion.
                    scheduleFilter.SetValue(newValue);
                    break;
                case FilterValueType.Integer:
                    // Text that does not parse as an integer, such as a yes/no word like the one
                    // shown in the label, sets nothing. The unchanged filter is still written back
                    // below.
                    if (int.TryParse(newValue, out var intValue))
                    {
                        var scheduleField = scheduleDefinition.GetField(scheduleFilter.FieldId);
                        var isYesNo = IsYesNoParameter(scheduleField, schedule.Document);

                        // Yes/no fields accept only 0 or 1. Any other number returns without
                        // writing.
                        if (isYesNo && intValue != 0 && intValue != 1)
                            return;

                        scheduleFilter.SetValue(intValue);
                    }

                    break;
                case FilterValueType.Double:
                    // Parsing uses the current culture, like the F6 text shown in the label. For
                    // example, "304.8" in a millimetre field converts back to 1.0 internal unit
                    // before it is set.
                    if (double.TryParse(newValue, out var doubleValue))
                    {
                        var scheduleField = scheduleDefinition.GetField(scheduleFilter.FieldId);
                        var parameter = FindParameter(scheduleField);

                        if (parameter is not null)
                            doubleValue = UnitUtils.ConvertToInternalUnits(doubleValue, parameter.GetUnitTypeId());

                        scheduleFilter.SetValue(doubleValue);
                    }

                    break;
                case FilterValueType.Element:
                    // The search covers every non-type element in the document, not only those
                    // shown in the schedule.
                    var collector = new FilteredElementCollector(schedule.Document)
                        .WhereElementIsNotElementType();

                    // The first element whose name equals the input, ignoring case, is used, so
                    // "level 1" selects an element named "Level 1". When several elements share
                    // the name, whichever the collector returns first wins.
                    var selectedElement = Enumerable.FirstOrDefault(
                        collector,
                        e => !string.IsNullOrEmpty(e.Name) && e.Name.Equals(newValue, StringComparison.OrdinalIgnoreCase));

                    // When no element matches, this throws with a localized message that includes
                    // the input text.
                    if (selectedElement is null)
                    {
                        var errorMessage = string.Format(Language.GetItem("replaceErrorMessage"), newValue);
                        throw new InvalidOperationException(errorMessage);
                    }

                    scheduleFilter.SetValue(selectedElement.Id);
                    break;
            }

            // The edited filter is written back at its original index. This also runs for every
            // case that breaks, including a failed parse.
            scheduleDefinition.SetFilter(filterIndex, scheduleFilter);
        }
    }
}
