namespace renreRa.Enums
{
    /// <summary>
    /// Способ выбора оснований для отделочных стен
    /// </summary>
    public enum BaseSelectionMode
    {
        /// <summary>Все основания выбранных типов</summary>
        ForAllTypeBases,

        /// <summary>Выбранные основания</summary>
        SelectBases,

        /// <summary>Основания по фильтру</summary>
        Filter,
    }
}
