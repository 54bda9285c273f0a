/*
 * Prepares formula text for parsing. GetWithExpandedFields replaces <name> tokens with field
 * values over repeated passes. GetExpressionLines drops blank and comment lines and glues
 * continuation lines onto the expression they belong to. ContainsAnyFunction reports whether text
 * calls one of the given functions, either by its enum name or by a name from the function name
 * map. DataSourceFunctions and GroupFunctions are ready-made sets to pass as that functions
 * argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Expression.Core.Enums;
using Expression.Core.Functions;

namespace Expression.Core.Expression
{
    public static class FormulaText
    {
        public const int MaxFieldExpansionPasses = 100;
        private const string CommentPrefix = "//";

        public static string GetWithExpandedFields(
            string? value,
            IEnumerable<KeyValuePair<string, string>>? fields)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            // The fields are materialized once because they are enumerated again on every pass.
            // Their order is kept, since it decides which token is replaced first.
            var orderedFields = fields as IList<KeyValuePair<string, string>> ?? fields?.ToList();
            if (orderedFields is null || orderedFields.Count == 0)
                return value;

            // Escaped angle brackets are swapped for markers so that text such as \<a\> is not
            // read as a field token; they are turned back into plain brackets at the end.
            value = value
                .Replace("\\<", "ESCAPED_OPEN_ANGLE_BRACE")
                .Replace("\\>", "ESCAPED_CLOSE_ANGLE_BRACE");

            // Several passes let a value that itself holds a token be expanded. With fields a =
            // "<b>x" and b = "2", the text "<a>" becomes "<b>x" and then "2x" within one pass,
            // because b follows a. The pass limit stops values that refer to each other from
            // looping forever, and expansion ends early once a pass replaces nothing.
            for (var pass = 0; pass < MaxFieldExpansionPasses; pass++)
            {
                var replaced = false;

                foreach (var field in orderedFields)
                {
                    if (string.IsNullOrEmpty(field.Key))
                        continue;

                    var token = $"<{field.Key}>";
                    if (value.IndexOf(token, StringComparison.Ordinal) < 0)
                        continue;

                    replaced = true;
                    value = value.Replace(token, field.Value ?? string.Empty);
                }

                if (!replaced)
                    break;
            }

            return value
                .Replace("ESCAPED_OPEN_ANGLE_BRACE", "<")
                .Replace("ESCAPED_CLOSE_ANGLE_BRACE", ">");
        }

        public static List<string> GetExpressionLines(string? value)
        {
            var lines = new List<string>();
            if (string.IsNullOrEmpty(value))
                return lines;

            value = value
                .Replace("\\r\\n", "ESCAPED_NEW_LINE")
                .Replace("\\n", "ESCAPED_NEW_LINE");

            var splitLines = value
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            foreach (var line in splitLines)
            {
                if (string.IsNullOrEmpty(line) || line.StartsWith(CommentPrefix, StringComparison.Ordinal))
                    continue;

                // A line that ExpressionBase.IsExpressionLine rejects is appended to the previous
                // kept line with no separator, but the first kept line is always taken as is.
                if (ExpressionBase.IsExpressionLine(line) || lines.Count == 0)
                    lines.Add(line);
                else
                    lines[lines.Count - 1] += line;
            }

            return lines;
        }

        public static readonly IReadOnlyList<ExpressionFunction> DataSourceFunctions = new[]
        {
            ExpressionFunction.Cv,
            ExpressionFunction.CvIf,
            ExpressionFunction.CvOr,
            ExpressionFunction.CcList,
            ExpressionFunction.CcMin,
            ExpressionFunction.CcMax,
            ExpressionFunction.CrList,
            ExpressionFunction.CrMin,
            ExpressionFunction.CrMax
        };

        public static readonly IReadOnlyList<ExpressionFunction> GroupFunctions = new[]
        {
            ExpressionFunction.GSum,
            ExpressionFunction.GCount,
            ExpressionFunction.GJoin,
            ExpressionFunction.GMin,
            ExpressionFunction.GMax,
            ExpressionFunction.GAvg,
            ExpressionFunction.GIndex
        };

        public static bool ContainsAnyFunction(
            string? value,
            IEnumerable<ExpressionFunction> functions,
            IEnumerable<IFunctionNameMapEntry>? nameMap = null)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            var localizedNames = nameMap as IList<IFunctionNameMapEntry> ?? nameMap?.ToList();
            foreach (var function in functions)
            {
                // Matches the name as a whole word followed by optional spaces and an opening
                // parenthesis, ignoring case. Only the first non-empty map entry for the function
                // is checked.
                if (Regex.IsMatch(value, $@"\b{function}\s*\(", RegexOptions.IgnoreCase))
                    return true;

                var localizedName = localizedNames?
                    .FirstOrDefault(e => e.Function == function && !string.IsNullOrEmpty(e.Name))?.Name;
                if (!string.IsNullOrEmpty(localizedName) &&
                    Regex.IsMatch(value, @"\b" + Regex.Escape(localizedName) + @"\s*\(", RegexOptions.IgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
