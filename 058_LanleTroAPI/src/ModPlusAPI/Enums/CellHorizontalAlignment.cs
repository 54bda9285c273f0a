namespace ModPlusAPI.Enums
{
    /// <summary>
    /// Выравнивание значения ячейки Excel по горизонтали
    /// </summary>
    public enum CellHorizontalAlignment
    {
        /// <summary>Как в Excel по умолчанию</summary>
        General,

        /// <summary>По левому краю</summary>
        Left,

        /// <summary>По центру</summary>
        Center,

        /// <summary>По правому краю</summary>
        Right
    }
}
