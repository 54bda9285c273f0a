namespace mpSetHeight.Enum;

/// <summary>
/// Режим работы
/// </summary>
public enum Mode
{
    /// <summary>
    /// Одиночный
    /// </summary>
    Single,
    /// <summary>
    /// Инкрементный
    /// </summary>
    Incremental
}
