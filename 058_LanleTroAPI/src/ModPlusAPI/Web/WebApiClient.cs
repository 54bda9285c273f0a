namespace ModPlusAPI.Web
{
    using System;
    using System.IO;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using Models.Exceptions;
    using Newtonsoft.Json;
    using Relay;

    /// <summary>
    /// Основа клиентов веб сервисов LanleTro: HTTP клиент с настройками прокси и резервным выполнением
    /// запросов через локальный релей модуля автообновления
    /// </summary>
    public abstract class WebApiClient : IDisposable
    {
        /// <summary>
        /// Переменная окружения с адресом, по которому доступны все веб сервисы (например, адрес их
        /// заменителя на этой машине: http://127.0.0.1:5080/). Если она не задана, используются адреса
        /// сервисов LanleTro
        /// </summary>
        public const string ServicesAddressVariable = "LANLETRO_WEB_SERVICES_URL";

        private readonly HttpClient _httpClient;

        private protected WebApiClient(RelayOperations.Target target)
        {
            var handler = new HttpClientHandler();
            Proxy.SetProxy(handler);
            _httpClient = new HttpClient(new RelayFallbackHandler(handler))
            {
                BaseAddress = new Uri(GetBaseUrl(target)),
                Timeout = TimeSpan.FromSeconds(30)
            };
        }

        /// <inheritdoc />
        public void Dispose() => _httpClient.Dispose();

        /// <summary>
        /// Базовый адрес сервиса
        /// </summary>
        private protected static string GetBaseUrl(RelayOperations.Target target)
        {
            var address = Environment.GetEnvironmentVariable(ServicesAddressVariable);
            if (string.IsNullOrEmpty(address))
                return RelayOperations.GetBaseUrl(target);
            return address.EndsWith("/", StringComparison.Ordinal) ? address : address + "/";
        }

        private protected async Task<T> GetAsync<T>(string relativeUrl)
        {
            using (var response = await _httpClient.GetAsync(relativeUrl).ConfigureAwait(false))
            {
                return await ReadAsync<T>(response).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// HTTP клиент сервиса (для загрузок, которые читают ответ по частям)
        /// </summary>
        internal HttpClient HttpClient => _httpClient;

        /// <summary>
        /// Файл с сервиса, прочитанный в память, или null, если сервис его не отдал
        /// </summary>
        private protected async Task<Stream> GetStreamAsync(string relativeUrl)
        {
            using (var response = await _httpClient.GetAsync(relativeUrl).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                    return null;
                var stream = new MemoryStream();
                await response.Content.CopyToAsync(stream).ConfigureAwait(false);
                stream.Position = 0;
                return stream;
            }
        }

        private protected async Task<T> PostAsync<T>(string relativeUrl, object body)
        {
            using (var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"))
            using (var response = await _httpClient.PostAsync(relativeUrl, content).ConfigureAwait(false))
            {
                return await ReadAsync<T>(response).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// An error reply is turned into a <see cref="ClientException"/>, with the service's own
        /// error model when it sent one and the raw text otherwise.
        /// </summary>
        private static async Task<T> ReadAsync<T>(HttpResponseMessage response)
        {
            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                ErrorModel errorModel = null;
                try
                {
                    errorModel = JsonConvert.DeserializeObject<ErrorModel>(text);
                }
                catch (JsonException)
                {
                    // not an error model
                }

                var statusCode = ((int)response.StatusCode).ToString();
                if (errorModel?.Error != null)
                    throw new ClientException(errorModel.Error, statusCode);
                throw new ClientException(string.IsNullOrEmpty(text) ? response.ReasonPhrase : text, statusCode);
            }

            return string.IsNullOrEmpty(text) ? default : JsonConvert.DeserializeObject<T>(text);
        }
    }
}
