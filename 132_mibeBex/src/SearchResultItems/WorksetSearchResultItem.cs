using System;
using Autodesk.Revit.DB;
// ReSharper disable AnnotateNotNullParameter
namespace mibeBex.SearchResultItems
{
    /// <summary>
    /// A workset found by its name. A workset is not an element: it is kept as the document and its
    /// integer id, which the replace action uses to find it again.
    /// </summary>
    public class WorksetSearchResultItem : SearchResultItem
    {
        private readonly Document _document;
        private readonly int _worksetId;
        private readonly Action<Document, int, string> _replaceAction;

        public WorksetSearchResultItem(
            Document document,
            int worksetId,
            string displayName,
            string searchResultValue,
            string searchScopeDisplayName,
            Action<Document, int, string> replaceAction)
            : base(ElementId.InvalidElementId, displayName, searchResultValue, searchScopeDisplayName)
        {
            _document = document ?? throw new ArgumentNullException(nameof(document));
            _worksetId = worksetId;
            _replaceAction = replaceAction ?? throw new ArgumentNullException(nameof(replaceAction));
        }

        /// <summary>
        /// A workset can't be shown in a view.
        /// </summary>
        public override bool CanShowElement => false;

        public override string ClipboardText => _worksetId.ToString();

        public override string ReportIdentifier => _worksetId.ToString();

        /// <summary>
        /// Every workset numbers its counters on its own (all of them share the invalid element id).
        /// </summary>
        public override object CounterKey => _worksetId;

        public override void Replace(string toReplace, SearchSettings searchSettings)
        {
            var newValue = GetNewValue(toReplace ?? string.Empty, searchSettings);
            _replaceAction.Invoke(_document, _worksetId, newValue);
        }
    }
}
