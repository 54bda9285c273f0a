/*
 * Returns the current position within the group scope.
 */
using System;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class GIndex : GroupFunctionBase
    {
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.GIndex;

        #endregion

        #region Implemented members

        #region FunctionBase

        /// <inheritdoc />
        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            // Only an empty body or t is accepted: s parses but triggers err88, and other text
            // fails in ParseRole with err84; unlike GCount, the body is parsed raw, without the
            // processor.
            if (!string.IsNullOrWhiteSpace(body) && ParseRole(body) != GroupDonorRole.Target)
            {
                throw new Exception(Options.LanguageProvider.GetItem("err88"));
            }

            // Outside a group scope the index falls back to 1.
            var index = GroupScope?.CurrentIndex ?? 1;
            return index.ToString();
        }

        #endregion

        #endregion
    }
}
