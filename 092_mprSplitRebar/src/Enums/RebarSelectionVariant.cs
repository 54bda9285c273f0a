namespace mprSplitRebar.Enums
{
    /// <summary>
    /// Варианты выбираемой арматуры
    /// </summary>
    public enum RebarSelectionVariant
    {
        /// <summary>
        /// Выбор 
        /// </summary>
        Pick,
        
        /// <summary>
        /// Выбор на виде
        /// </summary>
        InView,
        
        /// <summary>
        /// Вся арматура на плите/стене в который попадает точка
        /// </summary>
        InHost
    }
}
