namespace mpSetHeight.Enum;

/// <summary>
/// Статус объекта для установки отметки
/// </summary>
public enum EntityStatus
{
    /// <summary>
    /// Ok
    /// </summary>
    Ok,
    /// <summary>
    /// Unsupported type
    /// </summary>
    UnsupportedType,
    /// <summary>
    /// On locked layer
    /// </summary>
    OnLockedLayer,
    /// <summary>
    /// In vertical plane
    /// </summary>
    InVerticalPlane
}
