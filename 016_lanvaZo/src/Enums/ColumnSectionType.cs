namespace lanvaZo.Enums;

/// <summary>
/// Column cross-section kinds; Complex covers shapes that are neither rectangular nor round.
/// </summary>
public enum ColumnSectionType
{
    /// <summary>
    /// Прямоугольный тип колонны
    /// </summary>
    Rectangular,

    /// <summary>
    /// Циллиндрический тип колонны
    /// </summary>
    Cylindrical,

    /// <summary>
    /// Сложный тип колонны
    /// </summary>
    Complex
}
