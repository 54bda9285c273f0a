namespace Expression.Core.Functions;

using Enums;
using System;

/// <summary>
/// Represents a function that retrieves the value of the parameter of the currently active view.
/// </summary>
internal class GetCurrentViewParameter : FunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.GetCurrentViewParameter;

    /// <inheritdoc />
    /// <exception cref="Exception">Thrown when an error occurs while performing an action.</exception>
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        // The parameter name is trimmed; an empty or whitespace-only name is an error.
        var parameterName = GetArgumentValue(body, processor).Trim();
        if (string.IsNullOrEmpty(parameterName))
        {
            throw new Exception(Options.LanguageProvider.GetItem("err120"));
        }

        // The lookup is by name on the active view, and the reader's string is returned unchanged.
        return Readers.CurrentViewParameterValueReader(parameterName);
    }
}
