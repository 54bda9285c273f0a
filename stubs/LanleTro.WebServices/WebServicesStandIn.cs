// Stand-in of the web services that the API library calls: the licence server (it always refuses),
// statistics (it keeps what it is sent) and user information (it knows no user). It listens on an
// address of this machine that the API library is pointed at (LANLETRO_WEB_SERVICES_URL).
namespace LanleTro.WebServices
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// Заменитель веб сервисов на этой машине
    /// </summary>
    public sealed class WebServicesStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Запускает сервисы по адресу вида http://127.0.0.1:5080/
        /// </summary>
        /// <param name="prefix">Адрес</param>
        public WebServicesStandIn(string prefix)
        {
            Prefix = prefix.EndsWith("/", StringComparison.Ordinal) ? prefix : prefix + "/";
            _listener.Prefixes.Add(Prefix);
            _listener.Start();
            Task.Run(ListenAsync);
        }

        /// <summary>Адрес сервисов</summary>
        public string Prefix { get; }

        /// <summary>Принятые записи статистики (тела запросов) в порядке получения</summary>
        public ConcurrentQueue<string> StatisticItems { get; } = new ConcurrentQueue<string>();

        /// <summary>Запросы (метод и путь с параметрами) в порядке получения</summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        /// <inheritdoc />
        public void Dispose() => _listener.Close();

        private async Task ListenAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }

                try
                {
                    Handle(context);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/').ToLowerInvariant();
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            Requests.Enqueue($"{request.HttpMethod} {request.Url.PathAndQuery}");
            Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} {body}");

            switch ((request.HttpMethod, path))
            {
                case ("GET", "licenseserver/islicenseissued"):
                    Write(context, 200, "false");
                    break;
                case ("GET", "licenseserver/getlicenseserverstatus2"):
                    Write(context, 200, "{\"ServerExists\":false,\"ServerIsOnline\":false,\"IsValidForUser\":false,\"HasVacantWorkplaces\":false}");
                    break;
                case ("POST", "statistic/addstatistic"):
                    StatisticItems.Enqueue(body);
                    Write(context, 200, string.Empty);
                    break;
                case ("POST", "userinfo/getinfo"):
                    Write(context, 401, "{\"Error\":{\"Code\":\"Unauthorized\",\"Message\":\"User not found\"},\"StatusCode\":401}");
                    break;
                default:
                    Write(context, 404, "{\"Error\":{\"Code\":\"NotFound\",\"Message\":\"No such service\"},\"StatusCode\":404}");
                    break;
            }
        }

        private static void Write(HttpListenerContext context, int statusCode, string json)
        {
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = "application/json";
            var bytes = Encoding.UTF8.GetBytes(json);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
