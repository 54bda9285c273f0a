/*
 * Addresses one cell of a schedule title by row and column. Replace computes the new cell text
 * with GetNewValue and gives the schedule, row, column and text to the supplied action.
 */
using System;
using Autodesk.Revit.DB;
// ReSharper disable AnnotateNotNullParameter
namespace mibeBex.SearchResultItems
{
    public class ScheduleTitleSearchResultItem : SearchResultItem
    {
        private readonly int _nRow;
        private readonly int _nCol;
        private readonly Action<ViewSchedule, int, int, string> _scheduleTitleCellTextReplaceAction;

        public ScheduleTitleSearchResultItem(
            Element element,
            string displayName,
            string searchResultValue,
            string searchScopeDisplayName,
            int nRow,
            int nCol,
            Action<ViewSchedule, int, int, string> scheduleTitleCellTextReplaceAction)
            : base(element, displayName, searchResultValue, searchScopeDisplayName)
        {
            // Row and column are not range-checked here; they are passed to the action exactly as
            // stored.
            _nRow = nRow;
            _nCol = nCol;
            _scheduleTitleCellTextReplaceAction = scheduleTitleCellTextReplaceAction ?? throw new ArgumentNullException(nameof(scheduleTitleCellTextReplaceAction));
        }

        public override void Replace(string toReplace, SearchSettings searchSettings)
        {
            var newValue = GetNewValue(toReplace ?? string.Empty, searchSettings);
            // The element is cast to ViewSchedule only at this point, so an item built for any
            // other element type fails with InvalidCastException at replace time rather than in
            // the constructor.
            _scheduleTitleCellTextReplaceAction.Invoke((ViewSchedule)_element, _nRow, _nCol, newValue);
        }
    }
}
