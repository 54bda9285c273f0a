namespace mpSetHeight.Enum;

/// <summary>
/// Тип опорной точки отметки
/// </summary>
public enum ReferencePointType
{
    /// <summary>
    /// По низу
    /// </summary>
    Bottom,
    /// <summary>
    /// Посередине
    /// </summary>
    Middle,
    /// <summary>
    /// По верху
    /// </summary>
    Top
}
