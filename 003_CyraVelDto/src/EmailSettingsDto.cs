namespace CyraVel.Dto
{
    /// <summary>
    /// Общие настройки для отправки email-писем
    /// </summary>
    public class EmailSettingsDto
    {
        /// <summary>
        /// Адрес, с которого будет отправляться почта
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// SMTP-хост
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// SMTP-порт
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Имя пользователя
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Пароль
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Настройки заполнены
        /// </summary>
        /// <returns></returns>
        public bool IsAvailable()
        {
            // Settings count as unavailable only when every field is empty and the port is zero;
            // any single filled field, even the port alone, makes this return true.
            if (string.IsNullOrEmpty(Address) &&
                string.IsNullOrEmpty(Host) &&
                string.IsNullOrEmpty(UserName) &&
                string.IsNullOrEmpty(Password) &&
                Port == 0)
                return false;

            // A partly filled set, for example a host with no address, still counts as available,
            // so callers must not treat true as complete.
            return true;
        }
    }
}
