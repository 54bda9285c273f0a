namespace Expression.Core.Functions;

using Enums;
using Expression;
using System;

/// <summary>
/// Represents the function of retrieving the sine value passed in an argument.
/// Value in an argument is an angle in degrees.
/// </summary>
internal class Sin : FunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.Sin;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        // The argument is in degrees and is converted to radians, so Sin(90) gives 1.
        return FormatDouble(Math.Sin(Utils.DegreeToRadian(ExtractDouble(GetArgumentValue(body, processor)))));
    }
}
