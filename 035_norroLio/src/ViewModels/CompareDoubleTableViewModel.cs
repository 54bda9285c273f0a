/*
 * Drives a two-pane comparison. The left list summarises each distinct row name with its number of
 * differing rows, and the grid shows only the rows whose name matches the summary selected there.
 * Search text narrows the left list, and a new selection refreshes the grid's filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using norroLio.Models.Generic;

namespace norroLio.ViewModels
{
    public class CompareDoubleTableViewModel : BasePivotGridViewModel
    {
        private ItemSummary _selectedItemSummary;
        private IReadOnlyList<ItemSummary> _filteredItemsSummaries;

        /// <summary>
        /// Full, unfiltered summary list; it stays null until BuildView first runs, which is why
        /// the filtering and counting methods check for null.
        /// </summary>
        protected IReadOnlyList<ItemSummary> ItemsSummaries { get; set; }

        public IReadOnlyList<ItemSummary> FilteredItemsSummaries
        {
            get => _filteredItemsSummaries;
            set
            {
                if (Equals(value, _filteredItemsSummaries))
                    return;
                _filteredItemsSummaries = value;
                OnPropertyChanged();
            }
        }

        public ItemSummary SelectedItemSummary
        {
            get => _selectedItemSummary;
            set
            {
                if (Equals(value, _selectedItemSummary))
                    return;
                _selectedItemSummary = value;
                OnPropertyChanged();
                // Refreshing reapplies FilterRows, so the grid switches to the rows of the newly
                // selected name.
                RefreshRowsView();
            }
        }

        protected virtual void RefreshRowsView()
        {
            RowsView?.Refresh();
        }

        protected override void UpdateSerchName()
        {
            FilterItemSummary();
            UpdateFilteredCount();
        }
        
        protected override void BuildView()
        {
            // Example: rows A (diff), A (same) and B (diff) give summaries A with 1 and B with 1,
            // ordered by name.
            var summaries = Rows
                .GroupBy(r => r.Name)
                .Select(g => new ItemSummary(g.Key, g.Count(r => r.IsDiff)))
                .OrderBy(s => s.Name)
                .ToList();

            ItemsSummaries = summaries;
            // Resets the left list to every summary; existing search text is not reapplied here.
            FilteredItemsSummaries = ItemsSummaries;

            RowsView = CollectionViewSource.GetDefaultView(Rows);
            RowsView.Filter = FilterRows;
            // Cleared first so grouping descriptions do not pile up when the default view for the
            // same Rows is returned again.
            RowsView.GroupDescriptions.Clear();
            RowsView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(PivotRow.Grouping1)));

            UpdateFilteredCount();
            // Raised explicitly so bindings refresh even when the setter skipped notifying because
            // the count was unchanged.
            OnPropertyChanged(nameof(CountItems));
        }

        protected void UpdateFilteredCount()
        {
            if (ItemsSummaries == null)
                return;

            CountItems = ItemsSummaries.Count;
            // BuildView groups by name, so summary names are unique and this equals the number of
            // filtered summaries.
            CounItemsByFilter = FilteredItemsSummaries
                .GroupBy(p => p.Name)
                .Count();
            // Totals differing rows over the visible summaries; the example above gives 1 + 1 = 2.
            CountChanges = FilteredItemsSummaries
                .Sum(p => p.DiffCount);
        }

        /// <summary>
        /// Фильтрация для строк в гриде
        /// </summary>
        /// <param name="obj">Элемент - <see cref="PivotRow"/></param>
        private bool FilterRows(object obj)
        {
            // With no summary selected, the grid shows no rows at all.
            if (SelectedItemSummary == null || RowsView == null)
            {
                return false;
            }

            if (obj is PivotRow item)
            {
                if (item.Name == SelectedItemSummary.Name)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Фильтрация для элементов слева
        /// </summary>
        private void FilterItemSummary()
        {
            if (ItemsSummaries == null)
                return;

            IReadOnlyList<ItemSummary> result = ItemsSummaries;

            if (!string.IsNullOrWhiteSpace(SerchTextName))
            {
                // Both sides are lower-cased, so "abc" matches a name such as "ABC Pipe".
                var textLower = SerchTextName.ToLower();

                result = result.Where(t => t.Name.ToLower().Contains(textLower)).ToList();
            }

            FilteredItemsSummaries = result;
        }
    }
}
