/*
 * Returns the first N characters of a string, where N is the second argument.
 */
using System;
using System.Collections.Generic;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    internal class LStr : FunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.LStr;

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            List<string> arguments = SplitArguments(body);
            if (arguments.Count != 2)
                throw new Exception(Options.LanguageProvider.GetItem("err49"));

            string trimString = GetArgumentValue(arguments[0], processor);
            // During validation the string is returned whole, and the count is neither evaluated
            // nor checked.
            if (Options.IsValidation)
                return trimString;

            double countTrim = ExtractDouble(GetArgumentValue(arguments[1], processor).Trim());
            if (countTrim < 1)
                throw new Exception(Options.LanguageProvider.GetItem("err46"));

            // A fractional count is truncated: 'abcdef' with 2.9 gives 'ab'.
            return trimString.Substring(0, (int)countTrim);
        }
    }
}
