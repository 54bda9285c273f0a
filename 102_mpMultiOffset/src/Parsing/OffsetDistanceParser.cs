/*
 * Turns free-form text into the four offset distance sets. Parse splits on separators, joins a
 * lone sign to the token after it, and lets DistanceTokenParser drop anything unreadable or zero.
 * Each remaining token goes to the builder either as an absolute distance or as a step added to a
 * running total on its own side. Example: "5 5 =-3 - 2" gives positive 5 and 10, absolute negative
 * -3, and negative -2.
 */
using System;
using System.Collections.Generic;
using ModPlusAPI;
using mpMultiOffset.Data;

namespace mpMultiOffset.Parsing
{
    /// <summary>
    /// Parses the offset distance string
    /// </summary>
    public sealed class OffsetDistanceParser
    {
        /// <summary>
        /// Parses the input string with offsets and returns the parsed distances
        /// </summary>
        /// <param name="text">Input string with offsets</param>
        /// <returns>Parsed distances</returns>
        public OffsetDistances Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return new OffsetDistances();

            var builder = new OffsetDistancesBuilder();
            var tokens = text.Split(ParsingSymbols.TokenSeparators, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < tokens.Length; i++)
            {
                var token = tokens[i];

                // "- 4" is merged into "-4" and the number token is consumed; a lone sign at the
                // end is left as is and then fails to parse.
                if (IsStandaloneSign(token) && i + 1 < tokens.Length)
                {
                    token += tokens[i + 1];
                    i++;
                }

                // Tokens that fail to parse, or parse to zero, are skipped silently.
                if (!(DistanceTokenParser.TryParse(token) is { } distance))
                    continue;

                if (distance.IsAbsolute)
                {
                    builder.AddAbsolute(distance);
                }
                else
                {
                    builder.AddCumulative(distance);
                }
            }

            return builder.Build();
        }

        private static bool IsStandaloneSign(string token)
        {
            var t = token.Trim();
            return t == "-" || t == "+" || t == "−" || t == "–";
        }
    }

    internal sealed class OffsetDistancesBuilder
    {
        private readonly List<double> _positive = new List<double>();
        private readonly List<double> _negative = new List<double>();
        private readonly List<double> _absolutePositive = new List<double>();
        private readonly List<double> _absoluteNegative = new List<double>();

        /// <summary>
        /// Running totals per side make each relative entry measured from the previous one: "2 3"
        /// gives 2 and 5, "-2 -3" gives -2 and -5.
        /// </summary>
        private double _cumulativePositive;
        private double _cumulativeNegative;

        internal void AddAbsolute(DistanceToken token)
        {
            if (token.IsNegative)
            {
                // The sign is restored, so "=-3" is stored as -3.
                _absoluteNegative.Add(-token.AbsoluteValue);
            }
            else
            {
                _absolutePositive.Add(token.AbsoluteValue);
            }
        }

        internal void AddCumulative(DistanceToken token)
        {
            if (token.IsNegative)
            {
                _cumulativeNegative += token.AbsoluteValue;
                // The total is kept positive and negated only when stored.
                _negative.Add(-_cumulativeNegative);
            }
            else
            {
                _cumulativePositive += token.AbsoluteValue;
                _positive.Add(_cumulativePositive);
            }
        }

        internal OffsetDistances Build() =>
            new OffsetDistances(_positive, _negative, _absolutePositive, _absoluteNegative);
    }
}
