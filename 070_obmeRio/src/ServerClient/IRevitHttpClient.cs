/*
 * Abstracts an HTTP client for a server that exposes the server's name and version. It sends GET,
 * PUT, POST and DELETE requests to a URI with no request body and returns the raw
 * HttpResponseMessage, leaving status and content checks to callers; each request takes an
 * optional cancellation token.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace obmeRio.ServerClient
{
    internal interface IRevitHttpClient
    {
        // -------------------
        // ПРОПЕРТИ HTTP-КЛІЄНТА
        // -------------------
        string ServerName { get; }

        string ServerVersion { get; }

        // --------
        // МЕТОДИ
        // --------
        // публічні методи

        Task<HttpResponseMessage> Get(string requestUri, CancellationToken cancellationToken = default);
        Task<HttpResponseMessage> Put(string requestUri, CancellationToken cancellationToken = default);
        Task<HttpResponseMessage> Post(string requestUri, CancellationToken cancellationToken = default);
        Task<HttpResponseMessage> Delete(string requestUri, CancellationToken cancellationToken = default);
    }
}
