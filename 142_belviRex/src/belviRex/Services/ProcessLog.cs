/*
 * Sends every Info, Warning and Error message to the plugin logger and, while a run log is open,
 * also writes it as a timestamped line to a text file. StartRunLog opens that file and returns a
 * scope whose disposal closes it. Only one run log is open at a time, held in a shared static
 * field. Logger failures are swallowed, so these calls do not throw.
 */
using System;
using System.IO;
using System.Text;

namespace belviRex.Services
{
    /// <summary>
    /// Обёртка журнала плагина - чтобы остальные части кода не зависели от его устройства,
    /// а копия сообщений запуска при необходимости сохранялась в отдельный файл
    /// </summary>
    internal static class ProcessLog
    {
        /// <summary>
        /// Current run-log writer; null when no run log is open, and WriteToRunLog then does
        /// nothing.
        /// </summary>
        private static StreamWriter _runWriter;

        /// <summary>
        /// Запускает копирование сообщений журнала в указанный файл до освобождения возвращаемого объекта
        /// </summary>
        public static IDisposable StartRunLog(string fileName)
        {
            // Any earlier run log is closed first, so a second call replaces the previous writer
            // instead of leaving it open.
            StopRunLog();
            // The file is overwritten and written as UTF-8 with a byte order mark, and it is
            // flushed after every line, so lines written so far are on disk even if the scope is
            // never disposed.
            _runWriter = new StreamWriter(fileName, false, new UTF8Encoding(true))
            {
                AutoFlush = true
            };

            return new RunLogScope();
        }

        public static void Info(string message)
        {
            try
            {
                App.Logger.LogInfo(message, nameof(Info));
            }
            catch
            {
                // ignore
            }

            WriteToRunLog("INFO", message);
        }

        public static void Warning(string message)
        {
            try
            {
                App.Logger.LogWarning(message, nameof(Warning));
            }
            catch
            {
                // ignore
            }

            WriteToRunLog("WARNING", message);
        }

        public static void Error(string message, Exception exception = null)
        {
            try
            {
                App.Logger.LogError(message, nameof(Error));
                if (exception != null)
                    App.Logger.Log(exception, ModPlusAPI.Enums.ResultItemType.Error, nameof(Error));
            }
            catch
            {
                // ignore
            }

            // The exception's full text follows the message on a new line.
            WriteToRunLog("ERROR", exception == null ? message : $"{message}{Environment.NewLine}{exception}");
        }

        private static void WriteToRunLog(string level, string message)
        {
            // Read once into a local so the null check and the write use the same writer even if
            // StopRunLog clears the field in between; a write to an already disposed writer is
            // caught.
            var writer = _runWriter;
            if (writer == null)
                return;

            try
            {
                // Each line holds local time with milliseconds, the level in brackets and then the
                // message.
                writer.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}");
            }
            catch
            {
                // ignore
            }
        }

        private static void StopRunLog()
        {
            try
            {
                _runWriter?.Dispose();
            }
            catch
            {
                // ignore
            }

            _runWriter = null;
        }

        private sealed class RunLogScope : IDisposable
        {
            private bool _disposed;

            public void Dispose()
            {
                // Repeated Dispose calls close the log only once.
                if (_disposed)
                    return;

                _disposed = true;
                StopRunLog();
            }
        }
    }
}
