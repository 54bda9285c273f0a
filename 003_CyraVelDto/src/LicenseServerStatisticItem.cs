using System;

namespace CyraVel.Dto
{
    /// <summary>
    /// Данные статистики запуска плагина
    /// </summary>
    public class LicenseServerStatisticItem
    {
        /// <summary>
        /// The server GUID was sent by the client.
        /// </summary>
        public Guid ServerGuid { get; set; }

        /// <summary>
        /// Имя плагина для которого проверяется лицензия
        /// </summary>
        public string PluginName { get; set; }

        /// <summary>
        /// Имя пользователя
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Адрес пользователя
        /// </summary>
        public string UserIp { get; set; }

        /// <summary>
        /// Время запуска (в UTC)
        /// </summary>
        public DateTime LaunchTime { get; set; }

        /// <summary>
        /// Адрес пользователя на сервере
        /// </summary>
        public string WebServerUserEmail { get; set; }

        /// <summary>
        /// Имя открытого проекта
        /// </summary>
        public string ProjectFileName { get; set; }
    }
}
