using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;

namespace ModPlusAPI.Services
{
    /// <summary>
    /// Сервис для записи лог файлов
    /// </summary>
    public class LoggerService
    {
        /// <summary>
        /// Имя подпапки с лог файлами
        /// </summary>
        public const string LogsDirectoryName = "_logs";

        /// <summary>
        /// Расширение лог файла
        /// </summary>
        public const string LogFileExtension = ".log";

        /// <summary>
        /// Стандартное время хранения дневных лог файлов в днях
        /// </summary>
        public const int DailyLogFilesLifetimeInDays = 7;

        /// <summary>
        /// Минимальное время хранения дневных лог файлов в днях
        /// </summary>
        public const int MinDailyLogFilesLifetimeInDays = 1;

        /// <summary>
        /// Daily file names end with this separator followed by a date in DailyFileNameDateFormat,
        /// for example "Plugin_2024-03-15". TryGetDateFromDailyFileName and
        /// RemoveOutdatedDailyLogFiles depend on this exact layout.
        /// </summary>
        private const char DailyFileNameSeparator = '_';
        private const string DailyFileNameDateFormat = "yyyy-MM-dd";
        private const string RecordDateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private const string MultiLineIndent = "    ";
        private const int WriteAttemptsCount = 5;
        private const int WriteAttemptDelay = 30;

        /// <summary>
        /// Shared across all instances and keyed by full path, ignoring case, so two loggers
        /// writing to the same file serialize on one lock object. Entries are never removed.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> FileSyncRoots =
            new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The slash and colon characters are added on top of the platform list, so a name or
        /// subfolder can never hold path separators or a drive prefix.
        /// </summary>
        private static readonly char[] InvalidNameChars = Path.GetInvalidFileNameChars()
                                                              .Concat(new[] { '/', '\\', ':' })
                                                              .Distinct()
                                                              .ToArray();

        /// <summary>
        /// Maps each file path this instance has already prepared to the day it was prepared.
        /// Non-single-daily files are prepared once per path for the life of the instance. The
        /// single daily file is prepared again when the day changes.
        /// </summary>
        private readonly Dictionary<string, DateTime> _preparedFiles =
            new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        private readonly object _preparedFilesSyncRoot = new object();

        private readonly string _sessionStamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff", CultureInfo.InvariantCulture);

        /// <summary>
        /// Создаёт экземпляр сервиса записи лог файлов
        /// </summary>
        /// <param name="fileName">Имя лог файла без учёта расширения</param>
        /// <param name="lifetime">Время жизни лог файла. По умолчанию — в течение сеанса</param>
        /// <param name="subDirectory">Подпапка, где будет располагаться лог файл.</param>
        public LoggerService(string fileName, LogFileLifetime lifetime = LogFileLifetime.Session, string subDirectory = null)
            : this(fileName, lifetime, DailyLogFilesLifetimeInDays, subDirectory)
        {
        }

        /// <summary>
        /// Создаёт экземпляр сервиса записи лог файлов
        /// </summary>
        /// <param name="fileName">Имя лог файла без учёта расширения</param>
        /// <param name="lifetime">Время жизни лог файла</param>
        /// <param name="dailyLogFilesLifetimeInDays">
        /// Время хранения дневных лог файлов в днях. Не применяется для файлов с временем жизни <see cref="LogFileLifetime.Session"/> и <see cref="LogFileLifetime.Forever"/>
        /// </param>
        /// <param name="subDirectory">Подпапка, где будет располагаться лог файл.</param>
        public LoggerService(
            string fileName,
            LogFileLifetime lifetime,
            int dailyLogFilesLifetimeInDays,
            string subDirectory = null)
        {
            // The name is validated, and any ".log" ending is removed, before any path is built
            // from it. Invalid input throws here, so no file is ever touched for it.
            FileName = NormalizeFileName(fileName, nameof(fileName));
            SubDirectory = string.IsNullOrWhiteSpace(subDirectory)
                ? null
                : ValidateName(subDirectory, nameof(subDirectory));
            Lifetime = lifetime;
            // Accepts only 1 to 7 inclusive. A value of 1 switches Daily mode to a single undated
            // file, as defined in IsSingleDailyFile.
            DailyLogFilesLifetimeDays = ValidateDailyLogFilesLifetime(dailyLogFilesLifetimeInDays, nameof(dailyLogFilesLifetimeInDays));

            // The constructor prepares the main file at once. With Session lifetime this deletes
            // the file left over from the previous session before any record is written.
            PrepareFile(FileName, GetFilePath(FileName));
        }

