/*
 * Immutable pivot row: a name, a property name, cell text per integer key and a difference flag,
 * plus optional labels and a filter set by initializers.
 */
using System.Collections.Generic;
using norroLio.Enums;

namespace norroLio.Models.Generic;

public class PivotRow
{
    public PivotRow(string name, string propName, IReadOnlyDictionary<int, string> values, bool isDiff)
    {
        Name = name;
        PropName = propName;
        Values = values;
        IsDiff = isDiff;
    }

    public string Name { get; }

    public string PropName { get; }

    public IReadOnlyDictionary<int, string> Values { get; }

    /// <summary>
    /// Defaults to empty, whereas the grouping labels stay null when not initialized.
    /// </summary>
    public string ExtraName { get; init; } = string.Empty;

    public bool IsDiff { get; }

    public string? Grouping1 { get; init; }

    public string? Grouping2 { get; init; }

    public RowsFilter RowsFilter { get; init; }
}
