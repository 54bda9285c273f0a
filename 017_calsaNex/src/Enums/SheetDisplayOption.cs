namespace calsaNex.Enums;

/// <summary>
/// Как показываются листы
/// </summary>
public enum SheetDisplayOption
{
    /// <summary>
    /// По группам диспетчера проекта
    /// </summary>
    Groups,

    /// <summary>
    /// Все листы одной группой
    /// </summary>
    All
}
