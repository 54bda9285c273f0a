using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace mprSheetCopy.Utils
{
    /// <summary>
    /// Available methods for <see cref="TextNote"/>
    /// </summary>
    public static class TextNoteUtils
    {
        /// <summary>
        /// Find the matching occurrence of the search and returns TextRanges
        /// </summary>
        /// <param name="textNote">The note</param>
        /// <param name="toFind">A string to be found</param>
        /// <param name="matchCase">If this is true then only exact case-matching occurrences will be returned</param>
        /// <param name="matchWholeWord">
        /// If matchWholeWord is true, only occurrences which match the string completely will be returned.
        /// If false, all namespace occurrences which are a superstring of toFind will also be returned
        /// </param>
        /// <returns>
        /// TextRange objects defining the start and end indices of the matching
        /// occurrences of toFind as part of textNote. If no valid match was found,
        /// Length of the returned TextRange will be 0.
        /// </returns>
        public static List<TextRange> GetTextRangesMatchSearch(this TextNote textNote, string toFind, bool matchCase, bool matchWholeWord)
        {
            // Each call returns a fresh FormattedText copy, so ranges found here are indices into
            // the text at this moment.
            var formattedText = textNote.GetFormattedText();

            // https://forums.autodesk.com/t5/revit-api-forum/how-to-do-string-formatting-in-a-revit-textelement/td-p/10260513
            var listTextRanges = new List<TextRange>();
            // В первый ход выполняем для всего текста
            // Затем меняем в цикле FromIndex на конец найденного совпадения,
            // чтобы не находить вторхй и переходы
            var fromIndex = 0;

            // Add iterations limit
            const int maxIterations = 1_000;
            // Counts matches found; more than 1000 matches in one note throws OverflowException
            // instead of looping forever.
            var current = 0;
            while (true)
            {
                if (current > maxIterations)
                    throw new OverflowException();

                // An empty toFind or no further match yields a null or zero-length range, which
                // ends the loop.
                var textRange = formattedText.Find(toFind, fromIndex, matchCase, matchWholeWord);
                if (textRange == null || textRange.Length == 0)
                    break;

                // Searching resumes at the end of the match, so matches never overlap: "aaa"
                // searched for "aa" yields one range, not two.
                fromIndex = textRange.End;
                listTextRanges.Add(textRange);
                current++;
            }

            return listTextRanges;
        }

        /// <summary>
        /// Replace text for current text note
        /// </summary>
        /// <param name="textNote">Current note</param>
        /// <param name="newValue">A new string that will replace the specified legacy string</param>
        /// <param name="textRanges">A list of sections that need to be replaced</param>
        public static void ReplaceTextRanges(this TextNote textNote, string newValue, List<TextRange> textRanges)
        {
            var text = textNote.GetFormattedText();

            // Ranges must be in ascending order without overlap, as GetTextRangesMatchSearch
            // returns them; each replacement shifts later positions by the length change.
            var diff = 0;
            foreach (var textRange in textRanges)
            {
                // Example: replacing two 3-character matches at 2 and 10 with "X" moves the second
                // to 10 + (1 - 3) = 8.
                textRange.Start += diff; // Start position change according to diff
                text.SetPlainText(textRange, newValue);
                // textRange.Length is read after Start was shifted, which leaves the length
                // unchanged, so the difference reflects the original match.
                diff += newValue.Length - textRange.Length;
            }

            // Changes made to the FormattedText copy reach the note only when it is written back
            // here.
            textNote.SetFormattedText(text);
        }
    }
}
