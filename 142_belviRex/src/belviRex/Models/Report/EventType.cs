namespace belviRex.Models.Report
{
    /// <summary>
    /// Итог события отчета
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Успешно
        /// </summary>
        Success,

        /// <summary>
        /// Пропущено
        /// </summary>
        Skipped,

        /// <summary>
        /// Ошибка
        /// </summary>
        Failed
    }
}
