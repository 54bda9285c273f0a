namespace mrFindAndReplace
{
    using System;
    using ModPlusAPI.Mvvm;
    using Renga;
    using SearchAndReplaceCore;
    using SearchAndReplaceCore.Counters;
    using SearchAndReplaceCore.ReplacementStrategies;

    /// <summary>
    /// Результат поиска: найденное значение атрибута объекта модели, которое можно заменить
    /// </summary>
    public abstract class SearchResultItem : ObservableObject
    {
        private bool _isChecked = true;
        private string _searchResultValue;
        private int _counterIndex;

        /// <summary>
        /// Результат поиска
        /// </summary>
        /// <param name="modelObject">Объект модели</param>
        /// <param name="displayName">Имя атрибута</param>
        /// <param name="searchResultValue">Значение с метками найденных частей (см. <see cref="StringRange"/>)</param>
        /// <param name="searchScopeDisplayName">Имя области поиска</param>
        protected SearchResultItem(IModelObject modelObject, string displayName, string searchResultValue, string searchScopeDisplayName)
        {
            ObjectId = modelObject?.Id ?? throw new ArgumentNullException(nameof(modelObject));
            SearchResultValue = searchResultValue ?? string.Empty;
            SearchScopeDisplayName = searchScopeDisplayName ?? string.Empty;
            DisplayName = SearchScopeDisplayName + ": " + (displayName ?? string.Empty);
        }

        /// <summary>
        /// Отметка результата изменена
        /// </summary>
        public event Action<SearchResultItem> OnCheckedChanged;

        /// <summary>
        /// Id объекта модели
        /// </summary>
        public int ObjectId { get; }

        /// <summary>
        /// Отображаемое имя: область поиска и имя атрибута
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Имя области поиска
        /// </summary>
        public string SearchScopeDisplayName { get; }

        /// <summary>
        /// Значение атрибута с метками найденных частей
        /// </summary>
        public string SearchResultValue
        {
            get => _searchResultValue;
            set
            {
                if (_searchResultValue == value)
                    return;
                _searchResultValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Отмечен для замены
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged();
                OnCheckedChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// Номер результата для счетчиков в значении замены
        /// </summary>
        public int CounterIndex
        {
            get => _counterIndex;
            set
            {
                if (_counterIndex == value)
                    return;
                _counterIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Пара Искать/Заменить, по которой найден результат
        /// </summary>
        public SearchReplacePair OriginalSearchPair { get; set; }

        /// <summary>
        /// Выполняет замену в модели и возвращает новое значение
        /// </summary>
        /// <param name="toReplace">На что заменить</param>
        /// <param name="searchSettings">Настройки поиска</param>
        public abstract string Replace(string toReplace, SearchSettings searchSettings);

        /// <summary>
        /// Другой результат для того же атрибута того же объекта
        /// </summary>
        /// <param name="result">Результат поиска</param>
        public abstract bool IsOnSameTargetButNotTheSame(SearchResultItem result);

        /// <summary>
        /// Новое значение: найденные части заменены значением замены, в котором счетчики раскрыты для
        /// <see cref="CounterIndex"/>. Ищется искомое значение пары, по которой найден результат
        /// </summary>
        protected string GetNewValue(string toReplace, SearchSettings searchSettings)
        {
            var settings = OriginalSearchPair == null
                ? searchSettings
                : new SearchSettings
                {
                    CurrentSearchValue = OriginalSearchPair.ToFind,
                    CaseSensitive = searchSettings.CaseSensitive,
                    WholeWord = searchSettings.WholeWord,
                    ComparisonMode = searchSettings.ComparisonMode
                };
            var strategy = FindAndReplacementStrategyFactory.CreateStrategy(settings);
            return strategy.ApplyReplacement(SearchResultValue, CounterExpander.Expand(toReplace, CounterIndex), settings);
        }
    }
}
