namespace Expression.Core.Functions;

using Enums;
using System;

/// <summary>
/// Represents the function of taking the right part of a string.
/// </summary>
internal class RStr : FunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.RStr;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        var arguments = SplitArguments(body, ',');
        if (arguments.Count == 2)
        {
            var stringValue = GetArgumentValue(arguments[0], processor);

            // During validation the source string is returned without parsing the count.
            if (Options.IsValidation)
                return stringValue;

            // The count is truncated by the int cast, so 2.9 takes 2 characters.
            var count = ExtractDouble(GetArgumentValue(arguments[1], processor).Trim());
            if (count < 1)
                throw new Exception(Options.LanguageProvider.GetItem("err46"));
            // A count larger than the string length returns the whole string.
            var take = count >= stringValue.Length ? stringValue.Length : (int)count;
            return stringValue.Substring(stringValue.Length - take);
        }

        throw new Exception(Options.LanguageProvider.GetItem("err49"));
    }
}
