/*
 * Searches text notes across the project and yields one result per match, labelled by the note's
 * element id rather than its text. It follows the same steps as the current-view text scope,
 * except that the collector call passes false. Each result holds a closure that rewrites only the
 * matched span of the note.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using mibeBex.SearchResultItems;
using ModPlusAPI;
using System.Collections.Generic;
using System.Linq;

namespace mibeBex.SearchScopes;

/// <summary>
/// Текст на всех видах проекта
/// </summary>
public class TextInProject : SearchScope
{
    /// <inheritdoc />
    public override string DisplayName => Language.GetItem("ss11");

    /// <inheritdoc />
    public override string Name => nameof(TextInProject);

    /// <inheritdoc />
    public override IEnumerable<SearchResultItem> Search(UIApplication uiApplication, SearchSettings searchSettings)
    {
        foreach (TextNote textNote in
                 GetCollector(uiApplication, searchSettings, false)
                     .WhereElementIsNotElementType()
                     .OfCategory(BuiltInCategory.OST_TextNotes)
                     .OfType<TextNote>())
        {
            // Match indexes refer to the trimmed text; the replace action shifts them past the
            // note's leading blanks.
            string originalText = textNote.Text.Trim();
            int leadingOffset = textNote.Text.Length - textNote.Text.TrimStart().Length;
            string? isMatch = IsMatchSearchCriteria(originalText, searchSettings, out var matches);
            // A null or empty description means the trimmed text failed the criteria, so the note
            // yields no results.
            if (string.IsNullOrEmpty(isMatch))
                continue;

            foreach (var match in matches)
            {
                TextRange textRange = new TextRange(match.Index, match.Length);
                yield return new TextNoteSearchResultItem(
                    textNote,
                    $"Id: {textNote.Id}",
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
