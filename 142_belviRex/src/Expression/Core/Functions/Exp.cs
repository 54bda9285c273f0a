/*
 * Returns e raised to the numeric value of the body, formatted with the configured number
 * separator.
 */
using System;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class Exp : FunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.Exp;

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            return FormatDouble(Math.Exp(ExtractDouble(GetArgumentValue(body, processor))));
        }
    }
}
