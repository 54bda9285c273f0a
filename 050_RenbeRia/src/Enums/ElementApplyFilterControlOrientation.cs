namespace RenbeRia.Enums
{
    /// <summary>
    /// Расположение частей элемента управления фильтром элементов
    /// </summary>
    public enum ElementApplyFilterControlOrientation
    {
        /// <summary>В строку</summary>
        Horizontal,

        /// <summary>В столбец</summary>
        Vertical
    }
}
