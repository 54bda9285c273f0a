/*
 * The three resolved arguments are the list text, its separator and the value sought; GetItems
 * splits the list and IndexOfItem locates the value.
 */
using System;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    /// <summary>
    /// Finds the item of a separated list that matches the given value.
    /// </summary>
    internal class FindItem : FunctionBase
    {
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.FindItem;

        #endregion

        #region Implemented members

        #region FunctionBase

        /// <inheritdoc />
        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            var items = SplitArguments(body, ',');
            // err100 is shared with ItemIndex, which takes the same three arguments.
            if (items.Count != 3) throw new Exception(Options.LanguageProvider.GetItem("err100"));

            var list = GetArgumentValue(items[0], processor);
            var separator = GetArgumentValue(items[1], processor);
            var value = GetArgumentValue(items[2], processor);
            var values = list.GetItems(separator);
            var index = values.IndexOfItem(value);
            // The entry is read back from the split list rather than echoing the searched value; a
            // negative index means no match and gives an empty string.
            return index >= 0 ? values[index] : string.Empty;
        }

        #endregion

        #endregion
    }
}
