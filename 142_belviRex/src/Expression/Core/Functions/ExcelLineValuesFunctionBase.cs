/*
 * Parses the arguments shared by row and column functions and asks the readers for that line's
 * cell values. The first argument names the line: a column letter or number for columns, or a
 * positive row number for rows. The optional second argument is a range 'a..b' over the other
 * axis, so rows take column names or numbers and columns take row numbers. Bounds are put in
 * ascending order before the reader is called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    internal abstract class ExcelLineValuesFunctionBase : FunctionBase
    {
        /// <summary>
        /// Separates the two bounds of a range argument, as in 2..10 or A..D.
        /// </summary>
        private const string RangeSeparator = "..";

        protected abstract ExcelLineKind LineKind { get; }

        protected List<string> GetLineValues(string body, Func<string, bool, string> processor)
        {
            var parts = SplitArguments(body);
            // One or two arguments are accepted, and the first must not be blank; with one
            // argument both indices stay 0 and are passed to the reader as they are.
            if (parts.Count > 2 || string.IsNullOrWhiteSpace(parts[0]))
                throw new Exception(Options.LanguageProvider.GetItem("err95"));

            var line = GetLine(GetArgumentValue(parts[0], processor));
            var startIndex = 0;
            var endIndex = 0;
            if (parts.Count == 2)
            {
                var rangeValue = GetArgumentValue(parts[1], processor);
                var range = GetRange(rangeValue);
                startIndex = range.Item1;
                endIndex = range.Item2;
            }

            var values = Readers.ExcelLineValuesReader(LineKind, line, startIndex, endIndex);
            // A null result from the reader becomes an empty list.
            return values ?? new List<string>();
        }

        private string GetLine(string value)
        {
            var line = Trim(value);
            if (LineKind == ExcelLineKind.Column)
            {
                if (!Regex.IsMatch(line, "^(?:[a-zA-Z]+|\\d+)$"))
                    throw new Exception(string.Format(Options.LanguageProvider.GetItem("err74"), line));

                return line;
            }

            if (!IsPositiveInteger(line))
                throw new Exception(string.Format(Options.LanguageProvider.GetItem("err96"), line));

            return line;
        }

        private Tuple<int, int> GetRange(string value)
        {
            var rangeValue = Trim(value);
            var rangeTokens = rangeValue.Split(new[] { RangeSeparator }, StringSplitOptions.None);
            if (rangeTokens.Length != 2)
                throw new Exception(string.Format(Options.LanguageProvider.GetItem("err97"), value));

            var startIndex = GetBound(rangeTokens[0], value);
            var endIndex = GetBound(rangeTokens[1], value);
            // Bounds given in descending order are swapped: for a row, 'C..A' becomes (1, 3).
            return startIndex <= endIndex
                ? Tuple.Create(startIndex, endIndex)
                : Tuple.Create(endIndex, startIndex);
        }

        private int GetBound(string value, string originalRange)
        {
            var bound = Trim(value);
            if (LineKind == ExcelLineKind.Column)
            {
                if (!IsPositiveInteger(bound))
                    throw new Exception(string.Format(Options.LanguageProvider.GetItem("err97"), originalRange));

                return int.Parse(bound, CultureInfo.InvariantCulture);
            }

            if (!Regex.IsMatch(bound, "^(?:[a-zA-Z]+|\\d+)$"))
                throw new Exception(string.Format(Options.LanguageProvider.GetItem("err97"), originalRange));

            var parsed = GetColumnNumber(bound);
            // A parsed value of 0, such as from '0', is rejected.
            if (parsed <= 0)
                throw new Exception(string.Format(Options.LanguageProvider.GetItem("err97"), originalRange));

            return parsed;
        }

        private static int GetColumnNumber(string name)
        {
            if (int.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out var digits))
                return digits;

            // Letters are read as base-26 digits with A as 1: 'AB' gives 1*26 + 2 = 28.
            return name.ToUpperInvariant().Aggregate(0, (current, c) => (current * 26) + (c - 'A' + 1));
        }

        private static bool IsPositiveInteger(string value)
        {
            // Zero, negative and non-integer text all fail.
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed) && parsed > 0;
        }
    }
}
