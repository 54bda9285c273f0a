/*
 * Returns the smallest numeric cell value in a spreadsheet row, reusing the row parsing and
 * minimum/maximum logic of its base class.
 */
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class CrMin : ExcelLineFunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.CrMin;
        protected override ExcelLineKind LineKind => ExcelLineKind.Row;

        protected override bool IsMinimum => true;
    }
}
