/*
 * Arc-sine function: the single argument is resolved, parsed as a double and passed to Math.Asin,
 * giving radians from -π/2 to π/2, or NaN for inputs outside -1 to 1.
 */
using System;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class Asin : FunctionBase
    {
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.Asin;

        #endregion

        #region Implemented members

        #region FunctionBase

        /// <inheritdoc />
        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            return FormatDouble(Math.Asin(ExtractDouble(GetArgumentValue(body, processor))));
        }

        #endregion

        #endregion
    }
}
