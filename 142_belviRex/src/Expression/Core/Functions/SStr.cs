/*
 * Returns a substring of the first argument, starting at the index given second and optionally
 * limited to the count given third; validation mode returns the first argument whole.
 */
namespace Expression.Core.Functions;

using Enums;
using System;

/// <summary>
/// Represents the substring function.
/// </summary>
internal class SStr : FunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.SStr;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        var arguments = SplitArguments(body, ',');
        if (arguments.Count == 2)
        {
            // Validation skips the index checks, so only the argument count is enforced there.
            if (Options.IsValidation)
                return GetArgumentValue(arguments[0], processor);

            var startIndex = ExtractDouble(GetArgumentValue(arguments[1], processor).Trim());
            if (startIndex < 0)
                throw new Exception(Options.LanguageProvider.GetItem("err46"));
            // The cast truncates the double, so 2.9 starts at index 2; an index past the string
            // length makes Substring throw ArgumentOutOfRangeException.
            return GetArgumentValue(arguments[0], processor).Substring((int)startIndex);
        }

        if (arguments.Count == 3)
        {
            if (Options.IsValidation)
                return GetArgumentValue(arguments[0], processor);

            var startIndex = ExtractDouble(GetArgumentValue(arguments[1], processor).Trim());
            if (startIndex < 0)
                throw new Exception(Options.LanguageProvider.GetItem("err47"));
            var count = ExtractDouble(GetArgumentValue(arguments[2], processor).Trim());
            if (count < 1)
                throw new Exception(Options.LanguageProvider.GetItem("err48"));
            // For "abcdef", 1, 3 this returns "bcd"; a start plus count beyond the length throws.
            return GetArgumentValue(arguments[0], processor).Substring((int)startIndex, (int)count);
        }

        throw new Exception(Options.LanguageProvider.GetItem("err50"));
    }
}
