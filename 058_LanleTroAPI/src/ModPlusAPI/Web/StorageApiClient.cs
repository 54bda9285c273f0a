namespace ModPlusAPI.Web
{
    using System.IO;
    using System.Threading.Tasks;
    using Relay;

    /// <summary>
    /// Клиент хранилища файлов установки: компоненты (DwgBase/{файл}) и плагины
    /// (Plugins/{продукт}/{плагин}/{файл})
    /// </summary>
    public class StorageApiClient : WebApiClient
    {
        private StorageApiClient()
            : base(RelayOperations.Target.Storage)
        {
        }

        /// <summary>
        /// Создать клиента
        /// </summary>
        public static StorageApiClient CreateClient() => new StorageApiClient();

        /// <summary>
        /// Файл установки компонента или null, если его нет в хранилище
        /// </summary>
        /// <param name="fileName">Имя файла (например, DwgBase_1.0.0.0.mpif)</param>
        public Task<Stream> DownloadComponentMpif(string fileName) => GetStreamAsync("DwgBase/" + fileName);

        /// <summary>
        /// Файл установки плагина ({плагин}_{версия продукта}_{версия}.mpif, для Renga -
        /// {плагин}_{версия}.mpif) или null, если его нет в хранилище
        /// </summary>
        /// <param name="product">Продукт</param>
        /// <param name="productVersion">Версия продукта (пустая для Renga)</param>
        /// <param name="name">Имя плагина</param>
        /// <param name="version">Версия плагина</param>
        public Task<Stream> DownloadPluginMpif(string product, string productVersion, string name, string version)
        {
            var fileName = string.IsNullOrEmpty(productVersion) ? $"{name}_{version}.mpif" : $"{name}_{productVersion}_{version}.mpif";
            return GetStreamAsync($"Plugins/{product}/{name}/{fileName}");
        }
    }
}
