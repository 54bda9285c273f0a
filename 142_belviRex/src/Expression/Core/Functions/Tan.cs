namespace Expression.Core.Functions;

using Enums;
using Expression;
using System;

/// <summary>
/// Represents the function of retrieving the tangent value passed in an argument.
/// Value in an argument is an angle in degrees.
/// </summary>
internal class Tan : FunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.Tan;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        // The argument is in degrees. At 90 degrees the result is a very large finite number, not
        // infinity.
        return FormatDouble(Math.Tan(Utils.DegreeToRadian(ExtractDouble(GetArgumentValue(body, processor)))));
    }
}
