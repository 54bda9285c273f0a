namespace miveNix.Services.Failures
{
    /// <summary>
    /// Уровень серьезности ошибки (от самой серьезной)
    /// </summary>
    public enum FailureLevel
    {
        /// <summary>Ошибка</summary>
        Error,

        /// <summary>Предупреждение</summary>
        Warning,

        /// <summary>Информация</summary>
        Info,

        /// <summary>Не определен</summary>
        Unknown
    }
}
