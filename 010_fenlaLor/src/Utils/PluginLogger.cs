namespace fenlaLor.Utils
{
    using System;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Services;

    /// <summary>
    /// Журнал работы плагина (файл журнала ModPlus за день): чтение Excel и отрисовка таблиц
    /// </summary>
    public static class PluginLogger
    {
        private static readonly Lazy<LoggerService> Logger =
            new Lazy<LoggerService>(() => new LoggerService(ModPlusConnector.Instance.Name, LogFileLifetime.Daily));

        /// <summary>Записать сведения</summary>
        /// <param name="message">Сообщение</param>
        /// <param name="source">Метод, записавший сообщение</param>
        public static void Info(string message, string source = null) => Write(message, ResultItemType.Info, source);

        /// <summary>Записать предупреждение</summary>
        /// <param name="message">Сообщение</param>
        /// <param name="source">Метод, записавший сообщение</param>
        public static void Warning(string message, string source = null) => Write(message, ResultItemType.Warning, source);

        /// <summary>Записать ошибку с исключением</summary>
        /// <param name="exception">Исключение</param>
        /// <param name="message">Сообщение</param>
        /// <param name="source">Метод, записавший сообщение</param>
        public static void Error(Exception exception, string message, string source = null) =>
            Write($"{message}{Environment.NewLine}{exception}", ResultItemType.Error, source);

        // журнал не должен прерывать импорт
        private static void Write(string message, ResultItemType type, string source)
        {
            try
            {
                Logger.Value.Log(message, type, source);
            }
            catch (Exception)
            {
                // ignore
            }
        }
    }
}
