/*
 * Arc-tangent function: the single argument is resolved, parsed as a double and passed to
 * Math.Atan, which accepts any real input and returns radians between -π/2 and π/2.
 */
using System;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class Atan : FunctionBase
    {
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.Atan;

        #endregion

        #region Implemented members

        #region FunctionBase

        /// <inheritdoc />
        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            return FormatDouble(Math.Atan(ExtractDouble(GetArgumentValue(body, processor))));
        }

        #endregion

        #endregion
    }
}
