using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace mprSheetCopy.Utils
{
    /// <summary>
    /// TextNote utils
    /// </summary>
    public static class TextNoteUtils
    {
        /// <summary>
        /// Returns TextRanges matched the regex
        /// </summary>
        /// <param name="textNote">TextNote</param>
        /// <param name="toFind">String for finding</param>
        /// <param name="matchCase">Is case sensitive</param>
        /// <param name="matchWholeWord">Only matsh whole word</param>
        /// <returns>List of TextRange</returns>
        /// <exception cref="OverflowException"></exception>
        public static List<TextRange> GetTextRangesMatchSearch(this TextNote textNote, 
            string toFind,
            bool matchCase,
            bool matchWholeWord)
        {
            var formattedText = textNote.GetFormattedText();
            var list = new List<TextRange>();
            var num1 = 0;
            var num2 = 0;
            while (true)
            {
                // Caps the search at just over 1000 matches so a Find that keeps returning ranges
                // cannot loop forever; callers must handle OverflowException.
                if (num2 > 1000)
                    throw new OverflowException();

                var textRange = formattedText.Find(toFind, num1, matchCase, matchWholeWord);
                // A null or zero-length range ends the search; an empty toFind therefore yields an
                // empty list.
                if (textRange == null || textRange.Length == 0)
                {
                    break;
                }

                // Continues from the end of the previous match, so matches never overlap.
                num1 = textRange.End;
                list.Add(textRange);
                ++num2;
            }

            return list;
        }

        /// <summary>
        /// Replace each range values by input string
        /// </summary>
        /// <param name="textNote">TextNote</param>
        /// <param name="newValue">Value for replacing</param>
        /// <param name="textRanges">TextRanges to replace</param>
        public static void ReplaceTextRanges(this TextNote textNote, string newValue, List<TextRange> textRanges)
        {
            // Ranges must come from the same text and be in ascending order, since each start is
            // shifted by the accumulated length change.
            var formattedText = textNote.GetFormattedText();
            var num = 0;
            foreach (var textRange in textRanges)
            {
                // Shifts by the total length difference of earlier replacements; e.g. replacing
                // two 5-character matches with 2 characters moves the second start back by 3.
                textRange.Start += num;
                formattedText.SetPlainText(textRange, newValue);
                // When we replace the string for a shorter one, we get errors, since the start of the range has also shifted
                num += newValue.Length - textRange.Length;
            }

            // Edits are applied to the copy and only written back to the note once, after all
            // ranges.
            textNote.SetFormattedText(formattedText);
        }
    }
}
