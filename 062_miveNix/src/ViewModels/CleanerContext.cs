using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using miveNix.Models;
using miveNix.Services.Failures;
using ModPlusAPI.Mvvm;

namespace miveNix.ViewModels
{
    /// <summary>
    /// Список элементов одного рода для выборочного удаления: поиск по строке и удаление выбранных видимых
    /// элементов через сервис обработки ошибок
    /// </summary>
    /// <typeparam name="T">Элемент списка</typeparam>
    public class CleanerContext<T> : ObservableObject
        where T : WipeItem
    {
        private readonly Document _doc;
        private readonly Func<Document, IEnumerable<T>> _collect;
        private readonly string _transactionName;
        private ObservableCollection<T> _items;
        private string _searchText;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CleanerContext{T}"/>
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <param name="collect">Сбор элементов списка</param>
        /// <param name="transactionName">Имя транзакции удаления</param>
        public CleanerContext(Document doc, Func<Document, IEnumerable<T>> collect, string transactionName)
        {
            _doc = doc;
            _collect = collect;
            _transactionName = transactionName;
            RemoveSelectedCommand = new RelayCommand<IList>(items => RemoveSelected(items?.OfType<T>() ?? Enumerable.Empty<T>()));
            Refresh();
        }

        /// <summary>
        /// Элементы списка
        /// </summary>
        public ObservableCollection<T> Items
        {
            get => _items;
            private set
            {
                _items = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Строка поиска: элементы, не подходящие под нее, скрываются
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged();
                ApplySearch();
            }
        }

        /// <summary>
        /// Удалить выбранные элементы (параметр - выбранные элементы списка)
        /// </summary>
        public ICommand RemoveSelectedCommand { get; }

        /// <summary>
        /// Удалить выбранные видимые элементы и обновить список
        /// </summary>
        /// <param name="items">Выбранные элементы</param>
        public void RemoveSelected(IEnumerable<T> items)
        {
            var ids = items.Where(i => i.IsVisible).Select(i => i.Id).ToList();
            if (ids.Count == 0)
                return;
            var failuresService = new FailuresService(_doc);
            FailuresService.Instance = failuresService;
            failuresService.RemoveByIds(ids, _transactionName);
            failuresService.ProcessFailures();
            Refresh();
        }

        /// <summary>
        /// Собрать элементы списка заново
        /// </summary>
        public void Refresh()
        {
            Items = new ObservableCollection<T>(_collect(_doc));
            ApplySearch();
        }

        private void ApplySearch()
        {
            foreach (var item in Items)
                item.IsVisible = item.IsMatch(_searchText);
        }
    }
}
