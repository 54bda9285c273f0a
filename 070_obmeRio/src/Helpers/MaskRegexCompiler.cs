/*
 * Translates a file-name mask into an anchored regex: * matches any run, ? matches one character,
 * # matches one digit, and everything else is escaped. A backslash makes the next character
 * literal. It also returns the wildcard characters in order. Each wildcard adds exactly one
 * capture group, so group n corresponds to tokens[n-1].
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace obmeRio.Helpers
{
    /// <summary>
    /// Класс для компиляции регулярного выражения, используемого при маске имени файла связи
    /// </summary>
    internal static class MaskRegexCompiler
    {
        public static (string pattern, List<char> patterns) Compile(string mask, bool wholeWord = false)
        {
            if (string.IsNullOrEmpty(mask))
                return (string.Empty, new List<char>());

            StringBuilder sb = new StringBuilder(mask.Length);
            var tokens = new List<char>();

            for (int i = 0; i < mask.Length; i++)
            {
                char c = mask[i];

                // A lone trailing backslash fails the length check and is escaped as a literal
                // backslash by the default branch.
                if (c == '\\' && i + 1 < mask.Length)
                {
                    char next = mask[++i];
                    sb.Append(Regex.Escape(next.ToString()));
                }
                else
                {
                    switch (c)
                    {
                        case '*': // Любое количество символов
                            sb.Append("(.*)");
                            tokens.Add('*');
                            break;
                        case '?': // Один любой символ
                            sb.Append("(.{1})");
                            tokens.Add('?');
                            break;
                        case '#': // Одна цифра
                            sb.Append("([0-9])");
                            tokens.Add('#');
                            break;
                        default:
                            sb.Append(Regex.Escape(c.ToString()));
                            break;
                    }
                }
            }

            // Example: the mask "A#_*" yields "A([0-9])_(.*)" with tokens '#' and '*', which
            // becomes "^A([0-9])_(.*)$".
            string pattern = sb.ToString();
            string finalPattern = wholeWord
                ? "^(?:^|(?<=\\s))" + pattern + "(?:(?=\\s)|$)$"
                : "^" + pattern + "$";

            // An empty or null mask returns an empty pattern and no tokens.
            return (finalPattern, tokens);
        }
    }
}
