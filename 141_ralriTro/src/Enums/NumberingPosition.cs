namespace ralriTro.Enums;

/// <summary>
/// Перечисление позиции нумерации
/// </summary>
public enum NumberingPosition
{
    /// <summary>
    /// В начале
    /// </summary>
    Start,

    /// <summary>
    /// В конце
    /// </summary>
    End
}
