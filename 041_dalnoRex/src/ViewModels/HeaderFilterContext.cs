/*
 * Keeps a checklist of the distinct values that one property takes across a collection of table
 * parameters, and writes each item's checked state back to a second, visibility property of those
 * parameters. Both properties are reached by reflection, using the names given to the constructor.
 * Each item holds the parameters that share its value. The source collection's add and remove
 * events, plus each parameter's PropertyChanged, keep the items in step, and any item left with no
 * parameters is dropped. Checking works in two phases: the commands edit IsTempChecked, Apply
 * copies that into IsChecked and sets visibility, and Cancel reverts the pending state.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using dalnoRex.Models;
using dalnoRex.Models.ParameterModels;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

namespace dalnoRex.ViewModels
{
    public class HeaderFilterContext : ObservableObject
    {
        /// <summary>
        /// Only the Add and Remove actions of this collection are handled. Parameters already in it
        /// when the context is built produce no items, because the constructor does not scan its
        /// contents.
        /// </summary>
        private readonly ObservableCollection<BaseTableParameter> _sourceParameterModelCollection;
        private readonly ObservableCollection<HeaderFilterItem> _items;
        private readonly string _valuePropertyName;
        private readonly string _visiblePropertyName;
        /// <summary>
        /// When true, the value is split on ';' and each trimmed part becomes its own item, so one
        /// parameter can belong to several items at once.
        /// </summary>
        private readonly bool _valueHasStringList;

        private string _header;
        private string _searchString;
        private bool _hasFilters;

        private string _filterToolTip;
        /// <summary>
        /// Holds references to the item objects, not copies. CacheState fills it and
        /// RestoreStateFromCache reads it and then clears it.
        /// </summary>
        private List<HeaderFilterItem> _cachedItems;

        public HeaderFilterContext(
            ObservableCollection<BaseTableParameter> sourceParameterModelCollection,
            string header,
            string valuePropertyName,
            string visiblePropertyName,
            bool valueHasStringList = false)
        {
            _sourceParameterModelCollection = sourceParameterModelCollection;
            _valuePropertyName = valuePropertyName;
            _visiblePropertyName = visiblePropertyName;
            _valueHasStringList = valueHasStringList;

            _items = new ObservableCollection<HeaderFilterItem>();
            _sourceParameterModelCollection.CollectionChanged += SourceParameterModelCollectionOnCollectionChanged;
            // Hooking each added item lets a change to its IsChecked recompute HasFilters and
            // FilterToolTip.
            _items.CollectionChanged += ItemsOnCollectionChanged;
            Header = header;

            // Live sorting keeps the DisplayName order as items arrive, and Filter hides items
            // that do not match SearchString.
            ItemsView = new ListCollectionView(_items)
            {
                Filter = Filter,
                IsLiveSorting = true,
                SortDescriptions =
                {
                    new SortDescription("DisplayName", ListSortDirection.Ascending)
                }
            };
        }

        public string FilterToolTip
        {
            get => _filterToolTip;
            set
            {
                _filterToolTip = value;
                OnPropertyChanged(nameof(FilterToolTip));
            }
        }

        public bool HasFilters
        {
            get => _hasFilters;
            set
            {
                _hasFilters = value;
                OnPropertyChanged(nameof(HasFilters));
            }
        }

        public string Header
        {
            get => _header;
            set
            {
                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        public string SearchString
        {
            get => _searchString;
            set
            {
                if (_searchString == value)
                    return;
                _searchString = value;
                OnPropertyChanged(nameof(SearchString));
                // The view cannot observe SearchString, so Refresh is needed to run Filter again
                // over every item.
                ItemsView.Refresh();
            }
        }

        public ListCollectionView ItemsView { get; }

        /// <summary>
        /// Each read of this property builds a new command instance.
        /// </summary>
        public System.Windows.Input.ICommand ApplyFilterCommand => new RelayCommand(Apply);

        /// <summary>
        /// Discards pending edits by copying each item's committed IsChecked back into
        /// IsTempChecked. Parameter visibility is not touched.
        /// </summary>
        public System.Windows.Input.ICommand CancelCommand => new RelayCommand(
            () =>
            {
                foreach (var item in _items)
                {
                    item.IsTempChecked = item.IsChecked;
                }
            });

        /// <summary>
        /// Changes only the pending state; nothing reaches the parameters until Apply runs.
        /// </summary>
        public System.Windows.Input.ICommand CheckAllCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            foreach (var item in _items)
            {
                item.IsTempChecked = true;
            }
        }));

        public System.Windows.Input.ICommand UncheckAllCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            foreach (var item in _items)
            {
                item.IsTempChecked = false;
            }
        }));

        /// <summary>
        /// Must run before RestoreStateFromCache, which reads this snapshot.
        /// </summary>
        public void CacheState()
        {
            _cachedItems = _items.ToList();
        }

        /// <summary>
        /// Items that were unchecked when the cache was taken are matched by DisplayName among the
        /// current items and have their pending check cleared. Every item is then committed. For
        /// example, if "A" was unchecked in the cache and a new "A" item now exists, the new item
        /// ends up unchecked, while other items keep their current IsTempChecked.
        /// </summary>
        public void RestoreStateFromCache()
        {
            var uncheckedItems = _cachedItems.Where(i => !i.IsChecked);

            foreach (var cachedItem in uncheckedItems)
            {
                var findedItem = _items.FirstOrDefault(i => i.DisplayName == cachedItem.DisplayName);
                if (findedItem != null)
                    findedItem.IsTempChecked = false;
            }

            Apply();

            _cachedItems = null;
        }

        private void Apply()
        {
            // Each parameter collects the states of all items it belongs to, and visibility is set
            // only when those states agree. A parameter in checked "A" and unchecked "B" gets
            // [true, false], which has two distinct values, so it is left unchanged. A parameter
            // only in "A" gets [true] and is made visible.
            Dictionary<BaseTableParameter, List<bool>> dictionary = new Dictionary<BaseTableParameter, List<bool>>();

            foreach (var item in _items)
            {
                item.IsChecked = item.IsTempChecked;
                foreach (BaseTableParameter sourceParameter in item.SourceCollection)
                {
                    // Parameters are used as dictionary keys through their own Equals and
                    // GetHashCode.
                    if (dictionary.TryGetValue(sourceParameter, out var value))
                        value.Add(item.IsChecked);
                    else
                        dictionary[sourceParameter] = new List<bool>(1) { item.IsChecked };
                }
            }

            // Если для одного параметра только одна группа и она одна, то применяем отображение
            // Если одна группа и она false, значит скрываем
            // Если значений больше, значит в общей группе другие уже меняли
            // Если же значение одно и оно true, значит параметр в группе, которую включили
            foreach (var pair in dictionary.Where(pair => pair.Value.Distinct().Count() == 1))
            {
                // Свойство может быть не задано
                pair.Key.GetType().GetProperty(_visiblePropertyName)?.SetValue(pair.Key, pair.Value.First());
            }
        }

        /// <summary>
        /// On Add, empty items are pruned after every parameter, since one parameter may leave
        /// behind items with no sources. On Remove, every item that contains the parameter is
        /// updated, and items left without sources are dropped.
        /// </summary>
        private void SourceParameterModelCollectionOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var newItem in e.NewItems.OfType<BaseTableParameter>())
                {
                    // If the property is missing or its value is null, the value becomes an empty
                    // string, which yields an item with an empty DisplayName.
                    string value = newItem.GetType().GetProperty(_valuePropertyName)?.GetValue(newItem)?.ToString()
                                   ?? string.Empty;
                    // Свойства стадия, группа и габаритный могут иметь несколько значений
                    if (_valueHasStringList && !string.IsNullOrEmpty(value))
                    {
                        // For example, "S1; S2" puts the parameter into items "S1" and "S2".
                        foreach (var valueItem in value.Split(';'))
                        {
                            SetOrCreateFilterItem(newItem, valueItem.Trim());
                        }
                    }
                    else
                    {
                        SetOrCreateFilterItem(newItem, value);
                    }

                    // This subscription lets later edits of the value property move the parameter
                    // between items.
                    newItem.PropertyChanged += ParameterOnPropertyChanged;

                    var removeItems = _items.Where(i => !i.SourceCollection.Any()).ToList();
                    foreach (var rItem in removeItems)
                    {
                        _items.Remove(rItem);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                var removed = e.OldItems.OfType<BaseTableParameter>();
                foreach (var parameter in removed)
                {
                    // ToList takes a snapshot because items may be removed from _items inside the
                    // loop.
                    foreach (var item in _items.Where(i => i.SourceCollection.Contains(parameter)).ToList())
                    {
                        item.SourceCollection.Remove(parameter);
                        if (!item.SourceCollection.Any())
                            _items.Remove(item);
                    }
                }
            }
        }

        private void ItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (HeaderFilterItem newItem in e.NewItems.OfType<HeaderFilterItem>())
                {
                    newItem.PropertyChanged += FilterItemOnPropertyChanged;
                }
            }
        }

        private bool Filter(object p)
        {
            var headerFilterItem = (HeaderFilterItem)p;
            // An empty search, or an item with an empty name, always passes the filter.
            if (string.IsNullOrEmpty(SearchString) || string.IsNullOrEmpty(headerFilterItem.DisplayName))
                return true;

            // The setting is read on every call, so a change takes effect at the next Refresh.
            if (Interop.CommonSettings.CaseSensetiveSearch)
                return headerFilterItem.DisplayName.IndexOf(SearchString, System.StringComparison.Ordinal) >= 0;

            return headerFilterItem.DisplayName.IndexOf(SearchString, System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Recomputes HasFilters after any item property change. The tooltip lists the unchecked
        /// names joined by ";\n", so unchecked "A" and "B" give "A;\nB".
        /// </summary>
        private void FilterItemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(HeaderFilterItem.IsChecked))
            {
                HasFilters = !_items.All(i => i.IsChecked);
                if (HasFilters)
                {
                    FilterToolTip = string.Join(";\n", _items.Where(i => !i.IsChecked).Select(i => i.DisplayName));
                }
            }

            HasFilters = !_items.All(i => i.IsChecked);
            if (HasFilters)
            {
                FilterToolTip = string.Join(";\n", _items.Where(i => !i.IsChecked).Select(i => i.DisplayName));
            }
        }

        private void ParameterOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is BaseTableParameter parameter && e.PropertyName == _valuePropertyName)
            {
                string value = parameter.GetType().GetProperty(_valuePropertyName)?.GetValue(parameter)?.ToString()
                               ?? string.Empty;
                // Свойства стадия, группа и габаритный могут иметь несколько значений
                if (_valueHasStringList && !string.IsNullOrEmpty(value))
                {
                    var values = value.Split(';').Select(v => v.Trim()).ToList();
                    // The first part goes through UpdateFilterItem, which strips the parameter
                    // from every item. The other parts are added only after that, so the stripping
                    // does not remove them again.
                    UpdateFilterItem(parameter, values[0]);
                    foreach (var valueItem in values.Skip(1))
                    {
                        // Unlike SetOrCreateFilterItem, joining an existing item here leaves the
                        // parameter's visibility unchanged.
                        var finded = _items.FirstOrDefault(i => i.DisplayName == valueItem);
                        if (finded == null)
                            _items.Add(new HeaderFilterItem(valueItem, parameter));
                        else if (!finded.SourceCollection.Contains(parameter))
                            finded.SourceCollection.Add(parameter);
                    }
                }
                else
                {
                    UpdateFilterItem(parameter, value);
                }
            }
        }

        /// <summary>
        /// For a value that already has an item, the parameter's visibility is set to that item's
        /// IsChecked before it joins, so it matches the filter that is already in force.
        /// </summary>
        private void SetOrCreateFilterItem(BaseTableParameter parameter, string newItemValue)
        {
            var finded = _items.FirstOrDefault(i => i.DisplayName == newItemValue);
            if (finded == null)
            {
                _items.Add(new HeaderFilterItem(newItemValue, parameter));
            }
            else
            {
                // Свойство может быть не задано
                parameter.GetType().GetProperty(_visiblePropertyName)?.SetValue(parameter, finded.IsChecked);
                finded.SourceCollection.Add(parameter);
            }
        }

        /// <summary>
        /// The parameter is first removed from every item and then added to the item for its new
        /// value. With a string list this runs for the first part only; the caller adds the other
        /// parts afterwards.
        /// </summary>
        private void UpdateFilterItem(BaseTableParameter newItem, string newItemValue)
        {
            // The target item is looked up before stripping. If this parameter was its only
            // source, it is emptied but then refilled below before pruning, so it survives.
            HeaderFilterItem finded = _items.FirstOrDefault(i => i.DisplayName == newItemValue);
            foreach (var item in _items)
            {
                // ToList copies the sources so that removing from them during the loop is allowed.
                foreach (BaseTableParameter p in item.SourceCollection.ToList())
                {
                    if (p.Equals(newItem))
                        item.SourceCollection.Remove(newItem);
                }
            }

            if (finded == null)
            {
                _items.Add(new HeaderFilterItem(newItemValue, newItem));
            }
            else
            {
                finded.SourceCollection.Add(newItem);
            }

            // Pruning runs last, so only items that are still empty after the re-add are dropped.
            foreach (var removeItem in _items.Where(i => !i.SourceCollection.Any()).ToList())
            {
                _items.Remove(removeItem);
            }
        }
    }
}
