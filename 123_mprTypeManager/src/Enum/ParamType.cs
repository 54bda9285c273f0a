namespace mprTypeManager.Enum;

/// <summary>
/// Вид параметра
/// </summary>
public enum ParamType
{
    /// <summary>Встроенный</summary>
    Built,

    /// <summary>Общий</summary>
    Shared,

    /// <summary>Параметр проекта или семейства</summary>
    Project
}