        /// <summary>
        /// Создаёт экземпляр сервиса записи лог файлов. Имя лог файла совпадает с именем плагина
        /// </summary>
        /// <param name="plugin">Плагин</param>
        /// <param name="lifetime">Время жизни лог файла. По умолчанию — в течение сеанса</param>
        /// <param name="subDirectory">Подпапка, где будет располагаться лог файл.</param>
        public LoggerService(IModPlusPluginGeneral plugin, LogFileLifetime lifetime = LogFileLifetime.Session, string subDirectory = null)
            : this(GetPluginName(plugin), lifetime, DailyLogFilesLifetimeInDays, subDirectory)
        {
        }

        /// <summary>
        /// Создаёт экземпляр сервиса записи лог файлов. Имя лог файла совпадает с именем плагина
        /// </summary>
        /// <param name="plugin">Плагин</param>
        /// <param name="lifetime">Время жизни лог файла.</param>
        /// <param name="dailyLogFilesLifetimeInDays">
        /// Время хранения дневных лог файлов в днях. Не применяется для файлов с временем жизни <see cref="LogFileLifetime.Session"/> и <see cref="LogFileLifetime.Forever"/>
        /// </param>
        /// <param name="subDirectory">Подпапка, где будет располагаться лог файл.</param>
        public LoggerService(
            IModPlusPluginGeneral plugin,
            LogFileLifetime lifetime,
            int dailyLogFilesLifetimeInDays,
            string subDirectory = null)
            : this(GetPluginName(plugin), lifetime, dailyLogFilesLifetimeInDays, subDirectory)
        {
        }

        /// <summary>
        /// Папка, где хранятся лог файлы
        /// </summary>
        public static string LogsRootDirectory
        {
            get
            {
                var result = Path.Combine(Constants.UserDataDirectory, LogsDirectoryName);
                // Called on every access so that the folder exists again even if it was removed
                // while running.
                Directory.CreateDirectory(result);
                return result;
            }
        }

        /// <summary>
        /// Имя лог файла без учёта расширения
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Подпапка лог файла
        /// </summary>
        public string SubDirectory { get; }

        /// <summary>
        /// Время жизни лог файла
        /// </summary>
        public LogFileLifetime Lifetime { get; }

        /// <summary>
        /// Время хранения дневных лог файлов в днях
        /// </summary>
        public int DailyLogFilesLifetimeDays { get; }

        /// <summary>
        /// Папка с лог файлом
        /// </summary>
        public string LogsDirectory
        {
            get
            {
                if (SubDirectory == null)
                    return LogsRootDirectory;

                var result = Path.Combine(LogsRootDirectory, SubDirectory);
                Directory.CreateDirectory(result);
                return result;
            }
        }

        /// <summary>
        /// Полный путь к текущему лог файлу
        /// </summary>
        public string LogFilePath => GetFilePath(FileName);

        /// <summary>
        /// With a one-day lifetime, the Daily mode writes a single undated file that is recreated
        /// each new day, instead of one dated file per day.
        /// </summary>
        private bool IsSingleDailyFile =>
            Lifetime == LogFileLifetime.Daily && DailyLogFilesLifetimeDays == 1;

