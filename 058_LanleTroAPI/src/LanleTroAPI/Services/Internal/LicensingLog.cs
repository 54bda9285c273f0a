/*
 * Builds a static, best-effort licensing log: Info, Warning, Error, Success and Exception all pass
 * through Write, which gets one shared LoggerService and swallows every failure, so callers never
 * see logging errors. Before the first message of each calendar day, a session header is written
 * with process, assembly, OS and license-server details, guarded by a date check under a lock. The
 * Describe* and Format* helpers turn user, license and subscription data into readable text for
 * embedding in messages. Corporate license keys are masked, and dates use a fixed
 * invariant-culture format.
 */
namespace ModPlusAPI.Services.Internal
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using Enums;
    using CyraVel.Dto;
    using CyraVel.Dto.Enums;
    using UserInfo;

    /// <summary>
    /// Общий лог лицензирования
    /// </summary>
    internal static class LicensingLog
    {
        /// <summary>
        /// Имя файла лога лицензирования (без расширения .log)
        /// </summary>
        public const string LogFileName = "Licensing";

        private const string DateFormat = "dd.MM.yyyy";
        private const string DateTimeFormat = "dd.MM.yyyy HH:mm:ss";
        /// <summary>
        /// Prefix for each list item in multi-line descriptions. Every item starts on a new line,
        /// so nested details line up in the log file.
        /// </summary>
        private const string ListIndent = "  - ";

        /// <summary>
        /// The factory runs at most once for the whole process. If CreateLogger returns null, that
        /// null is cached, and every later Write returns without logging for the rest of the
        /// session.
        /// </summary>
        private static readonly Lazy<LoggerService> LazyLogger = new Lazy<LoggerService>(
            CreateLogger, LazyThreadSafetyMode.ExecutionAndPublication);

        private static readonly object HeaderSyncRoot = new object();
        /// <summary>
        /// Date of the last header written. MinValue guarantees the first Write of the process
        /// writes a header.
        /// </summary>
        private static DateTime _headerDate = DateTime.MinValue;

        /// <summary>
        /// Информационная запись
        /// </summary>
        /// <param name="message">Текст записи</param>
        /// <param name="memberName">Ответственный компонент (класс / метод)</param>
        public static void Info(string message, [CallerMemberName] string memberName = null)
        {
            // CallerMemberName fills memberName with the calling method's name unless the caller
            // passes one. The same holds for Warning, Error, Success and Exception.
            Write(message, ResultItemType.Info, memberName);
        }

        /// <summary>
        /// Предупреждение
        /// </summary>
        /// <param name="message">Текст записи</param>
        /// <param name="memberName">Ответственный компонент (класс / метод)</param>
        public static void Warning(string message, [CallerMemberName] string memberName = null)
        {
            Write(message, ResultItemType.Warning, memberName);
        }

        /// <summary>
        /// Ошибка
        /// </summary>
        /// <param name="message">Текст записи</param>
        /// <param name="memberName">Ответственный компонент (класс / метод)</param>
        public static void Error(string message, [CallerMemberName] string memberName = null)
        {
            Write(message, ResultItemType.Error, memberName);
        }

        /// <summary>
        /// Успешная операция
        /// </summary>
        /// <param name="message">Текст записи</param>
        /// <param name="memberName">Ответственный компонент (класс / метод)</param>
        public static void Success(string message, [CallerMemberName] string memberName = null)
        {
            Write(message, ResultItemType.Success, memberName);
        }

        /// <summary>
        /// Запись исключения вместе со StackTrace
        /// </summary>
        /// <param name="exception">Исключение</param>
        /// <param name="message">Дополнительный текст (если необходимо)</param>
        /// <param name="type">Тип записи</param>
        /// <param name="memberName">Ответственный компонент (класс / метод)</param>
        public static void Exception(
            Exception exception,
            string message = null,
            ResultItemType type = ResultItemType.Error,
            [CallerMemberName] string memberName = null)
        {
            // With no exception, only the message is logged, which may itself be null.
            if (exception == null)
            {
                Write(message, type, memberName);
                return;
            }

            // exception.ToString() includes the type, message, stack trace and inner exceptions. A
            // non-empty message is placed on its own line above it.
            var text = string.IsNullOrEmpty(message)
                ? exception.ToString()
                : message + Environment.NewLine + exception;
            Write(text, type, memberName);
        }

        /// <summary>
        /// Однострочное описание исключения без StackTrace (для встраивания в другие записи)
        /// </summary>
        /// <param name="exception">Исключение</param>
        public static string Short(Exception exception)
        {
            if (exception == null)
                return string.Empty;
            // Only one level of inner exception is included. For example, an
            // InvalidOperationException "x" wrapping an IOException "y" gives
            // "InvalidOperationException: x (IOException: y)".
            var result = $"{exception.GetType().Name}: {exception.Message}";
            if (exception.InnerException != null)
                result += $" ({exception.InnerException.GetType().Name}: {exception.InnerException.Message})";
            return result;
        }

        /// <summary>
        /// Версия, когда она не задана
        /// </summary>
        /// <param name="version">Описание версии</param>
        public static string Version(string version)
        {
            // Null and empty versions both map to the same placeholder text.
            return string.IsNullOrEmpty(version) ? "не задана" : version;
        }

        /// <summary>
        /// Описание настроек сервера лицензий (ЛВС / веб)
        /// </summary>
        public static string DescribeLicenseServerSettings()
        {
            try
            {
                var sb = new StringBuilder("Настройки сервера лицензий:");
                // Local (LAN) settings take precedence. The web branch is described only when the
                // local server is disabled.
                if (Variables.IsLocalLicenseServerEnable)
                {
                    var source = OrganizationConfigFile.IsLocalLicenseServerSettingsSet
                        ? "файл настроек организации"
                        : "настройки пользователя";
                    sb.AppendLine().Append(ListIndent).Append("Тип: локальный сервер лицензий (ЛВС)")
                        .AppendLine().Append(ListIndent).Append("Источник настроек: ").Append(source)
                        .AppendLine().Append(ListIndent).Append("Адрес: ")
                        .Append(Variables.LocalLicenseServerIpAddress).Append(':')
                        .Append(Variables.LocalLicenseServerPort);
                }
                else if (Variables.IsWebLicenseServerEnable)
                {
                    var source = OrganizationConfigFile.IsWebLicenseServerSettingsSet
                        ? "файл настроек организации"
                        : "настройки пользователя";
                    // An empty Guid and a null or empty email are shown as "not set" rather than
                    // printed raw.
                    var guid = Variables.WebLicenseServerGuid;
                    var email = Variables.WebLicenseServerUserEmail;
                    sb.AppendLine().Append(ListIndent).Append("Тип: веб сервер лицензий")
                        .AppendLine().Append(ListIndent).Append("Источник настроек: ").Append(source)
                        .AppendLine().Append(ListIndent).Append("Идентификатор сервера: ")
                        .Append(guid == Guid.Empty ? "не задан" : guid.ToString())
                        .AppendLine().Append(ListIndent).Append("Email пользователя: ")
                        .Append(string.IsNullOrEmpty(email) ? "не задан" : email);
                }
                else
                {
                    sb.Append(" сервер лицензий не используется");
                }

                return sb.ToString();
            }
            catch (Exception exception)
            {
                // Errors while reading Variables or OrganizationConfigFile become part of the
                // returned text, so the header write still succeeds.
                return "Не удалось прочитать настройки сервера лицензий: " + Short(exception);
            }
        }

        /// <summary>
        /// Структурированное описание информации о пользователе (данные ключа / сервера лицензий)
        /// </summary>
        /// <param name="userInfo">Информация о пользователе</param>
        public static string DescribeUserInfo(UserInfoResponseDto userInfo)
        {
            if (userInfo == null)
                return "Данные пользователя отсутствуют";

            try
            {
                // One "now" value is taken up front and passed to every subscription, so all
                // statuses in one description are judged against the same date.
                var nowDate = Registration.GetNowDate();
                var sb = new StringBuilder();
                sb.Append("Пользователь: ").Append(userInfo.Name)
                    .Append(", логин: ").Append(userInfo.Login)
                    .Append(", email: ").Append(userInfo.Email)
                    .Append(", Id: ").Append(userInfo.OriginalSiteUserId)
                    .AppendLine();

                sb.Append("Данные: ").Append(userInfo.IsLocalData
                    ? "локальные (автономный режим)"
                    : "получены с сервера");
                // A default RequestDateTime means no request date was recorded, so it is omitted
                // rather than printed as the minimum date.
                if (userInfo.RequestDateTime != default(DateTime))
                    sb.Append(", дата запроса: ").Append(FormatDateTime(userInfo.RequestDateTime));
                sb.AppendLine();

                sb.Append("Блокировка: ");
                // UserInfoService.IsUserBlocked decides whether the user is blocked. When blocked
                // but not by an admin, the reason is reported as the workplace limit.
                var isBlocked = UserInfoService.IsUserBlocked(userInfo);
                if (isBlocked)
                {
                    sb.Append(userInfo.IsBlockedByAdmin
                        ? "пользователь заблокирован администратором"
                        : "пользователь заблокирован из-за превышения количества рабочих мест");
                }
                else
                {
                    sb.Append("нет");
                }

                // The raw blocking flags and workplace count are appended whether or not the user
                // is blocked, so the decision can be checked from the log.
                sb.Append(" (IsBlockedByToken=").Append(userInfo.IsBlockedByToken)
                    .Append(", IsBlockedByAdmin=").Append(userInfo.IsBlockedByAdmin)
                    .Append(", IgnoreBlockByToken=").Append(userInfo.IgnoreBlockByToken)
                    .Append("), уникальных рабочих мест: ").Append(userInfo.UniqWorkplaceCount)
                    .AppendLine();

                // A null list is treated as empty, so the count prints as 0 instead of throwing.
                var singles = userInfo.SingleFunctionLicenses ?? new System.Collections.Generic.List<SingleFunctionLicenseInfoDto>();
                sb.Append("Однопользовательские лицензии на плагины: ").Append(singles.Count);
                // Licenses are grouped by product, then ordered by function name ignoring case, so
                // the listing is stable across runs.
                foreach (var license in singles
                             .OrderBy(l => l.ProductFor)
                             .ThenBy(l => l.FunctionName, StringComparer.OrdinalIgnoreCase))
                {
                    sb.AppendLine().Append(ListIndent).Append(DescribeSingleFunctionLicense(license));
                }

                sb.AppendLine();
                var subscribes = userInfo.SubscribeLicenses ?? new System.Collections.Generic.List<SubscribeLicenseInfoDto>();
                sb.Append("Подписки: ").Append(subscribes.Count);
                // Subscriptions are listed newest start date first.
                foreach (var license in subscribes.OrderByDescending(l => l.StartDate))
                {
                    sb.AppendLine().Append(ListIndent).Append(DescribeSubscribeLicense(license, nowDate));
                }

                return sb.ToString();
            }
            catch (Exception exception)
            {
                // Any failure while formatting, including in the per-license helpers, yields a
                // one-line error text instead of an exception.
                return "Не удалось сформировать описание данных пользователя: " + Short(exception);
            }
        }

        /// <summary>
        /// Описание однопользовательской лицензии на плагин
        /// </summary>
        /// <param name="license">Лицензия</param>
        public static string DescribeSingleFunctionLicense(SingleFunctionLicenseInfoDto license)
        {
            if (license == null)
                return "null";

            // The local name is added in parentheses only when it is present and differs from the
            // function name. For example, FunctionName "Fn" with LocalName "Функция" gives "Fn
            // (Функция)"; with LocalName "Fn" it gives just "Fn".
            var name = string.IsNullOrEmpty(license.LocalName) || license.LocalName == license.FunctionName
                ? license.FunctionName
                : license.FunctionName + " (" + license.LocalName + ")";
            return $"{name}, продукт: {license.ProductFor}, " +
                   $"версия продукта: {(string.IsNullOrEmpty(license.ProductVersion) ? "без версии" : license.ProductVersion)}";
        }

        /// <summary>
        /// Описание подписки (без персональных данных и лицензионного ключа в полном виде)
        /// </summary>
        /// <param name="license">Подписка</param>
        /// <param name="nowDate">Разрешенная дата</param>
        public static string DescribeSubscribeLicense(SubscribeLicenseInfoDto license, DateTime nowDate)
        {
            if (license == null)
                return "null";

            var sb = new StringBuilder();
            // An empty Product means the subscription covers all plugins. The end date shown is
            // DisplayEndTime, and the status is computed against the supplied nowDate.
            sb.Append(license.IsCorporate ? "Корпоративная" : "Персональная")
                .Append(", продукт: ").Append(string.IsNullOrEmpty(license.Product) ? "все плагины LanleTro" : license.Product)
                .Append(", период: ").Append(license.PeriodInMonth).Append(" мес.")
                .Append(", с ").Append(FormatDate(license.StartDate))
                .Append(" по ").Append(FormatDate(license.DisplayEndTime))
                .Append(", статус: ").Append(SubscribeLicenseInfoDto.GetSubscribeStatus(license, nowDate));
            // Workplace count and key are shown only for corporate subscriptions, and the key only
            // in masked form.
            if (license.IsCorporate)
            {
                sb.Append(", рабочих мест: ").Append(license.WorkplaceCount)
                    .Append(", ключ: ").Append(MaskKey(license.LicenseKey));
            }

            if (license.IsForWebLicenseServer)
                sb.Append(", для веб сервера лицензий");
            return sb.ToString();
        }

        /// <summary>
        /// Дата в стиле проекта
        /// </summary>
        public static string FormatDate(DateTime date)
        {
            // InvariantCulture keeps the output independent of the current thread culture, giving
            // day.month.year with two-digit day and month.
            return date.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Дата и время в стиле проекта
        /// </summary>
        public static string FormatDateTime(DateTime date)
        {
            return date.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Keeps only the last four characters. For example, "ABCDEFGH" becomes "****EFGH", while a
        /// key of four or fewer characters, such as "ABCD", becomes just "****".
        /// </summary>
        private static string MaskKey(string key)
        {
            if (string.IsNullOrEmpty(key))
                return "не задан";
            return key.Length <= 4 ? "****" : "****" + key.Substring(key.Length - 4);
        }

        private static LoggerService CreateLogger()
        {
            try
            {
                // Any constructor failure turns into null, so the Lazy never caches an exception
                // and logging is simply disabled.
                return new LoggerService(LogFileName, LogFileLifetime.Daily, 1, null);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void Write(string message, ResultItemType type, string memberName)
        {
            try
            {
                // The first call to Value creates the logger. Later calls reuse the same instance
                // from any thread.
                var logger = LazyLogger.Value;
                if (logger == null)
                    return;
                // The header check runs before the message, so the first message of a new day
                // follows that day's header.
                WriteSessionHeaderIfNeeded(logger);
                logger.Log(message, type, memberName);
            }
            catch (Exception)
            {
                // Лог лицензирования не должен ни на что влиять
            }
        }

        /// <summary>
        /// Однократная запись шапки файла лога (сведения о сеансе и сервере лицензий).
        /// Повторяются при смене даты, потому что каждый день создается новый файл
        /// </summary>
        private static void WriteSessionHeaderIfNeeded(LoggerService logger)
        {
            // DateTime.Today is local date with no time, so the header is written again only when
            // the local date changes.
            var today = DateTime.Today;
            // Only the check-and-claim of the date is under the lock. Exactly one caller per date
            // proceeds to write the header, and the actual writes happen outside the lock.
            lock (HeaderSyncRoot)
            {
                if (_headerDate == today)
                    return;
                _headerDate = today;
            }

            // Header lines go straight to logger.Log rather than through Write, which would
            // re-enter this check. If these writes throw, the date is already claimed, so that
            // day's header is not retried, and the triggering message is dropped by Write's catch.
            logger.Log(GetSessionDescription(), ResultItemType.Info, "Session");
            logger.Log(DescribeLicenseServerSettings(), ResultItemType.Info, "Session");
        }

        private static string GetSessionDescription()
        {
            var sb = new StringBuilder("===== Сведения о сеансе =====");
            try
            {
                // The Process object is disposed after reading its name and Id. A failure here
                // drops only the process line.
                using (var process = Process.GetCurrentProcess())
                {
                    sb.AppendLine().Append(ListIndent)
                        .Append("Процесс: ").Append(process.ProcessName)
                        .Append(" (PID ").Append(process.Id).Append(", ")
                        .Append(Environment.Is64BitProcess ? "x64" : "x86").Append(')');
                }
            }
            catch
            {
                // ignore
            }

            try
            {
                // Location can be empty, for example for an assembly loaded from bytes. In that
                // case the version is shown as unknown instead of calling GetVersionInfo.
                var location = typeof(LicensingLog).Assembly.Location;
                var version = string.IsNullOrEmpty(location)
                    ? null
                    : FileVersionInfo.GetVersionInfo(location).FileVersion;
                sb.AppendLine().Append(ListIndent)
                    .Append("LanleTroAPI: ").Append(string.IsNullOrEmpty(version) ? "неизвестно" : version);
            }
            catch
            {
                // ignore
            }

            // These Environment reads are not wrapped in their own try. Any exception here
            // propagates to Write, which swallows it.
            sb.AppendLine().Append(ListIndent)
                .Append("Пользователь Windows: ").Append(Environment.UserName)
                .Append(", компьютер: ").Append(Environment.MachineName)
                .AppendLine().Append(ListIndent)
                .Append("ОС: ").Append(Environment.OSVersion)
                .AppendLine().Append(ListIndent)
                .Append("Системное время: ").Append(FormatDateTime(DateTime.Now));

            return sb.ToString();
        }
    }
}
