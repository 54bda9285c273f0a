namespace ModPlusAPI
{
    using Enums;
    using LicenseServer;

    /// <summary>
    /// Запуск и остановка работы с локальным сервером лицензий (ЛВС)
    /// </summary>
    public static class ClientStarter
    {
        /// <summary>
        /// Начать работу с локальным сервером лицензий
        /// </summary>
        /// <param name="product">Продукт, для которого запрашивается лицензия</param>
        public static void StartConnection(SupportedProduct product) => LicenseServerClient.Instance.Start(product);

        /// <summary>
        /// Остановить работу с локальным сервером лицензий
        /// </summary>
        public static void StopConnection() => LicenseServerClient.Instance.Stop();

        /// <summary>
        /// Работает ли клиент локального сервера лицензий
        /// </summary>
        public static bool IsClientWorking() => LicenseServerClient.Instance.IsWorked;

        /// <summary>
        /// Доступен ли локальный сервер лицензий по заданным в настройках адресу и порту
        /// </summary>
        public static bool IsLicenseServerAvailable() => LicenseServerClient.IsServerAvailable();
    }
}
