using belviRex.Models.Wrappers;

namespace belviRex.Models;

/// <summary>
/// Одна пара (source, target) в пределах группы с кэшированными значениями сортировки.
/// </summary>
internal sealed class GroupPair
{
    /// <summary>
    /// Source, target and optional subelement of one match, with sort values taken up front so
    /// ordering does not recompute them.
    /// </summary>
    public ElementWrapper SourceElement { get; init; }

    public ElementWrapper TargetElement { get; init; }

    public ConnectionWrapper Connection { get; init; }

    public SubelementWrapper Subelement { get; init; }

    public string SourceId { get; init; }

    public string TargetId { get; init; }

    /// <summary>Кэшированное значение сортировки источника</summary>
    public string SourceSortValue { get; init; }

    /// <summary>Кэшированное значение сортировки приёмника</summary>
    public string TargetSortValue { get; init; }

    /// <summary>
    /// A pair is a subelement pair only when Subelement is set.
    /// </summary>
    public bool IsSubelementPair => Subelement != null;
}
