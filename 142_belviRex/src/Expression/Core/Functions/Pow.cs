/*
 * Raises the first argument to the power of the second, after resolving both through the processor
 * and parsing them as doubles, and formats the result.
 */
namespace Expression.Core.Functions;

using Enums;
using System;

/// <summary>
/// Represents the exponentiation function.
/// </summary>
internal class Pow : FunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.Pow;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        var arguments = SplitArguments(body, ',');
        if (arguments.Count != 2)
            throw new Exception(Options.LanguageProvider.GetItem("err16"));

        var baseValue = ExtractDouble(GetArgumentValue(arguments[0], processor).Trim());
        var exponentValue = ExtractDouble(GetArgumentValue(arguments[1], processor).Trim());

        // Math.Pow(2, 10) gives 1024, while a negative base with a fractional exponent gives NaN,
        // which goes to FormatDouble unchanged.
        return FormatDouble(Math.Pow(baseValue, exponentValue));
    }
}
