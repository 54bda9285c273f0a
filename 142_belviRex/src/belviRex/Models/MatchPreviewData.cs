using System.Collections.Generic;

namespace belviRex.Models;

/// <summary>
/// Предварительный просмотр сопоставления по выражению группы: количество элементов,
/// элементы без значения выражения и сами группы.
/// </summary>
public class MatchPreviewData
{
    /// <summary>
    /// Totals include elements without a group value, which are also counted separately below.
    /// </summary>
    public int SourceTotal { get; set; }

    public int TargetTotal { get; set; }

    /// <summary>Количество источников без значения выражения группы</summary>
    public int SourceWithoutValue { get; set; }

    /// <summary>Количество приёмников без значения выражения группы</summary>
    public int TargetWithoutValue { get; set; }

    /// <summary>
    /// Created once and only filled afterwards; the list itself is never replaced.
    /// </summary>
    public List<MatchGroupInfo> Groups { get; } = new List<MatchGroupInfo>();
}
