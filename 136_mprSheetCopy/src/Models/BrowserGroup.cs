/*
 * Forms a node of the sheet-selection tree whose three-state check mark and visibility follow its
 * children. Checking a group pushes the state down to every child. Each child's IsChecked or
 * IsVisible change flows back up through a handler that is attached when the child is added to
 * SubItems. Each group raises its own PropertyChanged after recomputing, so changes climb level by
 * level to the root. SortSheets reorders the tree recursively by replacing SubItems collections.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;

namespace mprSheetCopy.Models;

/// <summary>
/// Группа в окне выбора листов
/// </summary>
public class BrowserGroup : ObservableObject, IBrowserItem
{
    private bool _isVisible = true;
    private bool? _checked = false;
    private bool _isExpanded;
    private ObservableCollection<IBrowserItem> _subItems;

    /// <summary>
    /// Инициализация нового экземпляра класса <see cref="BrowserGroup"/>
    /// </summary>
    public BrowserGroup(string name, BrowserGroup parentGroup, int level)
    {
        Name = name;
        ParentGroup = parentGroup;
        Level = level;
        // Assigned through the private setter so the collection-changed handler is in place before
        // any child is added; otherwise added children would never be watched.
        SubItems = new ObservableCollection<IBrowserItem>();
    }

    /// <inheritdoc />
    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            if (value == _isVisible)
                return;
            _isVisible = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Display name
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Родительская группа
    /// </summary>
    public BrowserGroup ParentGroup { get; }

    /// <summary>
    /// Level
    /// </summary>
    public int Level { get; }

    /// <summary>
    /// Sheet collection id
    /// </summary>
    public ElementId SheetCollectionId { get; set; }

    /// <summary>
    /// Assembly id
    /// </summary>
    public ElementId AssemblyId { get; set; }

    /// <summary>
    /// Группа с созданными комплектами листов
    /// </summary>
    public bool IsSheetCollection => SheetCollectionId != null && SheetCollectionId != ElementId.InvalidElementId;

    /// <summary>
    /// Группа со сборками листов
    /// </summary>
    public bool IsAssembly => AssemblyId != null && AssemblyId != ElementId.InvalidElementId;

    /// <summary>
    /// Подэлементы
    /// </summary>
    public ObservableCollection<IBrowserItem> SubItems
    {
        get => _subItems;
        private set
        {
            // Moves the Add handler from the old collection to the new one. Children already added
            // keep their own PropertyChanged subscriptions, since a re-sorted collection holds the
            // same objects.
            if (_subItems != null)
                _subItems.CollectionChanged -= SubItemsOnCollectionChanged;
            _subItems = value;
            if (_subItems != null)
                _subItems.CollectionChanged += SubItemsOnCollectionChanged;
        }
    }

    /// <summary>
    /// IsChecked
    /// </summary>
    public bool? IsChecked
    {
        get => _checked;
        set
        {
            // A null from the view is stored as false, but the raw value goes to child groups,
            // which store it as false too; sheets get true only for true.
            _checked = value ?? false;
            foreach (var item in SubItems)
            {
                if (item is BrowserGroup browserGroup)
                {
                    // The handler is detached while the child changes so each child's notification
                    // does not recompute this group's state mid-loop; the final OnPropertyChanged
                    // reports the pushed value once.
                    browserGroup.PropertyChanged -= BrowserSheetOnPropertyChanged;
                    browserGroup.IsChecked = value;
                    browserGroup.PropertyChanged += BrowserSheetOnPropertyChanged;
                }
                else if (item is BrowserSheet browserSheet)
                {
                    browserSheet.PropertyChanged -= BrowserSheetOnPropertyChanged;
                    browserSheet.IsChecked = value == true;
                    browserSheet.PropertyChanged += BrowserSheetOnPropertyChanged;
                }
            }

            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Expandable
    /// </summary>
    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            _isExpanded = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Сортировка листов группы
    /// </summary>
    /// <param name="sortOrder">Направление сортировки</param>
    public void SortSheets(SortOrder sortOrder)
    {
        if (!SubItems.Any())
            return;
        // The first item decides the branch: sheets are ordered by SheetNumber in the given
        // direction, while child groups are sorted recursively and then always ordered ascending
        // by Name.
        if (SubItems.First() is BrowserSheet)
        {
            SubItems = sortOrder == SortOrder.Ascending
                ? new ObservableCollection<IBrowserItem>(SubItems
                    .OfType<BrowserSheet>().OrderBy(s => s.SheetNumber, new OrdinalStringComparer()))
                : new ObservableCollection<IBrowserItem>(SubItems
                    .OfType<BrowserSheet>().OrderByDescending(s => s.SheetNumber, new OrdinalStringComparer()));
        }
        else
        {
            var subGroups = SubItems.OfType<BrowserGroup>().ToList();
            subGroups.ForEach(g => g.SortSheets(sortOrder));
            SubItems = new ObservableCollection<IBrowserItem>(
                subGroups.OrderBy(g => g.Name, new OrdinalStringComparer()));
        }
    }

    private void SubItemsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
        {
            foreach (var sheet in e.NewItems.OfType<BrowserSheet>())
            {
                sheet.PropertyChanged += BrowserSheetOnPropertyChanged;
            }

            foreach (var group in e.NewItems.OfType<BrowserGroup>())
            {
                group.PropertyChanged += BrowserSheetOnPropertyChanged;
            }

            ChangeIsCheckedBySubItems();
        }
    }

    private void BrowserSheetOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(IsVisible))
        {
            // A group is visible while at least one child is; setting IsVisible raises this
            // group's event, which the parent group handles in turn.
            IsVisible = SubItems.Any(s => s.IsVisible);
        }
        else if (e.PropertyName == nameof(IsChecked))
        {
            ChangeIsCheckedBySubItems();
        }
    }

    private void ChangeIsCheckedBySubItems()
    {
        // Groups in the null state count toward neither total. Example with three sheets, two
        // checked: counts are 2 and 1, neither equals 3, so the state is null. An empty group
        // gives 0 == 0 and is unchecked.
        var countCheck = SubItems.OfType<BrowserSheet>().Count(s => s.IsChecked);
        countCheck += SubItems.OfType<BrowserGroup>().Count(s => s.IsChecked == true);
        var countNotCheck = SubItems.OfType<BrowserSheet>().Count(s => !s.IsChecked);
        countNotCheck += SubItems.OfType<BrowserGroup>().Count(s => s.IsChecked == false);

        // The field is set directly rather than through IsChecked so the result is not pushed back
        // down to the children.
        if (countNotCheck == SubItems.Count)
            _checked = false;
        else if (countCheck == SubItems.Count)
            _checked = true;
        else
            _checked = null;
        OnPropertyChanged(nameof(IsChecked));
    }
}
