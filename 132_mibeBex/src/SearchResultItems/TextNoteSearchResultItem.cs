using System;
using System.Linq;
using Autodesk.Revit.DB;
using SearchAndReplaceCore;
// ReSharper disable AnnotateNotNullParameter
namespace mibeBex.SearchResultItems
{
    /// <summary>
    /// One match in the text of a text note. The item keeps only its own found part, so the replace
    /// action writes the replacement of that part into its range of the note and the rest of the
    /// text (and its formatting) stays.
    /// </summary>
    public class TextNoteSearchResultItem : SearchResultItem
    {
        private readonly Action<Element, string, TextRange> _replaceAction;
        private readonly TextRange _textRange;

        public TextNoteSearchResultItem(
            Element element,
            string displayName,
            string searchResultValue,
            string searchScopeDisplayName,
            Action<Element, string, TextRange> replaceAction,
            TextRange textRange,
            int matchStartIndex)
            : base(element, displayName, KeepFoundPart(searchResultValue, matchStartIndex), searchScopeDisplayName)
        {
            _replaceAction = replaceAction ?? throw new ArgumentNullException(nameof(replaceAction));
            _textRange = textRange ?? throw new ArgumentNullException(nameof(textRange));
            MatchStartIndex = matchStartIndex;
        }

        /// <summary>
        /// Start of the match in the text; matches of one note are replaced from the last one back,
        /// so the ranges of the others stay valid.
        /// </summary>
        public int MatchStartIndex { get; }

        public override void Replace(string toReplace, SearchSettings searchSettings)
        {
            // The new value is the whole text with this match replaced; the part between the
            // unchanged beginning and end is what goes into the range.
            var newValue = GetNewValue(toReplace ?? string.Empty, searchSettings);
            var unchangedLength = StringRange.GetOriginalValue(SearchResultValue).Length - _textRange.Length;
            _replaceAction.Invoke(_element, SafeSubstring(newValue, _textRange.Start, newValue.Length - unchangedLength), _textRange);
        }

        /// <summary>
        /// The search result of the whole text with only the found part that starts at the match left
        /// marked.
        /// </summary>
        private static string KeepFoundPart(string searchResultValue, int matchStartIndex)
        {
            var range = StringRange.GetFoundPartsPositions(searchResultValue).FirstOrDefault(r => r.Start == matchStartIndex);
            return range == null
                ? searchResultValue
                : StringRange.Mark(StringRange.GetOriginalValue(searchResultValue), new[] { range });
        }
    }
}
