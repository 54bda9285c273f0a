/*
 * Shortens a list of numbers into ranges. Items are parsed as plain integers or as dot-separated
 * composites such as 2.1, then duplicates are removed and the rest sorted by
 * NumberItemKeyComparer. Items are grouped into runs whose last part grows by one under the same
 * prefix. Runs of three or more become start-end, shorter runs stay as single items, and text that
 * is not a number is appended after them in its original order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Expression.Core.Expression
{
    internal static class RangesUtils
    {
        private const int MinRangeLength = 3;
        private const string RangeSeparator = "-";
        private const char CompositeNumberSeparator = '.';

        /// <summary>
        /// Empty parts are dropped, so "1,,2" yields two items. An empty value or separator comes
        /// back unchanged.
        /// </summary>
        public static string Collapse(this string value, string separator)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(separator))
                return value;

            var values = value
                .Split(new[] { separator }, StringSplitOptions.None)
                .Select(p => p.Trim())
                .Where(p => !string.IsNullOrEmpty(p))
                .ToList();

            return Collapse(values, separator);
        }

        /// <summary>
        /// With separator ",", the input "3,1,2,5,x,6" gives "1-3,5,6,x": 1 to 3 is a run of three,
        /// while 5 and 6 form a run of only two. Plain integers sort before composites, and the
        /// result is joined with the separator itself, with no added spaces.
        /// </summary>
        public static string Collapse(this IEnumerable<string> values, string separator)
        {
            var numbers = new List<NumberItem>();
            var nonNumbers = new List<string>();
            foreach (var value in values)
            {
                if (NumberItem.TryParse(value, out var item))
                    numbers.Add(item);
                else
                    nonNumbers.Add(value);
            }

            // Duplicates are items with equal numeric keys, so "1.01" and "1.1" count as one item
            // and the first one seen keeps its text.
            numbers = numbers
                .Distinct(NumberItemKeyComparer.Instance)
                .OrderBy(n => n, NumberItemKeyComparer.Instance)
                .ToList();

            var result = new List<string>();
            var i = 0;
            while (i < numbers.Count)
            {
                var start = i;
                // The run grows while the next item has the same prefix and a last part one
                // higher. The index i ends on the run's last item and is then moved past it.
                while (i + 1 < numbers.Count && numbers[i + 1].IsNextOf(numbers[i]))
                    i++;

                var count = i - start + 1;
                if (count >= MinRangeLength)
                {
                    result.Add(numbers[start].Text + RangeSeparator + numbers[i].Text);
                }
                else
                {
                    for (var k = start; k <= i; k++)
                        result.Add(numbers[k].Text);
                }

                i++;
            }

            result.AddRange(nonNumbers);
            return string.Join(separator, result);
        }

        private sealed class NumberItem
        {
            private NumberItem(int[] prefix, int last, string text)
            {
                Prefix = prefix;
                Last = last;
                Text = text;
            }

            public int[] Prefix { get; }

            public int Last { get; }

            public string Text { get; }

            public static bool TryParse(string value, out NumberItem? item)
            {
                item = null;
                if (string.IsNullOrEmpty(value))
                    return false;

                // A plain integer keeps its normalized text, so "007" is written back as "7".
                if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var plain))
                {
                    item = new NumberItem(Array.Empty<int>(), plain, plain.ToString(CultureInfo.InvariantCulture));
                    return true;
                }

                // A composite needs at least two segments, each made only of ASCII digits and
                // fitting in an int. Values such as "1.a" or "1." are treated as text and keep
                // their original spelling.
                var segments = value.Split(CompositeNumberSeparator);
                if (segments.Length < 2)
                    return false;

                var numbers = new int[segments.Length];
                for (var i = 0; i < segments.Length; i++)
                {
                    if (!IsDigits(segments[i]) || !int.TryParse(
                            segments[i],
                            NumberStyles.None,
                            CultureInfo.InvariantCulture,
                            out numbers[i]))
                    {
                        return false;
                    }
                }

                var prefix = numbers.Take(numbers.Length - 1).ToArray();
                var last = numbers[numbers.Length - 1];
                item = new NumberItem(prefix, last, value);
                return true;
            }

            public bool IsNextOf(NumberItem previous)
                => Prefix.SequenceEqual(previous.Prefix) && Last == previous.Last + 1;

            private static bool IsDigits(string segment)
                => segment.Length > 0 && segment.All(c => c >= '0' && c <= '9');
        }

        private sealed class NumberItemKeyComparer :
            IComparer<NumberItem>, IEqualityComparer<NumberItem>
        {
            public static readonly NumberItemKeyComparer Instance = new NumberItemKeyComparer();

            public int Compare(NumberItem x, NumberItem y)
            {
                if (ReferenceEquals(x, y))
                    return 0;

                if (x is null)
                    return -1;

                if (y is null)
                    return 1;

                // Prefixes are compared part by part, then the shorter prefix sorts first, then
                // the last part decides. For example, 1.9 comes before 1.2.1 because its prefix
                // [1] is shorter than [1, 2].
                var len = Math.Min(x.Prefix.Length, y.Prefix.Length);
                for (var i = 0; i < len; i++)
                {
                    var cmp = x.Prefix[i].CompareTo(y.Prefix[i]);
                    if (cmp != 0)
                        return cmp;
                }

                var lengthCmp = x.Prefix.Length.CompareTo(y.Prefix.Length);
                return lengthCmp != 0 ? lengthCmp : x.Last.CompareTo(y.Last);
            }

            public bool Equals(NumberItem x, NumberItem y)
                => Compare(x, y) == 0;

            /// <summary>
            /// Combines the same fields that Compare uses for equality, so equal keys always hash
            /// alike. The unchecked block lets the multiplication wrap on overflow.
            /// </summary>
            public int GetHashCode(NumberItem obj)
            {
                unchecked
                {
                    var hash = obj.Last;
                    foreach (var p in obj.Prefix)
                        hash = hash * 31 + p;

                    return hash * 31 + obj.Prefix.Length;
                }
            }
        }
    }
}
