namespace solnoriaMultiOffset.Parsing;

using System;
using Data;

/// <summary>
/// Разбирает строку с расстояниями смещения на знаковые и абсолютные группы значений.
/// </summary>
public sealed class OffsetDistanceParser
{
    /// <summary>
    /// Разбирает входную строку и возвращает знаковые и абсолютные расстояния смещения одним проходом.
    /// </summary>
    /// <param name="text">Входная строка, содержащая расстояния смещения.</param>
    public OffsetDistances Parse(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return new OffsetDistances();

        var builder = new OffsetDistancesBuilder();

        var tokens = text.Split(
            ParsingSymbols.TokenSeparators,
            StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < tokens.Length; i++)
        {
            var token = tokens[i];

            // A lone sign joins the next token, so "- 20" parses as -20; a trailing lone sign is
            // kept and later rejected.
            if (IsStandaloneSign(token) &&
                i + 1 < tokens.Length)
            {
                token += tokens[i + 1];
                i++;
            }

            // Unparsable tokens are skipped silently, so one bad entry leaves the rest intact.
            if (DistanceTokenParser.TryParse(token) is not { } distanceToken)
            {
                continue;
            }

            if (distanceToken.IsAbsolute)
            {
                builder.AddAbsolute(distanceToken);
            }
            else
            {
                builder.AddCumulative(distanceToken);
            }
        }

        return builder.Build();
    }

    private static bool IsStandaloneSign(string token)
    {
        var trimmed = token.Trim();
        // Also takes the Unicode minus and en dash as signs.
        return trimmed == "-" || trimmed == "+" || trimmed == "\u2212" || trimmed == "\u2013";
    }
}
