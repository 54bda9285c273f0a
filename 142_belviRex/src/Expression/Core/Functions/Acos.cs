/*
 * Arc-cosine function: the single argument is resolved, parsed as a double and passed to
 * Math.Acos, whose result is in radians from 0 to π, or NaN for inputs outside -1 to 1.
 */
using System;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class Acos : FunctionBase
    {
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.Acos;

        #endregion

        #region Implemented members

        #region FunctionBase

        /// <inheritdoc />
        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            return FormatDouble(Math.Acos(ExtractDouble(GetArgumentValue(body, processor))));
        }

        #endregion

        #endregion
    }
}
