namespace Expression.Core.Functions;

using Enums;
using Expression;
using System;

/// <summary>
/// Represents the function of mathematical rounding.
/// </summary>
internal class Round : FunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.Round;

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        var arguments = SplitArguments(body, ',');

        // Три аргумента
        if (arguments.Count == 3)
        {
            // Значение округляемого числа
            var value0 = ExtractDouble(GetArgumentValue(arguments[0], processor));

            // In the three-argument form the third argument selects midpoint handling and is read
            // as raw text, not evaluated. Both the Latin and Cyrillic letters "e" select ToEven.
            var midPoint = arguments[2].Trim().ToLower() switch
            {
                // округление от нуля к ближайшему, т.е. 1.5 округляет до 2, а -1.5 дает -2
                "z" => MidpointRounding.AwayFromZero,
                // округление до четного
                "e" => MidpointRounding.ToEven,
                "е" => MidpointRounding.ToEven, // не правильный англ.
                _ => throw new Exception(string.Format(Options.LanguageProvider.GetItem("err12"), arguments[2]))
            };

            // Второй аргумент - может быть или размер округления - т.е. 50, 100 и т.д. или обычное округление - 0,1,2,3,4
            var roundArg = arguments[1].Trim();
            // A "!" prefix gives a rounding step, for example "!50" rounds 123 to 100 and 130 to
            // 150.
            if (roundArg.StartsWith("!") && Utils.TryToDouble(roundArg.Substring(1), out var value))
                return FormatDouble(GetRounded(value0, value, midPoint));
            // A whole number gives decimal places, for example 2 rounds 3.14159 to 3.14.
            if (int.TryParse(roundArg, out var digits))
                return FormatDouble(Math.Round(value0, digits, midPoint));
            // A fractional value below 1 is also treated as a step, for example 0.25.
            if (Utils.TryToDouble(roundArg, out value) && value < 1)
                return FormatDouble(GetRounded(value0, value, midPoint));

            throw new Exception(Options.LanguageProvider.GetItem("err13"));
        }

        // Два аргумента
        if (arguments.Count == 2)
        {
            // Значение округляемого числа
            var value0 = ExtractDouble(GetArgumentValue(arguments[0], processor));

            // The two-argument form tries a step, then a digit count, then a midpoint letter, in
            // that order.
            var res = arguments[1].Trim();
            if (res.StartsWith("!") && Utils.TryToDouble(res.Substring(1), out var value))
                return FormatDouble(GetRounded(value0, value, MidpointRounding.ToEven));
            // With no mode given, Math.Round defaults to ToEven, so 2.5 becomes 2.
            if (int.TryParse(res, out var digits))
                return FormatDouble(Math.Round(value0, digits));
            if (Utils.TryToDouble(res, out value) && value < 1)
                return FormatDouble(GetRounded(value0, value, MidpointRounding.ToEven));

            var midPoint = res.ToLower() switch
            {
                // округление от нуля к ближайшему, т.е. 1.5 округляет до 2, а -1.5 дает -2
                "z" => MidpointRounding.AwayFromZero,
                // округление до четного
                "e" => MidpointRounding.ToEven,
                "е" => MidpointRounding.ToEven, // не правильный англ.
                _ => throw new Exception(Options.LanguageProvider.GetItem("err14"))
            };

            // A midpoint letter alone rounds to an integer, for example "z" turns 2.5 into 3.
            return FormatDouble(Math.Round(value0, midPoint));
        }

        // Если аргумента один - округляем до целого
        if (arguments.Count == 1)
        {
            // Значение округляемого числа
            var value0 = ExtractDouble(GetArgumentValue(arguments[0], processor));
            // One argument rounds to an integer using banker's rounding: 2.5 becomes 2 and 3.5
            // becomes 4.
            return FormatDouble(Math.Round(value0));
        }

        // Если аргументов иное количество
        throw new Exception(Options.LanguageProvider.GetItem("err15"));
    }
}
