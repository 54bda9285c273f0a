/*
 * The three resolved arguments are the list text, its separator and the value sought; GetItems
 * splits the list and IndexOfItem finds the position.
 */
using System;
using System.Globalization;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    /// <summary>
    /// Finds the index of an item in a separated list.
    /// </summary>
    internal class ItemIndex : FunctionBase
    {
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.ItemIndex;

        #endregion

        #region Implemented members

        #region FunctionBase

        /// <inheritdoc />
        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            var items = SplitArguments(body, ',');
            // Shares err100 with FindItem, which takes the same three arguments.
            if (items.Count != 3) throw new Exception(Options.LanguageProvider.GetItem("err100"));

            var list = GetArgumentValue(items[0], processor);
            var separator = GetArgumentValue(items[1], processor);
            var value = GetArgumentValue(items[2], processor);
            var values = list.GetItems(separator);
            // The index is written with the invariant culture; a negative result, which FindItem
            // treats as no match, is returned unchanged.
            return values.IndexOfItem(value).ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        #endregion
    }
}
