/*
 * Wraps a Revit category as an expandable tree node that keeps every child in AllItems and only
 * the currently shown children in DisplayItems. The check state is computed from all children, and
 * setting it pushes true or false down to the displayed ones. Colorization toggles displayed
 * children and reports whether any child is colored. HideMe and ShowMe remove or reinsert the node
 * in its parent's displayed list, and UnHideAllItems restores everything recursively. Element
 * wrappers entering DisplayItems are subscribed to, so their colorize changes surface as this
 * category's IsColorized change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using mprTagless.Interfaces;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;

namespace mprTagless.Models
{
    /// <summary>
    /// Модель категорий
    /// </summary>
    public class CategoryWrapper : ObservableObject, IExpandable
    {
        public CategoryWrapper(Category category)
        {
            BuiltInCategory = category.BuiltInCategory;
            Name = category.Name;
            DisplayItems = new ObservableCollection<ITreeViewItem>();

            // Handlers are attached only from Add notifications, so this subscription has to exist
            // before any child is added to DisplayItems.
            DisplayItems.CollectionChanged
                += DisplayItemsOnCollectionChanged;
        }

        public BuiltInCategory BuiltInCategory { get; }
        public IList<ITreeViewItem> AllItems { get; } = new List<ITreeViewItem>();

        public ObservableCollection<ITreeViewItem> DisplayItems { get; }

        public bool HasElements => DisplayItems.Count != 0;

        private bool? _isChecked;

        public bool? IsChecked
        {
            get
            {
                // The state is recomputed from AllItems on each read. For example, children [true,
                // true] give true, [true, false] give null, and an empty AllItems gives true
                // because All holds vacuously.
                if (AllItems.All(x => x.IsChecked == true))
                    _isChecked = true;
                else if (AllItems.All(x => x.IsChecked == false))
                    _isChecked = false;
                else
                    _isChecked = null;

                return _isChecked;
            }

            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                // A null (indeterminate) value is stored and announced but not pushed down. True
                // or false goes only to displayed children, so children hidden by a search keep
                // their own state.
                if (_isChecked.HasValue)
                {
                    foreach (var item in DisplayItems)
                    {
                        item.IsChecked = _isChecked;
                    }
                }

                OnPropertyChanged(nameof(IsChecked));
            }
        }
        
        /// <summary>
        /// This is false when no child is displayed, since Any over an empty list is false.
        /// </summary>
        public bool IsColorizeAvailable => DisplayItems.Any(x => x.IsColorizeAvailable);

        public bool IsColorized
        {
            get
            {
                // Any colored child in AllItems makes the category count as colored. The setter
                // below ignores assignments because the value is always derived.
                return AllItems.Any(x => x.IsColorized);
            }

            set { }
        }
        
        private bool _isExpanded;
        
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                OnPropertyChanged();
            }
        }

        public string Name { get; }

        public IExpandable ParentItem { get; set; }

        public void HideMe()
        {
            ParentItem?.DisplayItems.Remove(this);
        }

        /// <summary>
        /// Exposes the protected change notification so a child element wrapper can make bindings
        /// re-read this category's computed IsChecked.
        /// </summary>
        public void OnProperty(string propName)
        {
            OnPropertyChanged(propName);
        }
        /// <summary>
        /// Получить идентификаторы всех элементов
        /// </summary>
        public IEnumerable<ElementId> GetElementIds()
        {
            // Only displayed element wrappers whose elements are still valid in the document
            // contribute. The query is lazy and runs when it is enumerated.
            return DisplayItems
                .OfType<TaglessElementWrapper>()
                .Where(e => e.IsValidObject)
                .Select(e => e.Id);
        }

        public void ShowMe()
        {
            if (ParentItem == null)
                return;
            // The node is reinserted only if the parent really owns it in AllItems. It then asks
            // the parent to show itself too, so the chain of nodes up to the root becomes visible.
            if (ParentItem.AllItems.Contains(this))
            {
                if (!ParentItem.DisplayItems.Contains(this))
                {
                    var items = new List<ITreeViewItem>();
                    items.AddRange(ParentItem.DisplayItems);
                    items.Add(this);
                    // The displayed list is rebuilt because ObservableCollection has no sorted
                    // insert. For example, if the parent shows "B" and "D" and this node is "C",
                    // the result is B, C, D under ordinal comparison.
                    ParentItem.DisplayItems.Clear();
                    foreach (var item in items.OrderBy(i => i.Name, new OrdinalStringComparer()))
                    {
                        ParentItem.DisplayItems.Add(item);
                        ParentItem.ShowMe();
                    }
                }
                else
                {
                    ParentItem.ShowMe();
                }
            }
        }

        public void ToggleColorize()
        {
            // When any child is colored, only the colored displayed children are toggled, which
            // turns them off. Otherwise the uncolored ones are toggled on. For example, A colored
            // and B not gives IsColorized true, so only A is toggled and the category ends up
            // uncolored.
            var items = IsColorized
                ? DisplayItems.Where(x => x.IsColorized)
                : DisplayItems.Where(x => !x.IsColorized);

            foreach (var item in items)
            {
                item.ToggleColorize();
            }

            OnPropertyChanged(nameof(IsColorized));
        }

        public void UnHideAllItems()
        {
            // The list is restored in AllItems order, not sorted, and each expandable child is
            // un-hidden recursively.
            DisplayItems.Clear();
            foreach (var item in AllItems)
            {
                DisplayItems.Add(item);

                if (item is IExpandable expandable)
                    expandable.UnHideAllItems();
            }
        }
        
        private void DisplayItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only TaglessElementWrapper items are tracked. Handlers are added on Add and removed
            // on Remove notifications.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<TaglessElementWrapper>())
                {
                    item.PropertyChanged += TaglessElementWrapperOnPropertyChanged;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                foreach (var item in e.OldItems.OfType<TaglessElementWrapper>())
                {
                    item.PropertyChanged -= TaglessElementWrapperOnPropertyChanged;
                }
            }
        }

        private void TaglessElementWrapperOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A child's IsColorized change is re-raised as this category's IsColorized so bindings
            // re-read the aggregated value.
            if (e.PropertyName == nameof(TaglessElementWrapper.IsColorized))
                OnProperty(nameof(IsColorized));
        }
    }
}
