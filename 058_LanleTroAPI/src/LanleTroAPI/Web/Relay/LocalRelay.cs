using System;
using System.Threading;
using System.Threading.Tasks;

namespace ModPlusAPI.Web.Relay
{
    /// <summary>
    /// Клиентская часть локального релея между приложениями LanleTro и модулем автообновления.
    /// Все публичные свойства и методы класса потокобезопасны.
    /// </summary>
    public static class LocalRelay
    {
        // Состояние прямых соединений общее для всех потоков - после отказа прямого соединения
        // приложение на 5 минут переключается на релей
        private static readonly TimeSpan DirectBlockPeriod = TimeSpan.FromMinutes(5);

        // Доступность релея кэшируется, чтобы не открывать канал при каждом обращении.
        // Если релея нет - время жизни кэша меньше, чтобы быстрее обнаружить запуск модуля автообновления
        private static readonly TimeSpan AvailableCachePeriod = TimeSpan.FromMinutes(5);
        /// <summary>
        /// A negative ping result is kept for 30 s instead of 5 min, so an auto-update module
        /// started after a failed check is noticed within half a minute.
        /// </summary>
        private static readonly TimeSpan UnavailableCachePeriod = TimeSpan.FromSeconds(30);

        /// <summary>
        /// One lock guards the three fields below, so _isAvailable and _availabilityValidUntil
        /// always change as a pair.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// MinValue means no block is remembered. Any UtcNow is later than it, so
        /// IsDirectConnectionBlocked returns false.
        /// </summary>
        private static DateTime _directBlockedUntil = DateTime.MinValue;
        private static bool _isAvailable;
        private static DateTime _availabilityValidUntil = DateTime.MinValue;

        /// <summary>
        /// Использубщееся в приложении имя канала с учётом идентификатора текущей сессии Windows
        /// </summary>
        public static string PipeName => LocalRelayContract.GetPipeName();

        /// <summary>
        /// Включен ли локальный релей<br/>
        /// По умолчанию включен
        /// </summary>
        public static bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Режим тестирования - имитация блокировки исходящих соединений (через фаервол и т.п.)<br/>
        /// В этом режиме обращения к сервисам LanleTro сразу выполняются через локальный релей
        /// </summary>
        public static bool SimulateDirectConnectionBlocked { get; set; }

        /// <summary>
        /// Действие для вывода диагностических сообщений
        /// </summary>
        public static Action<string> LogAction { get; set; }

        /// <summary>
        /// Заблокирован ли сейчас прямой доступ в интернет<br/>
        /// (обращение сразу выполняется через локальный релей, без ожидания ошибки прямого соединения)
        /// </summary>
        public static bool IsDirectConnectionBlocked
        {
            get
            {
                // The simulation flag is checked before the lock and overrides any remembered
                // state. ResetState does not clear it.
                if (SimulateDirectConnectionBlocked)
                    return true;

                lock (SyncRoot)
                {
                    // A block ends only by time or by ReportDirectSuccess. Nothing else shortens
                    // it.
                    return DateTime.UtcNow < _directBlockedUntil;
                }
            }
        }

        /// <summary>
        /// Сброс состояния блокировки прямых соединений и кэша доступности релея
        /// </summary>
        public static void ResetState()
        {
            // Setting _availabilityValidUntil to MinValue makes the next IsAvailableAsync ping
            // again instead of returning the cleared false.
            lock (SyncRoot)
            {
                _directBlockedUntil = DateTime.MinValue;
                _isAvailable = false;
                _availabilityValidUntil = DateTime.MinValue;
            }

            Log("Состояние сброшено");
        }

        /// <summary>
        /// Доступен ли релей (запущен ли модуль автообновления с локальным релеем)
        /// </summary>
        /// <param name="cancellationToken">Токен отмены</param>
        public static async Task<bool> IsAvailableAsync(CancellationToken cancellationToken = default)
        {
            // A disabled relay reports false without reading or touching the cache.
            if (!IsEnabled)
                return false;

            lock (SyncRoot)
            {
                // While the cache is fresh, no pipe is opened and the cached answer is returned,
                // whether true or false.
                if (_availabilityValidUntil > DateTime.UtcNow)
                    return _isAvailable;
            }

            // The ping runs outside the lock so a slow connect does not block other threads.
            // Callers that find an expired cache at the same time may each ping, and the last
            // result written wins.
            bool isAvailable = await RelayPipeClient.PingAsync(cancellationToken).ConfigureAwait(false);
            lock (SyncRoot)
            {
                _isAvailable = isAvailable;
                // For example, a failed ping at 12:00:00 is trusted until 12:00:30, and a
                // successful one until 12:05:00.
                _availabilityValidUntil = DateTime.UtcNow +
                                          (isAvailable ? AvailableCachePeriod : UnavailableCachePeriod);
            }

            Log(isAvailable ? $"Релей доступен, канал {LocalRelayContract.GetPipeName()}" : "Релей недоступен. Запущен ли модуль автообновления?");
            return isAvailable;
        }

        /// <summary>
        /// Forces the next IsAvailableAsync call to ping, rather than trusting a cached true after
        /// a pipe exchange has failed.
        /// </summary>
        internal static void InvalidateAvailability()
        {
            lock (SyncRoot)
            {
                _isAvailable = false;
                _availabilityValidUntil = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Every failure moves the block end to 5 min from now, so repeated failures keep extending
        /// it.
        /// </summary>
        internal static void ReportDirectFailure()
        {
            lock (SyncRoot)
            {
                _directBlockedUntil = DateTime.UtcNow + DirectBlockPeriod;
            }
        }

        /// <summary>
        /// One successful direct request ends the block at once, without waiting for the 5 minutes
        /// to run out.
        /// </summary>
        internal static void ReportDirectSuccess()
        {
            lock (SyncRoot)
            {
                _directBlockedUntil = DateTime.MinValue;
            }
        }

        internal static void Log(string message)
        {
            // Exceptions from the log delegate are swallowed, so a faulty logger can never break a
            // request.
            try
            {
                LogAction?.Invoke(message);
            }
            catch
            {
                // ignored
            }
        }
    }
}
