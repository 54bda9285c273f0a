/*
 * Maps a character offset in the formula text to the function named there, for use by the hover
 * card. A name counts only when it is a run of letters directly followed by '(', and it is found
 * whether the offset is on the name or on that parenthesis. Names are looked up in two tables
 * built once in the constructor: one for expression functions, built from their enum names plus
 * extra aliases, and one for write-back functions, consulted only when the name is the first
 * non-blank text on its line.
 */
using System;
using System.Collections.Generic;
using Expression.Core.Enums;
using ICSharpCode.AvalonEdit.Document;
using belviRex.Formula;
using belviRex.Services;

namespace belviRex.View.Controls
{
    /// <summary>
    /// Разрешает имя функции под курсором (или слева от "(") в тексте формулы.
    /// </summary>
    internal sealed class FunctionTooltipProvider
    {
        private readonly Dictionary<string, FormulaFunctionKey> _nameToFunction;
        private readonly Dictionary<string, FormulaFunctionKey> _nameToWriteBackFunction;

        public FunctionTooltipProvider()
        {
            _nameToFunction = BuildNameMap();
            _nameToWriteBackFunction = BuildWriteBackNameMap();
        }

        /// <summary>
        /// An offset equal to TextLength is accepted; it is the caret position after the last
        /// character.
        /// </summary>
        public FormulaFunctionKey? ResolveFunctionAt(TextDocument document, int offset)
        {
            if (document == null || offset < 0 || offset > document.TextLength)
                return null;

            var text = document.Text;
            if (text.Length == 0)
                return null;

            var position = offset;
            // When the offset is not on a letter, it may sit on '(' or just past a trailing '(';
            // the name is then taken from the letter before it. For example, in "ABS(" both offset
            // 3 and offset 4 resolve through the '(' at 3 to position 2.
            if (position >= text.Length || !IsIdentifierChar(text[position]))
            {
                // Если курсор на открывающей скобке — берем имя функции перед скобкой
                var parenPosition = position == text.Length ? position - 1 : position;
                if (parenPosition > 0
                    && text[parenPosition] == '('
                    && IsIdentifierChar(text[parenPosition - 1]))
                {
                    position = parenPosition - 1;
                }
                else
                {
                    return null;
                }
            }

            // The run of letters is extended in both directions, so any offset inside the name
            // yields the whole name. Only letters count, so a digit or '_' ends the name.
            var start = position;
            while (start > 0 && IsIdentifierChar(text[start - 1]))
                start--;

            var end = position;
            while (end < text.Length && IsIdentifierChar(text[end]))
                end++;

            if (end <= start)
                return null;

            // Требуем именно функцию, а не просто переменную/идентификатор
            if (end >= text.Length || text[end] != '(')
                return null;

            // The name has passed the check that '(' follows it directly, so "ABS (" was already
            // rejected. It is upper-cased for the lookup, although both maps ignore case anyway.
            var name = text.Substring(start, end - start).ToUpperInvariant();

            // WriteBack — только если идентификатор стоит в начале строки выражения,
            // иначе используем обычное сопоставление имён.
            if (StartsExpressionLine(text, start)
                && _nameToWriteBackFunction.TryGetValue(name, out var wb))
            {
                // A write-back name beats an expression function of the same name only at the
                // start of a line; anywhere else the name falls through to the expression map.
                return wb;
            }

            return _nameToFunction.TryGetValue(name, out var fn) ? fn : (FormulaFunctionKey?)null;
        }

        /// <summary>
        /// Returns true when only whitespace lies between start and the previous '\r' or '\n', or
        /// the start of the text.
        /// </summary>
        private static bool StartsExpressionLine(string text, int start)
        {
            for (var i = start - 1; i >= 0; i--)
            {
                var ch = text[i];
                if (ch == '\n' || ch == '\r')
                    return true;
                if (!char.IsWhiteSpace(ch))
                    return false;
            }

            return true;
        }

        private static Dictionary<string, FormulaFunctionKey> BuildNameMap()
        {
            // Canonical enum names are added first, then the alias entries, which replace any
            // canonical or earlier entry with the same name; blank alias names are skipped.
            var dict = new Dictionary<string, FormulaFunctionKey>(StringComparer.OrdinalIgnoreCase);

            // 1) Каноничные имена ExpressionFunction
            foreach (ExpressionFunction function in Enum.GetValues(typeof(ExpressionFunction)))
                dict[function.ToString().ToUpperInvariant()] = FormulaFunctionKey.FromExpression(function);

            // 2) Дополнительные имена из таблицы сопоставления имён функций
            foreach (var entry in Interop.FunctionNameMapEntries)
            {
                if (string.IsNullOrWhiteSpace(entry.Name))
                    continue;

                dict[entry.Name.ToUpperInvariant()] = FormulaFunctionKey.FromExpression(entry.Function);
            }

            return dict;
        }

        private static Dictionary<string, FormulaFunctionKey> BuildWriteBackNameMap()
        {
            var dict = new Dictionary<string, FormulaFunctionKey>(StringComparer.OrdinalIgnoreCase);
            foreach (WriteBackFunction writeBack in Enum.GetValues(typeof(WriteBackFunction)))
                dict[writeBack.ToString().ToUpperInvariant()] = FormulaFunctionKey.FromWriteBack(writeBack);

            return dict;
        }

        private static bool IsIdentifierChar(char c) => char.IsLetter(c);
    }
}
