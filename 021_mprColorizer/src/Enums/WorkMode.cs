namespace mprColorizer.Enums
{
    /// <summary>
    /// Режим работы плагина
    /// </summary>
    public enum WorkMode
    {
        /// <summary>
        /// Переопределить графику элементов на видах
        /// </summary>
        SetForElements,

        /// <summary>
        /// Вернуть графику элементов на видах
        /// </summary>
        ReturnElementOverView,

        /// <summary>
        /// Создать шаблоны видов с фильтрами
        /// </summary>
        CreateTemplateWithFilters
    }
}
