/*
 * Backs a column-header filter over a shared apartment collection. Each distinct value picked by a
 * selector becomes a checkable item, and unchecked values form an exclusion set that IsAccepted
 * tests. Checkbox edits go to a temporary flag first. Apply copies them into the real flag,
 * rebuilds the exclusion set and raises FilterChanged, while Cancel resets the temporary flags
 * from the real ones. A search string narrows the visible items without regard to case, and the
 * tooltip lists the excluded values or falls back to the header.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using mprApartmentViews.Models;
using System.Windows.Input;
using System.Windows.Data;

namespace mprApartmentViews.ViewModels;

public class HeaderFilterContext : ObservableObject
{
    private readonly ObservableCollection<Apartment> _source;
    private readonly Func<Apartment, string> _valueSelector;
    /// <summary>
    /// Holds the values hidden by the last Apply, compared ordinally; it survives RebuildItems, so
    /// exclusions carry over when the source changes.
    /// </summary>
    private readonly HashSet<string> _excludedValues = new HashSet<string>(StringComparer.Ordinal);
    private readonly ObservableCollection<HeaderFilterItem> _items = new ObservableCollection<HeaderFilterItem>();
    private static readonly OrdinalStringComparer OrdinalStringComparer = new OrdinalStringComparer();
    public event EventHandler FilterChanged;

    public HeaderFilterContext(
        ObservableCollection<Apartment> source,
        string header,
        Func<Apartment, string> valueSelector)
    {
        _source = source;
        _valueSelector = valueSelector;
        Header = header;
        FilterToolTip = header;
        // Search and sort run on this view, leaving the underlying item list unchanged.
        ItemsView = new ListCollectionView(_items);
        ItemsView.Filter = SearchFilter;
        ItemsView.SortDescriptions.Add(new SortDescription(nameof(HeaderFilterItem.DisplayName), ListSortDirection.Ascending));
        // Any add, remove or reset in the source rebuilds the whole item list.
        _source.CollectionChanged += OnSourceCollectionChanged;
        RebuildItems();
    }

    public string Header { get; }

    private bool _hasFilters;
    public bool HasFilters
    {
        get => _hasFilters;
        private set
        {
            if (_hasFilters == value)
                return;

            _hasFilters = value;
            OnPropertyChanged(nameof(HasFilters));
        }
    }

    private string _filterToolTip;
    public string FilterToolTip
    {
        get => _filterToolTip;
        private set
        {
            if (_filterToolTip == value)
                return;

            _filterToolTip = value;
            OnPropertyChanged(nameof(FilterToolTip));
        }
    }
    
    private string _searchString;
    public string SearchString
    {
        get => _searchString;
        set
        {
            if (_searchString == value)
                return;

            _searchString = value;
            OnPropertyChanged(nameof(SearchString));
            ItemsView.Refresh();
        }
    }

    public ListCollectionView ItemsView { get; }

    /// <summary>
    /// Each read of these properties creates a new command object.
    /// </summary>
    public ICommand ApplyFilterCommand => new RelayCommand(() => SafeExecute.Execute(Apply));
    public ICommand CancelCommand => new RelayCommand(() => SafeExecute.Execute(() =>
    {
        foreach (HeaderFilterItem item in _items)
        {
            item.IsTempChecked = item.IsChecked;
        }
    }));
    public ICommand CheckAllCommand => new RelayCommand(() => SafeExecute.Execute(() => SetAllTempChecked(true)));
    public ICommand UncheckAllCommand => new RelayCommand(() => SafeExecute.Execute(() => SetAllTempChecked(false)));

    public bool IsAccepted(Apartment apartment)
    {
        // A null value counts as the empty string, as in RebuildItems, so apartments with no value
        // are matched by the empty-named item.
        return apartment != null &&
               !_excludedValues.Contains(_valueSelector(apartment) ?? string.Empty);
    }

    private void Apply()
    {
        // The set is rebuilt from the current items only. For example, items A (checked) and B
        // (unchecked) leave an exclusion set of just B.
        _excludedValues.Clear();

        foreach (var item in _items)
        {
            item.IsChecked = item.IsTempChecked;

            if (!item.IsChecked)
            {
                _excludedValues.Add(item.DisplayName);
            }
        }

        UpdateFilterState();
        FilterChanged?.Invoke(this, EventArgs.Empty);
    }

    private void SetAllTempChecked(bool isChecked)
    {
        foreach (var item in _items)
        {
            item.IsTempChecked = isChecked;
        }
    }

    private void OnSourceCollectionChanged(
        object sender,
        System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        RebuildItems();
    }

    private void RebuildItems()
    {
        var values = _source
            .Select(apartment => _valueSelector(apartment) ?? string.Empty)
            .Distinct()
            .ToList();

        // Items are recreated rather than updated, and each new item takes its checked state from
        // the exclusion set.
        _items.Clear();

        foreach (var value in values)
        {
            _items.Add(new HeaderFilterItem(value, !_excludedValues.Contains(value)));
        }

        UpdateFilterState();
    }

    private void UpdateFilterState()
    {
        var excludedSelectedValues = _items
            .Where(item => !item.IsChecked)
            .Select(item => item.DisplayName)
            .OrderBy(name => name, OrdinalStringComparer)
            .ToList();

        // For example, unchecked items B and A give the tooltip "A;\nB", sorted ordinally; with
        // nothing unchecked it shows the header.
        HasFilters = excludedSelectedValues.Count > 0;
        FilterToolTip = HasFilters
            ? $"{string.Join(";\n", excludedSelectedValues)}"
            : Header;
    }

    private bool SearchFilter(object item)
    {
        if (item is not HeaderFilterItem headerFilterItem)
            return false;

        // Everything stays visible while the search is empty, and an item with an empty name is
        // always shown.
        if (string.IsNullOrEmpty(SearchString) || string.IsNullOrEmpty(headerFilterItem.DisplayName))
            return true;

        return headerFilterItem.DisplayName.IndexOf(
            SearchString, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
