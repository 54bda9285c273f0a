namespace fenlaLor.Enums
{
    /// <summary>
    /// Действие после импорта
    /// </summary>
    public enum AfterImportAction
    {
        /// <summary>
        /// Спрашивать о действии
        /// </summary>
        Ask = 0,

        /// <summary>
        /// Открыть создаваемый или все созданные виды
        /// </summary>
        Open = 1,
        
        /// <summary>
        /// Не открывать созданные виды после импорта
        /// </summary>
        DoNotOpen = 2
    }
}
