namespace ModPlusAPI.Abstractions
{
    using Enums;

    /// <summary>
    /// Общие сведения о плагине, которые плагин сообщает ModPlus
    /// </summary>
    public interface IModPlusPluginGeneral
    {
        /// <summary>
        /// Продукт, для которого предназначен плагин
        /// </summary>
        SupportedProduct SupportedProduct { get; }

        /// <summary>
        /// Уникальное имя плагина. По нему ищутся язык плагина, его настройки и лицензия
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Цена плагина
        /// </summary>
        string Price { get; }

        /// <summary>
        /// Версия продукта, для которой собран плагин
        /// </summary>
        string AvailProductExternalVersion { get; }
    }
}
