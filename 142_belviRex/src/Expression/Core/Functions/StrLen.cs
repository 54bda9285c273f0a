namespace Expression.Core.Functions;

using Enums;
using System;

/// <summary>
/// Represents the function that retrieves the length of a string.
/// </summary>
internal class StrLen : FunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.StrLen;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        // This counts UTF-16 code units, not visible characters.
        return GetArgumentValue(body, processor).Length.ToString();
    }
}
