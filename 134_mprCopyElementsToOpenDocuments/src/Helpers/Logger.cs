using System.Windows;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace mprCopyElementsToOpenDocuments.Helpers
{
    /// <summary>
    /// Журнал копирования: сообщения собираются за одно копирование и показываются списком по его окончании
    /// </summary>
    public sealed class Logger
    {
        private static Logger _instance;
        private readonly ResultService _resultService = new ResultService();

        private Logger()
        {
        }

        /// <summary>
        /// Экземпляр класса <see cref="Logger"/>
        /// </summary>
        public static Logger Instance => _instance ??= new Logger();

        /// <summary>
        /// Очистка журнала перед новым копированием
        /// </summary>
        public void Clear() => _resultService.Clear();

        /// <summary>
        /// Добавление информационного сообщения
        /// </summary>
        /// <param name="message">Сообщение</param>
        public void AddInfo(string message) => _resultService.Add(message, ResultItemType.Info);

        /// <summary>
        /// Добавление сообщения об успехе
        /// </summary>
        /// <param name="message">Сообщение</param>
        public void AddSuccess(string message) => _resultService.Add(message, ResultItemType.Success);

        /// <summary>
        /// Добавление предупреждения
        /// </summary>
        /// <param name="message">Сообщение</param>
        public void AddWarning(string message) => _resultService.Add(message, ResultItemType.Warning);

        /// <summary>
        /// Добавление ошибки
        /// </summary>
        /// <param name="message">Сообщение</param>
        public void AddError(string message) => _resultService.Add(message, ResultItemType.Error);

        /// <summary>
        /// Количество ошибок в журнале
        /// </summary>
        public int GetErrorsCount() => _resultService.Count(ResultItemType.Error);

        /// <summary>
        /// Количество предупреждений в журнале
        /// </summary>
        public int GetWarningsCount() => _resultService.Count(ResultItemType.Warning);

        /// <summary>
        /// Показать журнал в порядке добавления сообщений
        /// </summary>
        /// <param name="owner">Окно-владелец (может быть null)</param>
        public void Show(Window owner) => _resultService.ShowByTime(owner);
    }
}
