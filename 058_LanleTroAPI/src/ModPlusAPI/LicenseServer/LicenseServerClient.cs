namespace ModPlusAPI.LicenseServer
{
    using System;
    using System.IO;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Enums;
    using Newtonsoft.Json;
    using Services.Internal;

    /// <summary>
    /// Клиент локального сервера лицензий (ЛВС). Пока клиент работает, он держит соединение с сервером:
    /// после подключения отправляет строку запроса лицензии (JSON) и читает строку ответа
    /// (<c>{"IsLicenseIssued":true}</c>); лицензия занята, пока соединение открыто
    /// </summary>
    public class LicenseServerClient
    {
        private static LicenseServerClient _instance;
        private CancellationTokenSource _cancellationTokenSource;
        private TcpClient _tcpClient;

        private LicenseServerClient()
        {
        }

        /// <summary>
        /// Экземпляр клиента
        /// </summary>
        public static LicenseServerClient Instance => _instance ?? (_instance = new LicenseServerClient());

        /// <summary>
        /// Клиент работает
        /// </summary>
        public bool IsWorked { get; private set; }

        /// <summary>
        /// Клиент остановлен пользователем в настройках
        /// </summary>
        public bool StoppedFromSettings { get; set; }

        /// <summary>
        /// Сервер выдал лицензию
        /// </summary>
        public bool IsLicenseIssued { get; private set; }

        /// <summary>
        /// Запустить клиента: подключение к серверу и запрос лицензии на продукт. Если соединение
        /// рвется, клиент подключается заново каждые 30 секунд
        /// </summary>
        /// <param name="product">Продукт</param>
        public void Start(SupportedProduct product)
        {
            Stop();
            IsWorked = true;
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;
            LicensingLog.Info($"Запуск работы с локальным сервером лицензий {Variables.LocalLicenseServerIpAddress}:{Variables.LocalLicenseServerPort}, продукт: {product}", "Start");
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        await HoldLicense(product, token);
                    }
                    catch (Exception exception) when (!token.IsCancellationRequested)
                    {
                        LicensingLog.Warning("Ошибка соединения с локальным сервером лицензий: " + LicensingLog.Short(exception), "Start");
                    }

                    IsLicenseIssued = false;
                    await Task.Delay(TimeSpan.FromSeconds(30), token).ContinueWith(_ => { });
                }
            });
        }

        /// <summary>
        /// Остановить клиента и освободить лицензию
        /// </summary>
        public void Stop()
        {
            _cancellationTokenSource?.Cancel();
            _tcpClient?.Dispose();
            _tcpClient = null;
            IsLicenseIssued = false;
            IsWorked = false;
        }

        /// <summary>
        /// Доступен ли сервер по заданным адресу и порту
        /// </summary>
        public static bool IsServerAvailable()
        {
            var address = Variables.LocalLicenseServerIpAddress;
            var port = Variables.LocalLicenseServerPort;
            if (string.IsNullOrEmpty(address) || !port.HasValue)
                return false;

            try
            {
                using (var client = new TcpClient())
                {
                    return client.ConnectAsync(address, port.Value).Wait(TimeSpan.FromSeconds(3)) && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private async Task HoldLicense(SupportedProduct product, CancellationToken token)
        {
            var address = Variables.LocalLicenseServerIpAddress;
            var port = Variables.LocalLicenseServerPort;
            if (string.IsNullOrEmpty(address) || !port.HasValue)
                throw new InvalidOperationException("Не заданы адрес или порт локального сервера лицензий");

            _tcpClient = new TcpClient();
            await _tcpClient.ConnectAsync(address, port.Value);
            using (var stream = _tcpClient.GetStream())
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true })
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                var request = new
                {
                    Product = product.ToString(),
                    UserName = Environment.UserName,
                    MachineName = Environment.MachineName
                };
                await writer.WriteLineAsync(JsonConvert.SerializeObject(request));
                var answer = await reader.ReadLineAsync();
                IsLicenseIssued = answer != null && JsonConvert.DeserializeAnonymousType(answer, new { IsLicenseIssued = false }).IsLicenseIssued;

                // The licence is held while the server keeps the connection: the read ends when
                // it closes it.
                while (!token.IsCancellationRequested && await reader.ReadLineAsync() != null)
                {
                }
            }
        }
    }
}
