namespace mpNumbering.Enum;

/// <summary>
/// Перечень доступных значений для SearchMethod
/// </summary>
public enum SearchMethod
{
    /// <summary>
    /// Values after the first are implicit, so inserting a member renumbers every later one.
    /// </summary>
    All = 0,    // Все
    Selected,   // Выбранные
    ByDistanceFromPoint, // По удалению от точки
    ByClosestPointToCurveDistance, // По удалению от линии
    TableSearch, // Поиск в таблице
    ByCurveIntersection, // Ближайшие к линии
    ByUserPick, // Выбор из DWG
}
