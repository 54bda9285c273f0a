namespace fenlaLor.Enums
{
    /// <summary>
    /// State of an imported table relative to its source file and sheet.
    /// </summary>
    public enum TableStatus
    {
        /// <summary>
        /// OK
        /// </summary>
        Ok = 0,

        /// <summary>
        /// Нужно обновить
        /// </summary>
        NeedUpdate = 1,

        /// <summary>
        /// Исходный файл не найден
        /// </summary>
        SourceFileMissing = 2,

        /// <summary>
        /// Исходный лист не найден
        /// </summary>
        SourceSheetMissing = 3
    }
}
