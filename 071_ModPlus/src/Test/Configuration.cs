namespace ModPlus.Test
{
    using Controls;

    /// <summary>
    /// Именованный фильтр объектов для проверки фильтра
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Фильтр
        /// </summary>
        public ModelObjectFilter Filter { get; set; } = new ModelObjectFilter();
    }
}
