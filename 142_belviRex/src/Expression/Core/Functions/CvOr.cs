/*
 * Reads a cell value from the given column in a row matched by at least one condition. All
 * arguments except the last are evaluated as conditions, and the last one names the column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class CvOr : FunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.CvOr;

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            List<string> arguments = SplitArguments(body);
            if (arguments.Count < 2)
                throw new Exception(Options.LanguageProvider.GetItem("err73"));

            // The column is the last argument, given as letters like C or as a number like 3, and
            // at least one condition must come before it.
            string columnName = GetArgumentValue(arguments.Last(), processor);
            if (!Regex.IsMatch(columnName, "^(?:[a-zA-Z]+|\\d+)$"))
                throw new Exception(string.Format(Options.LanguageProvider.GetItem("err74"), columnName));

            // Conditions go through the processor directly rather than through GetArgumentValue,
            // so their quotes are kept; ConditionMatch.Any asks the reader for rows satisfying any
            // of them.
            return Readers.ExcelConditionCellValueReader(
                arguments.Take(arguments.Count - 1).Select(s => processor(s, false)).ToList(),
                columnName,
                ConditionMatch.Any);
        }
    }
}
