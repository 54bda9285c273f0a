namespace mpDimByLine.UI
{
    /// <summary>
    /// Группа фильтров, раскрытая в окне (раскрыта не более чем одна)
    /// </summary>
    public enum FilterGroup
    {
        /// <summary>Ни одна</summary>
        None,

        /// <summary>Слои</summary>
        Layers,

        /// <summary>Типы объектов</summary>
        EntityTypes,

        /// <summary>Цвета</summary>
        Colors
    }
}
