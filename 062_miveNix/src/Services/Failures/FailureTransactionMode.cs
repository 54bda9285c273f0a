namespace miveNix.Services.Failures
{
    /// <summary>
    /// Режим обработки ошибок транзакции
    /// </summary>
    public enum FailureTransactionMode
    {
        /// <summary>Тихий сбор ошибок без их разрешения</summary>
        SilentCollect,

        /// <summary>Разрешение ошибок с применением первого доступного разрешения</summary>
        AutoResolve
    }
}
