/*
 * Answers a Revit Server admin REST path on the loopback interface. The constructor takes a free
 * port, starts an HttpListener on it and runs a loop that answers each request from the model
 * paths given, until Dispose closes the listener. Answer checks the path and headers, then lists
 * the folders and models below a folder or returns a model's info.
 */
namespace LanleTro.Tests.obmeRio
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    /// <summary>
    /// Stand-in of a Revit Server's REST service on this machine: it lists the folders and models of the paths it
    /// is given ("Proj|Sub|A.rvt") and tells the information of a model; it answers only requests that name their
    /// user, machine and operation.
    /// </summary>
    public sealed class RevitServerStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly HashSet<string> _models;

        public RevitServerStandIn(params string[] models)
        {
            _models = new HashSet<string>(models);
            // Port 0 lets the system pick a free port; the TcpListener is stopped once the port is
            // read so the HttpListener can take it.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            ServerName = "127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            _listener.Prefixes.Add($"http://{ServerName}/");
            _listener.Start();
            Task.Run(ListenAsync);
        }

        /// <summary>The server name that the add-in is given (host and port)</summary>
        public string ServerName { get; }

        public void Dispose() => _listener.Close();

        private async Task ListenAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Closing the listener in Dispose makes this wait throw, which ends the loop.
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                using (var response = context.Response)
                {
                    var (status, body) = Answer(context.Request);
                    // The status is set before the body is written, because the response headers
                    // go out with the first bytes.
                    response.StatusCode = status;
                    var bytes = Encoding.UTF8.GetBytes(body);
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        private (int Status, string Body) Answer(HttpListenerRequest request)
        {
            const string service = "/RevitServerAdminRESTService2024/AdminRESTService.svc/";
            var path = Uri.UnescapeDataString(request.RawUrl ?? string.Empty);
            if (!path.StartsWith(service, StringComparison.Ordinal) ||
                new[] { "User-Name", "User-Machine-Name", "Operation-GUID" }.Any(h => string.IsNullOrEmpty(request.Headers[h])))
                return (400, string.Empty);

            // The folder path lies between the service prefix and the last slash, and the command
            // follows it: for a path ending in Proj|Sub/contents, target is Proj|Sub and command
            // is contents.
            var slash = path.LastIndexOf('/');
            var target = path.Substring(service.Length, slash - service.Length);
            var command = path.Substring(slash + 1);
            if (command == "contents")
            {
                // A target of | means the root. For target Proj and models Proj|Sub|A.rvt and
                // Proj|B.rvt, the parts are [Sub, A.rvt] and [B.rvt], giving folder Sub and model
                // B.rvt.
                var prefix = target == "|" ? string.Empty : target + "|";
                var below = _models.Where(m => m.StartsWith(prefix, StringComparison.Ordinal))
                    .Select(m => m.Substring(prefix.Length).Split('|')).ToList();
                return (200, JsonConvert.SerializeObject(new
                {
                    Folders = below.Where(p => p.Length > 1).Select(p => p[0]).Distinct().Select(n => new { Name = n }),
                    Models = below.Where(p => p.Length == 1).Select(p => new { Name = p[0] }),
                }));
            }

            // Model info is given only for an exact model path, with a new GUID on every call.
            if (command == "modelInfo" && _models.Contains(target))
                return (200, JsonConvert.SerializeObject(new { Path = target, ModelGUID = Guid.NewGuid(), DateCreated = "/Date(1700000000000)/" }));

            return (404, string.Empty);
        }
    }
}
