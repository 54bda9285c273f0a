namespace mpNumbering.Enum;

/// <summary>
/// Перечень доступных значений для SortMethod
/// </summary>
public enum SortMethod
{
    /// <summary>
    /// Order must match the switch in SortHelper; values after the first are numbered implicitly.
    /// </summary>
    SortByX = 0, // По X
    SortByY, // По Y
    SortByDirection, // По направлению
    SortByPointDistance, // По близости к точке
    SortByCurveDistance, // По близости к линии
    SortByLayout, // По Layout
}
