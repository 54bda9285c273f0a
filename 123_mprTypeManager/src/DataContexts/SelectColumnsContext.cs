namespace mprTypeManager.DataContexts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using ModPlusAPI.Mvvm;
    using Models;

    /// <summary>
    /// Контекст выбора столбцов таблицы типов: отметки ставятся прямо на параметрах, отмена возвращает прежние
    /// </summary>
    public class SelectColumnsContext : ObservableObject
    {
        private readonly Action<List<ParamItem>> _accept;
        private readonly Action _cancel;
        private readonly Dictionary<ParamItem, bool> _initialChecks;
        private string _searchText;

        public SelectColumnsContext(Action<List<ParamItem>> accept, Action cancel, List<ParamItem> paramItems)
        {
            _accept = accept;
            _cancel = cancel;
            ParamItems = paramItems;
            _initialChecks = paramItems.ToDictionary(p => p, p => p.IsAddToColumnsCheked);
        }

        /// <summary>
        /// Параметры выбранных типов
        /// </summary>
        public List<ParamItem> ParamItems { get; }

        /// <summary>
        /// Строка поиска по имени параметра
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FilteredParamItems));
            }
        }

        /// <summary>
        /// Параметры, имя которых содержит строку поиска
        /// </summary>
        public List<ParamItem> FilteredParamItems => string.IsNullOrEmpty(SearchText)
            ? ParamItems
            : ParamItems.Where(p => p.Name.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0).ToList();

        /// <summary>
        /// Принять отмеченные столбцы
        /// </summary>
        public ICommand AcceptCommand => new RelayCommand(() =>
            _accept(ParamItems.Where(p => p.IsAddToColumnsCheked).ToList()));

        /// <summary>
        /// Отменить: отметки возвращаются к прежним
        /// </summary>
        public ICommand CancelCommand => new RelayCommand(() =>
        {
            foreach (var check in _initialChecks)
                check.Key.IsAddToColumnsCheked = check.Value;
            _cancel();
        });
    }
}
