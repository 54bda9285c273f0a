/*
 * Holds the user's find-and-replace options together with an observable list of search-replace
 * pairs, and keeps each pair's duplicate flag and invalid-counter-placeholder text up to date. It
 * listens to the collection for added and removed pairs and to each pair for ToFind and ToReplace
 * edits. On each change it recomputes the flags and raises change notifications for the summary
 * properties. Clone copies pairs as fresh objects with only their search and replacement text,
 * clones the model filter, and shares the CheckedSearchScopes list. ValidateAndFixSearchPairs
 * guarantees a non-null collection with at least one pair.
 */
namespace mrFindAndReplace
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using ModPlus.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Annotations;
    using ModPlusAPI.Abstractions;
    using SearchAndReplaceCore;
    using SearchAndReplaceCore.Counters;
    using SearchAndReplaceCore.Enum;

    /// <summary>
    /// Настройки поиска
    /// </summary>
    public class SearchSettings : BaseSearchSettings, ICloneable<SearchSettings>
    {
        /// <summary>
        /// Максимальное количество пар для замены
        /// </summary>
        public const int MaxSearchReplacePairs = 50;

        private bool _useRegex;
        private bool _searchInSelectedElements;
        private ModelObjectFilter _modelFilter;
        /// <summary>
        /// Backing collection; the SearchReplacePairs setter moves the collection and per-pair
        /// subscriptions whenever it is replaced.
        /// </summary>
        private ObservableCollection<SearchReplacePair> _searchReplacePairs;
        private string _attributeName;

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchSettings"/> class.
        /// </summary>
        public SearchSettings()
        {
            // Assigning through the setter subscribes to the new empty collection and runs the
            // duplicate and placeholder updates.
            SearchReplacePairs = new ObservableCollection<SearchReplacePair>();
            SearchReplacePairs.CollectionChanged += OnSearchReplacePairsCollectionChanged;
            // A default filter keeps ModelFilter non-null, which Search and Clone rely on.
            ModelFilter = new ModelObjectFilter();
        }

        /// <summary>
        /// Использовать регулярные выражения для поиска
        /// </summary>
        public bool UseRegex
        {
            get => _useRegex;
            set
            {
                // Unchanged values return without notifying.
                if (value == _useRegex)
                    return;
                _useRegex = value;
                OnPropertyChanged(nameof(UseRegex));
                // Enabling switches ComparisonMode to Regex; disabling leaves ComparisonMode as it
                // was.
                if (value)
                    ComparisonMode = ComparisonMode.Regex;
            }
        }

        /// <summary>
        /// Искать только среди отмеченных в модели элементов (если они есть)
        /// </summary>
        public bool SearchInSelectedElements
        {
            get => _searchInSelectedElements;
            set
            {
                if (_searchInSelectedElements == value)
                    return;
                _searchInSelectedElements = value;
                OnPropertyChanged(nameof(SearchInSelectedElements));
            }
        }

        /// <summary>
        /// Фильтр модели
        /// </summary>
        public ModelObjectFilter ModelFilter
        {
            get => _modelFilter;
            set
            {
                // No equality check here: every assignment raises PropertyChanged, even with the
                // same filter.
                _modelFilter = value;
                OnPropertyChanged(nameof(ModelFilter));
            }
        }

        /// <summary>
        /// Название атрибута (для поиска и замены)
        /// </summary>
        public string AttributeName
        {
            get => _attributeName;
            set
            {
                _attributeName = value;
                OnPropertyChanged(nameof(AttributeName));
            }
        }

        /// <summary>
        /// Список отмеченных областей поиска
        /// </summary>
        public List<string> CheckedSearchScopes { get; set; }

        /// <summary>
        /// Collection to contain pairs to search and replace
        /// </summary>
        public ObservableCollection<SearchReplacePair> SearchReplacePairs
        {
            get => _searchReplacePairs;
            set
            {
                // Assigning the same instance again does nothing, so subscriptions are never
                // doubled by re-assignment.
                if (Equals(_searchReplacePairs, value))
                    return;
                
                if (_searchReplacePairs != null)
                {
                    // Detaches from the old collection and its pairs so edits there no longer
                    // update this object's flags.
                    _searchReplacePairs.CollectionChanged -= OnSearchReplacePairsCollectionChanged;
                    foreach (var pair in _searchReplacePairs)
                    {
                        pair.PropertyChanged -= OnSearchReplacePairPropertyChanged;
                    }
                }

                _searchReplacePairs = value;
                
                if (_searchReplacePairs != null)
                {
                    _searchReplacePairs.CollectionChanged += OnSearchReplacePairsCollectionChanged;
                    foreach (var pair in _searchReplacePairs)
                    {
                        pair.PropertyChanged += OnSearchReplacePairPropertyChanged;
                    }

                    // Flags are recomputed for the newly attached pairs before the change is
                    // announced.
                    UpdateDuplicates();
                    UpdateCounterPlaceholders();
                }
                
                OnPropertyChanged(nameof(SearchReplacePairs));
            }
        }

        /// <summary>
        /// Получает валидные пары поиска и замены
        /// </summary>
        public IEnumerable<SearchReplacePair> ValidSearchReplacePairs
        {
            // Only pairs reporting IsValid; a null collection gives an empty sequence rather than
            // null.
            get => SearchReplacePairs?.Where(p => p.IsValid) ?? Array.Empty<SearchReplacePair>();
        }

        /// <summary>
        /// Есть ли дубликаты
        /// </summary>
        public bool HasDuplicates => SearchReplacePairs?.Any(p => p.HasDuplicate) == true;

        /// <summary>
        /// Есть ли некорректные плейсхолдеры счетчиков
        /// </summary>
        public bool HasInvalidCounterPlaceholder => SearchReplacePairs?.Any(p => p.HasInvalidCounterPlaceholder) == true;

        /// <summary>
        /// Получает первый некорректный плейсхолдер счетчика
        /// </summary>
        public string InvalidCounterPlaceholder => SearchReplacePairs?
            .FirstOrDefault(p => p.HasInvalidCounterPlaceholder)?.InvalidCounterPlaceholder;

        /// <summary>
        /// Добавляет новую пару для поиска и замены
        /// </summary>
        public void AddSearchReplacePair()
        {
            // At 50 pairs the call is ignored. With a null collection the comparison is false and
            // the null-conditional Add below does nothing.
            if (SearchReplacePairs?.Count >= MaxSearchReplacePairs)
                return;

            var newPair = new SearchReplacePair();
            newPair.PropertyChanged += OnSearchReplacePairPropertyChanged;
            SearchReplacePairs?.Add(newPair);
            UpdateDuplicates();
        }

        /// <summary>
        /// Удаляет пару для поиска и замены
        /// </summary>
        public void RemoveSearchReplacePair(SearchReplacePair pair)
        {
            // The last remaining pair is never removed: with one pair, or no collection, the call
            // does nothing.
            if (SearchReplacePairs?.Count > 1)
            {
                pair.PropertyChanged -= OnSearchReplacePairPropertyChanged;
                SearchReplacePairs.Remove(pair);
                UpdateDuplicates();
            }
        }

        /// <summary>
        /// Keeps per-pair PropertyChanged subscriptions in step with items added or removed, then
        /// refreshes both flag sets.
        /// </summary>
        private void OnSearchReplacePairsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (SearchReplacePair pair in e.OldItems)
                {
                    pair.PropertyChanged -= OnSearchReplacePairPropertyChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (SearchReplacePair pair in e.NewItems)
                {
                    pair.PropertyChanged += OnSearchReplacePairPropertyChanged;
                }
            }

            UpdateDuplicates();
            UpdateCounterPlaceholders();
        }

        /// <summary>
        /// Only ToFind edits affect duplicates and only ToReplace edits affect counter
        /// placeholders; other property changes are ignored.
        /// </summary>
        private void OnSearchReplacePairPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SearchReplacePair.ToFind))
            {
                UpdateDuplicates();
            }

            if (e.PropertyName == nameof(SearchReplacePair.ToReplace))
            {
                UpdateCounterPlaceholders();
            }
        }

        /// <summary>
        /// Stores, for each pair, the first invalid counter placeholder CounterExpander finds in
        /// its ToReplace text, then announces the two summary properties that derive from these
        /// values.
        /// </summary>
        public void UpdateCounterPlaceholders()
        {
            if (SearchReplacePairs == null)
                return;

            foreach (var pair in SearchReplacePairs)
            {
                pair.InvalidCounterPlaceholder = CounterExpander.FindInvalidPlaceholder(pair.ToReplace);
            }

            OnPropertyChanged(nameof(HasInvalidCounterPlaceholder));
            OnPropertyChanged(nameof(InvalidCounterPlaceholder));
        }

        /// <summary>
        /// Recomputes HasDuplicate for every pair by grouping non-blank ToFind texts
        /// case-insensitively.
        /// </summary>
        private void UpdateDuplicates()
        {
            if (SearchReplacePairs == null)
                return;

            // Grouping ignores case but not whitespace: Wall and WALL are duplicates, while Wall
            // and the same word with a leading space are not; blank ToFind is never flagged.
            var duplicates = SearchReplacePairs
                .Where(p => !string.IsNullOrWhiteSpace(p.ToFind))
                .GroupBy(p => p.ToFind, StringComparer.OrdinalIgnoreCase)
                .ToList();

            // All flags are cleared first so a pair whose twin was edited or removed loses its
            // flag.
            foreach (var pair in SearchReplacePairs)
            {
                pair.HasDuplicate = false;
            }

            foreach (var group in duplicates.Where(g => g.Count() > 1))
            {
                foreach (var pair in group)
                {
                    pair.HasDuplicate = true;
                }
            }

            // Announced after every pair is updated so the summary reads final values.
            OnPropertyChanged(nameof(HasDuplicates));
        }

        /// <inheritdoc />
        public SearchSettings Clone() => new SearchSettings
        {
            CaseSensitive = CaseSensitive,
            WholeWord = WholeWord,
            ComparisonMode = ComparisonMode,
            CurrentSearchValue = CurrentSearchValue,
            Name = Name,
            UseRegex = UseRegex,
            SearchInSelectedElements = SearchInSelectedElements,
            ModelFilter = ModelFilter.Clone(),
            CheckedSearchScopes = CheckedSearchScopes,
            SearchReplacePairs = ClonePairs(),
            AttributeName = AttributeName
        };

        /// <summary>
        /// Copies carry only ToFind and ToReplace; assigning the result through the setter
        /// recomputes their duplicate and placeholder flags. A null collection stays null.
        /// </summary>
        private ObservableCollection<SearchReplacePair> ClonePairs() => SearchReplacePairs == null
            ? null
            : new ObservableCollection<SearchReplacePair>(SearchReplacePairs
                .Select(p => new SearchReplacePair { ToFind = p.ToFind, ToReplace = p.ToReplace }));

        /// <inheritdoc />
        public SearchSettings Clone(string newCurrentSearchValue) => new SearchSettings
        {
            CaseSensitive = CaseSensitive,
            WholeWord = WholeWord,
            ComparisonMode = ComparisonMode,
            CurrentSearchValue = newCurrentSearchValue,
            Name = Name,
            UseRegex = UseRegex,
            SearchInSelectedElements = SearchInSelectedElements,
            ModelFilter = ModelFilter.Clone(),
            CheckedSearchScopes = CheckedSearchScopes,
            SearchReplacePairs = ClonePairs(),
            AttributeName = AttributeName
        };

        /// <summary>
        /// Валидирует и исправляет пары поиска
        /// </summary>
        public void ValidateAndFixSearchPairs()
        {
            if (SearchReplacePairs == null)
            {
                // Goes through the setter, which subscribes to the new collection.
                SearchReplacePairs = new ObservableCollection<SearchReplacePair>();
            }

            if (SearchReplacePairs.Count == 0)
            {
                // Afterwards there is always at least one, possibly blank, pair.
                SearchReplacePairs.Add(new SearchReplacePair());
            }

            // Refreshes placeholder flags even when nothing was added.
            UpdateCounterPlaceholders();
        }
    }
}
