namespace mprColorizer.Enums
{
    /// <summary>
    /// Режим обработки шаблона (в порядке списка TemplateModes конфигурации)
    /// </summary>
    public enum TemplateMode
    {
        /// <summary>
        /// Создать новый шаблон
        /// </summary>
        CreateNew,

        /// <summary>
        /// Добавить фильтры в существующий шаблон
        /// </summary>
        AddFilterToExist
    }
}
