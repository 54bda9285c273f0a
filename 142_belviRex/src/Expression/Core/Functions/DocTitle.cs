/*
 * Returns the document title from the readers; the function takes no arguments, and any non-empty
 * body raises a localized error.
 */
using System;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class DocTitle : FunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.DocTitle;

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            if (!string.IsNullOrEmpty(body))
                throw new Exception(Options.LanguageProvider.GetItem("err58"));

            return Readers.DocumentTitleReader();
        }
    }
}
