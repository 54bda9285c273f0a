namespace calsaNex.Enums;

/// <summary>
/// Что из номера листа записывается в параметр
/// </summary>
public enum PartToParameterVariant
{
    /// <summary>
    /// Весь номер
    /// </summary>
    WholeSheetNumber,

    /// <summary>
    /// Первая часть
    /// </summary>
    FirstPart,

    /// <summary>
    /// Число первой части
    /// </summary>
    FirstPartNumber,

    /// <summary>
    /// Вторая часть
    /// </summary>
    SecondPart,

    /// <summary>
    /// Число второй части
    /// </summary>
    SecondPartNumber,

    /// <summary>
    /// Третья часть
    /// </summary>
    ThirdPart,

    /// <summary>
    /// Число третьей части
    /// </summary>
    ThirdPartNumber
}
