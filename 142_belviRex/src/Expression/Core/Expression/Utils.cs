using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Expression.Core.Enums;

namespace Expression.Core.Expression
{
    /// <summary>Utilities for ETN</summary>
    public static class Utils
    {
        /// <summary>Regex for arithmetic expressions</summary>
        private static readonly Regex ArithmeticExpressionPattern = new Regex(
            @"^\s*([-+]?\d+(?:[.,]\d+)?|\([\s\d+\-*/^.,]*\))(\s*[\+\-*/^]\s*([-+]?\d+(?:[.,]\d+)?|\([\s\d+\-*/^.,]*\)))*\s*$");

        /// <summary>List of supported functions</summary>
        public static List<ExpressionFunction> Functions { get; } =
            Enum.GetValues(typeof(ExpressionFunction)).OfType<ExpressionFunction>().ToList();

        /// <summary>Operators for conditions</summary>
        public static string[] ConditionOperators = { "!=|", "!=", "<>", ">=", "<=", "!~", "=|", "=", ">", "~", "<" };

        /// <summary>Checks if string value is an arithmetic expression</summary>
        /// <param name="value">String</param>
        /// <returns>True if the value is an arithmetic expression</returns>
        public static bool IsArithmeticExpression(this string value)
        {
            return !string.IsNullOrEmpty(value) && ArithmeticExpressionPattern.IsMatch(value);
        }

        /// <summary>Gets a value indicating whether the specified string contains any condition operators</summary>
        /// <param name="value">Source string</param>
        /// <returns>True if source string contains any condition operator</returns>
        public static bool ContainsConditionOperators(this string value)
        {
            // A bare substring test that ignores quotes and angle literals, so "\"a=b\"" counts as
            // containing an operator.
            return ConditionOperators.Any(value.Contains);
        }

        /// <summary>Converts value by replacing escaped symbols with special symbols</summary>
        /// <param name="value">String value</param>
        /// <returns>Converted string value</returns>
        public static string GetWithReplacedEscapedSymbols(this string value)
        {
            // Values without a backslash are returned unchanged, and so is null.
            return value != null && value.IndexOf('\\') >= 0 ? GetWithReplacedEscapedSymbolsCore(value) : value;
        }

        /// <summary>Converts value by replacing escaped symbols with special symbols</summary>
        /// <param name="value">String value</param>
        /// <returns>Converted string value</returns>
        private static string GetWithReplacedEscapedSymbolsCore(string value)
        {
            // Each escaped symbol becomes a keyword so that later splitting on braces, commas,
            // colons or semicolons does not see it. Double quotes are restored only by
            // GetWithReplacedEscapedDoubleQuotes, not by the keyword restore below.
            return value
                .Replace(@"\(", "ESCAPED_OPEN_BRACE")
                .Replace(@"\)", "ESCAPED_CLOSE_BRACE")
                .Replace(@"\{", "ESCAPED_OPEN_CURLY_BRACE")
                .Replace(@"\}", "ESCAPED_CLOSE_CURLY_BRACE")
                .Replace(@"\<", "ESCAPED_OPEN_ANGLE_BRACE")
                .Replace(@"\>", "ESCAPED_CLOSE_ANGLE_BRACE")
                .Replace(@"\,", "ESCAPED_COMMA")
                .Replace(@"\:", "ESCAPED_COLON")
                .Replace(@"\;", "ESCAPED_SEMICOLON")
                .Replace("\\\"", "ESCAPED_DOUBLE_QUOTES");
        }

        /// <summary>Converts value by replacing escaped symbol keywords with special values</summary>
        /// <param name="value">String value</param>
        /// <returns>Converted string value</returns>
        public static string GetWithReplacedEscapedSymbolKeywords(this string value)
        {
            // Values without the keyword prefix are returned unchanged, and so is null.
            return value != null && value.IndexOf("ESCAPED_", StringComparison.Ordinal) >= 0
                ? GetWithReplacedEscapedSymbolKeywordsCore(value)
                : value;
        }

