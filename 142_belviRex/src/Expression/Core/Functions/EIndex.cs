/*
 * Returns the current invocation index from the options, optionally shifted by an integer offset
 * evaluated from the body; for example, index 4 with body -1 gives 3.
 */
using System;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class EIndex : FunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.EIndex;

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            if (!string.IsNullOrEmpty(body))
            {
                var indexMod = int.Parse(GetArgumentValue(body, processor));
                return (Options.InvokeIndex + indexMod).ToString();
            }

            return Options.InvokeIndex.ToString();
        }
    }
}
