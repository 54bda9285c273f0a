/*
 * Keeps the set of categories currently involved and exposes, as a read-only observable list, only
 * the parameters that every one of them has, matched through RevitParameter.SameTo. Each public
 * method runs through the assigned Dispatcher and under one lock that is also registered with WPF
 * for collection synchronization, so Dispatcher must be set before any call. Add and Remove
 * rebuild the list at once unless an update scope is open. BeginUpdate and EndUpdate nest through
 * a counter, and the rebuild runs once when the outermost scope ends.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Threading;
using ModPlusAPI.Mvvm;

namespace mprContextFilter.Models
{
    /// <summary>
    /// Содержит общие параметры для всех категорий
    /// </summary>
    public class SameParametersStorage : ObservableObject
    {
        /// <summary>
        /// One lock guards both collections and the scope counter.
        /// </summary>
        private readonly object _collectionsLock = new();
        private readonly HashSet<RevitCategory> _revitCategories;
        private readonly ObservableCollection<SameRevitParameter> _parameters;
        /// <summary>
        /// Depth of nested BeginUpdate calls; rebuilds are deferred while it is above zero.
        /// </summary>
        private int _updateScopeCount;

        public SameParametersStorage()
        {
            _revitCategories = new HashSet<RevitCategory>();
            BindingOperations.EnableCollectionSynchronization(_revitCategories, _collectionsLock);
            _parameters = new ObservableCollection<SameRevitParameter>();
            BindingOperations.EnableCollectionSynchronization(_parameters, _collectionsLock);
            Parameters = new ReadOnlyObservableCollection<SameRevitParameter>(_parameters);
        }

        public Dispatcher Dispatcher { get; set; }

        public ReadOnlyObservableCollection<SameRevitParameter> Parameters { get; }

        /// <summary>
        /// The common parameters are shown only when more than one category is present.
        /// </summary>
        public bool IsVisible => _revitCategories.Count > 1;

        public void BeginUpdate() => Dispatcher.Invoke(() =>
        {
            lock (_collectionsLock)
            {
                _updateScopeCount++;
            }
        });

        public void EndUpdate() => Dispatcher.Invoke(() =>
        {
            lock (_collectionsLock)
            {
                // An EndUpdate without a matching BeginUpdate is ignored, so the counter never
                // goes below zero.
                if (_updateScopeCount == 0)
                    return;
                _updateScopeCount--;
                // E.g. two BeginUpdate calls then one EndUpdate leave 1 and return; the second
                // EndUpdate reaches 0 and rebuilds.
                if (_updateScopeCount > 0)
                    return;
                OnPropertyChanged("IsVisible");
                FillParameters();
            }
        });

        public void Add(RevitCategory revitCategory) => Dispatcher.Invoke(() =>
        {
            lock (_collectionsLock)
            {
                // Adding a category already in the set returns false and causes no rebuild.
                if (_revitCategories.Add(revitCategory))
                {
                    if (_updateScopeCount > 0)
                        return;
                    OnPropertyChanged("IsVisible");
                    FillParameters();
                }
            }
        });

        public void Remove(RevitCategory revitCategory) => Dispatcher.Invoke(() =>
        {
            lock (_collectionsLock)
            {
                if (_revitCategories.Remove(revitCategory))
                {
                    if (_updateScopeCount > 0)
                        return;
                    OnPropertyChanged("IsVisible");
                    FillParameters();
                }
            }
        });

        public void Clear() => Dispatcher.Invoke(() =>
        {
            lock (_collectionsLock)
            {
                _parameters.Clear();
                _revitCategories.Clear();
                // Resets the counter, discarding any open update scopes; no rebuild is needed
                // because no categories remain.
                _updateScopeCount = 0;
                OnPropertyChanged("IsVisible");
            }
        });

        /// <summary>
        /// Called while the caller already holds the lock; C# locks are reentrant, so the nested
        /// locks here do not block.
        /// </summary>
        private void FillParameters()
        {
            lock (_collectionsLock)
            {
                _parameters.Clear();
            }

            var commonParameters = new List<SameRevitParameter>();
            // Each parameter joins the first bucket whose reference parameter it matches, or
            // starts a new one; a category whose Parameters are still empty adds nothing.
            foreach (var revitCategory in _revitCategories)
            {
                foreach (var parameter in revitCategory.Parameters)
                {
                    var add = false;
                    foreach (var sameRevitParameter in commonParameters)
                    {
                        if (sameRevitParameter.TryAdd(parameter))
                        {
                            add = true;
                            break;
                        }
                    }
                    if (!add)
                        commonParameters.Add(new SameRevitParameter(parameter));
                }
            }

            lock (_collectionsLock)
            {
                foreach (var commonParameter in commonParameters)
                {
                    // Keeps a bucket only when its size equals the category count, e.g. with three
                    // categories a parameter found in all three is kept and one found in two is
                    // dropped.
                    if (commonParameter.GetCount() == _revitCategories.Count)
                        _parameters.Add(commonParameter);
                }
            }
        }
    }
}
