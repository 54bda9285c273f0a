/*
 * Group maximum: non-blank group values are trimmed, parsed with ExtractDouble, and the largest is
 * formatted.
 */
using System;
using System.Linq;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class GMax : GroupFunctionBase
    {
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.GMax;

        #endregion

        #region Implemented members

        #region FunctionBase

        /// <inheritdoc />
        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            var values = GetGroupValues(body, processor);
            // An empty group returns an empty string because Max on an empty sequence throws;
            // values 3, 11 and 7 give 11.
            return values.Count == 0 ? string.Empty : FormatDouble(ToNumbers(values).Max());
        }

        #endregion

        #endregion
    }
}
