/*
 * Finds text notes whose trimmed text matches the search settings and yields one result item per
 * regex match. Notes come from GetCollector called with true, which is the only difference from
 * the project-wide scope in how notes are gathered. This scope also shows the note's full text as
 * the item name. Each item carries a replace callback that maps the match range back onto the
 * untrimmed note text before Utils.ReplaceTextRange edits it. Search is an iterator, so the
 * collector and the matching run lazily as results are enumerated.
 */
namespace mibeBex.SearchScopes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Autodesk.Revit.DB;
    using ModPlusAPI;
    using SearchResultItems;

    /// <summary>
    /// Search label's text in current view
    /// </summary>
    public class TextInCurrentView : SearchScope
    {
        /// <inheritdoc />
        public override string DisplayName => Language.GetItem("ss10");

        /// <inheritdoc />
        public override string Name => "TextInCurrentView";

        /// <inheritdoc />
        public override IEnumerable<SearchResultItem> Search(
            Autodesk.Revit.UI.UIApplication uiApplication,
            SearchSettings searchSettings)
        {
            var view = GetCollector(uiApplication, searchSettings, true);

            var notes =
                view
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_TextNotes)
                .OfType<TextNote>();
            foreach (TextNote textNote in notes)
            {
                // Matching runs on the trimmed text, so match indexes count from the first
                // non-blank character; the replace action shifts them past the note's leading blanks.
                string originalText = textNote.Text.Trim();
                // This is the count of leading blanks: for Text "  abc" it is 5 − 3 = 2, so a
                // match at trimmed index 0 is replaced starting at index 2.
                int leadingOffset = textNote.Text.Length - textNote.Text.TrimStart().Length;

                string result = IsMatchSearchCriteria(originalText, searchSettings, out var matches);
                // A null or empty result means the note failed the criteria; a matching note gives
                // one item per match, and all of them share the same result string.
                if (string.IsNullOrEmpty(result))
                {
                    continue;
                }

                foreach (Match match in matches)
                {
                    var textRange = new TextRange(match.Index, match.Length);
                    yield return new TextNoteSearchResultItem(
                        textNote,
                        textNote.Text,
                        result,
                        DisplayName,
                        (element, newValue, range) => ReplaceAction(element, newValue, new TextRange(range.Start + leadingOffset, range.Length)),
                        textRange,
                        match.Index);
                }
            }
        }

        private void ReplaceAction(Element element, string newValue, TextRange textRange)
        {
            Utils.ReplaceTextRange((TextNote)element, newValue, textRange);
        }
    }
}