        /// <summary>Converts value by replacing escaped symbol keywords with special values</summary>
        /// <param name="value">String value</param>
        /// <returns>Converted string value</returns>
        private static string GetWithReplacedEscapedSymbolKeywordsCore(string value)
        {
            // ESCAPED_NEW_LINE has no counterpart in GetWithReplacedEscapedSymbolsCore, so it must
            // already be present in the input to be turned into a line break.
            return value.Replace("ESCAPED_OPEN_BRACE", "(")
                .Replace("ESCAPED_CLOSE_BRACE", ")")
                .Replace("ESCAPED_OPEN_CURLY_BRACE", "{")
                .Replace("ESCAPED_CLOSE_CURLY_BRACE", "}")
                .Replace("ESCAPED_OPEN_ANGLE_BRACE", "<")
                .Replace("ESCAPED_CLOSE_ANGLE_BRACE", ">")
                .Replace("ESCAPED_COMMA", ",")
                .Replace("ESCAPED_COLON", ":")
                .Replace("ESCAPED_SEMICOLON", ";")
                .Replace("ESCAPED_NEW_LINE", Environment.NewLine);
        }

        /// <summary>Converts value by replacing escaped double quotes with "</summary>
        /// <param name="value">String value</param>
        /// <returns>Converted string value</returns>
        public static string GetWithReplacedEscapedDoubleQuotes(this string value)
        {
            return value.Replace("ESCAPED_DOUBLE_QUOTES", "\"");
        }

        /// <summary>Determines whether the specified System.String object is a match for the regular expression that
        /// you specify.</summary>
        /// <param name="value">The string to search for a match.</param>
        /// <param name="pattern">The regular expression pattern to match.</param>
        /// <param name="expressionOptions">Expression options</param>
        /// <param name="throwException">Throw exception if something is wrong</param>
        /// <returns>TRUE if the regular expression finds a match; otherwise, FALSE.</returns>
        private static bool IsMatch(
            string value, string pattern, ExpressionOptions expressionOptions, bool throwException)
        {
            try
            {
                // A pattern that fails to parse raises ArgumentException. A match that exceeds
                // RegexUtils.MatchTimeout raises RegexMatchTimeoutException. Both become false
                // when throwException is false.
                return RegexUtils.IsMatch(value, pattern, expressionOptions.CaseSensitive);
            }
            catch (ArgumentException argumentException)
            {
                if (!throwException)
                    return false;

                throw new Exception(string.Format(expressionOptions.LanguageProvider.GetItem("err106"), pattern, argumentException.Message));
            }
            catch (RegexMatchTimeoutException)
            {
                if (!throwException)
                    return false;

                throw new Exception(string.Format(expressionOptions.LanguageProvider.GetItem("err107"), pattern));
            }
        }

        /// <summary>Count the number of a particular char in a string</summary>
        /// <param name="s">String for processing</param>
        /// <param name="c">Char for counting</param>
        /// <returns>Number of characters in a string</returns>
        public static int CharCount(this string s, char c)
        {
            return s.Count(c1 => c1 == c);
        }

        /// <summary>Gets the numerical value of the string</summary>
        /// <param name="text">Text for detection</param>
        /// <param name="numberSeparator">Number separator</param>
        /// <returns>The numerical value of the string if the value is a numeric value, 
        /// otherwise the source string value is returned; for example: '-153.2' or '-153,2' or source string</returns>
        public static string GetNumericString(this string text, NumberSeparator numberSeparator)
        {
            // "abc 12.50 mm" with NumberSeparator.Comma gives "12,5", because trailing zeros are
            // dropped and at most 15 decimals are kept. Text that holds no number comes back
            // unchanged.
            return text.TryGetNumericValue(out var number)
                ? number.ToString("0.###############", GetCultureInfo(numberSeparator))
                : text.GetStringWithNumbersAndSeparator();
        }

        /// <summary>Gets CultureInfo by the specified value</summary>
        /// <param name="numberSeparator">Number separator</param>
        /// <returns>CultureInfo</returns>
        public static CultureInfo GetCultureInfo(NumberSeparator numberSeparator)
        {
            if (numberSeparator == NumberSeparator.System)
                return CultureInfo.CurrentCulture;

            if (numberSeparator == NumberSeparator.Comma)
            {
                // The current culture is read-only, so it is cloned before the decimal separator
                // is overridden.
                var c = (CultureInfo)CultureInfo.CurrentCulture.Clone();
                c.NumberFormat.NumberDecimalSeparator = ",";
                return c;
            }

            // Any other separator setting falls back to the invariant culture, which uses a dot.
            return CultureInfo.InvariantCulture;
        }

        /// <summary>If the value contains double quotes at the beginning and end, then they are withdrawn</summary>
        /// <param name="value">String value</param>
        /// <returns>String value</returns>
        public static string GetWithoutEncloseDoubleQuotes(this string value)
        {
            // A lone "\"" both starts and ends with a quote, and Substring(1, -1) then throws.
            return value.StartsWith("\"") && value.EndsWith("\"") ? value.Substring(1, value.Length - 2) : value;
        }

