using System;
using System.Collections.Generic;
using ModPlusAPI.IO;

namespace mprNumbering.Services
{
    /// <summary>
    /// Orders nulls and empty strings first, doubles next, and every other value last; doubles
    /// compare numerically and other values by ordinal comparison of their text.
    /// </summary>
    internal sealed class SortValueComparer : IComparer<object>
    {
        public static readonly SortValueComparer Instance = new();
        private readonly OrdinalStringComparer _stringComparer = new();

        private SortValueComparer()
        {
        }

        public int Compare(object x, object y)
        {
            var xRank = GetRank(x);
            var yRank = GetRank(y);

            if (xRank != yRank)
                return xRank.CompareTo(yRank);

            return xRank switch
            {
                1 => ((double)x).CompareTo((double)y),
                2 => _stringComparer.Compare(x.ToString(), y.ToString()),
                _ => 0
            };
        }

        private static int GetRank(object value)
        {
            return value switch
            {
                null => 0,
                string s when s.Length == 0 => 0,
                double => 1,
                _ => 2
            };
        }
    }
}
