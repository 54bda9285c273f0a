namespace calsaNex.Enums;

/// <summary>
/// Каким листам группы записывается их число
/// </summary>
public enum CountToParameterVariant
{
    /// <summary>
    /// Всем листам
    /// </summary>
    ToAllSheets,

    /// <summary>
    /// Первому листу
    /// </summary>
    ToFirstSheet,

    /// <summary>
    /// Последнему листу
    /// </summary>
    ToLastSheet
}
