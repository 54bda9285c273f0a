namespace Expression.Core.Functions;

using Enums;
using System;

/// <summary>
/// Represents the function of finding one string inside another: the index of the last occurrence.
/// </summary>
internal class LStrIndex : FunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.LStrIndex;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        var arguments = SplitArguments(body, ',');
        if (arguments.Count != 2)
            throw new Exception(Options.LanguageProvider.GetItem("err49"));
        var value0 = GetArgumentValue(arguments[0], processor);
        var value1 = GetArgumentValue(arguments[1], processor);
        // The search ignores case. The result is -1 when the needle is not found, and the string's
        // length when the needle is empty.
        return value0.LastIndexOf(
            value1,
            StringComparison.OrdinalIgnoreCase)
            .ToString();
    }
}
