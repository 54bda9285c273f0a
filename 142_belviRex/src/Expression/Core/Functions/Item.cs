/*
 * The three arguments are the list text, its separator and an index; the list is split with
 * GetItems.
 */
using System;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    /// <summary>
    /// Returns the item at a zero-based index of a separated list.
    /// </summary>
    internal class Item : FunctionBase
    {
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.Item;

        #endregion

        #region Implemented members

        #region FunctionBase

        /// <inheritdoc />
        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            var items = SplitArguments(body, ',');
            if (items.Count != 3) throw new Exception(Options.LanguageProvider.GetItem("err99"));
            var list = GetArgumentValue(items[0], processor);
            // In validation mode the list value is returned at once, so the separator and index
            // arguments are not resolved.
            if (Options.IsValidation)
                return list;
            var separator = GetArgumentValue(items[1], processor);
            // The cast truncates toward zero: 1.9 becomes 1 and -0.5 becomes 0.
            var index = (int)ExtractDouble(GetArgumentValue(items[2], processor).Trim());
            var values = list.GetItems(separator);
            // With the list split into a, b and c, index 1 gives b; negative or too-large indexes
            // give an empty string.
            return index >= 0 && index < values.Length ? values[index] : string.Empty;
        }

        #endregion

        #endregion
    }
}
