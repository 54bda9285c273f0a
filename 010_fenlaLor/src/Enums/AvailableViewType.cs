namespace fenlaLor.Enums
{
    /// <summary>
    /// Тип доступного вида
    /// </summary>
    public enum AvailableViewType
    {
        /// <summary>
        /// Эскиз детали
        /// </summary>
        DraftingView = 0,
        
        /// <summary>
        /// Условные обозначения
        /// </summary>
        Legend = 1,
        
        /// <summary>
        /// Спецификация
        /// </summary>
        Schedule = 2
    }
}
