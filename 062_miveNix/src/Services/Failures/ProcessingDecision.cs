namespace miveNix.Services.Failures
{
    /// <summary>
    /// Решение об обработке снимка ошибки
    /// </summary>
    public enum ProcessingDecision
    {
        /// <summary>Продолжить обработку (решение сервиса)</summary>
        Continue,

        /// <summary>Продолжить обработку (решение пользователя)</summary>
        ContinueProcessing,

        /// <summary>Пропустить</summary>
        Skip,

        /// <summary>Обработка провалена</summary>
        Failed
    }
}
