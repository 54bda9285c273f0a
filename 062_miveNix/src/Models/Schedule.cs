namespace miveNix.Models;

/// <summary>
/// Спецификация
/// </summary>
public class Schedule : WipeItem
{
    public Schedule(ViewSchedule viewSchedule, bool isPlaced)
        : base(viewSchedule)
    {
        ViewSchedule = viewSchedule;
        IsPlaced = isPlaced;
    }

    /// <summary>
    /// Вид спецификации
    /// </summary>
    public ViewSchedule ViewSchedule { get; }

    /// <summary>
    /// Спецификация размещена на листе
    /// </summary>
    public bool IsPlaced { get; }
}