        /// <summary>Check if the value is a string literal argument. String literal arguments like %VALUE_HOLDER1%
        /// has to be replaced first</summary>
        /// <param name="value">Value to check</param>
        /// <returns>True if value is a string literal argument</returns>
        public static bool IsStringLiteralArgument(this string value)
        {
            // The value needs at least one character between the prefix and the closing '%'.
            // "%VALUE_HOLDER12%" passes, while "%VALUE_HOLDER%" and "%VALUE_HOLDER1a%" do not.
            if (value == null || value.Length <= "%VALUE_HOLDER".Length + 1 ||
                !value.StartsWith("%VALUE_HOLDER", StringComparison.Ordinal) || (value[value.Length - 1] != '%'))
                return false;
            for (int i = "%VALUE_HOLDER".Length; i < value.Length - 1; i++)
            {
                if (!char.IsDigit(value[i])) return false;
            }

            return true;
        }

        /// <summary>Determines whether the condition is met</summary>
        /// <param name="value">Source value</param>
        /// <param name="expressionOptions">Value condition</param>
        /// <param name="throwException">If true then exception will be thrown</param>
        /// <returns>True if the condition is met</returns>
        public static bool ConditionIsMet(
            this string value, ExpressionOptions expressionOptions, bool throwException = true)
        {
            // The literal and localized yes/no checks run before splitting, so a bare "TRUE_VALUE"
            // or "Yes" needs no operator.
            string value1 = value.Trim();

            // TRUEVALUE and FALSEVALUE fix
            if (value1 == "TRUE_VALUE" || value1.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase) ||
                value1.Equals(expressionOptions.LanguageProvider.Yes, StringComparison.CurrentCultureIgnoreCase))
                return true;

            if (value1 == "FALSE_VALUE" || value1.Equals(bool.FalseString, StringComparison.OrdinalIgnoreCase) ||
                value1.Equals(expressionOptions.LanguageProvider.No, StringComparison.CurrentCultureIgnoreCase))
                return false;

            // Separating the expression by condition operators
            var tuple = SplitCondition(value);
            var left = tuple.left;
            var oper = tuple.op;
            var right = tuple.right;

            // An empty operator means no candidate split survived, and this overload always throws
            // in that case, whatever throwException says.
            if (string.IsNullOrEmpty(oper))
                throw new Exception(string.Format(expressionOptions.LanguageProvider.GetItem("err5"), value, string.Join(", ", ConditionOperators)));

            return ConditionIsMet(value, left, oper, right, expressionOptions, throwException);
        }

        /// <summary>Determines whether the condition is met</summary>
        /// <param name="left">Left</param>
        /// <param name="conditionOperator">Condition operator</param>
        /// <param name="right">Right</param>
        /// <param name="expressionOptions">Expression options</param>
        /// <param name="throwException">If true then exception will be thrown</param>
        /// <returns>True if the condition is met</returns>
        public static bool ConditionIsMet(
            string left, string conditionOperator, string right, ExpressionOptions expressionOptions, bool throwException = true)
        {
            return ConditionIsMet(
                $"{left}{conditionOperator}{right}", left, conditionOperator, right, expressionOptions, throwException);
        }

