/*
 * Returns the smallest of two or more numbers, each argument being evaluated, trimmed and parsed
 * before the comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class Min : FunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.Min;

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            List<string> arguments = SplitArguments(body);
            if (arguments.Count < 2)
                throw new Exception(Options.LanguageProvider.GetItem("err11"));

            // An argument may also be an arithmetic expression, which ExtractDouble evaluates to a
            // number.
            return FormatDouble(
                arguments
                    .Select(s => GetArgumentValue(s, processor))
                    .Select(Trim)
                    .Select(ExtractDouble)
                    .Min());
        }
    }
}
