/*
 * Returns the bottom Z value of the target element as formatted text, calling the reader with
 * false where TargetTopZ passes true; any argument is rejected.
 */
using System;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class TargetBottomZ : FunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.TargetBottomZ;

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            if (!string.IsNullOrEmpty(body))
                throw new Exception(Options.LanguageProvider.GetItem("err58"));

            return FormatDouble(Readers.TargetElementZ(false));
        }
    }
}
