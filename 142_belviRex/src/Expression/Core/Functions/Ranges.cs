/*
 * Applies Collapse to a resolved text with a resolved separator, the same operation GJoin uses for
 * its r flag, but on plain text rather than a list of group values.
 */
using System;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    internal class Ranges : FunctionBase
    {
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.Ranges;

        #endregion

        #region Implemented members

        #region FunctionBase

        /// <inheritdoc />
        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            var items = SplitArguments(body, ',');
            // Exactly two arguments are required; otherwise err49, the message Count also uses.
            if (items.Count != 2) throw new Exception(Options.LanguageProvider.GetItem("err49"));
            var text = GetArgumentValue(items[0], processor);
            var separator = GetArgumentValue(items[1], processor);
            return text.Collapse(separator);
        }

        #endregion

        #endregion
    }
}
