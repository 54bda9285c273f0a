/*
 * Talks to the relay server over a named pipe in the local session, opening one connection per
 * exchange. Each exchange writes a request header and a body frame through RelayProtocol, then
 * reads a response header and a body frame, always in that order, even when a body is empty.
 * PingAsync turns any failure into false for LocalRelay's availability cache. SendAsync throws on
 * failure and builds an HttpResponseMessage from the relay's reply.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CyraVelDto.Relay;

namespace ModPlusAPI.Web.Relay
{
    /// <summary>
    /// Клиент локального релея<br/>
    /// Сервер - модуль автообновления. Имя канала привязано к сессии Windows текущего процесса,
    /// поэтому приложение обращается к модулю автообновления в своей сессии
    /// </summary>
    internal static class RelayPipeClient
    {
        /// <summary>
        /// Connect timeout, in milliseconds, for a real request rather than a ping.
        /// </summary>
        private const int ConnectTimeout = 2000;

        // Для проверки доступности релея используется короткий таймаут подключения,
        // чтобы при отсутствии модуля автообновления не "зависнуть" надолго при каждом обращении
        private const int PingConnectTimeout = 300;

        /// <summary>
        /// Проверка доступности релея (модуль автообновления запущен и отвечает на проверочный запрос)
        /// </summary>
        public static async Task<bool> PingAsync(CancellationToken cancellationToken)
        {
            try
            {
                using (NamedPipeClientStream pipe = await ConnectAsync(PingConnectTimeout, cancellationToken)
                    .ConfigureAwait(false))
                {
                    var header = new RelayRequestHeader
                    {
                        Version = LocalRelayContract.ProtocolVersion,
                        IsPing = true
                    };
                    await RelayProtocol.WriteHeaderAsync(pipe, header, cancellationToken).ConfigureAwait(false);
                    await RelayProtocol.WriteBodyAsync(pipe, null, cancellationToken).ConfigureAwait(false);

                    RelayResponseHeader responseHeader =
                        await RelayProtocol.ReadHeaderAsync<RelayResponseHeader>(pipe, cancellationToken).ConfigureAwait(false);
                    // The response body is read and discarded so the whole reply is consumed.
                    await RelayProtocol.ReadBodyAsync(pipe, cancellationToken).ConfigureAwait(false);

                    // A server speaking another protocol version counts as unavailable.
                    return responseHeader != null &&
                           responseHeader.Version == LocalRelayContract.ProtocolVersion &&
                           string.IsNullOrEmpty(responseHeader.Error);
                }
            }
            catch
            {
                // Every exception, cancellation included, yields false, and IsAvailableAsync then
                // caches that false for thirty seconds.
                return false;
            }
        }

        /// <summary>
        /// Выполнение обращения к сервису LanleTro через локальный релей
        /// </summary>
        public static async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            RelayOperations.Descriptor descriptor, CancellationToken cancellationToken)
        {
            using (NamedPipeClientStream pipe = await ConnectAsync(ConnectTimeout, cancellationToken).ConfigureAwait(false))
            {
                // Unlike matching, the header carries both path and query, minus leading slashes,
                // so /usersdata/download?id=5 becomes usersdata/download?id=5. A body is sent only
                // if the descriptor allows one and content exists. A GET that carries content
                // sends an empty frame instead.
                var header = new RelayRequestHeader
                {
                    Version = LocalRelayContract.ProtocolVersion,
                    Operation = descriptor.Name,
                    RelativeUrl = request.RequestUri.PathAndQuery.TrimStart('/'),
                    HasBody = descriptor.HasBody && request.Content != null
                };

                await RelayProtocol.WriteHeaderAsync(pipe, header, cancellationToken).ConfigureAwait(false);
                if (header.HasBody)
                {
                    // The whole body is read into memory. The fallback handler's earlier buffering
                    // is what lets this read follow a failed direct send.
                    byte[] bytes = await request.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    using (var body = new MemoryStream(bytes, false))
                    {
                        await RelayProtocol.WriteBodyAsync(pipe, body, cancellationToken).ConfigureAwait(false);
                    }
                }
                else
                {
                    await RelayProtocol.WriteBodyAsync(pipe, null, cancellationToken).ConfigureAwait(false);
                }

                RelayResponseHeader responseHeader =
                    await RelayProtocol.ReadHeaderAsync<RelayResponseHeader>(pipe, cancellationToken).ConfigureAwait(false);
                // The body is read before the header is checked, so the reply is fully consumed
                // before any exception is thrown.
                byte[] responseBody = await RelayProtocol.ReadBodyAsync(pipe, cancellationToken).ConfigureAwait(false);

                // A version mismatch throws HttpRequestException, which SendThroughRelayAsync
                // rethrows as is. An error reported by the server throws
                // NetworkUnavailableException instead.
                if (responseHeader == null || responseHeader.Version != LocalRelayContract.ProtocolVersion)
                    throw new HttpRequestException("Локальный релей ответил в неизвестном формате");
                if (!string.IsNullOrEmpty(responseHeader.Error))
                    throw new NetworkUnavailableException("Локальный релей не смог выполнить запрос: " + responseHeader.Error);

                // The status code is cast without a range check, and a missing body becomes empty
                // content.
                var response = new HttpResponseMessage((HttpStatusCode)responseHeader.StatusCode)
                {
                    RequestMessage = request,
                    Content = new ByteArrayContent(responseBody ?? new byte[0])
                };

                // TryAddWithoutValidation keeps a malformed content type from throwing.
                if (!string.IsNullOrEmpty(responseHeader.ContentType))
                    response.Content.Headers.TryAddWithoutValidation("Content-Type", responseHeader.ContentType);

                return response;
            }
        }

        /// <summary>
        /// The caller owns the returned pipe and must dispose it. If connecting fails, the pipe is
        /// disposed here before the exception is rethrown.
        /// </summary>
        private static async Task<NamedPipeClientStream> ConnectAsync(int timeout, CancellationToken cancellationToken)
        {
            var pipe = new NamedPipeClientStream(".", LocalRelayContract.GetPipeName(), PipeDirection.InOut, PipeOptions.Asynchronous);
            // The token only stops the task from starting. Once Connect runs, it ends by
            // connecting or with a TimeoutException after the given number of milliseconds.
            try
            {
                // синхронное подключение - в отдельной задаче, чтобы не блокировать поток
                await Task.Run(() => pipe.Connect(timeout), cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                pipe.Dispose();
                throw;
            }

            return pipe;
        }
    }
}
