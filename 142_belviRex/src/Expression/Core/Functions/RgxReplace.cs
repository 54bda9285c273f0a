/*
 * Replaces every regex match in the source string with the replacement text, where the pattern
 * must pass the acceptability checks of GetPattern.
 */
namespace Expression.Core.Functions;

using Enums;
using System;

/// <summary>
/// Represents the regex match and replacement function.
/// </summary>
internal class RgxReplace : RegexFunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.RgxReplace;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        var arguments = SplitArguments(body, ',');
        if (arguments.Count != 3)
            throw new Exception(Options.LanguageProvider.GetItem("err59"));

        // <sourceString>, <pattern>, <replacement>
        var pattern = GetPattern(arguments[1], processor);
        var replacement = GetArgumentValue(arguments[2], processor);
        var sourceString = GetArgumentValue(arguments[0], processor);
        // Apply reports an invalid pattern or a match timeout as a localized exception; the
        // replacement text follows .NET substitution syntax such as $1.
        return Apply(pattern, regex => regex.Replace(sourceString, replacement));
    }
}
