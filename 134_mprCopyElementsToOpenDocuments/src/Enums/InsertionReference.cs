namespace mprCopyElementsToOpenDocuments.Enums;

/// <summary>
/// Точка привязки для смещения трансформации вставки.
/// </summary>
public enum InsertionReference
{
    /// <summary>
    /// Внутренняя точка начала координат проекта
    /// </summary>
    InternalOrigin,

    /// <summary>
    /// Точка базы проекта
    /// </summary>
    ProjectBasePoint,

    /// <summary>
    /// Общие координаты
    /// </summary>
    SharedCoordinates
}
