namespace CyraVel.Dto
{
    /// <summary>
    /// Статус работы плагина
    /// </summary>
    public class LicenseServerStatus
    {
        /// <summary>
        /// Сервер существует (в локальной базе данных)
        /// </summary>
        public bool ServerExists { get; set; }

        /// <summary>
        /// Сервер работает (серверная подписка актуальна)
        /// </summary>
        public bool ServerIsOnline { get; set; }

        /// <summary>
        /// Пользователю разрешено использовать плагин на данном сервере
        /// </summary>
        public bool IsValidForUser { get; set; }

        /// <summary>
        /// На сервере есть свободные рабочие места
        /// </summary>
        public bool HasVacantWorkplaces { get; set; }
    }
}
