/*
 * Builds a tree node for a browser list that holds views and nested groups and keeps a three-state
 * check mark in step with its children. Setting IsSelected pushes the value down through every
 * child. Child IsSelected notifications are hooked up as items are added, and they travel back up
 * to recompute the tri-state without running the setter again. Visibility is derived from the
 * children, and its change notifications are forwarded upward the same way.
 */
namespace belviRex.Models.Views
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using ModPlusAPI.IO;
    using ModPlusAPI.Mvvm;

    public class BrowserGroup : ObservableObject, IBrowserItem
    {
        private bool _isExpanded = true;
        private bool? _isSelected = false;

        /// <summary>
        /// CollectionChanged is hooked before any item is added, so each child added later is
        /// subscribed for selection and visibility notifications.
        /// </summary>
        public BrowserGroup(string name, BrowserGroup parentGroup, int level)
        {
            Name = name;
            ParentGroup = parentGroup;
            Level = level;
            SubItems = new ObservableCollection<IBrowserItem>();
            SubItems.CollectionChanged += SubItemsOnCollectionChanged;
        }

        public string Name { get; }
        
        public BrowserGroup ParentGroup { get; }
        
        public int Level { get; }
        
        public ObservableCollection<IBrowserItem> SubItems { get; private set; }
        
        public bool IsExpanded
        {
            get => _isExpanded;
            set { _isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }
        
        public bool? IsSelected
        {
            get => _isSelected;
            set
            {
                // A null assignment becomes false, so the setter never stores the indeterminate
                // state; only child changes produce null.
                if (value == null)
                    value = false;
                
                _isSelected = value;
                
                foreach (var browserItem in SubItems)
                {
                    if (browserItem is BrowserGroup browserGroup)
                    {
                        // The handler is detached while the child changes so each child's
                        // notification does not make this group recount its children mid-loop; a
                        // single notification is raised at the end instead.
                        browserGroup.PropertyChanged -= BrowserViewOnPropertyChanged;
                        browserGroup.IsSelected = value;
                        browserGroup.PropertyChanged += BrowserViewOnPropertyChanged;
                    }
                    else if (browserItem is BrowserView browserView)
                    {
                        browserView.PropertyChanged -= BrowserViewOnPropertyChanged;
                        browserView.IsSelected = value == true;
                        browserView.PropertyChanged += BrowserViewOnPropertyChanged;
                    }
                }

                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsVisible
        {
            // Derived from the children: an empty group, or one with no visible child, is hidden,
            // and assignments are ignored.
            get => SubItems.Any(i => i.IsVisible);
            set { }
        }

        public void Sort(SortOrder sortOrder)
        {
            if (SubItems.Any())
            {
                // The first item decides the kind of list. Views are ordered by name in the
                // requested direction with OrdinalStringComparer. Otherwise groups are sorted
                // recursively first and then ordered by name ascending. Existing items keep their
                // subscriptions because handlers are attached to the items, not to the collection.
                if (SubItems.First() is BrowserView)
                {
                    SubItems = sortOrder == SortOrder.Ascending
                        ? new ObservableCollection<IBrowserItem>(
                            SubItems.OfType<BrowserView>().OrderBy(s => s.Name, new OrdinalStringComparer()))
                        : new ObservableCollection<IBrowserItem>(
                            SubItems.OfType<BrowserView>().OrderByDescending(s => s.Name, new OrdinalStringComparer()));
                }
                else
                {
                    var list = SubItems.OfType<BrowserGroup>().ToList();
                    list.ForEach(g => g.Sort(sortOrder));
                    SubItems = new ObservableCollection<IBrowserItem>(
                        list.OrderBy(g => g.Name, new OrdinalStringComparer()));
                }

                // The replacement collection needs the handler again so items added after sorting
                // get subscribed, and SubItems is announced as changed because the property now
                // refers to a new collection.
                SubItems.CollectionChanged += SubItemsOnCollectionChanged;
                OnPropertyChanged(nameof(SubItems));
            }
        }

        /// <summary>
        /// Walks the tree depth first, lazily yielding the views of nested groups in the current
        /// SubItems order.
        /// </summary>
        public IEnumerable<BrowserView> GetViews()
        {
            foreach (var browserItem in SubItems)
            {
                if (browserItem is BrowserGroup subGroup)
                {
                    foreach (var browserView in subGroup.GetViews())
                    {
                        yield return browserView;
                    }
                }
                else if (browserItem is BrowserView browserView)
                {
                    yield return browserView;
                }
            }
        }

        private void SubItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (var view in e.NewItems.OfType<BrowserView>())
                {
                    view.PropertyChanged += BrowserViewOnPropertyChanged;
                }
                foreach (var item in e.NewItems.OfType<BrowserGroup>())
                {
                    item.PropertyChanged += BrowserViewOnPropertyChanged;
                }
            }
        }

        private void BrowserViewOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                // Children are tallied as selected or not selected, and a group child in the null
                // state counts in neither tally. Example: two selected views plus one
                // indeterminate group gives 2 selected and 0 not selected out of 3, so this group
                // becomes null. With no children, 0 equals Count and the group reads false.
                var countSelected = SubItems.OfType<BrowserView>().Count(s => s.IsSelected);
                countSelected += SubItems.OfType<BrowserGroup>().Count(s => s.IsSelected == true);
                var countNotSelected = SubItems.OfType<BrowserView>().Count(s => !s.IsSelected);
                countNotSelected += SubItems.OfType<BrowserGroup>().Count(s => s.IsSelected == false);

                // The field is written directly rather than through the setter, which would push
                // the value back down and overwrite the children's mixed state.
                if (countNotSelected == SubItems.Count)
                    _isSelected = false;
                else if (countSelected == SubItems.Count)
                    _isSelected = true;
                else
                    _isSelected = null;

                // Raising IsSelected lets this group's parent recount in turn, so a change
                // propagates up to the root.
                OnPropertyChanged("IsSelected");
            }
            else if(e.PropertyName == "IsVisible")
            {
                OnPropertyChanged("IsVisible");
            }
        }
    }
}
