namespace Expression.Core.Functions;

using Enums;
using System;

/// <summary>
/// Represents the function for converting a string to upper case.
/// </summary>
internal class ToUpper : FunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.ToUpper;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        // ToUpper uses the current culture.
        return GetArgumentValue(body, processor).ToUpper();
    }
}
