namespace Expression.Core.Functions;

using Enums;
using System;

/// <summary>
/// Represents the function of retrieving a value as a string.
/// </summary>
internal class ValueStr : FunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.ValueStr;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        // Проверка правильности ВУ
        if (!body.StartsWith("~T_E_P") && !body.StartsWith("~S_E_P"))
            throw new Exception(Options.LanguageProvider.GetItem("err55"));

        // Если все правильно - Выполняем вычисления
        return processor(body, true);
    }
}
