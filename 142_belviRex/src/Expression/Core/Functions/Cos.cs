/*
 * Cosine function taking its argument in degrees: the resolved value is parsed, converted with
 * DegreeToRadian and passed to Math.Cos.
 */
using System;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    internal class Cos : FunctionBase
    {
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.Cos;

        #endregion

        #region Implemented members

        #region FunctionBase

        /// <inheritdoc />
        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            // An argument of 60 becomes π/3 and gives about 0.5; Acos, Asin and Atan return
            // radians, so they do not directly invert this function.
            return FormatDouble(Math.Cos(ExtractDouble(GetArgumentValue(body, processor)).DegreeToRadian()));
        }

        #endregion

        #endregion
    }
}
