using System.Windows;

namespace obmeRio.Helpers
{
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Services;
    using Views;

    /// <summary>
    /// Сервис работы с файлом логирования
    /// </summary>
    public sealed class Logger
    {
        /// <summary>
        /// A single ResultService is shared by every caller for the whole session. Messages keep
        /// accumulating until Clear is called.
        /// </summary>
        private static Logger _instance;
        private readonly ResultService _logger;

        private Logger()
        {
            _logger = new ResultService();
        }

        /// <summary>
        /// Экземпляр класса <see cref="Logger"/>
        /// </summary>
        public static Logger Instance => _instance ?? (_instance = new Logger());

        /// <summary>
        /// Очистка содержимого
        /// </summary>
        public void Clear()
        {
            // Call this before a new operation, otherwise Show lists messages from earlier runs
            // too.
            _logger.Clear();
        }

        /// <summary>
        /// Добавление информационного сообщения
        /// </summary>
        /// <param name="message">Сообщение</param>
        public void AddInfo(string message)
        {
            _logger.Add(message, ResultItemType.Info);
        }

        /// <summary>
        /// Добавление ошибки
        /// </summary>
        /// <param name="message">Сообщение</param>
        public void AddError(string message)
        {
            _logger.Add(message, null, ResultItemType.Error);
        }

        /// <summary>
        /// Добавление предупреждения
        /// </summary>
        /// <param name="message">Сообщение</param>
        public void AddWarning(string message)
        {
            _logger.Add(message, null, ResultItemType.Warning);
        }

        /// <summary>
        /// Добавление успешного сообщения
        /// </summary>
        /// <param name="message">Сообщение</param>
        public void AddSuccess(string message)
        {
            _logger.Add(message, null, ResultItemType.Ok);
        }

        /// <summary>
        /// Show
        /// </summary>
        public void Show(MainWindow owner = null)
        {
            // The owner may be null.
            _logger.Show(owner, null, "; ");
        }
    }
}
