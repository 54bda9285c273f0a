namespace fenlaLor.Enums
{
    /// <summary>
    /// Which part of the sheet is read on import.
    /// </summary>
    public enum ImportRange
    {
        /// <summary>
        /// Использование существующего диапазона с данными
        /// </summary>
        UsedArea = 0,

        /// <summary>
        /// Использование области печати
        /// </summary>
        PrintArea = 1,

        /// <summary>
        /// Ручной ввод имени диапазона
        /// </summary>
        CustomArea = 2
    }
}
