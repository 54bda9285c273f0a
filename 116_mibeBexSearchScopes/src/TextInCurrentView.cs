/*
 * Lists every text note the collector returns as one result per match of the search settings, each
 * result carrying a replace action for its own span. Search is an iterator, so notes are read only
 * as the caller enumerates the results. The collector call passes true where the project-wide text
 * scope passes false, and each result shows the note's full text.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using mibeBex.SearchResultItems;
using ModPlusAPI;
using System.Collections.Generic;
using System.Linq;

namespace mibeBex.SearchScopes;

/// <summary>
/// Текст на текущем виде
/// </summary>
public class TextInCurrentView : SearchScope
{
    /// <inheritdoc />
    public override string DisplayName => Language.GetItem("ss10");

    /// <inheritdoc />
    public override string Name => nameof(TextInCurrentView);

    /// <inheritdoc />
    public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
    {
        foreach (TextNote textNote in
                 GetCollector(uiApplication, searchSettings, true)
                     .WhereElementIsNotElementType()
                     .OfCategory(BuiltInCategory.OST_TextNotes)
                     .OfType<TextNote>())
        {
            // Matching runs on the trimmed text, so match indexes are offsets into the trimmed
            // string; the replace action shifts them past the note's leading blanks.
            string originalText = textNote.Text.Trim();
            // Count of leading whitespace characters. For "  abc", the length 5 minus the
            // TrimStart length 3 gives 2, so a match at trimmed index 1 is replaced at index 3.
            // Trailing blanks need no offset because they come after every match.
            int leadingOffset = textNote.Text.Length - textNote.Text.TrimStart().Length;
            string? isMatch = IsMatchSearchCriteria(originalText, searchSettings, out var matches);
            if (string.IsNullOrEmpty(isMatch))
                continue;

            foreach (var match in matches)
            {
                TextRange textRange = new TextRange(match.Index, match.Length);
                yield return new TextNoteSearchResultItem(
                    textNote,
                    textNote.Text,
                    isMatch,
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
