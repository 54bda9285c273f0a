/*
 * Sends HTTP requests that RelayOperations recognises either directly through the inner handler or
 * over the local named-pipe relay. SendAsync first asks LocalRelay whether direct access is
 * currently marked blocked, and if so and the relay answers, it skips the direct attempt.
 * Otherwise it buffers the body so it can be resent, tries the direct send with a time limit, and
 * on a connection-type failure marks direct access blocked and resends through RelayPipeClient.
 * LocalRelay's block state is static, so one direct success or failure changes routing for every
 * later request in the process.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace ModPlusAPI.Web.Relay
{
    /// <summary>
    /// Обработчик исходящих запросов к сервисам LanleTro с резервным выполнением через локальный релей,
    /// когда прямое исходящее соединение блокируется
    /// </summary>
    internal sealed class RelayFallbackHandler : DelegatingHandler
    {
        // Максимальный размер тела запроса, который можно буферизовать для возможного повтора через релей
        // Обращения с большим телом выполняются только напрямую
        private const long MaxBufferedContentBytes = 32 * 1024 * 1024;

        // Предельный размер тела, для которого прямой запрос выполняется с ограничением времени -
        // отправка большого тела может идти дольше предельного ожидания
        private const long MaxTimeLimitedContentBytes = 256 * 1024;

        // Предельное время попытки прямого запроса, который можно повторить через локальный релей
        private static readonly TimeSpan DirectAttemptTimeout = TimeSpan.FromSeconds(7);

        public RelayFallbackHandler(HttpMessageHandler innerHandler)
            : base(innerHandler)
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Requests to unlisted hosts, paths or methods, and every request while the relay is
            // switched off, go straight to the inner handler with no buffering and no time limit.
            if (!LocalRelay.IsEnabled ||
                !RelayOperations.TryResolve(request.RequestUri, request.Method.Method, out RelayOperations.Descriptor descriptor))
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            // The block lasts five minutes after a reported direct failure, or is forced by
            // simulation mode. While it holds, a relay that answers its ping takes the request
            // without any direct attempt.
            if (LocalRelay.IsDirectConnectionBlocked)
            {
                // исходящие к сервисам LanleTro блокируются - при работающем автообновлении обращаемся через локальный релей,
                // иначе выполняем запрос напрямую
                if (await LocalRelay.IsAvailableAsync(cancellationToken).ConfigureAwait(false))
                {
                    LocalRelay.Log($"{descriptor.Name} - сразу через релей");
                    // No direct exception is passed here, so if the relay fails the caller sees
                    // the relay's own error.
                    return await SendThroughRelayAsync(request, descriptor, null, cancellationToken).ConfigureAwait(false);
                }

                if (LocalRelay.SimulateDirectConnectionBlocked)
                {
                    // при имитации блокировки прямое соединение не используется, а релей недоступен -
                    // запрос не отправляется
                    throw new NetworkUnavailableException(
                        "Прямой доступ в интернет заблокирован (имитация), локальный релей модуля автообновления недоступен");
                }

                // релей недоступен - выполняем обычный прямой запрос
                LocalRelay.Log(descriptor.Name + " - релей недоступен, выполняется прямой запрос");
            }

            // This is false when the body is too large or cannot be buffered. Such requests are
            // sent directly with no time limit and are never resent through the relay, because no
            // buffered copy of the body exists.
            bool canFallback = await TryBufferContentAsync(request).ConfigureAwait(false);

            try
            {
                HttpResponseMessage response = await SendDirectAsync(request, canFallback, cancellationToken).ConfigureAwait(false);
                // Any returned response counts as success, including error status codes, because
                // only thrown exceptions reach the fallback path. Success clears the five-minute
                // block.
                LocalRelay.ReportDirectSuccess();
                return response;
            }
            catch (Exception ex) when (canFallback && !cancellationToken.IsCancellationRequested && IsConnectionFailure(ex))
            {
                // отказ прямого соединения - выполняем повтор через локальный релей
                LocalRelay.ReportDirectFailure();
                LocalRelay.Log($"{descriptor.Name} - прямой запрос не выполнен ({ex.GetType().Name}: {ex.Message})");

                // The availability check may be answered from LocalRelay's cache (five minutes
                // after a successful ping, thirty seconds after a failed one). If the relay is not
                // available, the direct exception is rethrown with its original stack trace.
                if (!await LocalRelay.IsAvailableAsync(cancellationToken).ConfigureAwait(false))
                {
                    // релей недоступен - пробрасываем исходное исключение прямого соединения
                    ExceptionDispatchInfo.Capture(ex).Throw();
                }

                // The direct exception is passed along, so if the relay also fails the caller sees
                // the direct failure rather than the relay error.
                return await SendThroughRelayAsync(request, descriptor, ex, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Walks the exception and then each inner exception in turn. The first WebException found
        /// decides alone, by its status, so a ProtocolError status returns false even if a deeper
        /// exception would match.
        /// </summary>
        private static bool IsConnectionFailure(Exception exception)
        {
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                if (e is WebException webException)
                {
                    switch (webException.Status)
                    {
                        case WebExceptionStatus.NameResolutionFailure:
                        case WebExceptionStatus.ConnectFailure:
                        case WebExceptionStatus.ReceiveFailure:
                        case WebExceptionStatus.SendFailure:
                        case WebExceptionStatus.RequestCanceled:
                        case WebExceptionStatus.ConnectionClosed:
                        case WebExceptionStatus.TrustFailure:
                        case WebExceptionStatus.SecureChannelFailure:
                        case WebExceptionStatus.KeepAliveFailure:
                        case WebExceptionStatus.Timeout:
                        case WebExceptionStatus.ProxyNameResolutionFailure:
                        case WebExceptionStatus.UnknownError:
                            return true;
                        default:
                            return false;
                    }
                }

                // Any HTTP, socket or cancellation exception in the chain counts as a connection
                // failure. The caller's own cancellation is excluded separately by the catch
                // filter in SendAsync.
                if (e is HttpRequestException || e is SocketException ||
                    e is OperationCanceledException)
                    return true;
            }

            return false;
        }

        private static async Task<bool> TryBufferContentAsync(HttpRequestMessage request)
        {
            // A request with no body has nothing to resend, so it can always fall back.
            if (request.Content == null)
                return true;

            long? contentLength = request.Content.Headers.ContentLength;
            // A declared length over 32 MiB is rejected before anything is read. An undeclared
            // length is still capped by LoadIntoBufferAsync, which throws past the limit and lands
            // in the catch below.
            if (contentLength.HasValue && contentLength.Value > MaxBufferedContentBytes)
                return false;

            try
            {
                await request.Content.LoadIntoBufferAsync(MaxBufferedContentBytes).ConfigureAwait(false);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private async Task<HttpResponseMessage> SendDirectAsync(HttpRequestMessage request, bool canFallback, CancellationToken cancellationToken)
        {
            // Missing content or an unknown length counts as 0, so such a request gets the
            // seven-second limit. A 300 KB body (307200 bytes) exceeds 262144 and runs with no
            // limit.
            long contentLength = request.Content?.Headers.ContentLength ?? 0;
            if (!canFallback || contentLength > MaxTimeLimitedContentBytes)
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            // The linked source fires on either the caller's token or the seven-second timer. The
            // catch filter tells them apart by checking only the caller's token.
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                cts.CancelAfter(DirectAttemptTimeout);
                try
                {
                    return await base.SendAsync(request, cts.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    // истекло время прямой попытки - считаем прямое соединение недоступным
                    throw new NetworkUnavailableException(
                        $"Превышено время ожидания прямого соединения ({DirectAttemptTimeout.TotalSeconds:F0} с)");
                }
            }
        }

        /// <summary>
        /// Failures caused by the caller's cancellation pass through untouched. Any other relay
        /// failure clears the availability cache, so the next request pings again.
        /// </summary>
        private async Task<HttpResponseMessage> SendThroughRelayAsync(HttpRequestMessage request, RelayOperations.Descriptor descriptor,
            Exception directException, CancellationToken cancellationToken)
        {
            try
            {
                HttpResponseMessage response = await RelayPipeClient.SendAsync(request, descriptor, cancellationToken).ConfigureAwait(false);
                LocalRelay.Log($"{descriptor.Name} - ответ получен через релей: {(int)response.StatusCode}");
                return response;
            }
            catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
            {
                // канал мог исчезнуть между проверкой доступности и обращением - следующий запрос проверит заново
                LocalRelay.InvalidateAvailability();
                LocalRelay.Log($"Обращение к релею не выполнено: {ex.GetType().Name}: {ex.Message}");

                // If a direct attempt failed first, its exception wins. Otherwise an
                // HttpRequestException, such as a reply in an unknown format, is rethrown as is,
                // and anything else is wrapped with the relay error as the inner exception.
                if (directException != null)
                    ExceptionDispatchInfo.Capture(directException).Throw();

                if (ex is HttpRequestException)
                    throw;

                throw new NetworkUnavailableException("Прямое соединение недоступно, запрос через локальный релей не выполнен: " + ex.Message, ex);
            }
        }
    }
}
