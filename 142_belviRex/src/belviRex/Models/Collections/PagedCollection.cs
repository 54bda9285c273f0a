/*
 * Shows one page of a larger source collection as an observable list. LoadPage clears the visible
 * items and adds that page's slice, while NextPage and PreviousPage step only within
 * 1..TotalPages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace belviRex.Models.Collections
{
    public class PagedCollection<T> : ObservableCollection<T>
    {
        private readonly ICollection<T> _allItems;
        private int _currentPage;

        public int PageSize { get; }

        public int CurrentPage
        {
            get => _currentPage;
            private set
            {
                _currentPage = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentPage)));
            }
        }

        /// <summary>
        /// Recomputed from the source on every read; for example, 25 items at page size 10 give
        /// ceil(2.5) = 3 pages.
        /// </summary>
        public int TotalPages => (int)Math.Ceiling(_allItems.Count / (double)PageSize);

        public PagedCollection(ICollection<T> items, int pageSize)
        {
            _allItems = items;
            PageSize = pageSize;
            // An empty source gives TotalPages 0, so this first load throws
            // ArgumentOutOfRangeException.
            LoadPage(1);
        }

        public void LoadPage(int pageNumber)
        {
            if (pageNumber < 1 || pageNumber > TotalPages)
                throw new ArgumentOutOfRangeException();

            CurrentPage = pageNumber;
            ClearItems();
            
            // Page 3 of 25 items at size 10 skips 20 items and takes the last 5.
            var page = _allItems
                .Skip((pageNumber - 1) * PageSize)
                .Take(PageSize)
                .ToList();

            foreach (var item in page)
            {
                Add(item);
            }
        }

        public void NextPage()
        {
            if (CurrentPage < TotalPages)
            {
                LoadPage(CurrentPage + 1);
            }
        }

        public void PreviousPage()
        {
            if (CurrentPage > 1)
            {
                LoadPage(CurrentPage - 1);
            }
        }
    }
}
