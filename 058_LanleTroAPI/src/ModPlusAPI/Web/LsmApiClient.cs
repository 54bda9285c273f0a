namespace ModPlusAPI.Web
{
    using System;
    using System.Threading.Tasks;
    using CyraVel.Dto;
    using Relay;

    /// <summary>
    /// Клиент сервиса веб серверов лицензий (LSM)
    /// </summary>
    public class LsmApiClient : WebApiClient
    {
        private LsmApiClient()
            : base(RelayOperations.Target.Lsm)
        {
        }

        /// <summary>
        /// Создать клиента
        /// </summary>
        public static Task<LsmApiClient> CreateClientAsync() => Task.FromResult(new LsmApiClient());

        /// <summary>
        /// Выдана ли пользователю лицензия на продукт веб сервером лицензий
        /// </summary>
        /// <param name="serverGuid">Идентификатор веб сервера лицензий</param>
        /// <param name="userEmail">Email пользователя</param>
        /// <param name="product">Продукт</param>
        /// <param name="detectedBy">Способ определения запроса</param>
        /// <param name="windowsUserName">Имя пользователя Windows</param>
        public Task<bool> IsLicenseIssued(string serverGuid, string userEmail, string product, string detectedBy, string windowsUserName) =>
            GetAsync<bool>("licenseserver/IsLicenseIssued" + Query(serverGuid, userEmail, product, detectedBy, windowsUserName));

        /// <summary>
        /// Статус веб сервера лицензий для пользователя и продукта
        /// </summary>
        /// <param name="serverGuid">Идентификатор веб сервера лицензий</param>
        /// <param name="userEmail">Email пользователя</param>
        /// <param name="product">Продукт или "Null"</param>
        /// <param name="detectedBy">Способ определения запроса</param>
        /// <param name="windowsUserName">Имя пользователя Windows</param>
        public Task<LicenseServerStatus> GetLicenseServerStatus(string serverGuid, string userEmail, string product, string detectedBy, string windowsUserName) =>
            GetAsync<LicenseServerStatus>("licenseserver/GetLicenseServerStatus2" + Query(serverGuid, userEmail, product, detectedBy, windowsUserName));

        private static string Query(string serverGuid, string userEmail, string product, string detectedBy, string windowsUserName) =>
            $"?serverGuid={Uri.EscapeDataString(serverGuid ?? string.Empty)}" +
            $"&userEmail={Uri.EscapeDataString(userEmail ?? string.Empty)}" +
            $"&product={Uri.EscapeDataString(product ?? string.Empty)}" +
            $"&detectedBy={Uri.EscapeDataString(detectedBy ?? string.Empty)}" +
            $"&userName={Uri.EscapeDataString(windowsUserName ?? string.Empty)}";
    }
}
