/*
 * Returns the largest numeric cell value in a spreadsheet row, reusing the row parsing and
 * minimum/maximum logic of its base class.
 */
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class CrMax : ExcelLineFunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.CrMax;
        protected override ExcelLineKind LineKind => ExcelLineKind.Row;

        protected override bool IsMinimum => false;
    }
}
