namespace Expression.Core.Functions;

using System;

/// <summary>
/// Represents a function conversion of string to number.
/// </summary>
internal class ToNumber : FunctionBase
{
    /// <inheritdoc />
    /// <remarks>The brace syntax {...} has no function name.</remarks>
    public override Enums.ExpressionFunction ExpressionFunction => throw new NotSupportedException();

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        // A decimal comma becomes a point, so "1,5" reads as 1.5. Thousands separators are not
        // handled.
        body = GetArgumentValue(body, processor).Replace(',', '.');
        return FormatDouble(ExtractDouble(body));
    }
}
