namespace ModPlusAPI.Models.Interfaces
{
    /// <summary>
    /// Именованная конфигурация плагина с описанием
    /// </summary>
    public interface IConfiguration
    {
        /// <summary>
        /// Имя конфигурации
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Описание конфигурации
        /// </summary>
        string Description { get; set; }
    }
}
