/*
 * Yields one result item per regex match in the trimmed text of each text note the collector
 * returns, calling GetCollector with false where the current-view scope passes true. Unlike that
 * scope, each item is labelled with the note's element id rather than its text. Matching and
 * replacement follow the same path: indexes from the trimmed text are shifted by the leading-blank
 * count inside the replace callback, which then hands the corrected range to
 * Utils.ReplaceTextRange.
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
    /// Search label's text in Revit Project
    /// </summary>
    public class TextInProject : SearchScope
    {
        /// <inheritdoc />
        public override string DisplayName => Language.GetItem("ss11");

        /// <inheritdoc />
        public override string Name => "TextInProject";

        /// <inheritdoc />
        public override IEnumerable<SearchResultItem> Search(
            Autodesk.Revit.UI.UIApplication uiApplication,
            SearchSettings searchSettings)
        {
            var view = GetCollector(uiApplication, searchSettings, false);

            var notes =
                view
                    .WhereElementIsNotElementType()
                    .OfCategory(BuiltInCategory.OST_TextNotes)
                    .OfType<TextNote>();
            foreach (TextNote textNote in notes)
            {
                // Indexes come from the trimmed text; the replace action shifts them past the
                // note's leading blanks.
                string originalText = textNote.Text.Trim();
                // The offset is computed per note and captured by each callback, so the
                // replacement is shifted onto the untrimmed text while the item's own TextRange
                // and index stay relative to the trimmed text.
                int leadingOffset = textNote.Text.Length - textNote.Text.TrimStart().Length;

                string result = IsMatchSearchCriteria(originalText, searchSettings, out var matches);
                if (string.IsNullOrEmpty(result))
                {
                    continue;
                }

                foreach (Match match in matches)
                {
                    var textRange = new TextRange(match.Index, match.Length);
                    yield return new TextNoteSearchResultItem(
                        textNote,
                        $"Id: {textNote.Id}",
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
