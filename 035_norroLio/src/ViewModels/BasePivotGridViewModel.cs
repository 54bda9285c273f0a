/*
 * Holds the shared state of a pivot-grid comparison screen: the columns, a collection view over
 * pivot rows, a search text and three counters. Each property setter raises change notification
 * only when its value actually changes. Compare takes the chosen wrappers and pulls out their
 * documents. It has the pivot grid service build columns and rows from them and the data cache,
 * stores both, then calls the subclass's BuildView. Setting SerchTextName lets the subclass
 * refilter through UpdateSerchName.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ModPlusAPI.Mvvm;
using norroLio.Models.Generic;
using norroLio.Services;
using norroLio.Services.Contracts;

namespace norroLio.ViewModels
{
    public abstract class BasePivotGridViewModel : ObservableObject
    {
        private IReadOnlyList<ColumnInfo> _columns;
        private ICollectionView _rowsView;
        private string _serchTextName;
        private int _counItemsByFilter;
        private int _countChanges;
        private int _countItems;

        /// <summary>
        /// Starts as an empty array, so subclasses can group or enumerate Rows before any Compare
        /// call without a null check.
        /// </summary>
        protected IReadOnlyList<PivotRow> Rows { get; set; } = Array.Empty<PivotRow>();

        protected abstract void UpdateSerchName();

        protected abstract void BuildView();

        public IReadOnlyList<ColumnInfo> Columns
        {
            get => _columns;
            set
            {
                // Assigning the same list instance again raises no notification.
                if (Equals(value, _columns))
                    return;
                _columns = value;
                OnPropertyChanged();
            }
        }

        public ICollectionView RowsView
        {
            get => _rowsView;
            set
            {
                if (Equals(value, _rowsView))
                    return;
                _rowsView = value;
                OnPropertyChanged();
            }
        }

        public string SerchTextName
        {
            get => _serchTextName;
            set
            {
                if (value == _serchTextName)
                    return;
                _serchTextName = value;
                OnPropertyChanged();
                // Called after the field is stored and bindings are notified, so the subclass
                // filters with the new text; it is skipped when the text did not change.
                UpdateSerchName();
            }
        }

        public int CountItems
        {
            get => _countItems;
            set
            {
                if (value == _countItems)
                    return;
                _countItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Количество отфильтрованных элементов
        /// </summary>
        public int CounItemsByFilter
        {
            get => _counItemsByFilter;
            set
            {
                if (value == _counItemsByFilter)
                    return;
                _counItemsByFilter = value;
                OnPropertyChanged();
            }
        }

        public int CountChanges
        {
            get => _countChanges;
            set
            {
                if (value == _countChanges)
                    return;
                _countChanges = value;
                OnPropertyChanged();
            }
        }

        public void Compare(
            List<DocumentWrapper> selectedDocuments,
            IPivotGridService pivotGridService,
            DataCache dataCache)
        {
            // Only the document inside each wrapper goes to the service; the wrappers themselves
            // are not kept.
            var docs = selectedDocuments.Select(d => d.Document).ToList();

            var result = pivotGridService.Build(docs, dataCache);

            Columns = result.Columns;
            Rows = result.Rows;

            // Must come after Rows is assigned, because both subclasses build their view and
            // counts from Rows.
            BuildView();
        }
    }
}
