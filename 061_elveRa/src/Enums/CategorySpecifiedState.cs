namespace elveRa.Enums
{
    /// <summary>
    /// Состояние категории
    /// </summary>
    public enum CategorySpecifiedState
    {
        /// <summary>
        /// Обычная категория
        /// </summary>
        Normal,
    
        /// <summary>
        /// Категория размещена в разрезе
        /// </summary>
        InSection,
    }
}
