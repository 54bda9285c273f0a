/*
 * Logical AND over two or more comma-separated arguments, each processed and tested with
 * ConditionIsMet, yielding the text markers TRUE_VALUE or FALSE_VALUE.
 */
using System;
using System.Linq;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    internal class And : FunctionBase
    {
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.And;

        #endregion

        #region Implemented members

        #region FunctionBase

        /// <inheritdoc />
        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            var items = SplitArguments(body, ',');
            if (items.Count < 2)
                throw new Exception(Options.LanguageProvider.GetItem("err18"));
            // Any stops at the first argument whose condition fails, so later arguments are never
            // processed; TRUE_VALUE results only when every argument passes.
            return items.Any(s => !processor(s, false).ConditionIsMet(Options, true)) ? "FALSE_VALUE" : "TRUE_VALUE";
        }

        #endregion

        #endregion
    }
}
