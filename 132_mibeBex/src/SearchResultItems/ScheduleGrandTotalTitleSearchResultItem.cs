/*
 * Holds a schedule definition whose grand total title matched. Replace builds the new title with
 * GetNewValue and passes the definition and the title to the supplied action, which keeps the
 * Revit write outside this class.
 */
using System;
using Autodesk.Revit.DB;
// ReSharper disable AnnotateNotNullParameter
namespace mibeBex.SearchResultItems
{
    public class ScheduleGrandTotalTitleSearchResultItem : SearchResultItem
    {
        private readonly ScheduleDefinition _scheduleDefinition;
        private readonly Action<ScheduleDefinition, string> _grandTotalTitleReplaceAction;

        public ScheduleGrandTotalTitleSearchResultItem(
            Element element,
            string displayName,
            string searchResultValue,
            string searchScopeDisplayName,
            ScheduleDefinition scheduleDefinition,
            Action<ScheduleDefinition, string> grandTotalTitleReplaceAction)
            : base(element, displayName, searchResultValue, searchScopeDisplayName)
        {
            // The definition is stored apart from the base element, so the action receives it
            // directly.
            _scheduleDefinition = scheduleDefinition ?? throw new ArgumentNullException(nameof(scheduleDefinition));
            _grandTotalTitleReplaceAction = grandTotalTitleReplaceAction ?? throw new ArgumentNullException(nameof(grandTotalTitleReplaceAction));
        }

        public override void Replace(string toReplace, SearchSettings searchSettings)
        {
            var newValue = GetNewValue(toReplace ?? string.Empty, searchSettings);
            _grandTotalTitleReplaceAction.Invoke(_scheduleDefinition, newValue);
        }
    }
}
