namespace miveNix.Services.Failures
{
    /// <summary>
    /// Состояние задачи подготовки
    /// </summary>
    public enum PrepareTaskState
    {
        /// <summary>Ожидает выполнения</summary>
        Pending,

        /// <summary>Выполнена</summary>
        Completed,

        /// <summary>Провалена</summary>
        Failed
    }
}
