namespace mpNumbering.Enum;

/// <summary>
/// Перечень доступных значений для NumberingMethod
/// </summary>
public enum NumberingMethod
{
    Number = 0, // Десятичные числа
    AlphabetRus = 1, // Буквы русского алфавита
    AlphabetEng = 2, // Буквы английского алфавита
    AlphabetCustom = 3, // Пользовательский алфавит
    /// <summary>
    /// No numbering sequence.
    /// </summary>
    None = 4,
}