        /// <summary>Determines whether the specified condition operator is negative</summary>
        /// <param name="conditionOperator">Condition operator</param>
        /// <returns>True if the condition operator is negative</returns>
        public static bool IsNegativeConditionOperator(string conditionOperator)
        {
            switch (conditionOperator)
            {
                case "!=":
                case "<>":
                case "!~":
                case "!=|":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Determines whether the specified condition operator is a list condition operator</summary>
        /// <param name="conditionOperator">Condition operator</param>
        /// <returns>True if the condition operator is a list operator</returns>
        public static bool IsListConditionOperator(string conditionOperator)
        {
            switch (conditionOperator)
            {
                case "=|":
                case "!=|":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Determines whether the specified value is a list value</summary>
        /// <param name="value">Value</param>
        /// <returns>True if the value is a list value</returns>
        public static bool IsList(this string value)
        {
            // The internal list format starts with U+001F and uses the same character between
            // items, so an empty list is the single separator character.
            return !string.IsNullOrEmpty(value) &&
                   value.StartsWith("\u001F", StringComparison.Ordinal);
        }

        /// <summary>Gets the list items from the internal list value</summary>
        /// <param name="value">Value</param>
        /// <returns>List items</returns>
        public static string[] GetListItems(this string value)
        {
            if (!value.IsList())
                return Array.Empty<string>();

            // A lone separator yields no items rather than one empty item.
            var content = value.Substring("\u001F".Length);
            return content.Length == 0
                ? Array.Empty<string>()
                : content.Split(new[] { "\u001F" }, StringSplitOptions.None);
        }

        /// <summary>Gets the value with a visible list separator</summary>
        /// <param name="value">Value</param>
        /// <returns>Value where the internal list separator is replaced by "|"</returns>
        public static string GetWithVisibleListSeparator(this string value)
        {
            return string.IsNullOrEmpty(value) ? value : value.Replace("\u001F", "|");
        }

        /// <summary>Converts a sequence of strings to an internal list value</summary>
        /// <param name="items">Items</param>
        /// <returns>Internal list value</returns>
        public static string ToListValue(IEnumerable<string> items)
        {
            // Items are trimmed and blank or null items are dropped, so { " a ", "", null }
            // becomes U+001F + "a".
            return "\u001F" +
                   string.Join(
                       "\u001F",
                       items.Select(i => (i ?? string.Empty).Trim()).Where(i => i.Length > 0));
        }

        /// <summary>Splits condition by operator into right and left parts</summary>
        /// <param name="value">Source condition value</param>
        /// <returns>Left and right parts of condition and used operator</returns>
        public static (string left, string right, string op) SplitCondition(this string value)
        {
            // Candidate parse 1: default — quoted strings and angle tokens opaque
            var default1 = TrySplitWithProtection(value, protectQuotes: true, protectAngles: true);
            // Candidate parse 2: quotes and angles visible
            var noQuotes = TrySplitWithProtection(value, protectQuotes: false, protectAngles: false);
            // Candidate parse 3: quotes visible, angles opaque
            var noAngles = TrySplitWithProtection(value, protectQuotes: false, protectAngles: true);

            // Disqualify candidates whose split looks like it cuts a quoted or angle literal
            var candidates = new[] { default1, noQuotes, noAngles }
                .Where(r => r.HasValue)
                .Select(r => r.Value)
                .Where(r => !LooksLikeSplitLiteral(r.left, r.right))
                .ToList();

            // With no usable split, the whole value is returned as the left side with an empty
            // operator, and ConditionIsMet reports err5.
            if (candidates.Count == 0)
                return (value, string.Empty, string.Empty);

            // OrderByDescending is stable, so on equal scores the default protected parse wins
            // over the two unprotected ones.
            var best = candidates.OrderByDescending(r => ScoreCandidate(r, value)).First();
            return (best.left, best.right, best.op);
        }

        /// <summary>One-pass protected condition splitter</summary>
        /// <param name="value">Condition string to split</param>
        /// <param name="protectQuotes">Skip operators inside "..." quoted literals when true</param>
        /// <param name="protectAngles">Skip operators inside &lt;...&gt; angle literals when true</param>
        /// <returns>Tuple of left, right, operator or null if no unprotected operator found</returns>
        private static (string left, string right, string op)? TrySplitWithProtection(
            string value, bool protectQuotes, bool protectAngles)
        {
            // Split on protected literals if requested
            string[] segments;
            // A capturing group keeps the literals in the Split result, so the concatenated
            // segments equal value. Offsets built from work.Length are therefore offsets into
            // value.
            if (protectQuotes && protectAngles)
                segments = System.Text.RegularExpressions.Regex.Split(value, "(\".*?\"|<.+?>)");
            else if (protectQuotes)
                segments = System.Text.RegularExpressions.Regex.Split(value, "(\".*?\")");
            else if (protectAngles)
                segments = System.Text.RegularExpressions.Regex.Split(value, "(<.+?>)");
            else
                segments = new[] { value };

            // Build ordered operator list (longest first so !=| wins over !=)
            var byLength = ConditionOperators.OrderByDescending(o => o.Length).ToArray();

            // Unprotected candidate collection: scan only unprotected segments
            var op_candidates = new List<(int index, string op)>();
            // Only the length of work is used. It keeps the offset of the next segment within
            // value.
            var work = new StringBuilder();

            foreach (var segment in segments)
            {
                // Regex.Split yields empty strings around adjacent literals. They are skipped
                // without affecting offsets.
                if (string.IsNullOrEmpty(segment))
                    continue;

                // A quoted segment is only treated as opaque while quotes are protected. Otherwise
                // a segment like "\"x\"" is scanned for operators like any text.
                bool isLiteral =
                    (protectQuotes && segment.Length >= 2 && segment.StartsWith("\"") && segment.EndsWith("\"")) ||
                    (protectAngles && segment.Length >= 2 && segment.StartsWith("<") && segment.EndsWith(">"));

                if (isLiteral)
                {
                    work.Append(segment);
                }
                else
                {
                    int segStart = work.Length;
                    for (int i = 0; i < segment.Length; i++)
                    {
                        string foundOp = null;
                        foreach (var op in byLength)
                        {
                            // Operators are tried longest first at each position, so "!=|" is
                            // taken before "!=" or "=".
                            if (i + op.Length <= segment.Length &&
                                string.CompareOrdinal(segment, i, op, 0, op.Length) == 0)
                            {
                                foundOp = op;
                                break;
                            }
                        }

                        if (foundOp != null)
                        {
                            op_candidates.Add((segStart + i, foundOp));
                            // Skipping past the matched operator stops its tail from being counted
                            // again, for example the "=" inside ">=".
                            i += foundOp.Length - 1;
                        }
                    }

                    work.Append(segment);
                }
            }

            if (op_candidates.Count == 0)
                return null;

            // Step 1: max priority score
            int maxPriority = op_candidates.Max(c => GetOperatorPriority(c.op));

            // Step 2: filter to winners, tie-break by centrality then by op length
            var winners = op_candidates.Where(c => GetOperatorPriority(c.op) == maxPriority).ToList();

            // Ties go to the operator nearest the middle. In "a=b=c" (length 5, center 2.5) both
            // '=' are 1 away, and the stable sort keeps the first one.
            double center = value.Length / 2.0;
            var winner = winners
                .OrderBy(c => Math.Abs(c.index + c.op.Length / 2.0 - center))
                .ThenByDescending(c => c.op.Length)
                .First();

            string left = value.Substring(0, winner.index);
            string right = value.Substring(winner.index + winner.op.Length);
            return (left, right, winner.op);
        }

        /// <summary>Gets an operator probability score; higher means the operator is more likely to be the real
        /// relational operator under intended semantic parsing</summary>
        /// <param name="op">Condition operator token</param>
        /// <returns>Priority: 4 for list operators, 3 for string operators, 2 for comparison operators, 1 for all others</returns>
        private static int GetOperatorPriority(string op)
        {
            // "=", ">", "<" fall to the default of 1, so any list, "~" or two-character comparison
            // in the text outranks a plain "=".
            switch (op)
            {
                case "=|":
                case "!=|":
                    return 4;
                case "~":
                case "!~":
                    return 3;
                case "!=":
                case "<>":
                case ">=":
                case "<=":
                    return 2;
                default:
                    return 1;
            }
        }

        /// <summary>Determines whether the left and right pair both look like parts of a split double-quoted
        /// or angle literal that happened to land inside an unprotected operator</summary>
        /// <param name="left">Left side of a candidate split</param>
        /// <param name="right">Right side of a candidate split</param>
        /// <returns>True if this split result should be disqualified</returns>
        private static bool LooksLikeSplitLiteral(string left, string right)
        {
            // Rejects a split such as "\"a" and "b\"", where an odd quote count on each side and
            // quotes at both outer ends show a quoted literal was cut.
            bool leftHasOpenQuote = (left.CharCount('"') % 2) != 0;
            bool rightHasCloseQuote = (right.CharCount('"') % 2) != 0;

            if (leftHasOpenQuote && rightHasCloseQuote)
            {
                if (left.Length > 0 && left[0] == '"' && right.Length > 0 && right[right.Length - 1] == '"')
                    return true;
            }

            // Any side with an unclosed '<' on the left or an unopened '>' on the right
            // disqualifies the split, even when the operator itself is '<' or '>'.
            int netAngles = left.CharCount('<') - left.CharCount('>');
            int netAnglesRight = right.CharCount('>') - right.CharCount('<');
            if (netAngles > 0 || netAnglesRight > 0)
                return true;

            return false;
        }

        /// <summary>Scores a split candidate; higher score means more likely to be the true relational operator</summary>
        /// <param name="c">Candidate (left, right, op) from a TrySplitWithProtection parse</param>
        /// <param name="value">Original full value being split</param>
        /// <returns>Score value</returns>
        private static double ScoreCandidate((string left, string right, string op) c, string value)
        {
            // Priority times 1000 dominates the penalties: quote mismatch costs 50 per quote,
            // angle imbalance 30 per bracket, and distance from the center at most 5. For example,
            // a "!=" split with 2 quotes left and none right scores 2000 - 100 = 1900.
            double score = GetOperatorPriority(c.op) * 1000.0;

            int quotesOnLeft = c.left.CharCount('"');
            int quotesOnRight = c.right.CharCount('"');
            int quoteMismatch = Math.Abs(quotesOnLeft - quotesOnRight);
            score -= quoteMismatch * 50.0;

            int leftAngle = c.left.CharCount('<');
            // Both counts here are taken from the left side, so this term measures '<' against '>'
            // within the left part.
            int rightAngle = c.left.CharCount('>');
            int rightLeftAngle = c.right.CharCount('<');
            int rightRightAngle = c.right.CharCount('>');
            score -= Math.Abs(leftAngle - rightAngle) * 30.0;
            score -= Math.Abs(rightLeftAngle - rightRightAngle) * 30.0;

            if (value.Length > 0)
            {
                int opIndex = c.left.Length;
                double opCenter = opIndex + c.op.Length / 2.0;
                double distFromCenter = Math.Abs(opCenter - value.Length / 2.0);
                score -= distFromCenter / value.Length * 10.0;
            }

            // An empty side costs 100 each, less than one priority step of 1000.
            if (string.IsNullOrWhiteSpace(c.left))
                score -= 100.0;
            if (string.IsNullOrWhiteSpace(c.right))
                score -= 100.0;

            return score;
        }

        /// <summary>Determines whether the condition is met</summary>
        /// <param name="value">Source value</param>
        /// <param name="left">Left</param>
        /// <param name="conditionOperator">Condition operator</param>
        /// <param name="right">Right</param>
        /// <param name="expressionOptions">Expression options</param>
        /// <param name="throwException">If true then exception will be thrown</param>
        /// <returns>True if the condition is met</returns>
        private static bool ConditionIsMet(
            string value,
            string left,
            string conditionOperator,
            string right,
            ExpressionOptions expressionOptions,
            bool throwException)
        {
            // Removing trailing spaces and restoring escaped double quotes
            string left1 = left.TrimEnd().GetWithReplacedEscapedDoubleQuotes();

            // Removing leading spaces and restoring escaped double quotes
            string right1 = right.TrimStart().GetWithReplacedEscapedDoubleQuotes();

            // Comparing
            if (IsListConditionOperator(conditionOperator))
            {
                // List operators require the right side in the internal U+001F list format.
                // Otherwise err102 is raised, or false is returned.
                if (!right1.IsList())
                {
                    if (throwException)
                    {
                        throw new Exception(string.Format(
                            expressionOptions.LanguageProvider.GetItem("err102"), conditionOperator));
                    }

                    return false;
                }

                var currentValue = left1;
                // Each item is compared with the full "=" rules, including yes/no mapping and
                // numeric tolerance, and never throws. With an empty list, "=|" is false and "!=|"
                // is true.
                var containsCurrentValue = right1
                    .GetListItems()
                    .Any(item => ConditionIsMet($"{currentValue}={item}", currentValue, "=", item, expressionOptions, false));

                return conditionOperator == "=|" ? containsCurrentValue : !containsCurrentValue;
            }

            if (conditionOperator == "~")
            {
                left1 = left1.GetWithoutEncloseDoubleQuotes();
                right1 = right1.GetWithoutEncloseDoubleQuotes();

                // Only a leading and/or a trailing '*' is honoured, and the rest is passed to the
                // regex as is, so ".", "(" and the like keep their regex meaning. A lone "*" or a
                // '*' in the middle falls through to a plain substring test.
                if (right1.Length > 1 && right1.Contains("*"))
                {
                    // Contains a wildcard -> use regex
                    if (right1.StartsWith("*") && right1.EndsWith("*"))
                        return IsMatch(left1, right1.Substring(1, right1.Length - 2), expressionOptions, throwException);

                    if (right1.StartsWith("*"))
                        return IsMatch(left1, right1.Substring(1) + "$", expressionOptions, throwException);

                    if (right1.EndsWith("*"))
                        return IsMatch(left1, "^" + right1.Substring(0, right1.Length - 1), expressionOptions, throwException);
                }

                // The substring test is ordinal when case-insensitive but culture-sensitive in
                // string.Contains.
                return expressionOptions.CaseSensitive
                    ? left1.Contains(right1)
                    : left1.IndexOf(right1, StringComparison.OrdinalIgnoreCase) >= 0;
            }

            if (conditionOperator == "!~")
            {
                left1 = left1.GetWithoutEncloseDoubleQuotes();
                right1 = right1.GetWithoutEncloseDoubleQuotes();

                if (right1.Length > 1 && right1.Contains("*"))
                {
                    // Contains a wildcard -> use regex
                    if (right1.StartsWith("*") && right1.EndsWith("*"))
                        return !IsMatch(left1, right1.Substring(1, right1.Length - 2), expressionOptions, throwException);

                    if (right1.StartsWith("*"))
                        return !IsMatch(left1, right1.Substring(1) + "$", expressionOptions, throwException);

                    if (right1.EndsWith("*"))
                        return !IsMatch(left1, "^" + right1.Substring(0, right1.Length - 1), expressionOptions, throwException);
                }

                return expressionOptions.CaseSensitive
                    ? !left1.Contains(right1)
                    : left1.IndexOf(right1, StringComparison.OrdinalIgnoreCase) == -1;
            }

            // If we compare as a string
            switch (conditionOperator)
            {
                case "=":
                case "<>":
                case "!=":
                {
                    // Quotes on either side mark the comparison as textual and turn off the
                    // numeric fallback for both sides.
                    var leftAndRightValueIsInDoubleQuote = false;

                    if (left1.StartsWith("\"") && left1.EndsWith("\""))
                    {
                        left1 = left1.Substring(1, left1.Length - 2);
                        leftAndRightValueIsInDoubleQuote = true;
                    }

                    if (right1.StartsWith("\"") && right1.EndsWith("\""))
                    {
                        right1 = right1.Substring(1, right1.Length - 2);
                        leftAndRightValueIsInDoubleQuote = true;
                    }

                    // Yes/no words on one side are mapped to "1" or "0" only when the other side
                    // is exactly "0" or "1", so "1" equals "Yes" but "2" does not.
                    switch (left1)
                    {
                        case "0":
                        case "1":
                            if (right1.Equals(expressionOptions.LanguageProvider.Yes,
                                    StringComparison.CurrentCultureIgnoreCase) ||
                                right1.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase))
                            {
                                right1 = "1";
                            }
                            else if (right1.Equals(expressionOptions.LanguageProvider.No,
                                         StringComparison.CurrentCultureIgnoreCase) ||
                                     right1.Equals(bool.FalseString, StringComparison.OrdinalIgnoreCase))
                            {
                                right1 = "0";
                            }

                            break;
                    }

                    switch (right1)
                    {
                        case "0":
                        case "1":
                            if (left1.Equals(expressionOptions.LanguageProvider.Yes,
                                    StringComparison.CurrentCultureIgnoreCase) ||
                                left1.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase))
                            {
                                left1 = "1";
                            }
                            else if (left1.Equals(expressionOptions.LanguageProvider.No,
                                         StringComparison.CurrentCultureIgnoreCase) ||
                                     left1.Equals(bool.FalseString, StringComparison.OrdinalIgnoreCase))
                            {
                                left1 = "0";
                            }

                            break;
                    }

                    if (conditionOperator == "=")
                    {
                        // To avoid numeric matches, when a leading zero or trailing zeros are remaining (eg: 01, 00000082)
                        var c1 = expressionOptions.CaseSensitive
                            ? string.Equals(left1, right1)
                            : string.Equals(left1, right1, StringComparison.CurrentCultureIgnoreCase);
                        if (!c1 && !leftAndRightValueIsInDoubleQuote)
                        {
                            // One side must parse strictly and the other may have its number
                            // extracted from text, so "5 mm" = "5" is true while "5 mm" = "5 kg"
                            // is not.
                            if ((left1.TryToDouble(out var leftNumber) && right1.TryGetNumericValue(out var rightNumber)) ||
                                (left1.TryGetNumericValue(out leftNumber) && right1.TryToDouble(out rightNumber)))
                                return Math.Abs(leftNumber - rightNumber) < expressionOptions.NumericMatchTolerance;

                            return false;
                        }

                        return c1;
                    }

                    var c2 = expressionOptions.CaseSensitive
                        ? !string.Equals(left1, right1)
                        : !string.Equals(left1, right1, StringComparison.CurrentCultureIgnoreCase);
                    if (c2 && !leftAndRightValueIsInDoubleQuote)
                    {
                        // The strings differ here, so numerically equal values still count as
                        // equal, matching the "=" rules.
                        if ((left1.TryToDouble(out var leftNumber) && right1.TryGetNumericValue(out var rightNumber)) ||
                            (left1.TryGetNumericValue(out leftNumber) && right1.TryToDouble(out rightNumber)))
                            return Math.Abs(leftNumber - rightNumber) >= expressionOptions.NumericMatchTolerance;

                        return true;
                    }

                    return c2;
                }
            }

            // Both sides go through number extraction, so "10 kg" > "9" compares 10 with 9.
            // Non-numeric sides reach err10.
            if (left1.TryGetNumericValue(out var left2) && right1.TryGetNumericValue(out var right2))
            {
                switch (conditionOperator)
                {
                    case ">": return left2 > right2;
                    case "<": return left2 < right2;
                    case ">=":
                        // Values within the tolerance count as equal, so ">=" also holds for a
                        // left side just below the right.
                        return Math.Abs(left2 - right2) < expressionOptions.NumericMatchTolerance || left2 > right2;
                    case "<=":
                        return Math.Abs(left2 - right2) < expressionOptions.NumericMatchTolerance || left2 < right2;
                    default:
                        if (throwException)
                        {
                            throw new Exception(expressionOptions.LanguageProvider.GetItem("err9") + " \"" + conditionOperator + "\"");
                        }

                        return false;
                }
            }

            // If after everything, it is not converted with numbers, then it exits in error mode
            if (throwException)
            {
                throw new Exception(expressionOptions.LanguageProvider.GetItem("err10") + " \"" + value + "\"");
            }

            return false;
        }

        /// <summary>Try parse the specified string to double, handles string "1,234" and "1.234"</summary>
        /// <param name="stringValue">The string representation of a number</param>
        /// <param name="number">Parsed number</param>
        /// <returns>True when the string could be converted to double</returns>
        private static bool TryGetNumericValue(this string stringValue, out double number)
        {
            // Leading text is skipped: "abc-1,5x" yields -1.5.
            var stringWithNumbersAndSeparator = stringValue.GetStringWithNumbersAndSeparator();
            return stringWithNumbersAndSeparator.TryToDouble(out number);
        }

        /// <summary>Gets the string with numbers and separator or the source string is returned</summary>
        /// <param name="stringValue">Source string</param>
        /// <returns>The string with numbers and separator or the source string is returned; "-153.2" or "-153,2"</returns>
        private static string GetStringWithNumbersAndSeparator(this string stringValue)
        {
            var stringBuilder = new StringBuilder();
            var hasDecimalSeparator = false;
            var numberIsFound = false;
            foreach (var c in stringValue)
            {
                // Skip all characters until the first digit
                if (!numberIsFound)
                {
                    // A '-' starts the number only before any digit. "a-5" gives "-5", and "-" on
                    // its own ends up with no digit and returns the source.
                    if (char.IsDigit(c) || c == '-' && stringBuilder.Length == 0)
                    {
                        numberIsFound = true;
                        stringBuilder.Append(c);
                    }

                    continue;
                }

                if (char.IsDigit(c))
                {
                    stringBuilder.Append(c);
                }
                else if (c == ',' || c == '.')
                {
                    // A second separator, as in "1.234.5", returns the whole source, which then
                    // usually fails to parse.
                    if (hasDecimalSeparator)
                        return stringValue;

                    stringBuilder.Append(c);
                    hasDecimalSeparator = true;
                }
                else
                {
                    break;
                }
            }

            // Without any digit the original text is returned unchanged, so callers still see
            // non-numeric input as is.
            return stringBuilder.ToString().Any(char.IsDigit) ? stringBuilder.ToString() : stringValue;
        }

        /// <summary>Converts the string representation of a number to its double-precision floating-point number
        /// equivalent. A return value indicates whether the conversion succeeded or failed.</summary>
        /// <param name="s">String</param>
        /// <param name="number">Parsed number, or NaN if the string is null or empty</param>
        /// <returns>True if string were converted to double</returns>
        public static bool TryToDouble(this string s, out double number)
        {
            if (string.IsNullOrEmpty(s))
            {
                number = double.NaN;
                return false;
            }

            // A comma is always read as a decimal mark, so "1,234" parses as 1.234, never as one
            // thousand two hundred thirty-four. NumberStyles.Any is the second try and accepts
            // forms such as currency symbols or exponents.
            return double.TryParse(s.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out number) ||
                   double.TryParse(s.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out number);
        }

        /// <summary>Converts degrees to radians</summary>
        /// <param name="degree">Degree</param>
        /// <returns>Radian</returns>
        public static double DegreeToRadian(this double degree)
        {
            return (degree * Math.PI) / 180;
        }

        /// <summary>Converts degrees to radians</summary>
        /// <param name="degree">Degree</param>
        /// <returns>Radian</returns>
        public static double DegreeToRadian(this int degree)
        {
            return (degree * Math.PI) / 180;
        }

        /// <summary>Converts radians to degrees</summary>
        /// <param name="radian">Radian</param>
        /// <returns>Degree</returns>
        public static double RadianToDegree(this double radian)
        {
            return radian * 180 / Math.PI;
        }
    }
}
