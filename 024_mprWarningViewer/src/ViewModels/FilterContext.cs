/*
 * Drives the filter panel over the warning list. It builds one FilterItem per distinct warning
 * description and keeps that list sorted. On apply, it sets the visibility of every warning and
 * category from the checked items. The warning and category collections belong to the caller; this
 * class only reads them and sets their IsVisible flags. Visibility reflects the filter list only
 * after ApplyFilter runs, which also happens when the flyout closes.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using mprWarningViewer.Models;
using System.Collections.Generic;
using System.Linq;

namespace mprWarningViewer.ViewModels
{
    /// <summary>
    /// Контекст для панели фильтров
    /// </summary>
    public class FilterContext : ObservableObject
    {
        /// <summary>
        /// Shared with the owner; only the IsVisible flags are written here.
        /// </summary>
        private readonly ObservableCollection<FailureMessageWrapper> _failureMessages;
        private readonly ObservableCollection<FailureMessageCategory> _failureMessagesCategory;

        public FilterContext(ObservableCollection<FailureMessageWrapper> failureMessages, ObservableCollection<FailureMessageCategory> failureMessagesCategory)
        {
            _failureMessages = failureMessages;
            _failureMessagesCategory = failureMessagesCategory;
            FiltersMessageWrapper = new ObservableCollection<FilterItem>();
            FiltersMessageWrapper.CollectionChanged += (_, _) => 
                OnPropertyChanged(nameof(HasFilters));
        }

        /// <summary>
        /// Фильтры по сообщениям
        /// </summary>
        public ObservableCollection<FilterItem> FiltersMessageWrapper { get; }

        /// <summary>
        /// Набор фильтров не пустой
        /// </summary>
        public bool HasFilters => FiltersMessageWrapper.Any();

        public ICommand SelectAllFiltersCommand => new RelayCommand(() => SafeExecute.Execute(() => SetFiltersChecked(true)));

        public ICommand UnselectAllFiltersCommand =>
            new RelayCommand(() => SafeExecute.Execute(() => SetFiltersChecked(false)));

        public ICommand ApplyFiltersCommand => new RelayCommand(() => SafeExecute.Execute(ApplyFilter));
        /// <summary>
        /// Receives the flyout's open state. Opening does nothing, while closing applies the filter
        /// so checkbox changes take effect.
        /// </summary>
        public ICommand OnFiltersFlyoutIsOpenChangedCommand => new RelayCommand<bool>(isOpened => 
            SafeExecute.Execute(() =>
            {
                if (isOpened)
                    return;
                ApplyFilter();
            }));

        /// <summary>
        /// Загрузка фильтров из сообщений об ошибках
        /// </summary>
        public void LoadFilters()
        {
            // Merges rather than rebuilds. Filters whose description no longer occurs are removed,
            // existing filters keep their checked state, and new descriptions are inserted in
            // order.
            var descriptions = _failureMessages.Select(x => x.Description).Distinct().ToList();
            // on remove
            foreach (var filterItem in FiltersMessageWrapper.Where(x => !descriptions.Contains(x.Description)).ToList())
            {
                FiltersMessageWrapper.Remove(filterItem);
            }

            var ordinalStringComparer = new OrdinalStringComparer();
            foreach (var description in descriptions)
            {
                // skip if exists
                if (FiltersMessageWrapper.Any(x => x.Description == description))
                    continue;

                // Scans for the first existing description that is not less than the new one under
                // the ordinal comparer, keeping the list sorted. Example: with "A" and "C"
                // present, "B" stops at index 1 and lands between them.
                var insertIndex = 0;
                while (insertIndex < FiltersMessageWrapper.Count &&
                       ordinalStringComparer.Compare(FiltersMessageWrapper[insertIndex].Description, description) < 0)
                {
                    insertIndex++;
                }
                // New filters start checked, since FilterItem defaults IsChecked to true, so new
                // kinds of warning show after an apply.
                FiltersMessageWrapper.Insert(insertIndex, new FilterItem(description));
            }
        }

        /// <summary>
        /// Применение фильтров
        /// </summary>
        public void ApplyFilter()
        {
            // A warning is visible only when its description is checked, so a description with no
            // filter item is hidden. A category is visible only if at least one of its warnings is
            // visible, which is why this loop must run before the category loop.
            var names = new HashSet<string>(FiltersMessageWrapper
                .Where(x => x.IsChecked)
                .Select(x => x.Description));

            foreach (var failureMessageWrapper in _failureMessages)
            {
                failureMessageWrapper.IsVisible = names.Contains(failureMessageWrapper.Description);
            }

            foreach (var failureMessageCategory in _failureMessagesCategory)
            {
                failureMessageCategory.IsVisible =
                    failureMessageCategory.FailureMessageWrappers.Any(x => x.IsVisible);
            }
        }

        /// <summary>
        /// Only flips the flags; visibility changes on the next ApplyFilter, for example when the
        /// flyout closes.
        /// </summary>
        private void SetFiltersChecked(bool isChecked)
        {
            foreach (var filter in FiltersMessageWrapper)
            {
                filter.IsChecked = isChecked;
            }
        }

    }
}
