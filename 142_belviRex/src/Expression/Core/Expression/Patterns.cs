/*
 * Holds the regular expression patterns used to find parameter references, assignments, quoted
 * text, fields, curly-bracket values, Excel addresses and function calls.
 */
using Expression.Core.Enums;
using System.Collections.Generic;

namespace Expression.Core.Expression
{
    internal static class Patterns
    {
        // parameters
        public const string SourceParameter = @"\@\[(.*?)\]";
        public const string TargetParameter = @"\$\[(.*?)\]";
        public const string ProjectInfoParameter = @"\#\[(.*?)\]";
        public const string GlobalParameter = @"\%\[(.*?)\]";

        public const string LineComment = "(?m)^//.*$";

        // assignment
        public const string AssignmentOperator = @"(?<op>!=\||!=|<>|>=|<=|!~|~|>|<|=\||=)";
        /// <summary>
        /// AssignmentOperator lists longer operators before their prefixes, so "!=|" is not read as
        /// "!=" and "&gt;=" is not read as "&gt;".
        /// </summary>
        public const string AssignmentTargetElementParameter = @"^\$\[(.*?)\]" + AssignmentOperator;
        public const string AssignmentSourceElementParameter = @"^\@\[(.*?)\]" + AssignmentOperator;

        /// <summary>
        /// The JOIN form with a third argument comes before plain JOIN, because the plain pattern
        /// would also match it and take "x,d" as its second argument.
        /// </summary>
        public static readonly IReadOnlyList<string> WriteBackAssignmentPatterns = new[]
        {
            AssignmentNumericWriteBack,
            AssignmentPickWriteBack,
            AssignmentJoinWithThirdArgumentSourceElementParameter,
            AssignmentJoinSourceElementParameter
        };

        public const string AssignmentNumericWriteBack = @"^(SUM|MIN|MAX|AVG)\(\@\[(.*?)\]\)" + AssignmentOperator;
        public const string AssignmentPickWriteBack = @"^(FIRST|LAST)\(\@\[(.*?)\](?:,(.*?))?\)" + AssignmentOperator;
        public const string AssignmentJoinSourceElementParameter = @"^JOIN\(\@\[(.*?)\],(.*?)\)" + AssignmentOperator;
        public const string AssignmentJoinWithThirdArgumentSourceElementParameter = @"^JOIN\(\@\[(.*?)\],(.*?),(d|D|s|S|ds|DS)\)" + AssignmentOperator;

        // function or parameter value
        public const string EncloseCurlyBrackets = @"\{([^{}]*)\}";

        // quoted text
        public const string EncloseDoubleQuotes = "(?<!\\\\)\"(.*?)(?<!\\\\)\"";

        // field
        public const string Field = @"\<(.*?)\>";

        // excel
        public const string ExcelCellAddress = @"\$?[a-z|A-Z]+\$?\d+";
        /// <summary>
        /// Accepts a whole value made only of letters or only of digits.
        /// </summary>
        public const string ExcelColumnName = @"^(?:[a-zA-Z]+|\d+)$";

        /// <summary>
        /// Upper-cases the enum name and captures the arguments of a call that contains no
        /// parentheses, so a call wrapping another call matches only after the inner one has been
        /// replaced.
        /// </summary>
        public static string GetFunctionPattern(ExpressionFunction expressionFunction)
        {
            return expressionFunction.ToString().ToUpper() + @"\(([^()]*)\)";
        }
    }
}
