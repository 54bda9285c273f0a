/*
 * Carries no logic of its own: ExcelLineFunctionBase does the evaluation, and these overrides only
 * choose column lines and, with IsMinimum true, the smaller value.
 */
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    /// <summary>
    /// Minimum over columns.
    /// </summary>
    internal class CcMin : ExcelLineFunctionBase
    {
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.CcMin;

        protected override ExcelLineKind LineKind => ExcelLineKind.Column;

        protected override bool IsMinimum => true;

        #endregion
    }
}
