/*
 * Base class for one search hit. It holds an element id, the matched value and a display label,
 * together with a check-box state, a counter index and a replacement preview that is computed on
 * first read. The preview depends on a SearchReplacePair: assigning a pair clears the cached
 * preview at once, but editing the pair's replacement text only marks the preview dirty until
 * InvalidateReplacePreview is called. GetNewValue builds effective settings from the pair, lets
 * FindAndReplacementStrategyFactory pick a strategy for them, expands counter placeholders using
 * CounterIndex, and applies the strategy to the matched value. Subclasses carry out the actual
 * change in Replace.
 */
using System;
using System.ComponentModel;
using Autodesk.Revit.DB;
using SearchAndReplaceCore;
using SearchAndReplaceCore.Counters;
using SearchAndReplaceCore.ReplacementStrategies;

namespace mibeBex
{
    public abstract class SearchResultItem : ModPlusAPI.Mvvm.ObservableObject
    {
        /// <summary>
        /// Stays null when the item is built through the ElementId-only constructor.
        /// </summary>
        protected readonly Element _element;
        private bool _isChecked = true;
        protected SearchSettings _searchSettings;
        private string _replacePreview;
        private bool _replacePreviewCalculated;
        /// <summary>
        /// Set when the pair's ToReplace changes. The cached preview is kept until
        /// InvalidateReplacePreview sees this flag.
        /// </summary>
        private bool _replacePreviewDirty;
        private int _counterIndex;
        private SearchReplacePair _originalSearchPair;

        protected SearchResultItem(Element element, string displayName, string searchResultValue, string searchScopeDisplayName)
            : this(element?.Id ?? ElementId.InvalidElementId, displayName, searchResultValue, searchScopeDisplayName)
        {
            _element = element ?? throw new ArgumentNullException(nameof(element));
        }

        protected SearchResultItem(ElementId elementId, string displayName, string searchResultValue, string searchScopeDisplayName)
        {
            ElementId = elementId ?? ElementId.InvalidElementId;
            SearchResultValue = searchResultValue ?? string.Empty;
            SearchScopeDisplayName = searchScopeDisplayName ?? string.Empty;
            // Example: a scope of "Type name" and a display name of "Wall 1" give "Type name: Wall
            // 1".
            DisplayName = SearchScopeDisplayName + ": " + (displayName ?? string.Empty);
        }

        public string DisplayName { get; }

        public ElementId ElementId { get; }

        public virtual bool CanShowElement => true;

        public virtual string ClipboardText => ElementId.ToString();

        public virtual string ReportIdentifier => ElementId.ToString();

        /// <summary>
        /// The default key is the element id; the property is virtual, so a subclass can supply
        /// another key for counting.
        /// </summary>
        public virtual object CounterKey => ElementId;

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public bool NeedUpdateBrowser { get; set; }

        public int CounterIndex
        {
            get => _counterIndex;
            set
            {
                if (_counterIndex == value) return;
                _counterIndex = value;
                OnPropertyChanged(nameof(CounterIndex));
            }
        }

        public string SearchResultValue { get; private set; }

        public string SearchScopeDisplayName { get; }

        public SearchReplacePair OriginalSearchPair
        {
            get => _originalSearchPair;
            set
            {
                // Assigning the same instance returns early, so the handler is never attached
                // twice to one pair.
                if (ReferenceEquals(_originalSearchPair, value)) return;

                if (_originalSearchPair != null)
                    _originalSearchPair.PropertyChanged -= OnOriginalPairPropertyChanged;

                _originalSearchPair = value;

                if (_originalSearchPair != null)
                    _originalSearchPair.PropertyChanged += OnOriginalPairPropertyChanged;

                // The cache is cleared and ReplacePreview is raised, so bound views read it again
                // against the new pair.
                _replacePreviewCalculated = false;
                _replacePreview = null;
                OnPropertyChanged(nameof(OriginalSearchPair));
                OnPropertyChanged(nameof(ReplacePreview));
            }
        }

