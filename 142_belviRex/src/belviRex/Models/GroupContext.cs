/*
 * Collects the source–target pairs of one group and serves per-side views of them. SourceDonors
 * and TargetDonors keep the first pair for each distinct non-null id, optionally ordered by that
 * side's GroupKey. GetTargetIndex maps target ids to 1-based positions in that order, and callers
 * keep computed string lists through TryGetValues and StoreValues. All of these are built lazily
 * and dropped by Add, so they match the current Pairs.
 */
using System.Collections.Generic;
using System.Linq;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace belviRex.Models;

internal sealed class GroupContext
{
    private GroupKey _sourceGroupKey;
    private GroupKey _targetGroupKey;
    /// <summary>
    /// Keyed by caller-chosen strings; it holds the stored list references as given.
    /// </summary>
    private readonly Dictionary<string, List<string>> _valuesCache;
    private List<GroupPair> _sourceDonors;
    private List<GroupPair> _targetDonors;

    public GroupContext(string key, GroupKey sourceGroupKey, GroupKey targetGroupKey)
    {
        _sourceGroupKey = sourceGroupKey;
        _targetGroupKey = targetGroupKey;
        _valuesCache = new Dictionary<string, List<string>>();
        Key = key;
        Pairs = new List<GroupPair>();
    }

    public string Key { get; }

    public string DisplayValue { get; init; }

    public List<GroupPair> Pairs { get; }

    /// <summary>
    /// Resets every lazy list, the target index map and the value cache, so the next read rebuilds
    /// them from the full Pairs.
    /// </summary>
    public void Add(GroupPair pair)
    {
        Pairs.Add(pair);
        _sourceDonors = null;
        _targetDonors = null;
        _targetIndexes = null;
        _valuesCache.Clear();
    }

    /// <summary>
    /// GroupBy yields groups in order of first appearance, so without sorting, donors follow the
    /// order pairs were added.
    /// </summary>
    private List<GroupPair> SourceDonors => _sourceDonors ??= Order(
        Pairs.Where(p => p.SourceId != null).GroupBy(p => p.SourceId).Select(g => g.First()),
        _sourceGroupKey,
        p => p.SourceSortValue);

    private List<GroupPair> TargetDonors => _targetDonors ??= Order(
        Pairs.Where(p => p.TargetId != null).GroupBy(p => p.TargetId).Select(g => g.First()),
        _targetGroupKey,
        p => p.TargetSortValue);

    // Сортировка по значению сортировки; пары без него идут в конце. Порядок по возрастанию или убыванию.
    private static List<GroupPair> Order(
        IEnumerable<GroupPair> pairs,
        GroupKey groupKey,
        System.Func<GroupPair, string> sortValueSelector)
    {
        // A null key or Sort off keeps the input order. Blank sort values go after sorted ones in
        // both directions: for sort values "", "x", " " the result is the "x" pair, then the two
        // blank ones in their original order.
        if (groupKey is not { Sort: true })
            return pairs.ToList();

        var all = pairs.ToList();
        var hasSortValue = all.Where(p => !string.IsNullOrWhiteSpace(sortValueSelector(p)));
        var noSortValue = all.Where(p => string.IsNullOrWhiteSpace(sortValueSelector(p)));
        var ordered = groupKey.SortDescending
            ? hasSortValue.OrderByDescending(sortValueSelector, GroupValueComparer.Instance)
            : hasSortValue.OrderBy(sortValueSelector, GroupValueComparer.Instance);
        return ordered.Concat(noSortValue).ToList();
    }

    /// <summary>
    /// Any role other than Source or Target returns all pairs, duplicate ids included.
    /// </summary>
    public IReadOnlyList<GroupPair> GetDonors(GroupDonorRole role) =>
        role switch
        {
            GroupDonorRole.Source => SourceDonors,
            GroupDonorRole.Target => TargetDonors,
            _ => Pairs
        };

    public int GetCount(GroupDonorRole role) => GetDonors(role).Count;

    private Dictionary<string, int> _targetIndexes;

    public int GetTargetIndex(string targetId)
    {
        // TargetDonors holds one pair per TargetId, so ToDictionary meets no duplicate keys. For
        // donors with ids A and B, B maps to 2.
        _targetIndexes ??= TargetDonors.Select((p, i) => (p.TargetId, Index: i + 1))
            .ToDictionary(x => x.TargetId, x => x.Index);
        // Null or unknown ids give 0.
        return targetId != null && _targetIndexes.TryGetValue(targetId, out var index) ? index : 0;
    }

    public bool TryGetValues(string cacheKey, out List<string> values) => _valuesCache.TryGetValue(cacheKey, out values);

    public void StoreValues(string cacheKey, List<string> values) => _valuesCache[cacheKey] = values;
}
