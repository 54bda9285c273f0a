/*
 * Counts regular-expression matches: the body must hold exactly two comma-separated arguments, a
 * text and a pattern, both resolved before the pattern is turned into a regex by Get(false) and
 * applied with Matches. Regex failures become localized errors that include the pattern.
 */
using System;
using System.Text.RegularExpressions;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    internal class Count : FunctionBase
    {
        #region Properties

        public override ExpressionFunction ExpressionFunction => ExpressionFunction.Count;

        #endregion

        #region Implemented members

        #region FunctionBase

        /// <inheritdoc />
        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            var items = SplitArguments(body, ',');
            // Any count other than two fails with err49, the same message Ranges uses for its
            // two-argument form.
            if (items.Count != 2)
                throw new Exception(Options.LanguageProvider.GetItem("err49"));
            var value = GetArgumentValue(items[0], processor);
            var pattern = GetArgumentValue(items[1], processor);
            try
            {
                // Matches counts non-overlapping matches from left to right: text aaaa with
                // pattern aa gives 2, not 3.
                var count = pattern.Get(false).Matches(value).Count;
                return count.ToString();
            }
            catch (ArgumentException e)
            {
                // Regex pattern errors surface as ArgumentException; its message is passed into
                // err106 together with the pattern.
                throw new Exception(
                    string.Format(
                        Options.LanguageProvider.GetItem("err106"),
                        pattern,
                        e.Message));
            }
            catch (RegexMatchTimeoutException)
            {
                // Raised when matching exceeds the regex's time limit; err107 reports only the
                // pattern.
                throw new Exception(
                    string.Format(
                        Options.LanguageProvider.GetItem("err107"),
                        pattern));
            }
        }

        #endregion

        #endregion
    }
}
