namespace Expression.Core.Functions;

using Enums;
using System;

/// <summary>
/// Represents the function of retrieving the square root of a number.
/// </summary>
internal class Sqrt : FunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.Sqrt;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        // A negative input gives NaN, which is passed to FormatDouble unchanged.
        return FormatDouble(Math.Sqrt(ExtractDouble(GetArgumentValue(body, processor))));
    }
}
