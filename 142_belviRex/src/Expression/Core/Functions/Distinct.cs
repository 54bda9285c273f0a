/*
 * Removes duplicate items from a separated string, keeping the first occurrence of each item in
 * its original order and with its original spacing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    internal class Distinct : FunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.Distinct;

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            List<string> arguments = SplitArguments(body);
            if (arguments.Count != 2) throw new Exception(Options.LanguageProvider.GetItem("err49"));

            string value = GetArgumentValue(arguments[0], processor);
            string separator = GetArgumentValue(arguments[1], processor);

            return DistinctWithSpaces(value, separator);
        }

        /// <summary>
        /// Each character of separator splits on its own, while the join uses the whole separator
        /// string. Items are compared after trimming, so the first spelling wins: 'a, b,a' with ','
        /// splits into 'a', ' b', 'a' and returns 'a, b'.
        /// </summary>
        private static string DistinctWithSpaces(string value, string separator)
        {
            // Сначала сохраняем оригинальные значения
            var items = value.Split(separator.ToCharArray())
                .Select(s => new { Original = s, Trimmed = s.Trim() })
                .GroupBy(x => x.Trimmed)
                .Select(g => g.First().Original) // Берем первый оригинальный вариант
                .ToArray();

            return string.Join(separator, items);
        }
    }
}
