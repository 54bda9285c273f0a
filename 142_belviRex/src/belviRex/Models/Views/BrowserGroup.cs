/*
 * Models a folder node in a tree of views, holding child groups and views in an observable
 * collection and keeping a three-state selection in step with them. Setting IsSelected pushes the
 * value down to every child. Child IsSelected changes flow back up through PropertyChanged
 * handlers, which recount the children and set this group to true, false or null. Handlers are
 * attached to children as they are added to SubItems, and visibility changes are relayed upward
 * the same way. Sort rebuilds SubItems in name order, recursing into child groups first.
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

    /// <summary>
    /// Group
    /// </summary>
    public class BrowserGroup : ObservableObject, IBrowserItem
    {
        private bool _isExpanded = true;

        /// <summary>
        /// Null means some but not all children are selected; only BrowserViewOnPropertyChanged
        /// stores null, because the public setter turns null into false.
        /// </summary>
        private bool? _isSelected = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="BrowserGroup"/> class.
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="parentGroup">Parent group</param>
        /// <param name="level">Level</param>
        public BrowserGroup(string name, BrowserGroup? parentGroup, int level)
        {
            Name = name;
            ParentGroup = parentGroup;
            Level = level;
            SubItems = new ObservableCollection<IBrowserItem>();
            // Subscribing here makes each child added later report its IsSelected and IsVisible
            // changes to this group.
            SubItems.CollectionChanged += SubItemsOnCollectionChanged;
        }

        /// <inheritdoc />
        public string Name { get; }

        /// <inheritdoc />
        public BrowserGroup? ParentGroup { get; }

        /// <inheritdoc />
        public int Level { get; }

        /// <inheritdoc />
        public ObservableCollection<IBrowserItem> SubItems { get; private set; }

        /// <inheritdoc />
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // Raises PropertyChanged even when the value is unchanged.
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        /// <inheritdoc />
        public bool? IsSelected
        {
            get => _isSelected;
            set
            {
                // A null request is treated as deselect, so a cascade from above never pushes the
                // mixed state into children.
                if (!value.HasValue)
                    value = false;

                _isSelected = value;

                foreach (var subItem in SubItems)
                {
                    switch (subItem)
                    {
                        case BrowserGroup group:
                            // The handler is detached around the write so the child's own
                            // notification does not make this group recount mid-cascade and
                            // overwrite _isSelected; it is reattached right after. A child group
                            // repeats the same cascade down its own children.
                            group.PropertyChanged -= BrowserViewOnPropertyChanged;
                            group.IsSelected = value;
                            group.PropertyChanged += BrowserViewOnPropertyChanged;

                            break;
                        case BrowserView view:
                            view.PropertyChanged -= BrowserViewOnPropertyChanged;
                            view.IsSelected = value.HasValue && value.Value;
                            view.PropertyChanged += BrowserViewOnPropertyChanged;

                            break;
                    }
                }

                // Raised once after all children are set, which lets this group's parent recount
                // its own state.
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <inheritdoc />
        public bool IsVisible
        {
            // A group is visible when at least one child is; an empty group is never visible, and
            // the value cannot be set directly.
            get => SubItems.Any(i => i.IsVisible);
            set => throw new System.NotSupportedException();
        }

        /// <summary>
        /// Сортирует предметы
        /// </summary>
        /// <param name="sortOrder">Порядок сортировки</param>
        public void Sort(SortOrder sortOrder)
        {
            if (SubItems.Any())
            {
                // The first child decides whether the children are treated as views or as groups,
                // and the rebuilt collection keeps only items of that type.
                if (SubItems.First() is BrowserView)
                {
                    // The collection is replaced, so the change handler is attached to the new
                    // collection below.
                    SubItems = sortOrder == SortOrder.Ascending ?
                        new ObservableCollection<IBrowserItem>(SubItems
                            .OfType<BrowserView>()
                            .OrderBy(s => s.Name, new OrdinalStringComparer()))
                        : new ObservableCollection<IBrowserItem>(SubItems
                            .OfType<BrowserView>()
                            .OrderByDescending(s => s.Name, new OrdinalStringComparer()));
                }
                else
                {
                    var groups = SubItems
                        .OfType<BrowserGroup>()
                        .ToList();

                    // Each child group sorts its own children first; the groups themselves are
                    // then ordered ascending by name whatever sortOrder is.
                    groups.ForEach(g => g.Sort(sortOrder));

                    SubItems = new ObservableCollection<IBrowserItem>(groups
                        .OrderBy(g => g.Name,
                            new OrdinalStringComparer()));
                }

                // Children keep the handlers attached when they were first added, because building
                // a collection from a sequence raises no Add events; this subscription covers
                // items added to the new collection later. The SubItems notification tells
                // bindings the collection instance changed.
                SubItems.CollectionChanged += SubItemsOnCollectionChanged;
                OnPropertyChanged(nameof(SubItems));
            }
        }

        /// <summary>
        /// Виды в группе
        /// </summary>
        public IEnumerable<BrowserView> GetViews()
        {
            // Walks the tree depth first and lazily, yielding views in SubItems order, with a
            // nested group's views yielded where that group stands.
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
        
        private void SubItemsOnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add events attach handlers; other actions such as Remove or Reset are not
            // handled here.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (var browserView in e.NewItems.OfType<BrowserView>())
                {
                    browserView.PropertyChanged += BrowserViewOnPropertyChanged;
                }

                foreach (var group in e.NewItems.OfType<BrowserGroup>())
                {
                    group.PropertyChanged += BrowserViewOnPropertyChanged;
                }
            }
        }

        private void BrowserViewOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsSelected))
            {
                // Mixed-state groups count as neither selected nor unselected. Example: two
                // selected views and one mixed group give selectedCount 2 and notSelectedCount 0
                // against Count 3, so the result is null. With no children, notSelectedCount 0
                // equals Count 0 and the result is false.
                var selectedCount = SubItems.OfType<BrowserView>().Count(s => s.IsSelected);
                selectedCount += SubItems.OfType<BrowserGroup>().Count(s => s.IsSelected.HasValue && s.IsSelected.Value);

                var notSelectedCount = SubItems.OfType<BrowserView>().Count(s => !s.IsSelected);
                notSelectedCount += SubItems.OfType<BrowserGroup>().Count(s => s.IsSelected.HasValue && !s.IsSelected!.Value);

                // Writes the field, not the property, so the recount does not cascade back down
                // into the children.
                if (notSelectedCount == SubItems.Count)
                    _isSelected = false;
                else if (selectedCount == SubItems.Count)
                    _isSelected = true;
                else
                    _isSelected = null;

                // This group's parent listens to this event, so the recount climbs the tree one
                // level at a time.
                OnPropertyChanged(nameof(IsSelected));
            }
            else if (e.PropertyName == nameof(IsVisible))
            {
                // Relays visibility changes so each ancestor re-evaluates its derived IsVisible.
                OnPropertyChanged(nameof(IsVisible));
            }
        }
    }
}
