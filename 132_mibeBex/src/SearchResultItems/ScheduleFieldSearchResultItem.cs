/*
 * Carries one schedule field whose header matched. Replace derives the new header via GetNewValue
 * and hands the field and the text to the supplied action.
 */
using System;
using Autodesk.Revit.DB;
// ReSharper disable AnnotateNotNullParameter
namespace mibeBex.SearchResultItems
{
    public class ScheduleFieldSearchResultItem : SearchResultItem
    {
        private readonly Action<ScheduleField, string> _scheduleFieldHeaderReplaceAction;
        private readonly ScheduleField _scheduleField;

        public ScheduleFieldSearchResultItem(
            Element element,
            string displayName,
            string searchResultValue,
            string searchScopeDisplayName,
            ScheduleField scheduleField,
            Action<ScheduleField, string> scheduleFieldHeaderReplaceAction)
            : base(element, displayName, searchResultValue, searchScopeDisplayName)
        {
            // The action is checked before the field, so when both are null the exception names
            // the action.
            _scheduleFieldHeaderReplaceAction = scheduleFieldHeaderReplaceAction ?? throw new ArgumentNullException(nameof(scheduleFieldHeaderReplaceAction));
            _scheduleField = scheduleField ?? throw new ArgumentNullException(nameof(scheduleField));
        }

        public override void Replace(string toReplace, SearchSettings searchSettings)
        {
            // Null replacement text becomes empty, so GetNewValue is never called with a null
            // input.
            var newValue = GetNewValue(toReplace ?? string.Empty, searchSettings);
            _scheduleFieldHeaderReplaceAction.Invoke(_scheduleField, newValue);
        }
    }
}
