/*
 * Holds one dimension found by a search. On Replace it works out the new text through the base
 * class's GetNewValue and hands that text, with the dimension, to a caller-supplied action that
 * does the actual write.
 */
using System;
using Autodesk.Revit.DB;
// ReSharper disable AnnotateNotNullParameter
namespace mibeBex.SearchResultItems
{
    public class DimensionSearchResultItem : SearchResultItem
    {
        private readonly Dimension _dimension;
        private readonly Action<Dimension, string> _replaceAction;

        public DimensionSearchResultItem(
            Element element,
            string displayName,
            string searchResultValue,
            string searchScopeDisplayName,
            Action<Dimension, string> replaceAction)
            : base(element, displayName, searchResultValue, searchScopeDisplayName)
        {
            // The cast runs before the null check, so a null element falls through to
            // ArgumentNullException and an element that is not a Dimension throws
            // InvalidCastException.
            _dimension = (Dimension)element ?? throw new ArgumentNullException(nameof(element));
            _replaceAction = replaceAction ?? throw new ArgumentNullException(nameof(replaceAction));
        }

        public override void Replace(string toReplace, SearchSettings searchSettings)
        {
            var newValue = GetNewValue(toReplace ?? string.Empty, searchSettings);
            _replaceAction.Invoke(_dimension, newValue);
        }
    }
}
