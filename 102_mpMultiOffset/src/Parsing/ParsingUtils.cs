using System;
using System.Globalization;

namespace mpMultiOffset.Parsing
{
    /// <summary>
    /// Token-level parsing utils
    /// </summary>
    internal static class ParsingSymbols
    {
        /// <summary>
        /// Comma is not a separator because it is a decimal point here.
        /// </summary>
        public static readonly char[] TokenSeparators = {' ', '\t', ';'}; // Разделители значений

        public const char AbsolutePrefix = '='; // Префикс абсолютного значения
    }

    internal static class DistanceTokenParser
    {
        public static DistanceToken? TryParse(string token)
        {
            var trimmed = token.Trim();

            // Нормализация десятичного разделителя: и точка, и запятая
            var normalized = trimmed.Replace(',', '.');

            bool isAbsolute = normalized.Length > 0 && normalized[0] == ParsingSymbols.AbsolutePrefix;

            if (isAbsolute)
            {
                // Allows "= 5"; a bare "=" becomes empty and fails to parse.
                normalized = normalized.Substring(1).TrimStart();
            }

            // Invariant culture keeps the dot meaning fixed whatever the system locale; zero is
            // refused as it would only copy the curve.
            if (!double.TryParse(normalized, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) || value == 0)
                return null;

            return new DistanceToken(Math.Abs(value), value < 0, isAbsolute);
        }
    }

    /// <summary>
    /// Модель распознанного токена дистанции
    /// </summary>
    public readonly struct DistanceToken
    {
        /// <summary>
        /// Инициализирует новый экземпляр <see cref="DistanceToken"/>
        /// </summary>
        public DistanceToken(double absoluteValue, bool isNegative, bool isAbsolute)
        {
            AbsoluteValue = absoluteValue;
            IsNegative = isNegative;
            IsAbsolute = isAbsolute;
        }

        /// <summary>
        /// Абсолютное значение
        /// </summary>
        public double AbsoluteValue { get; }

        /// <summary>
        /// Отрицательное значение
        /// </summary>
        public bool IsNegative { get; }

        /// <summary>
        /// Абсолютное 
        /// </summary>
        public bool IsAbsolute { get; }
    }
}
