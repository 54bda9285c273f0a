namespace ModPlusAPI.Web
{
    using System;
    using System.IO;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    /// <summary>
    /// Загрузка архива файлов установки с сервиса обновлений в файл с сообщениями о ходе загрузки
    /// </summary>
    public class HttpClientDownloadWithProgress
    {
        private readonly UpdateApiClient _apiClient;
        private readonly string _url;
        private readonly string _destinationFilePath;

        /// <summary>
        /// Ход загрузки
        /// </summary>
        /// <param name="totalFileSize">Размер архива, если сервис его сообщил</param>
        /// <param name="totalBytesDownloaded">Загружено байт</param>
        /// <param name="progressPercentage">Загружено процентов, если известен размер</param>
        public delegate void ProgressChangedHandler(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage);

        /// <summary>
        /// Создать загрузку
        /// </summary>
        /// <param name="apiClient">Клиент сервиса обновлений</param>
        /// <param name="url">Адрес (<see cref="UpdateApiClient.GetUrlForDownloadInstallationPackageWithProgress"/>)</param>
        /// <param name="destinationFilePath">Файл, в который пишется архив</param>
        public HttpClientDownloadWithProgress(UpdateApiClient apiClient, string url, string destinationFilePath)
        {
            _apiClient = apiClient;
            _url = url;
            _destinationFilePath = destinationFilePath;
        }

        /// <summary>
        /// Изменение хода загрузки
        /// </summary>
        public event ProgressChangedHandler ProgressChanged;

        /// <summary>
        /// Загрузить архив с заданными файлами установки
        /// </summary>
        /// <param name="fileNames">Имена файлов установки (mpif)</param>
        public async Task StartDownloadInstallationPackage(string[] fileNames)
        {
            using (var content = new StringContent(JsonConvert.SerializeObject(fileNames), Encoding.UTF8, "application/json"))
            using (var request = new HttpRequestMessage(HttpMethod.Post, _url) { Content = content })
            using (var response = await _apiClient.HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                var totalSize = response.Content.Headers.ContentLength;
                using (var source = await response.Content.ReadAsStreamAsync())
                using (var target = new FileStream(_destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var buffer = new byte[81920];
                    long downloaded = 0;
                    int read;
                    while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await target.WriteAsync(buffer, 0, read);
                        downloaded += read;
                        ProgressChanged?.Invoke(
                            totalSize,
                            downloaded,
                            totalSize > 0 ? Math.Round((double)downloaded / totalSize.Value * 100, 2) : (double?)null);
                    }
                }
            }
        }
    }
}
