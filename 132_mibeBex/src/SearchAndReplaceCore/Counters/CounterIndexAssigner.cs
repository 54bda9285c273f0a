using System;
using System.Collections.Generic;
using System.Linq;
using ModPlusAPI.IO;

namespace SearchAndReplaceCore.Counters
{
    // Gives search results their zero-based counter index. Each search/replace pair counts on its own;
    // within a pair the results of one counter key (the element or object) share one index, and the
    // keys are numbered in the order of their results' display names, as the results are listed.
    public static class CounterIndexAssigner
    {
        public static Dictionary<T, int> Assign<T>(
            IEnumerable<T> items,
            Func<T, SearchReplacePair> pairSelector,
            Func<T, object> counterKeySelector,
            Func<T, string> displayNameSelector)
        {
            var comparer = new OrdinalStringComparer();
            var indices = new Dictionary<T, int>();
            foreach (var pairItems in items.GroupBy(pairSelector))
            {
                var keys = pairItems
                    .GroupBy(counterKeySelector)
                    .OrderBy(g => g.Select(displayNameSelector).Min(comparer), comparer)
                    .ToList();
                for (var index = 0; index < keys.Count; index++)
                {
                    foreach (var item in keys[index])
                        indices[item] = index;
                }
            }

            return indices;
        }
    }
}
