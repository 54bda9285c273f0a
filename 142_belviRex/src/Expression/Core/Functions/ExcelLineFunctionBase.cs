/*
 * Shared base for row and column minimum and maximum functions: it reads the line's cell values,
 * keeps those that parse as numbers, and returns the minimum or maximum as formatted text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    internal abstract class ExcelLineFunctionBase : ExcelLineValuesFunctionBase
    {
        protected abstract bool IsMinimum { get; }

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            var lineNumbers = GetLineNumbers(body, processor);
            // Returns empty text when no cell yields a number, since Min and Max throw on an empty
            // sequence.
            if (lineNumbers.Count == 0) 
                return string.Empty;

            return FormatDouble(IsMinimum ? lineNumbers.Min() : lineNumbers.Max());
        }

        private List<double> GetLineNumbers(string body, Func<string, bool, string> processor)
        {
            var numbers = new List<double>();
            foreach (var v in GetLineValues(body, processor))
            {
                // Null cells count as empty, and non-numeric cells are skipped.
                if (Utils.TryToDouble(Trim(v ?? string.Empty), out var d))
                    numbers.Add(d);
            }

            return numbers;
        }
    }
}
