/*
 * Group sum: non-blank group values are trimmed, parsed with ExtractDouble and added.
 */
using System;
using System.Linq;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class GSum : GroupFunctionBase
    {
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.GSum;

        #endregion

        #region Implemented members

        #region FunctionBase

        /// <inheritdoc />
        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            var values = GetGroupValues(body, processor);
            // Unlike GAvg, GMax and GMin, an empty group yields a formatted zero rather than an
            // empty string; values 1.5 and 2 give 3.5.
            return FormatDouble(values.Count == 0 ? 0 : ToNumbers(values).Sum());
        }

        #endregion

        #endregion
    }
}
