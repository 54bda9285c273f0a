using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ModPlusAPI.Mvvm;
using mprCopyElementsToOpenDocuments.Models.Interfaces;

namespace mprCopyElementsToOpenDocuments.Models;

/// <summary>
/// Группа дерева браузера. Отметка группы - по ее показываемым элементам: отмечены все - true, ни один - false,
/// часть - null; отметка группы отмечает (снимает) все ее показываемые элементы
/// </summary>
public abstract class BrowserGroupBase : ObservableObject, IBrowserItem
{
    private bool _isExpanded;
    private bool _isSettingChecked;

    /// <summary>
    /// Initializes a new instance of the <see cref="BrowserGroupBase"/> class.
    /// </summary>
    /// <param name="name">Имя</param>
    /// <param name="parent">Родительский элемент</param>
    protected BrowserGroupBase(string name, IBrowserItem parent)
    {
        Name = name;
        ParentBrowserItem = parent;
    }

    /// <inheritdoc />
    public string Name { get; }

    /// <inheritdoc />
    public IBrowserItem ParentBrowserItem { get; }

    /// <inheritdoc />
    public ObservableCollection<IBrowserItem> DisplayItems { get; } = new ObservableCollection<IBrowserItem>();

    /// <inheritdoc />
    public List<IBrowserItem> AllItems { get; } = new List<IBrowserItem>();

    /// <inheritdoc />
    public bool? Checked
    {
        get
        {
            var states = DisplayItems.Select(i => i.Checked).Distinct().Take(2).ToList();
            return states.Count == 1 ? states[0] : states.Count == 0 ? false : null;
        }

        set
        {
            if (value == null)
                return;
            _isSettingChecked = true;
            foreach (var item in DisplayItems)
                item.Checked = value;
            _isSettingChecked = false;
            OnCheckedChanged();
        }
    }

    /// <inheritdoc />
    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            if (_isExpanded == value)
                return;
            _isExpanded = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Добавить вложенный элемент
    /// </summary>
    /// <param name="item">Элемент</param>
    public void Add(IBrowserItem item)
    {
        AllItems.Add(item);
        DisplayItems.Add(item);
    }

    /// <inheritdoc />
    public void HideMe() => ParentBrowserItem?.DisplayItems.Remove(this);

    /// <summary>
    /// Отметка вложенного элемента изменилась: отметка группы и ее родителей пересчитывается
    /// </summary>
    internal void OnCheckedChanged()
    {
        if (_isSettingChecked)
            return;
        OnPropertyChanged(nameof(Checked));
        (ParentBrowserItem as BrowserGroupBase)?.OnCheckedChanged();
    }
}
