namespace dorsaNix.Enums
{
    /// <summary>
    /// Тип помещения квартиры
    /// </summary>
    public enum RoomType
    {
        /// <summary>Не определен</summary>
        Undefined,

        /// <summary>Жилое</summary>
        Living,

        /// <summary>Нежилое</summary>
        NonLiving,

        /// <summary>Неотапливаемое</summary>
        Unheated,

        /// <summary>Неизвестный тип (не задан в матрице помещений)</summary>
        Unknown,

        /// <summary>Нет значения (нет столбца при импорте) - то же, что <see cref="Unknown"/></summary>
        None = Unknown
    }
}
