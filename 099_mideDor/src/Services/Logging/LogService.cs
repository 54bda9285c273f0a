/*
 * Writes plugin log lines through the ModPlusAPI LoggerService, with a header describing plugin,
 * process and environment written once at construction. Every public write escapes invisible
 * characters, indents the text by the current scope depth and hands it to the logger. Scope logs
 * an opening line, deepens the indent and returns a LogScope whose Dispose logs the elapsed time
 * and restores the depth. The first exception thrown by the underlying logger sets a flag that
 * silently drops all later writes, so logging failures never reach the caller.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using mideDor.Abstractions;

namespace mideDor.Services.Logging
{
    /// <inheritdoc />
    public class LogService : ILogService
    {
        /// <summary>
        /// Framing line written above and below the startup header.
        /// </summary>
        private const string Separator = "==================================================================";
        /// <summary>
        /// One nesting level of indentation; depth 2 prefixes eight spaces.
        /// </summary>
        private const string IndentUnit = "    ";

        private readonly LoggerService _logger;

        /// <summary>
        /// Current scope depth, changed only through Interlocked and read with Volatile.Read.
        /// </summary>
        private int _indent;
        /// <summary>
        /// Once set, never cleared: every later Write and exception log is skipped for the life of
        /// the instance.
        /// </summary>
        private bool _isDisabled;

        /// <summary>Initializes a new instance of the <see cref="LogService"/> class.</summary>
        /// <param name="logFileName">Log file name</param>
        public LogService(string logFileName)
        {
            _logger = new LoggerService(logFileName, LogFileLifetime.LifetimeFilesCount, 1, null);

            // Runs after _logger is assigned, because the header includes the log file path read
            // from it.
            WriteHeader();
        }

        /// <inheritdoc />
        public string FilePath
        {
            get
            {
                try
                {
                    return _logger.LogFilePath;
                }
                catch
                {
                    // An empty string stands in for the path whenever the logger throws while
                    // reporting it.
                    return string.Empty;
                }
            }
        }

        /// <inheritdoc />
        public void Debug(string message, [CallerMemberName] string memberName = null) =>
            Write(PrepareMessage($"DEBUG: {message}"), ResultItemType.Success, memberName);

        /// <inheritdoc />
        public void Info(string message, [CallerMemberName] string memberName = null) =>
            Write(PrepareMessage(message), ResultItemType.Info, memberName);

        /// <inheritdoc />
        public void Warn(string message, [CallerMemberName] string memberName = null) =>
            Write(PrepareMessage(message), ResultItemType.Warning, memberName);

        /// <inheritdoc />
        public void Error(string message, Exception? exception = null, [CallerMemberName] string memberName = null)
        {
            // The message is written first; it may itself disable logging, in which case the
            // exception is not logged below.
            Write(PrepareMessage(message), ResultItemType.Error, memberName);

            if (exception == null || _isDisabled)
                return;

            try
            {
                _logger.Log(exception, ResultItemType.Error, memberName);
            }
            catch (Exception ex)
            {
                // Логирование не должно рушить основную команду
                Disable(ex);
            }
        }

        /// <inheritdoc />
        public IDisposable Scope(string name, [CallerMemberName] string memberName = null)
        {
            // The opening line is written before the depth grows, so it sits at the outer level:
            // at depth 0, ">>> A" is unindented, inner messages get four spaces, and the closing
            // line returns to none.
            Write(PrepareMessage($">>> {name}"), ResultItemType.Info, memberName);
            Interlocked.Increment(ref _indent);

            return new LogScope(this, name, memberName);
        }

        private void WriteHeader()
        {
            try
            {
                var assemblyName = typeof(LogService).Assembly.GetName();
                var builder = new StringBuilder()
                    .AppendLine(Separator)
                    .AppendLine("Старт плагина mideDor")
                    .AppendLine($"Пользователь: {Environment.UserName}, машина: {Environment.MachineName}")
                    .AppendLine($"Версия плагина: {assemblyName.Version}")
                    .AppendLine($"Сборка: {assemblyName.Name}")
                    .AppendLine($"ОС: {Environment.OSVersion}, x64 система: {Environment.Is64BitOperatingSystem}, "
                                + $"x64 процесс: {Environment.Is64BitProcess}")
                    .AppendLine($"Среда выполнения: {typeof(object).Assembly.GetName().Name} {Environment.Version}")
                    .AppendLine(
                        $"Культура: {CultureInfo.CurrentCulture.Name}, культура интерфейса: {CultureInfo.CurrentUICulture.Name}")
                    .AppendLine($"Папка профиля: {Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)}")
                    .AppendLine($"Файл лога: {FilePath}")
                    .Append(Separator)
                    .ToString();

                // memberName is null here because the header belongs to no calling member.
                Write(builder, ResultItemType.Info, null);
            }
            catch
            {
                // Игнорируем
            }
        }

        private void CloseScope(string name, TimeSpan elapsed, string memberName)
        {
            // Уровень отступа не опускается ниже нуля
            int current;
            // Compare-and-swap loop: it retries when another thread changed the depth in between,
            // and stops at zero so extra closes never push the depth negative.
            do
            {
                current = _indent;

                if (current == 0)
                    break;
            }
            while (Interlocked.CompareExchange(ref _indent, current - 1, current) != current);

            // Logged after the decrement, so the closing line lines up with its opening line; the
            // elapsed time is rounded to whole milliseconds.
            Write(PrepareMessage($"<<< {name}. Затрачено: {elapsed.TotalMilliseconds:F0} мс"), ResultItemType.Info,
                memberName);
        }

        private string PrepareMessage(string message)
        {
            // Escaping runs before indentation so that the line breaks it leaves intact can be
            // indented next.
            var prepared = EscapeNonPrintable(message ?? string.Empty);
            var indent = Volatile.Read(ref _indent);

            if (indent <= 0)
                return prepared;

            // Capacity is exact: four characters per level.
            var indentBuilder = new StringBuilder(IndentUnit.Length * indent);

            for (var i = 0; i < indent; i++)
                indentBuilder.Append(IndentUnit);

            var indentText = indentBuilder.ToString();

            // Line endings are normalised to "\n" and every break gets the indent, so at depth 1
            // "a\r\nb" becomes "    a\n    b".
            return indentText
                   + prepared
                       .Replace("\r\n", "\n")
                       .Replace("\r", "\n")
                       .Replace("\n", "\n" + indentText);
        }

        private void Write(string message, ResultItemType type, string memberName)
        {
            // A disabled logger drops the message without any attempt to write.
            if (_isDisabled)
                return;

            try
            {
                _logger.Log(message, type, memberName);
            }
            catch (Exception ex)
            {
                Disable(ex);
            }
        }

        private void Disable(Exception exception)
        {
            _isDisabled = true;
        }

        /// <summary>Экранирует непечатаемые управляющие символы, заменяя их на <c>\uXXXX</c>.</summary>
        /// <remarks>
        /// <para>Экранируются только символы, которые в лог-файле будут выглядеть как пробелы
        /// или которые сам журнал записывает некорректно, из-за чего всё последующее сообщение невозможно прочитать.
        /// Сюда входят непечатаемый мусор Unicode (концы строк вроде U+2028, управляющие символы вроде U+FEFF)
        /// и пробелы, которых нет в <c>' '</c>,
        /// — например неразрывный пробел U+00A0.</para>
        /// <para>Перевод строки, возврат каретки и табуляция не экранируются:
        /// в тексте лога они остаются дословно.</para>
        /// </remarks>
        /// <param name="message">Сообщение</param>
        /// <returns>Сообщение без символов, которые в журнале читаются как пробелы</returns>
        private static string EscapeNonPrintable(string message)
        {
            // Null and empty input come back unchanged; PrepareMessage already turns null into an
            // empty string.
            if (string.IsNullOrEmpty(message))
                return message;

            // Stays null while nothing needs escaping, so a clean message is returned as the same
            // instance without copying.
            StringBuilder? sb = null;

            for (var i = 0; i < message.Length; i++)
            {
                var ch = message[i];

                if (ch == '\t' || ch == '\n' || ch == '\r' || !IsNonPrintable(ch))
                {
                    sb?.Append(ch);

                    continue;
                }

                // Строим копию только если действительно есть что экранировать
                if (sb is null)
                    sb = new StringBuilder(message.Length + 16).Append(message, 0, i);

                sb.Append("\\u").Append(((int)ch).ToString("X4", CultureInfo.InvariantCulture));
            }

            return sb?.ToString() ?? message;
        }

        /// <summary>Непечатаемый или выглядящий как пробел</summary>
        /// <param name="c">Символ</param>
        /// <returns></returns>
        private static bool IsNonPrintable(char c)
        {
            // Surrogate halves are not in any listed category, so characters outside the basic
            // plane pass through unescaped.
            switch (CharUnicodeInfo.GetUnicodeCategory(c))
            {
                // Разделители строк и служебные символы
                case UnicodeCategory.LineSeparator:
                case UnicodeCategory.ParagraphSeparator:

                // Управляющие символы Unicode
                case UnicodeCategory.Control:
                // Control also covers tab, line feed and carriage return, but EscapeNonPrintable
                // exempts those before calling here.
                case UnicodeCategory.Format:
                case UnicodeCategory.PrivateUse:
                    return true;

                // Пробельные символы,
                // которых нет в ' ' (например неразрывный пробел). Обычный пробел не трогаем
                case UnicodeCategory.SpaceSeparator:
                    // Only the ordinary space survives; every other space separator, such as
                    // U+00A0, is escaped.
                    return c != ' ';

                default:
                    return false;
            }
        }

        /// <summary>
        /// Returned by Scope; disposing it closes the scope it was created for.
        /// </summary>
        private sealed class LogScope : IDisposable
        {
            private readonly LogService _logService;
            private readonly string _name;
            private readonly string _memberName;
            private readonly Stopwatch _stopwatch;

            private bool _isDisposed;

            public LogScope(LogService logService, string name, string memberName)
            {
                _logService = logService;
                _name = name;
                _memberName = memberName;
                // Timing starts when the scope opens and stops at its first Dispose.
                _stopwatch = Stopwatch.StartNew();
            }

            public void Dispose()
            {
                // A repeated Dispose does nothing, so one scope lowers the depth at most once.
                if (_isDisposed)
                    return;

                _isDisposed = true;
                _stopwatch.Stop();
                _logService.CloseScope(_name, _stopwatch.Elapsed, _memberName);
            }
        }
    }
}
