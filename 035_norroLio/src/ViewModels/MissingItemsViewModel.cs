/*
 * Holds the result of comparing several documents for one MissingItemType. Compare asks
 * MissingItemsService to build the columns and rows, then wraps the rows in the default WPF
 * collection view and attaches a filter that matches row names against the search text. Changing
 * the search text refreshes that view and recounts the visible rows, while CountItems always
 * reports the unfiltered total.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using norroLio.Enums;
using norroLio.Models.Generic;
using norroLio.Services;
using ModPlusAPI.Mvvm;

namespace norroLio.ViewModels
{
    public class MissingItemsViewModel : ObservableObject
    {
        private IReadOnlyList<ColumnInfo> _columns;
        private ICollectionView _rowsView;
        private string _serchTextFilterName;
        private int _counItemsByFilter;

        public IReadOnlyList<ColumnInfo> Columns
        {
            get => _columns;
            set
            {
                if (Equals(value, _columns)) return;
                _columns = value;
                OnPropertyChanged(nameof(Columns));
            }
        }

        public ICollectionView RowsView
        {
            get => _rowsView;
            set
            {
                if (Equals(value, _rowsView)) return;
                _rowsView = value;
                OnPropertyChanged(nameof(RowsView));
            }
        }

        public string SerchTextFilterName
        {
            get => _serchTextFilterName;
            set
            {
                if (value == _serchTextFilterName) return;
                _serchTextFilterName = value;
                OnPropertyChanged(nameof(SerchTextFilterName));

                // Refresh reapplies FilterRows, and the count is taken afterwards so it reflects
                // the new text.
                RowsView?.Refresh();
                UpdateFilteredCount();
            }
        }

        /// <summary>
        /// Counts the whole row list and ignores the filter; it is zero until Compare runs because
        /// _rows starts as an empty array.
        /// </summary>
        public int CountItems => _rows.Count();

        public int CounItemsByFilter
        {
            get => _counItemsByFilter;
            set
            {
                if (value == _counItemsByFilter) return;
                _counItemsByFilter = value;
                OnPropertyChanged(nameof(CounItemsByFilter));
            }
        }

        public void Compare(
            List<DocumentWrapper> selectedDocuments,
            MissingItemsService missingItemsService,
            DataCache dataCache,
            MissingItemType missingItemType)
        {
            var docs = selectedDocuments
                .Select(d => d.Document)
                .ToList();

            var result = missingItemsService.Build(
                docs,
                dataCache,
                missingItemType);

            Columns = result.Columns;
            _rows = result.Rows;

            BuildView();
        }

        /// <summary>
        /// Starts as an empty array so CountItems and the view code work before any comparison.
        /// </summary>
        private IReadOnlyList<MissingItemRow> _rows = Array.Empty<MissingItemRow>();

        /// <summary>
        /// Uses a case-insensitive substring match by lowering both sides. A null or blank search
        /// shows every row, and objects that are not MissingItemRow are hidden. Example: "WALL"
        /// matches a row named "Basic wall".
        /// </summary>
        private bool FilterRows(object obj)
        {
            if (obj is MissingItemRow row)
            {
                if (string.IsNullOrWhiteSpace(SerchTextFilterName))
                    return true;

                return row.Name
                    .ToLower()
                    .Contains(SerchTextFilterName.ToLower());
            }

            return false;
        }

        private void BuildView()
        {
            // The filter belongs to the view obtained for this particular collection, so it is
            // attached again every time _rows is replaced.
            RowsView = System.Windows.Data.CollectionViewSource.GetDefaultView(_rows);
            RowsView.Filter = FilterRows;

            UpdateFilteredCount();
            // CountItems has no setter, so its change is announced here once the rows are set.
            OnPropertyChanged(nameof(CountItems));
        }

        private void UpdateFilteredCount()
        {
            if (RowsView == null)
                return;

            // Enumerating the view yields only the rows that pass the filter.
            CounItemsByFilter = RowsView.OfType<MissingItemRow>().Count();
        }
    }
}
