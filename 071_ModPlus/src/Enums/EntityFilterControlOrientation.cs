namespace ModPlus.Enums
{
    /// <summary>
    /// Расположение частей элемента управления фильтром
    /// </summary>
    public enum EntityFilterControlOrientation
    {
        /// <summary>
        /// В строку
        /// </summary>
        Horizontal,

        /// <summary>
        /// В столбец
        /// </summary>
        Vertical
    }
}
