namespace Expression.Core.Functions;

using Enums;
using System;

/// <summary>
/// Represents the function for converting a string to lower case.
/// </summary>
internal class ToLower : FunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.ToLower;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        // ToLower uses the current culture.
        return GetArgumentValue(body, processor).ToLower();
    }
}
