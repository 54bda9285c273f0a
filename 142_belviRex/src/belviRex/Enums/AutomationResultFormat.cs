namespace belviRex.Enums
{
    /// <summary>
    /// Формат файла отчета автоматизации
    /// </summary>
    public enum AutomationResultFormat
    {
        /// <summary>
        /// Текстовый файл
        /// </summary>
        Txt,

        /// <summary>
        /// Файл Excel
        /// </summary>
        Excel
    }
}
