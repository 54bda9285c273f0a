/*
 * Times ModPlus start-up and writes each stage to its own log. Begin restarts a shared stopwatch
 * and records process uptime. Run and Run<T> time one stage each and add the total elapsed since
 * Begin, Info marks a point in time, and Interrupt or Finish writes a single closing line. Every
 * line passes through Write, which swallows logging failures so the log never stops start-up; only
 * exceptions from a timed stage reach the caller. The expected order is Begin, then the stages,
 * then Finish or Interrupt, since all totals come from the shared stopwatch.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace ModPlus.Services.Internal
{
    /// <summary>
    /// Логгер фаз и этапов загрузки ModPlus.
    /// Пишет в отдельный журнал RengaStartup с отсчетом времени от начала загрузки.
    /// </summary>
    internal static class StartupLogger
    {
        private const string LogName = "RengaStartup";
        /// <summary>
        /// Stages taking one second or longer are logged as warnings: 1200 ms gives Warning, 950 ms
        /// gives Message.
        /// </summary>
        private static readonly TimeSpan SlowStageThreshold = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Lazy, so the logger is created on the first Write inside its try block, and a failure to
        /// build it is swallowed there instead of breaking the static initializer.
        /// </summary>
        private static readonly Lazy<LoggerService> LoggerHolder = new Lazy<LoggerService>(() =>
            new LoggerService(LogName, LogFileLifetime.OneDay, 1));

        private static readonly Stopwatch TotalStopwatch = new Stopwatch();
        /// <summary>
        /// Set by whichever of Interrupt or Finish runs first, so later calls to either write
        /// nothing; Begin does not reset it.
        /// </summary>
        private static bool _isFinished;
        /// <summary>
        /// Prefixes every line; Begin adds the process id so lines from different Renga processes
        /// in one log can be told apart.
        /// </summary>
        private static string _sessionLabel = "Renga9.0";

        /// <summary>
        /// Отсчет начала загрузки. Вызывается максимально рано -
        /// в статическом конструкторе <see cref="ModPlus"/>
        /// </summary>
        public static void Begin([CallerMemberName] string memberName = null)
        {
            // Restart rather than Start, so totals always count from the latest Begin.
            TotalStopwatch.Restart();
            try
            {
                string processUptime;
                using (var process = Process.GetCurrentProcess()) // работает и под .NET Framework
                {
                    _sessionLabel = $"Renga9.0:{process.Id}";
                    // Uptime is the gap between now and the process start time, reported in whole
                    // milliseconds.
                    processUptime = Format(DateTime.Now - process.StartTime);
                }

                Write($"===== Начало загрузки ModPlus (модуль {GetModuleVersion()}, {RuntimeInformation.FrameworkDescription}). " +
                      $"С момента запуска процесса Renga прошло {processUptime}",
                    ResultItemType.Message, memberName);
            }
            catch (Exception)
            {
                // Журнал не должен мешать запуску плагина
            }
        }

        public static void Run(string stageName, Action action, [CallerMemberName] string memberName = null)
        {
            // Wraps the action in a function returning a dummy value, so both overloads share one
            // timing and logging path.
            Run(stageName, () =>
            {
                action.Invoke();
                return true;
            }, memberName);
        }

        public static T Run<T>(string stageName, Func<T> func, [CallerMemberName] string memberName = null)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                var result = func.Invoke();
                stopwatch.Stop();
                // Written only after func returns, so the line holds this stage's duration plus
                // the total since Begin.
                Write($"{stageName}: {Format(stopwatch.Elapsed)} (с начала загрузки {Format(TotalStopwatch.Elapsed)})",
                    stopwatch.Elapsed >= SlowStageThreshold ? ResultItemType.Warning : ResultItemType.Message,
                    memberName);
                return result;
            }
            catch (Exception exception)
            {
                stopwatch.Stop();
                Write($"{stageName}: ошибка через {Format(stopwatch.Elapsed)} - " +
                      $"{exception.GetType().Name}: {exception.Message}",
                    ResultItemType.Error, memberName);
                // Rethrows with the original stack after logging, so timing never hides a stage
                // failure.
                throw;
            }
        }

        /// <summary>
        /// Точка на временной шкале без измерения длительности - например, получение данных от хоста
        /// </summary>
        public static void Info(string message, [CallerMemberName] string memberName = null)
        {
            Write($"{message} (с начала загрузки {Format(TotalStopwatch.Elapsed)})", ResultItemType.Message, memberName);
        }

        /// <summary>
        /// Загрузка прервана - например, исключением модуля до инициализации плагинов
        /// </summary>
        public static void Interrupt(string reason, ResultItemType type = ResultItemType.Warning, [CallerMemberName] string memberName = null)
        {
            if (_isFinished)
                return;

            _isFinished = true;
            Write($"===== Загрузка ModPlus прервана через {Format(TotalStopwatch.Elapsed)}: {reason}",
                type, memberName);
        }

        /// <summary>
        /// Конец загрузки
        /// </summary>
        public static void Finish([CallerMemberName] string memberName = null)
        {
            if (_isFinished)
                return;

            _isFinished = true;
            Write($"===== Загрузка ModPlus завершена. Всего {Format(TotalStopwatch.Elapsed)}", ResultItemType.Message, memberName);
        }

        private static string Format(TimeSpan timeSpan)
        {
            // The cast truncates toward zero: 1234.9 ms becomes "1234 мс".
            return $"{(long)timeSpan.TotalMilliseconds} мс";
        }

        private static string GetModuleVersion()
        {
            var assembly = typeof(StartupLogger).Assembly;
            // Prefers the file version attribute and falls back to the assembly version when the
            // attribute is absent.
            return assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version
                   ?? assembly.GetName().Version.ToString();
        }

        private static void Write(string message, ResultItemType type, string memberName)
        {
            try
            {
                LoggerHolder.Value.Log($"{_sessionLabel}: {message}", type, memberName);
            }
            catch (Exception)
            {
                // Журнал не должен мешать запуску плагина
            }
        }
    }
}
