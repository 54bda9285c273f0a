/*
 * Produces a list value from the cells of one spreadsheet column: it reads them through the shared
 * line-value logic and converts the result with Utils.ToListValue.
 */
using System;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    internal class CcList : ExcelLineValuesFunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.CcList;
        protected override ExcelLineKind LineKind => ExcelLineKind.Column;

        public override string Evaluate(string body, Func<string, bool, string> processor) => Utils.ToListValue(GetLineValues(body, processor));
    }
}
