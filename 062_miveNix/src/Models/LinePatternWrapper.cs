namespace miveNix.Models;

/// <summary>
/// Образец линии с местами его использования
/// </summary>
public class LinePatternWrapper : WipeItem
{
    public LinePatternWrapper(LinePatternElement linePatternElement, IReadOnlyList<string> usages)
        : base(linePatternElement)
    {
        Usages = usages;
    }

    /// <summary>
    /// Места использования (сообщения для отчета)
    /// </summary>
    public IReadOnlyList<string> Usages { get; }

    /// <summary>
    /// Образец используется
    /// </summary>
    public bool IsUsed => Usages.Count > 0;
}
