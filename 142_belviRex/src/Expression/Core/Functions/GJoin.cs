/*
 * Joins the group's non-blank values with a separator, optionally removing duplicates, sorting, or
 * passing them to Collapse. Arguments are the value expression, the separator and an optional flag
 * string, and the flags are checked before any group values are gathered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    internal class GJoin : GroupFunctionBase
    {
        /// <summary>
        /// Each letter is accepted in either case: d removes duplicates, s sorts with
        /// GroupValueComparer, r uses Collapse.
        /// </summary>
        private const string AllowedFlags = "dsr";
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.GJoin;

        #endregion

        #region Implemented members

        #region FunctionBase

        /// <inheritdoc />
        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            var items = SplitArguments(body, ',');
            // Two or three arguments; anything else fails with err86.
            if (items.Count < 2 || items.Count > 3)
                throw new Exception(Options.LanguageProvider.GetItem("err86"));

            var separator = GetArgumentValue(items[1], processor);
            // Without a third argument the flags are empty, which gives a plain join.
            var rawFlags = items.Count == 3 ? GetArgumentValue(items[2], processor).Trim() : string.Empty;
            // A flag string such as dx fails with err87 because x is not in AllowedFlags.
            if (rawFlags.Any(c => AllowedFlags.IndexOf(char.ToLowerInvariant(c)) < 0))
                throw new Exception(Options.LanguageProvider.GetItem("err87"));
            var distinct = HasFlag(rawFlags, 'd');
            var ordered = HasFlag(rawFlags, 's');
            var ranges = HasFlag(rawFlags, 'r');

            IEnumerable<string> values = GetGroupValues(items[0], processor);
            // Distinct runs before sorting and compares strings exactly, so values differing only
            // in case stay separate; both steps are deferred until ToList.
            if (distinct)
                values = values.Distinct();
            if (ordered)
                values = values.OrderBy(v => v, GroupValueComparer.Instance);

            var sortedValues = values.ToList();
            // Values x and y with separator ; and no flags give x;y.
            return ranges
                ? sortedValues.Collapse(separator)
                : string.Join(separator, sortedValues);
        }

        /// <summary>
        /// Tests for both the lower- and upper-case letter, so D and d enable the same option.
        /// </summary>
        private static bool HasFlag(string flags, char flag) =>
            flags.IndexOf(flag) >= 0 ||
            flags.IndexOf(char.ToUpperInvariant(flag)) >= 0;

        #endregion

        #endregion
    }
}
