/*
 * Reduces a list of already-resolved strings to one string according to a write-back function.
 * Join, First and Last work on text, passing the values through Order for optional duplicate
 * removal and sorting. Sum, Avg, Max and Min parse every value with TryToDouble, then print the
 * result through Format, so numeric results never depend on the current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Expression.Core.Expression
{
    /// <summary>Aggregates already resolved write-back BIC values</summary>
    public static class WriteBackAggregator
    {
        /// <summary>
        /// Drops trailing zeros and keeps up to 15 decimals, always with "." as the separator: 3.0
        /// becomes "3" and 2.50 becomes "2.5".
        /// </summary>
        private const string NumberFormat = "0.###############";

        /// <summary>Aggregates values using the selected write-back function</summary>
        /// <param name="function">Function</param>
        /// <param name="values">Values</param>
        /// <param name="separator">Separator for joined values</param>
        /// <param name="distinct">Remove duplicate values before aggregation</param>
        /// <param name="sort">Sort values before aggregation or selection</param>
        /// <param name="comparer">String comparer used for sorting</param>
        /// <param name="languageProvider">Language provider for error messages</param>
        /// <returns>Single aggregated value</returns>
        public static string Aggregate(
            Enums.WriteBackFunction function,
            IReadOnlyList<string> values,
            string separator,
            bool distinct,
            bool sort,
            IComparer<string> comparer,
            ILanguageProvider languageProvider)
        {
            // Null values and a null comparer are treated as an empty list and ordinal sorting.
            values = values ?? Array.Empty<string>();
            comparer = comparer ?? StringComparer.Ordinal;

            switch (function)
            {
                case Enums.WriteBackFunction.Join:
                    // A null separator joins with no delimiter. For example, ["b","a","b"] with
                    // distinct and sort and "," gives "a,b".
                    return string.Join(separator ?? string.Empty, Order(values, distinct, sort, comparer));
                case Enums.WriteBackFunction.First:
                case Enums.WriteBackFunction.Last:
                    // Duplicate removal is not applied here, but sorting still decides which value
                    // counts as first or last.
                    var ordered = Order(values, distinct: false, sort, comparer);
                    if (ordered.Count == 0)
                        return string.Empty;

                    return function == Enums.WriteBackFunction.First
                        ? ordered[0]
                        : ordered[ordered.Count - 1];
                case Enums.WriteBackFunction.Sum:
                    // Sum of an empty list is 0, giving "0", while Avg, Max and Min return an
                    // empty string for the same input.
                    return Format(ToNumbers(values, languageProvider).Sum());
                case Enums.WriteBackFunction.Avg:
                case Enums.WriteBackFunction.Max:
                case Enums.WriteBackFunction.Min:
                    var numbers = ToNumbers(values, languageProvider);
                    // This guard is needed because Average, Min and Max throw on an empty
                    // sequence.
                    if (numbers.Count == 0)
                        return string.Empty;

                    var result = function == Enums.WriteBackFunction.Min
                        ? numbers.Min()
                        : function == Enums.WriteBackFunction.Max
                            ? numbers.Max()
                            : numbers.Average();
                    return Format(result);
                default:
                    throw new ArgumentOutOfRangeException(nameof(function), function, null);
            }
        }

        private static List<string> Order(
            IReadOnlyList<string> values, bool distinct, bool sort, IComparer<string> comparer)
        {
            IEnumerable<string> result = values;
            // Distinct uses default ordinal string equality, not the comparer. It keeps the first
            // occurrence, and OrderBy is stable, so ties keep input order.
            if (distinct)
                result = result.Distinct();
            if (sort)
                result = result.OrderBy(v => v, comparer);
            return result.ToList();
        }

        private static List<double> ToNumbers(IReadOnlyList<string> values, ILanguageProvider languageProvider)
        {
            var result = new List<double>(values.Count);
            foreach (var value in values)
            {
                // TryToDouble maps ',' to '.', so "1,5" parses as 1.5. A null, empty or
                // non-numeric value throws the err68 message with that value, and no partial
                // result is returned.
                if (!value.TryToDouble(out var number))
                {
                    throw new Exception(string.Format(
                        languageProvider.GetItem("err68"), value));
                }

                result.Add(number);
            }

            return result;
        }

        private static string Format(double value)
        {
            return value.ToString(NumberFormat, CultureInfo.InvariantCulture);
        }
    }
}
