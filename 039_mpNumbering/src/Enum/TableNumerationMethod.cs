namespace mpNumbering.Enum;

/// <summary>
/// Перечень доступных значений для TableNumerationMethod
/// </summary>
public enum TableNumerationMethod
{
    /// <summary>
    /// The two plain methods walk one row or column from the hit cell; the two range methods walk
    /// the rectangle between two picked cells.
    /// </summary>
    Horizontal = 0,   // По горизонтали
    Vertical,         // По вертикали
    RangeHorizontalFirst,  // По диапозону (сначал горизонтальное заполнение, потом вертикальное)
    RangeVerticalFirst,    // По диапозону (сначал вертикальное, потом горизонтальное)
    UserPick, // Выбор из DWG
}
