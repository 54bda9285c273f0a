/*
 * Points at one filter value of a schedule, identified by the schedule, the filter's index and the
 * value kind. Replace builds the new value with GetNewValue and passes all four to the supplied
 * action.
 */
using System;
using mibeBex.SearchScopes;
using Autodesk.Revit.DB;
// ReSharper disable AnnotateNotNullParameter
namespace mibeBex.SearchResultItems
{
    public class FilterValueSearchResultItem : SearchResultItem
    {
        private readonly ViewSchedule _schedule;
        private readonly int _filterIndex;
        private readonly FilterValueType _valueType;
        private readonly Action<ViewSchedule, int, FilterValueType, string> _replaceAction;

        public FilterValueSearchResultItem(
            Element element,
            string displayName,
            string searchResultValue,
            string searchScopeDisplayName,
            ViewSchedule schedule,
            int filterIndex,
            FilterValueType valueType,
            Action<ViewSchedule, int, FilterValueType, string> replaceAction)
            : base(element, displayName, searchResultValue, searchScopeDisplayName)
        {
            _schedule = schedule ?? throw new ArgumentNullException(nameof(schedule));
            // The index and value kind are not checked here; they are stored as given and passed
            // to the action unchanged.
            _filterIndex = filterIndex;
            _valueType = valueType;
            _replaceAction = replaceAction ?? throw new ArgumentNullException(nameof(replaceAction));
        }

        public override void Replace(string toReplace, SearchSettings searchSettings)
        {
            var newValue = GetNewValue(toReplace ?? string.Empty, searchSettings);
            _replaceAction.Invoke(_schedule, _filterIndex, _valueType, newValue);
        }
    }
}
