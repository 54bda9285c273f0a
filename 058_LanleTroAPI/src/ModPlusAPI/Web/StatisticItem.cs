namespace ModPlusAPI.Web
{
    using System;

    /// <summary>
    /// Запись статистики: запуск команды плагина или показ окна
    /// </summary>
    internal class StatisticItem
    {
        /// <summary>Имя плагина или события</summary>
        public string Name { get; set; }

        /// <summary>Номер вложенной команды (0 - сам плагин)</summary>
        public int SubPluginNumber { get; set; }

        /// <summary>Продукт</summary>
        public string Product { get; set; }

        /// <summary>Версия продукта</summary>
        public string ProductVersion { get; set; }

        /// <summary>Идентификатор пользователя (0 - не авторизован)</summary>
        public int UserId { get; set; }

        /// <summary>Время события (UTC)</summary>
        public DateTime DateTime { get; set; }
    }
}
