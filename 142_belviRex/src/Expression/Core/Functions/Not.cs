/*
 * Negates a condition: the body is evaluated, and TRUE_VALUE is returned when it does not hold and
 * FALSE_VALUE when it does.
 */
using System;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    internal class Not : FunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.Not;

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            body = processor(body, false);
            return Utils.ConditionIsMet(body, Options, true) ? "FALSE_VALUE" : "TRUE_VALUE";
        }
    }
}
