/*
 * Wraps any found Element. Replace turns the replacement text into a new value via GetNewValue and
 * passes it, with the element kept by the base class, to the action chosen by whoever built the
 * item.
 */
using System;
using Autodesk.Revit.DB;
// ReSharper disable AnnotateNotNullParameter
namespace mibeBex.SearchResultItems
{
    public class ElementSearchResultItem : SearchResultItem
    {
        private readonly Action<Element, string> _replaceAction;

        public ElementSearchResultItem(
            Element element,
            string displayName,
            string searchResultValue,
            string searchScopeDisplayName,
            Action<Element, string> replaceAction)
            : base(element, displayName, searchResultValue, searchScopeDisplayName)
        {
            _replaceAction = replaceAction ?? throw new ArgumentNullException(nameof(replaceAction));
        }

        public override void Replace(string toReplace, SearchSettings searchSettings)
        {
            // A null replacement is treated as an empty string before GetNewValue sees it.
            var newValue = GetNewValue(toReplace ?? string.Empty, searchSettings);
            _replaceAction.Invoke(_element, newValue);
        }
    }
}
