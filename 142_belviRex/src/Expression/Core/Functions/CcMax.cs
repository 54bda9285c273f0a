/*
 * Carries no logic of its own: ExcelLineFunctionBase does the evaluation, and these overrides only
 * choose column lines and, with IsMinimum false, the larger value.
 */
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    /// <summary>
    /// Maximum over columns.
    /// </summary>
    internal class CcMax : ExcelLineFunctionBase
    {
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.CcMax;

        protected override ExcelLineKind LineKind => ExcelLineKind.Column;

        protected override bool IsMinimum => false;

        #endregion
    }
}
