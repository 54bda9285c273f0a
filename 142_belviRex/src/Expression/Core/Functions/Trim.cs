/*
 * Resolves the whole body as one argument and strips leading and trailing white space with
 * String.Trim; the body is not split on commas.
 */
using System;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class Trim : FunctionBase
    {
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.Trim;

        #endregion

        #region Implemented members

        #region FunctionBase

        /// <inheritdoc />
        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            return GetArgumentValue(body, processor).Trim();
        }

        #endregion

        #endregion
    }
}
