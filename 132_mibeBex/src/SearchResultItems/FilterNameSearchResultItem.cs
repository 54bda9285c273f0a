/*
 * Keeps a parameter filter element apart from the base element, so the item can be listed against
 * one element while the rename action receives the filter. Replace computes the new value with
 * GetNewValue and invokes that action.
 */
using System;
using Autodesk.Revit.DB;
// ReSharper disable AnnotateNotNullParameter
namespace mibeBex.SearchResultItems
{
    public class FilterNameSearchResultItem : SearchResultItem
    {
        private readonly ParameterFilterElement _filterElement;
        private readonly Action<ParameterFilterElement, string> _filterReplaceAction;

        public FilterNameSearchResultItem(
            Element element,
            string displayName,
            string searchResultValue,
            string searchScopeDisplayName,
            ParameterFilterElement filterElement,
            Action<ParameterFilterElement, string> filterReplaceAction)
            : base(element, displayName, searchResultValue, searchScopeDisplayName)
        {
            // Both the filter and its action are required up front, so a bad item fails when it is
            // built rather than during Replace.
            _filterElement = filterElement ?? throw new ArgumentNullException(nameof(filterElement));
            _filterReplaceAction = filterReplaceAction ?? throw new ArgumentNullException(nameof(filterReplaceAction));
        }

        public override void Replace(string toReplace, SearchSettings searchSettings)
        {
            var newValue = GetNewValue(toReplace ?? string.Empty, searchSettings);
            _filterReplaceAction.Invoke(_filterElement, newValue);
        }
    }
}
