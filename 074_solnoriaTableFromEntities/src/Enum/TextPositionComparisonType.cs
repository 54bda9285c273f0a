namespace solnoriaTableFromEntities.Enum;

/// <summary>
/// Тип сравненения
/// </summary>
public enum TextPositionComparisonType
{
    /// <summary>
    /// По X
    /// </summary>
    ByX,

    /// <summary>
    /// По Y
    /// </summary>
    ByY,

    /// <summary>
    /// По Y с зеркалом
    /// </summary>
    ByReverseY,
}
