namespace ModPlusAPI.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Interop;
    using Enums;
    using Windows;

    /// <summary>
    /// Сбор результатов работы команды (ошибки, предупреждения, сообщения об элементах) и показ их
    /// списком после завершения работы
    /// </summary>
    public class ResultService
    {
        private readonly List<ResultItem> _items = new List<ResultItem>();

        /// <summary>
        /// Собранные записи в порядке добавления
        /// </summary>
        public IReadOnlyList<ResultItem> Items => _items;

        /// <summary>
        /// Добавить запись
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="resultItemType">Тип записи</param>
        public void Add(string message, ResultItemType resultItemType = ResultItemType.None)
        {
            Add(message, null, resultItemType);
        }

        /// <summary>
        /// Добавить запись об элементе
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="id">Идентификатор элемента (объекта), к которому относится сообщение</param>
        /// <param name="resultItemType">Тип записи</param>
        public void Add(string message, string id, ResultItemType resultItemType = ResultItemType.None)
        {
            _items.Add(new ResultItem(message, id, resultItemType, DateTime.Now));
        }

        /// <summary>
        /// Количество записей заданного типа
        /// </summary>
        /// <param name="resultItemType">Тип записи</param>
        public int Count(ResultItemType resultItemType) => _items.Count(i => i.Type == resultItemType);

        /// <summary>
        /// Записей нет
        /// </summary>
        public bool IsEmpty() => _items.Count == 0;

        /// <summary>
        /// Удалить все записи
        /// </summary>
        public void Clear() => _items.Clear();

        /// <summary>
        /// Удалить последнюю добавленную запись
        /// </summary>
        public void DeleteLastAdded()
        {
            if (_items.Count > 0)
                _items.RemoveAt(_items.Count - 1);
        }

        /// <summary>
        /// Текст результатов: одинаковые сообщения объединяются в строку, в которой идентификаторы
        /// элементов перечислены через <paramref name="separator"/>
        /// </summary>
        /// <param name="separator">Разделитель идентификаторов</param>
        public string GetText(string separator = ", ")
        {
            return string.Join(Environment.NewLine, _items
                .GroupBy(i => (i.Message, i.Type))
                .Select(g =>
                {
                    var ids = g.Where(i => !string.IsNullOrEmpty(i.Id)).Select(i => i.Id).ToList();
                    return ids.Any() ? $"{g.Key.Message}: {string.Join(separator ?? ", ", ids)}" : g.Key.Message;
                }));
        }

        /// <summary>
        /// Показать результаты, если они есть, в окне без владельца. Одинаковые сообщения объединяются
        /// </summary>
        public void Show() => Show(IntPtr.Zero);

        /// <summary>
        /// Показать результаты, если они есть. Одинаковые сообщения объединяются
        /// </summary>
        /// <param name="ownerWindowHandle">Окно-владелец (окно программы)</param>
        /// <param name="title">Заголовок окна</param>
        /// <param name="separator">Разделитель идентификаторов элементов</param>
        public void Show(IntPtr ownerWindowHandle, string title = null, string separator = ", ")
        {
            if (IsEmpty())
                return;
            ShowWindow(ownerWindowHandle, title, GetText(separator));
        }

        /// <summary>
        /// Показать результаты, если они есть. Одинаковые сообщения объединяются
        /// </summary>
        /// <param name="owner">Окно-владелец</param>
        /// <param name="title">Заголовок окна</param>
        /// <param name="separator">Разделитель идентификаторов элементов</param>
        public void Show(Window owner, string title = null, string separator = ", ")
        {
            if (IsEmpty())
                return;
            ShowWindow(owner, title, GetText(separator));
        }

        /// <summary>
        /// Показать результаты, сгруппированные по типу записи
        /// </summary>
        /// <param name="ownerWindowHandle">Окно-владелец (окно программы)</param>
        /// <param name="title">Заголовок окна</param>
        /// <param name="separator">Разделитель идентификаторов элементов</param>
        public void ShowByType(IntPtr ownerWindowHandle, string title = null, string separator = ", ")
        {
            if (IsEmpty())
                return;
            var text = string.Join(Environment.NewLine + Environment.NewLine, _items
                .GroupBy(i => i.Type)
                .OrderByDescending(g => g.Key)
                .Select(g =>
                {
                    var part = new ResultService();
                    part._items.AddRange(g);
                    return $"{g.Key}:{Environment.NewLine}{part.GetText(separator)}";
                }));
            ShowWindow(ownerWindowHandle, title, text);
        }

        /// <summary>
        /// Показать результаты в порядке добавления, со временем каждой записи
        /// </summary>
        /// <param name="owner">Окно-владелец</param>
        public void ShowByTime(Window owner)
        {
            if (IsEmpty())
                return;
            ShowWindow(owner, null, string.Join(Environment.NewLine, _items.Select(i =>
                $"[{i.DateTime:HH:mm:ss}] {i.Message}" + (string.IsNullOrEmpty(i.Id) ? string.Empty : $": {i.Id}"))));
        }

        /// <summary>
        /// The window is made here, apart from the methods that show it only when there are results, so that those
        /// run where WPF can't load as long as there is nothing to show
        /// </summary>
        private static void ShowWindow(IntPtr ownerWindowHandle, string title, string text)
        {
            var window = new ResultWindow(title, text);
            if (ownerWindowHandle != IntPtr.Zero)
                new WindowInteropHelper(window).Owner = ownerWindowHandle;
            window.ShowDialog();
        }

        private static void ShowWindow(Window owner, string title, string text)
        {
            var window = new ResultWindow(title, text);
            if (owner != null && owner.IsVisible)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            window.ShowDialog();
        }
    }

    /// <summary>
    /// Запись результата
    /// </summary>
    public class ResultItem
    {
        /// <summary>
        /// Создает запись
        /// </summary>
        public ResultItem(string message, string id, ResultItemType type, DateTime dateTime)
        {
            Message = message;
            Id = id;
            Type = type;
            DateTime = dateTime;
        }

        /// <summary>Сообщение</summary>
        public string Message { get; }

        /// <summary>Идентификатор элемента или null</summary>
        public string Id { get; }

        /// <summary>Тип записи</summary>
        public ResultItemType Type { get; }

        /// <summary>Время добавления</summary>
        public DateTime DateTime { get; }
    }
}
