/*
 * Holds the search options for a search/replace run, together with a list of search/replace pairs
 * capped at MaxSearchReplacePairs, and keeps the pairs' flags consistent. Handlers on the pairs
 * re-check duplicates when a ToFind changes and re-check counter placeholders when a ToReplace
 * changes; adding, removing or replacing pairs does both. HasDuplicates,
 * HasInvalidCounterPlaceholder and InvalidCounterPlaceholder are computed from the pairs on each
 * read and announced after each re-check. Clone makes a copy with new pair objects and a cloned
 * filter.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using RenbeRia.Utils;
using System.Collections.Generic;
using RenbeRia.Models;
using SearchAndReplaceCore;
using SearchAndReplaceCore.Enum;
using System.Collections.ObjectModel;
using System.Linq;
using ModPlusAPI.Abstractions;

#pragma warning disable 1591
namespace mibeBex
{
    /// <inheritdoc />
    public class SearchSettings : BaseSearchSettings, ICloneable<SearchSettings>
    {
        /// <summary>
        /// Макс. количество пар Искать/Заменить
        /// </summary>
        public const int MaxSearchReplacePairs = 50;
        
        private bool _useRegex;
        private bool _searchInSelectedElements;
        private string _parameterIdentifier;
        private ElementApplyFilter _elementApplyFilter;
        private ObservableCollection<SearchReplacePair> _searchReplacePairs;
        private bool _searchEmptyValues;

        /// <inheritdoc />
        public SearchSettings Clone()
        {
            // The pairs are rebuilt from ToFind and ToReplace only, so the copy's flags come from
            // the setter's re-checks rather than being copied. CheckedSearchScopes becomes a new
            // list. A null pair collection becomes an empty one.
            return new SearchSettings
            {
                Id = Id,
                Name = Name,
                Description = Description,
                CaseSensitive = CaseSensitive,
                WholeWord = WholeWord,
                UseRegex = UseRegex,
                ComparisonMode = ComparisonMode,
                SearchInSelectedElements = SearchInSelectedElements,
                SearchEmptyValues = SearchEmptyValues,
                ParameterIdentifier = ParameterIdentifier,
                ElementApplyFilter = ElementApplyFilter?.Clone(),
                CheckedSearchScopes = CheckedSearchScopes?.ToList(),
                SearchReplacePairs = new ObservableCollection<SearchReplacePair>(
                    SearchReplacePairs?.Select(p => new SearchReplacePair(p.ToFind, p.ToReplace)) ?? Array.Empty<SearchReplacePair>()
                )
            };
        }

        /// <inheritdoc />
        public SearchSettings()
        {
            ElementApplyFilter = new ElementApplyFilter();
            SearchReplacePairs = new ObservableCollection<SearchReplacePair>();
            SearchReplacePairs.CollectionChanged += OnSearchReplacePairsCollectionChanged;
        }

        /// <summary>
        /// Использовать регулярные выражения
        /// </summary>
        public bool UseRegex
        {
            get => _useRegex;
            set
            {
                if (value == _useRegex) return;
                _useRegex = value;
                OnPropertyChanged(nameof(UseRegex));
                // Turning this on switches ComparisonMode to Regex. Turning it off leaves
                // ComparisonMode as it was.
                if (value)
                    ComparisonMode = ComparisonMode.Regex;
            }
        }
        
        /// <summary>
        /// Искать и заменять значения во всех найденных для выбранных в браузере элементов
        /// </summary>
        public bool SearchInSelectedElements
        {
            get => _searchInSelectedElements;
            set
            {
                if (_searchInSelectedElements == value) return;
                _searchInSelectedElements = value;
                OnPropertyChanged(nameof(SearchInSelectedElements));
            }
        }

        public bool SearchEmptyValues
        {
            get => _searchEmptyValues;
            set
            {
                if (_searchEmptyValues == value) return;
                _searchEmptyValues = value;
                OnPropertyChanged(nameof(SearchEmptyValues));
            }
        }

        /// <summary>
        /// Имя параметра / идентификатор для поиска и замены
        /// </summary>
        public string ParameterIdentifier
        {
            get => _parameterIdentifier;
            set
            {
                if (_parameterIdentifier == value) return;
                _parameterIdentifier = value;
                OnPropertyChanged(nameof(ParameterIdentifier));
            }
        }
        
        /// <summary>
        /// Фильтр для применения поиска в элементах (если задано <see cref="BaseSearchSettings.ElementApplyFilterType"/>)
        /// </summary>
        public ElementApplyFilter ElementApplyFilter
        {
            get => _elementApplyFilter;
            set
            {
                if (Equals(value, _elementApplyFilter)) return;
                _elementApplyFilter = value;
                OnPropertyChanged(nameof(ElementApplyFilter));
            }
        }

        /// <summary>
        /// Отмеченные места поиска
        /// </summary>
        public List<string> CheckedSearchScopes { get; set; }
        
        /// <summary>
        /// Пары Искать/Заменить (максимально можно - <see cref="MaxSearchReplacePairs"/>)
        /// </summary>
        public ObservableCollection<SearchReplacePair> SearchReplacePairs
        {
            get => _searchReplacePairs;
            set
            {
                // The same instance needs no re-hooking, so the setter returns early.
                if (Equals(_searchReplacePairs, value)) return;
                // Handlers are removed from the outgoing collection and its pairs, so they can no
                // longer trigger re-checks on this object.
                if (_searchReplacePairs != null)
                {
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

                    // Flags are recomputed for the incoming pairs at once. A null collection skips
                    // this, yet the property notification below still fires.
                    UpdateDuplicates();
                    UpdateCounterPlaceholders();
                }

                OnPropertyChanged(nameof(SearchReplacePairs));
            }
        }

        /// <summary>
        /// A null collection yields an empty sequence rather than null.
        /// </summary>
        public IEnumerable<SearchReplacePair> ValidSearchReplacePairs => 
            SearchReplacePairs?.Where(p => p.IsValid) ?? Array.Empty<SearchReplacePair>();

        public bool HasDuplicates => 
            SearchReplacePairs?.Any(p => p.HasDuplicate) ?? false;

        public bool HasInvalidCounterPlaceholder =>
            SearchReplacePairs?.Any(p => p.HasInvalidCounterPlaceholder) ?? false;

        /// <summary>
        /// Reports the placeholder of the first flagged pair, or null when no pair is flagged.
        /// </summary>
        public string InvalidCounterPlaceholder =>
            SearchReplacePairs?.FirstOrDefault(p => p.HasInvalidCounterPlaceholder)?.InvalidCounterPlaceholder;

        public void AddSearchReplacePair()
        {
            // At 50 pairs the call does nothing, so the cap in MaxSearchReplacePairs holds for
            // pairs added here.
            if (SearchReplacePairs?.Count >= MaxSearchReplacePairs) return;
            var pair = new SearchReplacePair();
            pair.PropertyChanged += OnSearchReplacePairPropertyChanged;
            SearchReplacePairs?.Add(pair);
            UpdateDuplicates();
            UpdateCounterPlaceholders();
        }

        public void RemoveSearchReplacePair(SearchReplacePair pair)
        {
            // Removal is refused when only one pair is left, so at least one pair always remains.
            // With a null collection nothing happens.
            if (SearchReplacePairs?.Count > 1)
            {
                pair.PropertyChanged -= OnSearchReplacePairPropertyChanged;
                SearchReplacePairs.Remove(pair);
                UpdateDuplicates();
            }
        }

        private void OnSearchReplacePairsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keeps pair handlers in step with changes made directly on the collection, not only
            // those made through AddSearchReplacePair and RemoveSearchReplacePair.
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

        private void OnSearchReplacePairPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A ToFind edit affects only duplicates, and a ToReplace edit affects only
            // placeholders; other property changes trigger nothing.
            if (e.PropertyName == nameof(SearchReplacePair.ToFind))
            {
                UpdateDuplicates();
            }
            if (e.PropertyName == nameof(SearchReplacePair.ToReplace))
            {
                UpdateCounterPlaceholders();
            }
        }

        public void UpdateCounterPlaceholders()
        {
            if (SearchReplacePairs == null) return;

            foreach (var pair in SearchReplacePairs)
            {
                // Each pair stores whatever CounterExpander.FindInvalidPlaceholder reports for its
                // current replacement text.
                pair.InvalidCounterPlaceholder = SearchAndReplaceCore.Counters.CounterExpander.FindInvalidPlaceholder(pair.ToReplace);
            }

            OnPropertyChanged(nameof(HasInvalidCounterPlaceholder));
            OnPropertyChanged(nameof(InvalidCounterPlaceholder));
        }

        private void UpdateDuplicates()
        {
            if (SearchReplacePairs == null) return;

            // Blank or whitespace search texts are left out, so several empty pairs never count as
            // duplicates. Grouping ignores case: "Door" and "door" form one group of two, and both
            // are flagged.
            var duplicateGroups = SearchReplacePairs
                .Where(p => !string.IsNullOrWhiteSpace(p.ToFind))
                .GroupBy(p => p.ToFind, StringComparer.OrdinalIgnoreCase)
                .ToList();

            // Every flag is cleared before flagging, so a pair that is no longer a duplicate loses
            // its mark.
            foreach (var pair in SearchReplacePairs)
            {
                pair.HasDuplicate = false;
            }

            foreach (var group in duplicateGroups.Where(g => g.Count() > 1))
            {
                foreach (var pair in group)
                {
                    pair.HasDuplicate = true;
                }
            }

            OnPropertyChanged(nameof(HasDuplicates));
        }
    }
}
