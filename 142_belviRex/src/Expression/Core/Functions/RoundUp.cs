namespace Expression.Core.Functions;

using Enums;
using System;

/// <summary>
/// Represents the function of mathematical rounding.
/// </summary>
internal class RoundUp : FunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.RoundUp;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        // Ceiling rounds toward positive infinity, so -1.8 becomes -1.
        return FormatDouble(Math.Ceiling(ExtractDouble(GetArgumentValue(body, processor))));
    }
}
