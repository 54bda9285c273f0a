namespace belviRex.Enums
{
    /// <summary>
    /// Что обрабатывает стратегия
    /// </summary>
    public enum StrategyProcessScope
    {
        /// <summary>
        /// Экземпляры
        /// </summary>
        Instances,

        /// <summary>
        /// Типы
        /// </summary>
        Types,

        /// <summary>
        /// Материалы
        /// </summary>
        Materials
    }
}
