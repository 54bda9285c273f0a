namespace Expression.Core.Functions;

using Enums;
using System;

/// <summary>
/// Represents the function of mathematical rounding.
/// </summary>
internal class RoundDown : FunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.RoundDown;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        // Floor rounds toward negative infinity, so -1.2 becomes -2.
        return FormatDouble(Math.Floor(ExtractDouble(GetArgumentValue(body, processor))));
    }
}
