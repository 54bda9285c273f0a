/*
 * Returns the natural logarithm of the numeric body, formatted with the configured number
 * separator.
 */
using System;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class Ln : FunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.Ln;

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            return FormatDouble(Math.Log(ExtractDouble(GetArgumentValue(body, processor))));
        }
    }
}
