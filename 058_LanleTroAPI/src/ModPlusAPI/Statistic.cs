namespace ModPlusAPI
{
    using System;
    using System.Threading.Tasks;
    using Abstractions;
    using Enums;
    using Services;
    using Web;

    /// <summary>
    /// Статистика использования: запуски команд отправляются в API LanleTro, ошибки пишутся в лог
    /// </summary>
    public static class Statistic
    {
        private static readonly Lazy<LoggerService> ExceptionsLogger =
            new Lazy<LoggerService>(() => new LoggerService("Exceptions", LogFileLifetime.Daily));

        /// <summary>
        /// Отправить сведения о запуске команды плагина
        /// </summary>
        /// <param name="plugin">Плагин</param>
        /// <param name="subPluginNumber">Номер вложенной команды, начиная с 1; 0 - сам плагин</param>
        public static void SendCommandStarting(IModPlusPluginGeneral plugin, int subPluginNumber = 0)
        {
            Send(new StatisticItem
            {
                Name = plugin.Name,
                SubPluginNumber = subPluginNumber,
                Product = plugin.SupportedProduct.ToString(),
                ProductVersion = plugin.AvailProductExternalVersion
            });
        }

        /// <summary>
        /// Отправить сведения о запуске конфигуратора
        /// </summary>
        public static void SendConfiguratorStarting() => Send(new StatisticItem { Name = "Configurator" });

        /// <summary>
        /// Отправить сведения о показе окна рекламы
        /// </summary>
        public static void SendReclameShowing() => Send(new StatisticItem { Name = "Reclame" });

        /// <summary>
        /// Записать исключение в лог ошибок
        /// </summary>
        /// <param name="exception">Исключение</param>
        /// <param name="source">Компонент (сборка, класс), в котором возникло исключение</param>
        /// <param name="version">Версия компонента</param>
        /// <param name="memberName">Метод, в котором возникло исключение</param>
        public static void SendException(Exception exception, string source = null, string version = null, string memberName = null)
        {
            try
            {
                var place = string.Join(" ", new[] { source, version }).Trim();
                ExceptionsLogger.Value.Log(exception, ResultItemType.Error, string.IsNullOrEmpty(place) ? memberName : $"{place} {memberName}".Trim());
            }
            catch (Exception)
            {
                // Statistics must never break the caller.
            }
        }

        /// <summary>
        /// Sending runs in the background and its failures are dropped: no connection must not slow
        /// or stop a command.
        /// </summary>
        private static void Send(StatisticItem item)
        {
            item.UserId = Variables.UserId;
            item.DateTime = DateTime.UtcNow;
            Task.Run(async () =>
            {
                try
                {
                    using (var client = await ApiClient.CreateClientAsync())
                    {
                        await client.AddStatistic(item);
                    }
                }
                catch (Exception)
                {
                    // ignore
                }
            });
        }
    }
}