        private void OnOriginalPairPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to the replacement text marks the preview dirty, and nothing is raised
            // here. The shown preview stays as it was until InvalidateReplacePreview runs.
            if (e.PropertyName == nameof(SearchReplacePair.ToReplace))
                _replacePreviewDirty = true;
        }

        public void SetSearchContext(SearchSettings settings)
        {
            _searchSettings = settings;
        }

        public void InvalidateReplacePreview()
        {
            // Does nothing when the preview was never computed and nothing is dirty, so no
            // needless notification is raised.
            if (_replacePreviewDirty || _replacePreviewCalculated)
            {
                _replacePreviewCalculated = false;
                _replacePreview = null;
                _replacePreviewDirty = false;
                OnPropertyChanged(nameof(ReplacePreview));
            }
        }

        /// <summary>
        /// Computed lazily on first read. A null new value shows no preview. If computing throws,
        /// no preview is cached until the pair changes or the preview is invalidated.
        /// </summary>
        public string ReplacePreview
        {
            get
            {
                if (_replacePreviewCalculated)
                    return _replacePreview;

                try
                {
                    var toReplace = OriginalSearchPair?.ToReplace ?? string.Empty;
                    var newValue = GetNewValue(toReplace, _searchSettings);
                    // Example: a new value of "B-2" is shown as "=> B-2". A null new value caches
                    // null, which means no preview is shown.
                    _replacePreview = newValue != null ? $"=> {newValue}" : null;
                    _replacePreviewCalculated = true;
                }
                catch
                {
                    _replacePreview = null;
                    _replacePreviewCalculated = true;
                }

                // Raises the notification from inside the getter after computing. Listeners that
                // read again take the cached branch, which raises nothing.
                OnPropertyChanged(nameof(ReplacePreview));
                return _replacePreview;
            }
        }

        protected string GetNewValue(string toReplace, SearchSettings searchSettings)
        {
            var effectiveSettings = CreateSearchSettingsFromOriginalPair(searchSettings);
            var strategy = FindAndReplacementStrategyFactory.CreateStrategy(effectiveSettings);

            // Counter placeholders in the replacement text are expanded with this item's
            // CounterIndex before the strategy runs, so different items can get different numbers.
            var expandedToReplace = CounterExpander.Expand(toReplace, CounterIndex);
            return strategy.ApplyReplacement(SearchResultValue, expandedToReplace, effectiveSettings);
        }

        private SearchSettings CreateSearchSettingsFromOriginalPair(SearchSettings baseSettings)
        {
            // With no pair, the caller's settings are used unchanged.
            if (OriginalSearchPair == null)
                return baseSettings;

            // The search text comes from the pair's ToFind, and the other options are copied.
            // ElementApplyFilter is shared by reference, not cloned.
            var effective = new SearchSettings
            {
                CurrentSearchValue = OriginalSearchPair.ToFind,
                CaseSensitive = baseSettings.CaseSensitive,
                WholeWord = baseSettings.WholeWord,
                UseRegex = baseSettings.UseRegex,
                SearchInSelectedElements = baseSettings.SearchInSelectedElements,
                ParameterIdentifier = baseSettings.ParameterIdentifier,
                ElementApplyFilter = baseSettings.ElementApplyFilter,
                ComparisonMode = baseSettings.ComparisonMode
            };

            // The empty-value flag is read from the settings given through SetSearchContext, not
            // from baseSettings. When it is set, the search text becomes empty.
            if (_searchSettings?.SearchEmptyValues ?? false)
                effective.CurrentSearchValue = string.Empty;
            return effective;
        }

        /// <summary>
        /// Clamps its arguments instead of throwing. Example: "abc" with start 2 and length 5 gives
        /// start 2 and length 1, so the result is "c". A negative start becomes 0. Null or empty
        /// input returns an empty string.
        /// </summary>
        protected static string SafeSubstring(string value, int start, int length)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            if (start < 0) start = 0;
            if (start > value.Length) start = value.Length;
            if (length < 0) length = 0;
            if (start + length > value.Length) length = value.Length - start;
            return value.Substring(start, length);
        }

        public abstract void Replace(string toReplace, SearchSettings searchSettings);
    }
}
