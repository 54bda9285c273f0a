/*
 * Tests whether the source string matches a regular expression pattern, returning TRUE_VALUE or
 * FALSE_VALUE.
 */
namespace Expression.Core.Functions;

using Enums;
using System;

/// <summary>
/// Represents the regex match function.
/// </summary>
internal class RgxMatch : RegexFunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.RgxMatch;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        var arguments = SplitArguments(body, ',');
        if (arguments.Count != 2)
            throw new Exception(Options.LanguageProvider.GetItem("err49"));

        // <sourceString>, <pattern>
        var pattern = GetPattern(arguments[1], processor);
        var sourceString = GetArgumentValue(arguments[0], processor);
        // Apply builds the Regex with the options' case sensitivity and turns construction errors
        // and match timeouts into localized exceptions.
        return Apply(pattern, regex => regex.IsMatch(sourceString) ? "TRUE_VALUE" : "FALSE_VALUE");
    }
}
