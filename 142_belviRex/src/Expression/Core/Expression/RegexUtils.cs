using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Expression.Core.Expression
{
    /// <summary>Internal regex helper for ETN conditions and string operators</summary>
    internal static class RegexUtils
    {
        /// <summary>
        /// A match that runs longer raises RegexMatchTimeoutException, which Utils.IsMatch turns
        /// into false or err107.
        /// </summary>
        public static readonly TimeSpan MatchTimeout = TimeSpan.FromMilliseconds(250);

        private const int MaxCacheSize = 256;

        private static readonly Dictionary<string, Regex> Cache = new Dictionary<string, Regex>(StringComparer.Ordinal);

        private static readonly object SyncRoot = new object();

        /// <summary>Gets a cached regex for the given pattern and case sensitivity settings</summary>
        /// <param name="pattern">Regex pattern</param>
        /// <param name="caseSensitive">Is matching performed case-sensitively</param>
        /// <returns>Cached Regex instance</returns>
        public static Regex Get(this string pattern, bool caseSensitive)
        {
            // The case prefix keeps a case-sensitive and a case-insensitive regex for the same
            // pattern apart.
            var key = (caseSensitive ? "s" : "i") + pattern;

            lock (SyncRoot)
            {
                if (Cache.TryGetValue(key, out var cached))
                    return cached;
            }

            // Built outside the lock, so two threads may compile the same pattern. The later one
            // simply overwrites the cache entry.
            var regex = new Regex(pattern, caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase, MatchTimeout);

            lock (SyncRoot)
            {
                // Once 256 entries are reached, the whole cache is dropped rather than evicting
                // single entries.
                if (Cache.Count >= MaxCacheSize)
                    Cache.Clear();

                Cache[key] = regex;
            }

            return regex;
        }

        /// <summary>Determines whether a regex pattern matches the input string</summary>
        /// <param name="input">Input string</param>
        /// <param name="pattern">Regex pattern</param>
        /// <param name="caseSensitive">Is matching performed case-sensitively</param>
        /// <returns>True if the input matches the pattern</returns>
        public static bool IsMatch(string input, string pattern, bool caseSensitive)
        {
            return Get(pattern, caseSensitive).IsMatch(input);
        }
    }
}
