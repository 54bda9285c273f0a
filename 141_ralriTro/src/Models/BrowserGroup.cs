namespace ralriTro.Models;

using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;

/// <summary>
/// Группа (папка обозревателя проекта) в дереве выбора видов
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
    /// <param name="name">Имя</param>
    /// <param name="parentGroup">Родительская группа</param>
    /// <param name="level">Уровень вложенности</param>
    public BrowserGroup(string name, BrowserGroup parentGroup = null, int level = 0)
    {
        Name = name;
        ParentGroup = parentGroup;
        Level = level;
        SubItems = new ObservableCollection<IBrowserItem>();
    }

    /// <summary>
    /// Имя
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Родительская группа
    /// </summary>
    public BrowserGroup ParentGroup { get; }

    /// <summary>
    /// Уровень вложенности
    /// </summary>
    public int Level { get; }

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
    /// Подэлементы: подгруппы и виды
    /// </summary>
    public ObservableCollection<IBrowserItem> SubItems
    {
        get => _subItems;
        private set
        {
            if (_subItems != null)
                _subItems.CollectionChanged -= SubItemsOnCollectionChanged;
            _subItems = value;
            if (_subItems != null)
                _subItems.CollectionChanged += SubItemsOnCollectionChanged;
        }
    }

    /// <summary>
    /// Отмечена (null - отмечена часть подэлементов). Отметка передается подгруппам и видам
    /// </summary>
    public bool? IsChecked
    {
        get => _checked;
        set
        {
            _checked = value ?? false;
            foreach (var item in SubItems)
            {
                // The handler is detached while the state goes down, so that the children's changes don't
                // recount this group halfway through.
                if (item is BrowserGroup browserGroup)
                {
                    browserGroup.PropertyChanged -= SubItemOnPropertyChanged;
                    browserGroup.IsChecked = _checked;
                    browserGroup.PropertyChanged += SubItemOnPropertyChanged;
                }
                else if (item is BrowserView browserView)
                {
                    browserView.PropertyChanged -= SubItemOnPropertyChanged;
                    browserView.IsChecked = _checked == true;
                    browserView.PropertyChanged += SubItemOnPropertyChanged;
                }
            }

            // The items may refuse the state (the free version checks at most three views), so a group that has
            // items takes its state from them.
            if (SubItems.Any())
                ChangeIsCheckedBySubItems();
            else
                OnPropertyChanged();
        }
    }

    /// <summary>
    /// Развернута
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
    /// Сортировка: подгруппы по имени (каждая - со своим содержимым), за ними виды по имени в заданном направлении
    /// </summary>
    /// <param name="sortOrder">Направление сортировки видов</param>
    public void SortViews(SortOrder sortOrder)
    {
        var comparer = new OrdinalStringComparer();
        var subGroups = SubItems.OfType<BrowserGroup>().ToList();
        subGroups.ForEach(g => g.SortViews(sortOrder));
        var views = SubItems.OfType<BrowserView>();
        views = sortOrder == SortOrder.Ascending
            ? views.OrderBy(v => v.Name, comparer)
            : views.OrderByDescending(v => v.Name, comparer);

        // A new collection is filled through its constructor, which raises no Add, so the children's handlers
        // are not attached twice.
        SubItems = new ObservableCollection<IBrowserItem>(
            subGroups.OrderBy(g => g.Name, comparer).Cast<IBrowserItem>().Concat(views));
    }

    private void SubItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.Action != NotifyCollectionChangedAction.Add)
            return;
        foreach (var item in e.NewItems.OfType<ObservableObject>())
            item.PropertyChanged += SubItemOnPropertyChanged;
        ChangeIsCheckedBySubItems();
    }

    private void SubItemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(IsVisible))
        {
            // A group is visible while any of its items is, so a search hides the groups it leaves empty.
            IsVisible = SubItems.Any(s => s.IsVisible);
        }
        else if (e.PropertyName == nameof(IsChecked))
        {
            ChangeIsCheckedBySubItems();
        }
    }

    private void ChangeIsCheckedBySubItems()
    {
        var states = SubItems.Select(i => i is BrowserView v ? v.IsChecked : ((BrowserGroup)i).IsChecked).ToList();
        if (states.All(s => s == false))
            _checked = false;
        else if (states.All(s => s == true))
            _checked = true;
        else
            _checked = null;
        OnPropertyChanged(nameof(IsChecked));
    }
}
