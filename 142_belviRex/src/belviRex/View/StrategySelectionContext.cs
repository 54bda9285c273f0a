/*
 * Drives a strategy picker. It builds one group per StrategyGroup from every StrategyType value,
 * filters items by the search text, and closes through the supplied callback once an item is
 * chosen. While a search is active, it expands exactly the groups that have matches. It also
 * remembers the expansion states from before the search, so clearing the text restores them.
 */
namespace belviRex.View
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using Enums;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using Services;

    internal class StrategySelectionContext : ObservableObject
    {
        private string _searchString;
        /// <summary>
        /// Called only from Select, after SelectedStrategy is set, so the caller can read the
        /// choice from the context it receives.
        /// </summary>
        private readonly Action<StrategySelectionContext> _closeAction;
        /// <summary>
        /// Snapshot of each group's IsExpanded, taken when a search starts; null means no search is
        /// active.
        /// </summary>
        private Dictionary<StrategySelectionGroup, bool> _expandedStatesBeforeSearch;

        public StrategySelectionContext(
            Action<StrategySelectionContext> closeAction,
            Action<StrategySelectionContext> cancelAction)
        {
            _closeAction = closeAction;
            CancelCommand = new RelayCommand(() => cancelAction(this));

            // Groups are ordered by their StrategyGroup key, and the items inside each group by
            // the enum's numeric value.
            Groups = Enum.GetValues(typeof(StrategyType))
                .OfType<StrategyType>()
                .GroupBy(StrategyBehavior.GetGroup)
                .OrderBy(group => group.Key)
                .Select(group => new StrategySelectionGroup(
                    group.Key,
                    group
                        .OrderBy(strategyType => (int)strategyType)
                        .Select(strategyType => new StrategySelectionItem(strategyType))))
                .ToList();

            // Only the first group starts expanded.
            if (Groups.Count > 0)
                Groups[0].IsExpanded = true;
        }

        public List<StrategySelectionGroup> Groups { get; }

        public StrategySelectionItem SelectedStrategy { get; private set; }

        public string SearchString
        {
            get => _searchString;
            set
            {
                if (_searchString == value)
                    return;

                _searchString = value;
                OnPropertyChanged();
                Search();
            }
        }

        public ICommand CancelCommand { get; }

        public void Select(StrategySelectionItem strategy)
        {
            if (strategy is null)
                return;

            SelectedStrategy = strategy;
            _closeAction(this);
        }

        private void Search()
        {
            // Whitespace-only text counts as no search, so typing spaces resets the filter.
            var filter = SearchString?.Trim();
            var isSearching = !string.IsNullOrEmpty(filter);

            // The snapshot is taken only on the first non-empty search, so later keystrokes don't
            // overwrite the pre-search states with states set by the search.
            if (isSearching && _expandedStatesBeforeSearch is null)
            {
                _expandedStatesBeforeSearch = Groups.ToDictionary(
                    group => group,
                    group => group.IsExpanded);
            }

            foreach (var group in Groups)
            {
                var hasVisibleStrategy = false;
                foreach (var strategy in group.Strategies)
                {
                    // With no search, every item and group becomes visible again.
                    strategy.IsVisibleInUserInterface = !isSearching || strategy.IsMatch(filter);
                    hasVisibleStrategy |= strategy.IsVisibleInUserInterface;
                }

                group.IsVisibleInUserInterface = hasVisibleStrategy;
                if (isSearching)
                    group.IsExpanded = hasVisibleStrategy;
            }

            // Restores the saved states after visibility is reset, then clears the snapshot so the
            // next search takes a fresh one.
            if (!isSearching && _expandedStatesBeforeSearch is not null)
            {
                foreach (var state in _expandedStatesBeforeSearch)
                {
                    state.Key.IsExpanded = state.Value;
                }

                _expandedStatesBeforeSearch = null;
            }
        }
    }
}