        /// <summary>
        /// Записывает сообщение в лог файл
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="type">Тип сообщения</param>
        /// <param name="memberName">Название метода, из которого осуществляется запись сообщения</param>
        public void Log(
            string message,
            ResultItemType type = ResultItemType.None,
            [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
        {
            Write(FileName, CreateRecord(message, type, memberName));
        }

        /// <summary>
        /// Записывает исключение в лог файл
        /// </summary>
        /// <param name="exception">Исключение</param>
        /// <param name="type">Тип сообщения</param>
        /// <param name="memberName">Название метода, из которого осуществляется запись сообщения</param>
        public void Log(
            Exception exception,
            ResultItemType type = ResultItemType.Error,
            [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
        {
            if (exception == null)
                throw new ArgumentNullException(nameof(exception));

            Write(FileName, CreateRecord(GetExceptionText(exception), type, memberName));
        }

        /// <summary>
        /// Записывает сообщение об информации в лог файл
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="memberName">Название метода, из которого осуществляется запись сообщения</param>
        public void LogInfo(string message, [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
        {
            Write(FileName, CreateRecord(message, ResultItemType.Info, memberName));
        }

        /// <summary>
        /// Записывает предупреждение в лог файл
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="memberName">Название метода, из которого осуществляется запись сообщения</param>
        public void LogWarning(string message, [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
        {
            Write(FileName, CreateRecord(message, ResultItemType.Warning, memberName));
        }

        /// <summary>
        /// Записывает сообщение об ошибке в лог файл
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="memberName">Название метода, из которого осуществляется запись сообщения</param>
        public void LogError(string message, [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
        {
            Write(FileName, CreateRecord(message, ResultItemType.Error, memberName));
        }

        /// <summary>
        /// Записывает сообщение об успехе в лог файл
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="memberName">Название метода, из которого осуществляется запись сообщения</param>
        public void LogSuccess(string message, [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
        {
            Write(FileName, CreateRecord(message, ResultItemType.Success, memberName));
        }

        /// <summary>
        /// Записывает сообщение в отдельный лог файл внутри подпапки <see cref="LogsDirectoryName"/>.
        /// Используется время жизни лог файла, заданное в конструкторе. Расширение <see cref="LogFileExtension"/> добавляется автоматически
        /// </summary>
        /// <param name="fileName">Имя отдельного лог файла без учёта расширения</param>
        /// <param name="message">Сообщение</param>
        /// <param name="type">Тип сообщения</param>
        /// <param name="memberName">Название метода, из которого осуществляется запись сообщения</param>
        public void LogToFile(
            string fileName,
            string message,
            ResultItemType type = ResultItemType.None,
            [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
        {
            // This throws InvalidOperationException unless a subfolder was set in the constructor.
            // The separate file then sits in the same folder as the main file and uses the same
            // lifetime rules.
            Write(GetSubDirectoryFileName(fileName), CreateRecord(message, type, memberName));
        }

        /// <summary>
        /// Записывает исключение в отдельный лог файл внутри подпапки <see cref="LogsDirectoryName"/>.
        /// Используется время жизни лог файла, заданное в конструкторе. Расширение <see cref="LogFileExtension"/> добавляется автоматически
        /// </summary>
        /// <param name="fileName">Имя отдельного лог файла без учёта расширения</param>
        /// <param name="exception">Исключение</param>
        /// <param name="type">Тип сообщения</param>
        /// <param name="memberName">Название метода, из которого осуществляется запись сообщения</param>
        public void LogToFile(
            string fileName,
            Exception exception,
            ResultItemType type = ResultItemType.Error,
            [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
        {
            if (exception == null)
                throw new ArgumentNullException(nameof(exception));

            Write(GetSubDirectoryFileName(fileName), CreateRecord(GetExceptionText(exception), type, memberName));
        }

        /// <summary>
        /// Возвращает полный путь к отдельному лог файлу внутри подпапки <see cref="LogsDirectoryName"/>.
        /// Используется время жизни лог файла, заданное в конструкторе. Расширение <see cref="LogFileExtension"/> добавляется автоматически
        /// </summary>
        /// <param name="fileName">Имя отдельного лог файла без учёта расширения</param>
        public string GetLogFilePath(string fileName)
        {
            return GetFilePath(GetSubDirectoryFileName(fileName));
        }

        private static string GetPluginName(IModPlusPluginGeneral plugin)
        {
            if (plugin == null)
                throw new ArgumentNullException(nameof(plugin));

            return plugin.Name;
        }

        private static string NormalizeFileName(string fileName, string parameterName)
        {
            var result = ValidateName(fileName, parameterName);
            if (result.EndsWith(LogFileExtension, StringComparison.OrdinalIgnoreCase))
                result = result.Substring(0, result.Length - LogFileExtension.Length);

            // The name is validated a second time because removing the extension can leave it
            // empty or blank. For example, ".log" becomes "" and throws here.
            return ValidateName(result, parameterName);
        }

        private static string ValidateName(string name, string parameterName)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Значение не задано", parameterName);

            name = name.Trim();
            // The check runs on the trimmed value, so a name with leading or trailing spaces is
            // accepted and stored trimmed.
            if (name.IndexOfAny(InvalidNameChars) >= 0)
                throw new ArgumentException($"Значение \"{name}\" содержит недопустимые символы", parameterName);

            return name;
        }

        private static int ValidateDailyLogFilesLifetime(int days, string parameterName)
        {
            if (days < MinDailyLogFilesLifetimeInDays || days > DailyLogFilesLifetimeInDays)
            {
                throw new ArgumentOutOfRangeException(
                    parameterName,
                    days,
                    "Количество дней хранения дневных лог файлов должно быть в диапазоне от " +
                    $"{MinDailyLogFilesLifetimeInDays} до {DailyLogFilesLifetimeInDays} включительно");
            }

            return days;
        }

        private static string CreateRecord(string message, ResultItemType type, string memberName)
        {
            var result = new StringBuilder();
            result.Append('[').Append(DateTime.Now.ToString(RecordDateTimeFormat, CultureInfo.InvariantCulture)).Append(']');

            if (type != ResultItemType.None)
                result.Append(" [").Append(type.ToString().ToUpperInvariant()).Append(']');

            if (!string.IsNullOrWhiteSpace(memberName))
                result.Append(" [").Append(memberName).Append(']');

            // An empty or null message still produces a record, made of the header and a trailing
            // space.
            result.Append(' ').Append(NormalizeMessage(message));
            return result.ToString();
        }

        private static string NormalizeMessage(string message)
        {
            if (string.IsNullOrEmpty(message))
                return string.Empty;

            return message
                   .Replace("\r\n", "\n")
                   .Replace("\r", "\n")
                   .Replace("\n", Environment.NewLine + MultiLineIndent);
        }

        private static string GetExceptionText(Exception exception)
        {
            var result = new StringBuilder();
            var currentException = exception;
            var level = 0;
            // Walks the InnerException chain from the outermost exception inward. Each inner
            // exception is placed after a separator line, and a stack trace is added only when one
            // exists.
            while (currentException != null)
            {
                if (level > 0)
                    result.AppendLine().Append("--- Внутреннее исключение ---").AppendLine();

                result.Append(currentException.GetType().FullName).Append(": ").Append(currentException.Message);
                if (!string.IsNullOrWhiteSpace(currentException.StackTrace))
                    result.AppendLine().Append(currentException.StackTrace);

                currentException = currentException.InnerException;
                level++;
            }

            return result.ToString();
        }

        private static bool TryGetDateFromDailyFileName(string filePath, out DateTime date)
        {
            date = default;
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            // The name must hold at least the separator and the ten-character date. For example,
            // "A_2024-03-15" has length 12, its separator index is 12 - 10 - 1 = 1, and the date
            // is the part after that index.
            if (string.IsNullOrEmpty(fileName) || fileName.Length < DailyFileNameDateFormat.Length + 1)
                return false;

            var separatorIndex = fileName.Length - DailyFileNameDateFormat.Length - 1;
            if (fileName[separatorIndex] != DailyFileNameSeparator)
                return false;

            return DateTime.TryParseExact(
                fileName.Substring(separatorIndex + 1),
                DailyFileNameDateFormat,
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out date);
        }

        private string GetSubDirectoryFileName(string fileName)
        {
            if (SubDirectory == null)
            {
                throw new InvalidOperationException(
                    $"Запись в отдельный лог файл возможна только при заданной подпапке. Задайте значение параметра subDirectory в конструкторе {nameof(LoggerService)}");
            }

            return NormalizeFileName(fileName, nameof(fileName));
        }

        private string GetFilePath(string fileName)
        {
            // A date suffix is added only in multi-day Daily mode. The date comes from the current
            // call, so a long session rolls over to a new file at midnight, and that new path is
            // prepared afresh in Write.
            var fileNameWithExtension = Lifetime == LogFileLifetime.Daily && !IsSingleDailyFile
                ? fileName + DailyFileNameSeparator + DateTime.Now.ToString(DailyFileNameDateFormat, CultureInfo.InvariantCulture) + LogFileExtension
                : Lifetime == LogFileLifetime.LifetimeFilesCount
                    ? fileName + DailyFileNameSeparator + _sessionStamp + LogFileExtension
                    : fileName + LogFileExtension;

            return Path.Combine(LogsDirectory, fileNameWithExtension);
        }

        private void Write(string fileName, string record)
        {
            var filePath = GetFilePath(fileName);
            PrepareFile(fileName, filePath);

            // This is the same lock that PrepareFile uses for the same path, so deleting or
            // recreating the file cannot interleave with an append.
            var syncRoot = FileSyncRoots.GetOrAdd(filePath, _ => new object());
            lock (syncRoot)
            {
                for (var attempt = 1; attempt <= WriteAttemptsCount; attempt++)
                {
                    try
                    {
                        File.AppendAllText(filePath, record + Environment.NewLine, Encoding.UTF8);
                        return;
                    }
                    catch (Exception)
                    {
                        // After five failed attempts, 30 ms apart, the record is silently dropped.
                        // Logging never throws to the caller once the file name is valid.
                        if (attempt == WriteAttemptsCount)
                            return;

                        Thread.Sleep(WriteAttemptDelay);
                    }
                }
            }
        }

        private void PrepareFile(string fileName, string filePath)
        {
            if (IsSingleDailyFile)
            {
                PrepareSingleDailyFile(fileName, filePath);
                return;
            }

            lock (_preparedFilesSyncRoot)
            {
                // Session and Forever files are prepared only once per path per instance, so a
                // file is never deleted again mid-session.
                if (_preparedFiles.ContainsKey(filePath))
                    return;

                _preparedFiles.Add(filePath, DateTime.Today);
            }

            if (Lifetime == LogFileLifetime.Daily)
            {
                // Daily files are never deleted on first use. Only older dated siblings are
                // cleaned up.
                RemoveOutdatedDailyLogFiles(fileName, filePath);
                return;
            }

            if (Lifetime == LogFileLifetime.LifetimeFilesCount)
            {
                // The session's own file is new; the oldest earlier session files are removed so that,
                // with it, the given count is kept (the count comes in the days argument).
                try
                {
                    foreach (var oldFile in Directory.GetFiles(LogsDirectory, fileName + DailyFileNameSeparator + "*" + LogFileExtension)
                                 .Where(f => !string.Equals(f, filePath, StringComparison.OrdinalIgnoreCase))
                                 .OrderByDescending(f => f, StringComparer.Ordinal)
                                 .Skip(DailyLogFilesLifetimeDays - 1))
                        File.Delete(oldFile);
                }
                catch (Exception)
                {
                    // файлы используются другим процессом или недоступны для удаления
                }

                return;
            }

            var syncRoot = FileSyncRoots.GetOrAdd(filePath, _ => new object());
            lock (syncRoot)
            {
                try
                {
                    // This branch deletes any existing file for the Session lifetime. Forever
                    // files are kept.
                    if (Lifetime != LogFileLifetime.Forever && File.Exists(filePath))
                        File.Delete(filePath);
                }
                catch (Exception)
                {
                    // файл используется другим процессом или недоступен для удаления
                }
            }
        }

        private void PrepareSingleDailyFile(string fileName, string filePath)
        {
            var today = DateTime.Today;
            lock (_preparedFilesSyncRoot)
            {
                // The prepared date is compared with today, so the single daily file is checked
                // once per calendar day rather than once per instance.
                if (_preparedFiles.TryGetValue(filePath, out var preparedForDate) && preparedForDate == today)
                    return;
            }

            // If the file cannot be recreated, the day is not recorded as prepared, so the next
            // write tries again.
            if (!RecreateFileIfCreatedBeforeToday(filePath))
                return;

            RemoveOutdatedDailyLogFiles(fileName, filePath);

            lock (_preparedFilesSyncRoot)
            {
                _preparedFiles[filePath] = today;
            }
        }

        private static bool RecreateFileIfCreatedBeforeToday(string filePath)
        {
            var syncRoot = FileSyncRoots.GetOrAdd(filePath, _ => new object());
            lock (syncRoot)
            {
                try
                {
                    var fileInfo = new FileInfo(filePath);
                    // The file's creation time, not its content, decides whether it belongs to
                    // today.
                    if (fileInfo.Exists && fileInfo.CreationTime >= DateTime.Today)
                        return true;

                    using (var fileStream = new FileStream(
                               filePath,
                               FileMode.Create,
                               FileAccess.Write,
                               FileShare.ReadWrite | FileShare.Delete))
                    {
                    }

                    // The creation time is set explicitly because FileMode.Create on an existing
                    // file can keep the old creation time. Without this, the file would be
                    // truncated again on every new instance.
                    File.SetCreationTime(filePath, DateTime.Now);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        private void RemoveOutdatedDailyLogFiles(string fileName, string currentFilePath)
        {
            try
            {
                var directory = Path.GetDirectoryName(currentFilePath);
                if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
                    return;

                var filePrefix = fileName + DailyFileNameSeparator;
                // For example, with a 7-day lifetime and a current time of March 15 at 10:00,
                // files whose latest date is before March 8 at 10:00 are deleted.
                var threshold = DateTime.Now.AddDays(-DailyLogFilesLifetimeDays);
                foreach (var logFilePath in Directory.GetFiles(
                             directory,
                             "*" + LogFileExtension,
                             SearchOption.TopDirectoryOnly))
                {
                    if (string.Equals(logFilePath, currentFilePath, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    var currentFileName = Path.GetFileName(logFilePath);
                    // The prefix match includes the separator, but it can also catch other
                    // loggers' files whose names start the same way. For example, the prefix "A_"
                    // also matches "A_B_2024-03-01.log".
                    if (currentFileName is null ||
                        !currentFileName.StartsWith(filePrefix, StringComparison.OrdinalIgnoreCase) ||
                        !currentFileName.EndsWith(LogFileExtension, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // Uses the latest of the last write time, the creation time and the date in
                    // the file name, so a file is kept while any one of them is still recent.
                    if (GetLogFileDate(logFilePath) >= threshold)
                    {
                        continue;
                    }

                    try
                    {
                        File.Delete(logFilePath);
                    }
                    catch (Exception)
                    {
                        // файл используется другим процессом или недоступен для удаления
                    }
                }
            }
            catch (Exception)
            {
                // очистка лога не должна нарушать работу плагина
            }
        }

        private static DateTime GetLogFileDate(string filePath)
        {
            var fileInfo = new FileInfo(filePath);
            var result = fileInfo.LastWriteTime;
            // The creation time can be later than the last write time when the file was copied.
            // The later of the two is used so that recent files are not deleted.
            if (fileInfo.CreationTime > result)
                result = fileInfo.CreationTime;

            // The date in the name is midnight of that day, so it rarely exceeds the real
            // timestamps. It matters mostly when those timestamps have been lost.
            if (TryGetDateFromDailyFileName(filePath, out var dailyFileDate) && dailyFileDate > result)
                result = dailyFileDate;

            return result;
        }
    }
}
