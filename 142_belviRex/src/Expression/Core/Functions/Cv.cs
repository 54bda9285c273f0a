/*
 * Reads the value of a single spreadsheet cell whose reference, such as B12 or $B$12, is computed
 * from the function body.
 */
using System;
using System.Text.RegularExpressions;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    internal class Cv : FunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.Cv;

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            var cellName = GetArgumentValue(body, processor).Trim();
            // Text without a letters-then-digits reference, with an optional $ before each part,
            // raises a localized error before any cell is read.
            if (!Regex.IsMatch(cellName, "\\$?[a-z|A-Z]+\\$?\\d+"))
                throw new Exception(Options.LanguageProvider.GetItem("err61"));

            return Readers.ExcelCellValueReader(cellName);
        }
    }
}
