namespace ModPlusAPI.Web
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using CyraVel.Dto;
    using Relay;

    /// <summary>
    /// Клиент сервиса обновлений: компоненты, плагины, общая версия и файлы установки
    /// </summary>
    public class UpdateApiClient : WebApiClient
    {
        private UpdateApiClient()
            : base(RelayOperations.Target.Update)
        {
        }

        /// <summary>
        /// Создать клиента
        /// </summary>
        public static Task<UpdateApiClient> CreateClientAsync() => Task.FromResult(new UpdateApiClient());

        /// <summary>
        /// Компоненты (база блоков DWG и др.) и их последние версии
        /// </summary>
        public Task<List<ComponentDto>> GetAllComponents() => GetAsync<List<ComponentDto>>("components/components");

        /// <summary>
        /// Все плагины и их последние версии
        /// </summary>
        public Task<List<FunctionDto>> GetAllFunctions() => GetAsync<List<FunctionDto>>("components/functions");

        /// <summary>
        /// Общая версия ModPlus на сервере
        /// </summary>
        public Task<Version> GetGeneralVersion() => GetAsync<Version>("components/generalversion");

        /// <summary>
        /// Файл установки (mpif) или null, если его нет на сервере
        /// </summary>
        /// <param name="fileName">Имя файла установки</param>
        public Task<Stream> DownloadInstallationFile(string fileName) =>
            GetStreamAsync("installationfiles/mpif?fileName=" + Uri.EscapeDataString(fileName));

        /// <summary>
        /// Адрес, по которому отправляется список файлов установки, чтобы получить их одним архивом
        /// (<see cref="HttpClientDownloadWithProgress"/>)
        /// </summary>
        public string GetUrlForDownloadInstallationPackageWithProgress() =>
            GetBaseUrl(RelayOperations.Target.Update) + "installationfiles/package";
    }
}
