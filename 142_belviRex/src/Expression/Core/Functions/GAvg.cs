/*
 * Group average: non-blank group values are collected, trimmed, parsed with ExtractDouble and
 * averaged.
 */
using System;
using System.Linq;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class GAvg : GroupFunctionBase
    {
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.GAvg;

        #endregion

        #region Implemented members

        #region FunctionBase

        /// <inheritdoc />
        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            var values = GetGroupValues(body, processor);
            // Empty groups return an empty string, since Average on an empty sequence throws;
            // values 2, 4 and 9 give 5.
            return values.Count == 0 ? string.Empty : FormatDouble(ToNumbers(values).Average());
        }

        #endregion

        #endregion
    }
}
