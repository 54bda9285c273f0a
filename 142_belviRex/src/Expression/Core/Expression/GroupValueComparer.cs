/*
 * Orders group values with nulls first, then values that Utils.TryToDouble reads as numbers by
 * numeric value, then the remaining text by ordinal comparison. For example, "10", "b", "9", "A"
 * sort as 9, 10, A, b.
 */
using System;
using System.Collections.Generic;

namespace Expression.Core.Expression
{
    internal class GroupValueComparer : IComparer<string>
    {
        public static readonly GroupValueComparer Instance = new GroupValueComparer();

        public int Compare(string x, string y)
        {
            if (ReferenceEquals(x, y))
                return 0;

            if (x is null)
                return -1;

            if (y is null)
                return 1;

            bool xNumber = Utils.TryToDouble(x, out var xDouble);
            bool yNumber = Utils.TryToDouble(y, out var yDouble);

            if (xNumber && yNumber)
                return xDouble.CompareTo(yDouble);

            if (xNumber) return -1;
            if (yNumber) return 1;

            return string.Compare(x, y, StringComparison.Ordinal);
        }
    }
}
