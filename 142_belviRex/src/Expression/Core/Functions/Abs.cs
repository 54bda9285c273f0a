/*
 * Absolute-value function: the single argument is resolved with GetArgumentValue, parsed by
 * ExtractDouble, passed to Math.Abs and returned as text by FormatDouble.
 */
using System;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class Abs : FunctionBase
    {
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.Abs;

        #endregion

        #region Implemented members

        #region FunctionBase

        /// <inheritdoc />
        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            // The body is passed whole as one argument, so it is not split on commas.
            return FormatDouble(Math.Abs(ExtractDouble(GetArgumentValue(body, processor))));
        }

        #endregion

        #endregion
    }
}
