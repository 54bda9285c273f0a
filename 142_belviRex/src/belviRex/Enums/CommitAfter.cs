namespace belviRex.Enums
{
    /// <summary>
    /// Когда фиксировать изменения в модели
    /// </summary>
    public enum CommitAfter
    {
        /// <summary>
        /// После обработки правила
        /// </summary>
        ProcessRule,

        /// <summary>
        /// После обработки стратегии
        /// </summary>
        ProcessStrategy,

        /// <summary>
        /// После записи в параметр
        /// </summary>
        SetToParameter
    }
}
