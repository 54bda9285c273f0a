namespace belviRex.Enums
{
    /// <summary>
    /// Режим обработки
    /// </summary>
    public enum ProcessingMode
    {
        /// <summary>
        /// Заполнение параметров
        /// </summary>
        Fill,

        /// <summary>
        /// Проверка значений параметров
        /// </summary>
        Check
    }
}
