namespace Expression.Core.Functions;

using Enums;
using System;

/// <summary>
/// Represents a function that determines the mirrored orientation of the source hosted component.
/// </summary>
internal class SMirrored : FunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.SMirrored;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        // The function takes no arguments.
        if (!string.IsNullOrEmpty(body))
            throw new Exception(Options.LanguageProvider.GetItem("err58"));

        // The reader's string is returned as is, without formatting.
        return Readers.SourceFamilyInstanceMirrored();
    }
}
