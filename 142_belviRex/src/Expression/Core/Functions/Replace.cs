/*
 * Replaces every occurrence of the needle in the source string with the replacement, after
 * resolving all three arguments through the processor.
 */
namespace Expression.Core.Functions;

using Enums;
using System;

/// <summary>
/// Represents the function to substring search and replacement.
/// </summary>
internal class Replace : FunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.Replace;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        var arguments = SplitArguments(body, ',');
        if (arguments.Count != 3)
            throw new Exception(Options.LanguageProvider.GetItem("err59"));

        // <sourceString>, <needle>, <replacement>
        var needle = GetArgumentValue(arguments[1], processor);
        var replacement = GetArgumentValue(arguments[2], processor);
        // string.Replace compares ordinally and case-sensitively, so "Ab" does not match "ab"; an
        // empty needle makes it throw ArgumentException.
        return GetArgumentValue(arguments[0], processor).Replace(needle, replacement);
    }
}
