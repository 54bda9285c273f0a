/*
 * Pairs a command id with a weight. Sorts commands by descending weight, then by ordinal button
 * name, with nulls last. The non-generic overload lets WPF collection views use the comparer as
 * CustomSort.
 */
using System.Collections;
using System.Collections.Generic;
using ModPlusAPI.IO;

namespace mprCommands.Models;

public class CommandWeight
{
    public string Id { get; set; }

    public int Weight { get; set; }
}

public class CommandWeightComparer : IComparer, IComparer<CommandInfo>
{
    private readonly OrdinalStringComparer _stringComparer = new();

    public int Compare(CommandInfo x, CommandInfo y)
    {
        if (x == y) return 0;
        if (x == null) return 1;
        if (y == null) return -1;
        // The arguments are swapped to sort in descending order. With x at weight 5 and y at
        // weight 2, 2.CompareTo(5) is negative, so x comes first.
        var weightComparison = y.Weight.CompareTo(x.Weight);
        if (weightComparison != 0) return weightComparison;

        return _stringComparer.Compare(x.Button.Name, y.Button.Name);
    }

    public int Compare(object x, object y)
    {
        // Objects that are not CommandInfo become null and sort after commands; two nulls compare
        // equal.
        return Compare(x as CommandInfo, y as CommandInfo);
    }
}
