/*
 * Shared helpers for the group functions: role detection from markers in the expression body,
 * parsing of an explicit s or t role, and collection of values across the active GroupScope or
 * from a single processing of the body. Collected values have blanks removed, and ToNumbers turns
 * them into doubles for the numeric aggregates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal abstract class GroupFunctionBase : FunctionBase
    {
        /// <summary>
        /// The role comes from the markers in the raw body: both give Pair, one gives Source or
        /// Target, and none fails with err83.
        /// </summary>
        protected GroupDonorRole DetectRole(string body)
        {
            var hasSource = body.Contains("~S_E_P");
            var hasTarget = body.Contains("~T_E_P");
            if (hasSource && hasTarget)
                return GroupDonorRole.Pair;
            if (hasSource)
                return GroupDonorRole.Source;
            if (hasTarget)
                return GroupDonorRole.Target;
            throw new Exception(Options.LanguageProvider.GetItem("err83"));
        }

        /// <summary>
        /// Trimmed and case-insensitive, so " S " is Source; any other text fails with err84.
        /// </summary>
        protected GroupDonorRole ParseRole(string body)
        {
            var normalized = body.Trim();
            if (normalized.Equals("s", StringComparison.OrdinalIgnoreCase))
                return GroupDonorRole.Source;
            if (normalized.Equals("t", StringComparison.OrdinalIgnoreCase))
                return GroupDonorRole.Target;
            throw new Exception(Options.LanguageProvider.GetItem("err84"));
        }

        protected List<string> GetGroupValues(string body, Func<string, bool, string> processor)
        {
            // A blank body fails with err85 before any processing.
            if (string.IsNullOrWhiteSpace(body))
                throw new Exception(Options.LanguageProvider.GetItem("err85"));

            // With a scope, the detected role, the body and a callback that processes it go to
            // GroupScope.Evaluate; DetectRole runs only here, so marker-free bodies fail only
            // inside a scope. Without a scope the body is processed once.
            var results = GroupScope != null
                ? GroupScope.Evaluate(DetectRole(body), body, () => processor(body, false))
                : new List<string> { processor(body, false) };

            // Whitespace-only results are dropped, so callers see only non-blank values and get an
            // empty list when none remain.
            return results.Where(v => !string.IsNullOrWhiteSpace(v)).ToList();
        }

        /// <summary>
        /// Each value is trimmed before ExtractDouble parses it.
        /// </summary>
        protected List<double> ToNumbers(IEnumerable<string> values) =>
            values.Select(v => ExtractDouble(v.Trim())).ToList();
    }
}
