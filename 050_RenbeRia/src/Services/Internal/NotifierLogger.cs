using System;
using ModPlusAPI.Services;

namespace RenbeRia.Services.Internal
{
    /// <summary>
    /// Журнал сервисов подсказок: строки с источником и методом в файле журнала сессии "RevitNotifier"
    /// </summary>
    internal class NotifierLogger
    {
        private static readonly Lazy<LoggerService> Logger = new Lazy<LoggerService>(() => new LoggerService("RevitNotifier"));
        private readonly string _source;

        public NotifierLogger(string source) => _source = source;

        public void Info(string message, string method) => Logger.Value.LogInfo($"{_source}: {message}", method);

        public void Warning(string message, string method) => Logger.Value.LogWarning($"{_source}: {message}", method);

        public void Error(string message, Exception exception, string method) =>
            Logger.Value.LogError($"{_source}: {message}: {exception}", method);
    }
}
