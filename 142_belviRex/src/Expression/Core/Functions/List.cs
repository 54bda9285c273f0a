/*
 * Builds a list value by splitting the first argument on the separator given as the second, using
 * ItemUtils.GetItems and Utils.ToListValue.
 */
using System;
using System.Collections.Generic;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    internal class List : FunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.List;

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            List<string> arguments = SplitArguments(body);
            // Both arguments are required; any other count raises a localized error.
            if (arguments.Count != 2)
                throw new Exception(Options.LanguageProvider.GetItem("err101"));

            string listSource = GetArgumentValue(arguments[0], processor);
            string separator = GetArgumentValue(arguments[1], processor);
            return Utils.ToListValue(ItemUtils.GetItems(listSource, separator));
        }
    }
}
