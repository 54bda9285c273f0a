namespace Expression.Core.Functions;

using Enums;
using System;

/// <summary>
/// Represents an operator that retrieves the value of the mathematical constant Pi.
/// </summary>
internal class Pi : FunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.Pi;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        // Pi takes no arguments; any text inside the parentheses is an error.
        if (!string.IsNullOrEmpty(body))
            throw new Exception(Options.LanguageProvider.GetItem("err58"));

        // The constant is passed through FormatDouble so it is written like every other numeric
        // result.
        return FormatDouble(Math.PI);
    }
}
