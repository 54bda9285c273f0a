/*
 * Returns the value paired with the first condition that holds, in the form 'cond1:value1;
 * cond2:value2; default', or the last argument when no condition holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    internal class FirstTrue : FunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.FirstTrue;

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            List<string> arguments = SplitArguments(body, ';');
            // At least one condition pair and the default value are required.
            if (arguments.Count < 2) throw new Exception(Options.LanguageProvider.GetItem("err21"));

            string result;
            for (int i = 0; i < arguments.Count - 1; i++)
            {
                // Each pair splits on the colon, with colons inside brackets kept together; only
                // the matching pair's value is evaluated.
                List<string> internalArguments = SplitArguments(arguments[i], ':');
                if (internalArguments.Count != 2)
                    throw new Exception(string.Format(Options.LanguageProvider.GetItem("err22"), processor(arguments[i], false)));

                string condition = processor(internalArguments[0], false);
                if (Utils.ConditionIsMet(condition, Options, true)) return GetArgumentValue(internalArguments[1], processor);
            }

            result = GetArgumentValue(arguments.Last(), processor);
            return result;
        }
    }
}
