/*
 * Returns the logarithm of the first argument in the base given by the second; for example, 8 and
 * 2 give 3.
 */
using System;
using System.Collections.Generic;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class Log : FunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.Log;

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            List<string> arguments = SplitArguments(body);
            // Exactly two arguments are required, in the order value then base.
            if (arguments.Count != 2)
                throw new Exception(Options.LanguageProvider.GetItem("err16"));

            double arg0 = ExtractDouble(GetArgumentValue(arguments[0], processor).Trim());
            double arg1 = ExtractDouble(GetArgumentValue(arguments[1], processor).Trim());
            return FormatDouble(Math.Log(arg0, arg1));
        }
    }
}
