namespace mpNumbering.Enum;

/// <summary>
/// Перечень доступных значений для ReplacementMethod
/// </summary>
public enum ReplacementMethod
{
    /// <summary>
    /// Shared by table cells and other targets of the number.
    /// </summary>
    ReplaceAll = 0, // Заменять
    AppendToStart = 1, // Вставлять в начало
    AppendToEnd = 2, // Вставлять в конец
}
