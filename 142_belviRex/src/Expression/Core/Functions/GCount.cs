/*
 * Reports how many items the current group scope holds for a donor role.
 */
using System;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class GCount : GroupFunctionBase
    {
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.GCount;

        #endregion

        #region Implemented members

        #region FunctionBase

        /// <inheritdoc />
        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            // An empty body means Auto; otherwise the argument is resolved first and must read s
            // or t, or ParseRole throws err84.
            var role = string.IsNullOrWhiteSpace(body)
                ? GroupDonorRole.Auto
                : ParseRole(GetArgumentValue(body, processor));
            // Outside a group scope the count falls back to 1.
            var count = GroupScope?.GetCount(role) ?? 1;
            return count.ToString();
        }

        #endregion

        #endregion
    }
}
