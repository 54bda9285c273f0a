#nullable enable
namespace solnoriaMultiOffset.Parsing;

using System;
using System.Globalization;

/// <summary>
/// Разбирает пользовательский ввод расстояний смещения.
/// </summary>
internal static class DistanceTokenParser
{
    /// <summary>
    /// Пытается распознать токен, представляющий расстояние смещения.
    /// </summary>
    /// <param name="token">Сырой токен из исходного ввода (один из фрагментов, разделённых пробелами).</param>
    /// <returns>Экземпляр <see cref="DistanceToken"/> при успехе; в противном случае значение null.</returns>
    public static DistanceToken? TryParse(string token)
    {
        // Trim also strips spaces glued on when a standalone sign was joined to the next token.
        string trimmedToken = token.Trim();
        // Comma and dot are both decimal marks, so "2,5" reads as 2.5 under invariant culture.
        var normalizedToken = trimmedToken.Replace(',', '.');

        bool isAbsolute = normalizedToken.Length > 0 &&
                          normalizedToken[0] == ParsingSymbols.AbsolutePrefix;

        if (isAbsolute)
        {
            // The sign follows the prefix, e.g. "=-200" gives value 200, negative, absolute.
            normalizedToken = normalizedToken[1..].TrimStart();
        }

        // Zero is dropped, since a zero offset would copy the source onto itself.
        if (!double.TryParse(normalizedToken, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ||
            value == 0.0)
        {
            return null;
        }

        // Magnitude and sign are split so the builder can keep separate running sums per side.
        return new DistanceToken(Math.Abs(value), value < 0, isAbsolute);
    }
}
