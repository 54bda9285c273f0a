namespace miveNix.Services.Failures
{
    /// <summary>
    /// Источник решения об обработке снимка ошибки
    /// </summary>
    public enum FailureDecisionSource
    {
        /// <summary>Решение принято сервисом</summary>
        Service,

        /// <summary>Решение принято пользователем</summary>
        User
    }
}
