using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;

namespace belviRex.View.Controls
{
    /// <summary>
    /// Folds the bodies of function calls in the formula editor - everything between a
    /// callable's opening parenthesis and its matching one, nested parentheses included.
    ///
    /// A callable is a name followed directly by an opening parenthesis. Array literals in
    /// braces are folded as well. Any "(" that doesn't open a call is not folded. Quoted strings
    /// and [parameter] references are skipped, where a stray parenthesis would throw the pair
    /// counting off; literal strings in a formula can't span lines, so the string and bracket
    /// state resets at the end of a line, while open calls and arrays carry on to the next.
    /// </summary>
    internal class FormulaFoldingStrategy
    {
        /// <summary>
        /// Rebuilds every fold from the whole text on each call; a null manager or document is a
        /// no-op so callers need not guard.
        /// </summary>
        public void UpdateFoldings(FoldingManager? manager, TextDocument? document)
        {
            if (manager is null || document is null)
                return;

            var documentLength = document.TextLength;

            var foldings = new List<NewFolding>();

            foreach (var fold in CreateNewFoldings(document))
            {
                var start = fold.StartOffset;
                var end = fold.EndOffset;

                // Drops any fold outside the current document or of zero or negative length; the
                // manager rejects such ranges.
                if (start < 0 || end < 0 || start >= documentLength || end > documentLength || end <= start)
                    continue;

                if (start == fold.StartOffset && end == fold.EndOffset)
                {
                    foldings.Add(fold);
                    continue;
                }

                foldings.Add(new NewFolding(start, end) { Name = fold.Name, DefaultClosed = fold.DefaultClosed });
            }

            // The folding manager expects new foldings ordered by start offset; the scan emits
            // them in closing order, so an inner call would otherwise come first.
            foldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));

            try
            {
                // A first error offset of -1 means no part of the document is treated as unparsed,
                // so every fold is kept.
                manager.UpdateFoldings(foldings, firstErrorOffset: -1);
            }
            catch (System.ArgumentException)
            {
                // The document changed again while we were folding. The next change recomputes the folds.
            }
        }

        /// <summary>
        /// Single left-to-right scan pairing "(" with ")" and "{" with "}" through two stacks, so
        /// nested pairs close innermost first.
        /// </summary>
        private static IEnumerable<NewFolding> CreateNewFoldings(TextDocument document)
        {
            var text = document.Text;
            var foldings = new List<NewFolding>();

            var openings = new Stack<FunctionOpening>();
            var arrayOffsets = new Stack<int>();
            var insideString = false;
            var bracketDepth = 0;

            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];

                // A newline resets the string and bracket state; open calls and arrays stay open,
                // so a call or array that runs over several lines folds as a whole.
                if (c == '\n')
                {
                    insideString = false;
                    bracketDepth = 0;
                    continue;
                }

                // Any character right after a backslash is taken literally, so an escaped quote
                // neither opens nor closes a string.
                if (IsEscaped(text, i))
                    continue;

                if (c == '"')
                {
                    insideString = !insideString;
                    continue;
                }

                if (insideString)
                    continue;

                switch (c)
                {
                    case '[':
                        // Inside [parameter] references every parenthesis and brace is ignored;
                        // depth counts so nested brackets close correctly.
                        bracketDepth++;
                        break;
                    case ']':
                        // A stray "]" is not allowed to push the depth below zero, which would
                        // disable the bracket check for the rest of the line.
                        if (bracketDepth > 0)
                            bracketDepth--;
                        break;
                    case '(':
                        if (bracketDepth > 0)
                            break;

                        var identifierStart = i;
                        // Walks back over letters and underscores only; with a digit or space
                        // before "(" the opening counts as unnamed and is still pushed to keep
                        // pairs aligned.
                        while (identifierStart > 0 && IsIdentifierChar(text[identifierStart - 1]))
                            identifierStart--;
                        var hasName = identifierStart < i;

                        openings.Push(new FunctionOpening { OpenParenOffset = i, HasName = hasName });
                        break;

                    case ')':
                        if (bracketDepth > 0)
                            break;

                        // An unmatched ")" is ignored rather than ending the scan.
                        if (openings.Count == 0)
                            break;

                        var opening = openings.Pop();
                        // An unnamed group is popped to keep the pairing right but is not folded.
                        if (!opening.HasName)
                            break;

                        var functionStart = opening.OpenParenOffset;
                        var functionEnd = i + 1;

                        // Folding "()" saves nothing, so a call with that few characters isn't foldable.
                        if (functionEnd - functionStart <= 2)
                            break;

                        foldings.Add(new NewFolding(functionStart, functionEnd)
                        {
                            Name = "(...)",
                            DefaultClosed = false
                        });
                        break;

                    case '{':
                        if (bracketDepth > 0)
                            break;

                        arrayOffsets.Push(i);
                        break;

                    case '}':
                        if (bracketDepth > 0)
                            break;

                        if (arrayOffsets.Count == 0)
                            break;

                        var arrayStart = arrayOffsets.Pop();
                        var arrayEnd = i + 1;

                        // "{}" spans 2 and is skipped, like an empty call.
                        if (arrayEnd - arrayStart <= 2)
                            break;

                        foldings.Add(new NewFolding(arrayStart, arrayEnd)
                        {
                            Name = "{...}",
                            DefaultClosed = false
                        });
                        break;
                }
            }

            return foldings;
        }

        private struct FunctionOpening
        {
            public int OpenParenOffset;
            public bool HasName;
        }

        private static bool IsEscaped(string text, int position)
        {
            return position > 0 && text[position - 1] == '\\';
        }

        private static bool IsIdentifierChar(char c)
        {
            // Digits are excluded, so a name such as "f2(" leaves no name directly before "(" and
            // is not folded.
            return char.IsLetter(c) || c == '_';
        }
    }
}
