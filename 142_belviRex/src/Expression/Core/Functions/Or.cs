/*
 * Evaluates a logical OR over two or more comma-separated arguments, yielding TRUE_VALUE or
 * FALSE_VALUE.
 */
namespace Expression.Core.Functions;

using Enums;
using System;
using System.Linq;

/// <summary>
/// Represents the logical OR function.
/// </summary>
internal class Or : FunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.Or;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        var arguments = SplitArguments(body, ',');
        if (arguments.Count <= 1)
            throw new Exception(Options.LanguageProvider.GetItem("err18"));

        // Any stops at the first argument whose processed result meets the condition, so later
        // arguments never reach the processor.
        return arguments
            .Any(s => Expression.Utils.ConditionIsMet(processor(s, false), Options, true))
                ? "TRUE_VALUE"
                : "FALSE_VALUE";
    }
}
