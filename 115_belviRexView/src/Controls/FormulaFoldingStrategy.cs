using System;
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;

namespace belviRex.View.Controls
{
    /// <summary>
    /// Простая стратегия сворачивания формулы:
    /// позволяет сворачивать скобки функций и блоки с фигурными скобками.
    /// </summary>
    internal class FormulaFoldingStrategy
    {
        /// <summary>
        /// Обновить сворачивания в <see cref="FoldingManager"/> по текущему состоянию <see cref="TextDocument"/>.
        /// </summary>
        /// <param name="manager">Менеджер сворачиваний для текстового редактора.</param>
        /// <param name="document">Документ с текстом формулы, для которого нужно построить сворачивания.</param>
        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            // A null manager or document leaves the existing foldings untouched.
            if (manager == null || document == null)
                return;

            // Текущая длина документа – все офсеты должны быть в пределах [0..documentLength]
            var documentLength = document.TextLength;

            var newFoldings = new List<NewFolding>();

            // Only regions that lie inside [0..documentLength] and are at least one character long
            // are kept; anything else is dropped.
            foreach (var f in CreateNewFoldings(document))
            {
                var start = f.StartOffset;
                var end = f.EndOffset;

                // 1) Нормализуем базовые условия
                if (start < 0 || end < 0 ||
                    start >= documentLength || end > documentLength ||
                    end <= start)
                {
                    // Некорректная область – пропускаем
                    continue;
                }

                // Если область уже корректна – оставляем как есть
                if (start == f.StartOffset && end == f.EndOffset)
                {
                    newFoldings.Add(f);
                    continue;
                }

                // Иначе создаем "обрезанную" область
                var clamped = new NewFolding(start, end)
                {
                    Name = f.Name,
                    DefaultClosed = f.DefaultClosed
                };

                newFoldings.Add(clamped);
            }

            // Сортируем по началу блока
            newFoldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));

            // AvalonEdit expects the new foldings sorted by start offset, which is why they are
            // sorted above. An ArgumentException is swallowed so the editor stays usable and
            // simply keeps its previous foldings.
            try
            {
                // Passing -1 as the first error offset means no error offset is given.
                manager.UpdateFoldings(newFoldings, -1);
            }
            catch (ArgumentException)
            {
                // Если всё равно что-то пошло не так — не ломаем UI,
                // просто пропускаем обновление сворачиваний.
            }
        }

        /// <summary>
        /// A newline resets the quote state and the bracket depth; both stacks carry on to the next
        /// line, so a call or array that runs over several lines folds as a whole. Closers without
        /// a matching opener are ignored, and openers that are never closed produce no folding.
        /// </summary>
        private static IEnumerable<NewFolding> CreateNewFoldings(TextDocument document)
        {
            var text = document.Text;
            var foldings = new List<NewFolding>();

            var functionStack = new Stack<FunctionOpening>();
            var braceStack = new Stack<int>();

            var inQuotes = false;
            var bracketDepth = 0;

            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];

                if (c == '\n')
                {
                    inQuotes = false;
                    bracketDepth = 0;
                    continue;
                }

                // A character right after a backslash is skipped entirely, so \" does not toggle
                // the quote state.
                if (IsEscaped(text, i))
                    continue;

                // Строковые литералы
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    continue;
                }

                // Inside a string literal no bracket of any kind counts.
                if (inQuotes)
                    continue;

                switch (c)
                {
                    // Квадратные скобки [ ... ]
                    case '[':
                        bracketDepth++;
                        break;
                    case ']':
                        if (bracketDepth > 0)
                            bracketDepth--;
                        break;

                    // Скобки функций ( ... )
                    case '(':
                        // Inside [ ... ] parentheses and braces are ignored. A stray ']' at depth
                        // 0 never drives the depth below zero.
                        if (bracketDepth > 0)
                            break;

                        var identifierStart = i;
                        var nameStart = i;
                        // This walks back over letters and underscores only. For "SUM(" it moves
                        // back 3 positions; for "f1(" it does not move, because '1' is not a name
                        // character.
                        while (nameStart > 0 && IsIdentifierChar(text[nameStart - 1]))
                            nameStart--;

                        var hasName = nameStart < identifierStart;
                        functionStack.Push(new FunctionOpening
                        {
                            OpenParenOffset = i,
                            HasName = hasName
                        });
                        break;

                    case ')':
                        if (bracketDepth > 0)
                            break;
                        if (functionStack.Count == 0)
                            break;

                        var funcOpen = functionStack.Pop();
                        // Unnamed grouping parentheses are still pushed so that the pairs match
                        // up, but they are never folded.
                        if (!funcOpen.HasName)
                            break;

                        var funcStart = funcOpen.OpenParenOffset;
                        var funcEnd = i + 1; // включая закрывающую скобку

                        // The offsets include both parentheses, so a length of 2 is an empty "()"
                        // and is not folded. "(a)" gives 3 and is folded.
                        if (funcEnd - funcStart <= 2)
                            break;

                        foldings.Add(new NewFolding(funcStart, funcEnd)
                        {
                            Name = "(...)",
                            DefaultClosed = false
                        });
                        break;

                    // Блоки с фигурными скобками { ... }
                    case '{':
                        if (bracketDepth > 0)
                            break;
                        braceStack.Push(i);
                        break;

                    case '}':
                        if (bracketDepth > 0)
                            break;
                        if (braceStack.Count == 0)
                            break;

                        var blockStart = braceStack.Pop();
                        var blockEnd = i + 1; // включая закрывающую скобку

                        // The same rule as for parentheses: an empty "{}" is not folded.
                        if (blockEnd - blockStart <= 2)
                            break;

                        foldings.Add(new NewFolding(blockStart, blockEnd)
                        {
                            Name = "{...}",
                            DefaultClosed = false
                        });
                        break;
                }
            }

            return foldings;
        }

        private static bool IsEscaped(string text, int position)
        {
            return position > 0 && text[position - 1] == '\\';
        }

        private static bool IsIdentifierChar(char c)
        {
            return char.IsLetter(c) || c == '_';
        }

        private struct FunctionOpening
        {
            public int OpenParenOffset;
            public bool HasName;
        }
    }
}
