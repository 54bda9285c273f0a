/*
 * Chooses between the second and third arguments by the result of the first, evaluating only the
 * chosen branch.
 */
using System;
using System.Collections.Generic;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    internal class If : FunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.If;

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            List<string> arguments = SplitArguments(body);
            // Exactly three arguments are required: the condition, the value when it holds, and
            // the value when it does not.
            if (arguments.Count != 3)
                throw new Exception(Options.LanguageProvider.GetItem("err17"));

            string condition = processor(arguments[0], false);
            string result = Utils.ConditionIsMet(condition, Options, true) 
                ? arguments[1] 
                : arguments[2];
            return GetArgumentValue(result, processor);
        }
    }
}
