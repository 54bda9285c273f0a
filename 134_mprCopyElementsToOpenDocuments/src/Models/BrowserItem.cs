/*
 * A node of the browser tree that stands for either a Revit element or a workset; each case has
 * its own constructor. Both constructors copy the display data into read-only properties at
 * construction, so the item holds no Element reference. Checked is nullable; a real change raises
 * PropertyChanged and tells a BrowserGroupBase parent to recompute. HideMe removes the node from
 * its parent's displayed children only, and AllItems is left unchanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;
using mprCopyElementsToOpenDocuments.Models.Interfaces;

namespace mprCopyElementsToOpenDocuments.Models;

/// <summary>
/// Элемент дерева браузера: элемент Revit или рабочий набор
/// </summary>
public class BrowserItem : ObservableObject, IBrowserItem, IRevitElement
{
    /// <summary>
    /// Starts at false rather than null, so a new item is unchecked.
    /// </summary>
    private bool? _checked = false;
    private bool _isExpanded;

    /// <summary>
    /// Элемент Revit
    /// </summary>
    /// <param name="element">Элемент</param>
    /// <param name="parent">Группа</param>
    public BrowserItem(Element element, IBrowserItem parent)
    {
        Id = element.Id;
        Name = element.Name;
        // An element with no category gets an empty name instead of null.
        CategoryName = element.Category?.Name ?? string.Empty;
        // A type supplies its own family name and an instance uses its type's; with no ElementType
        // found, the family name is an empty string.
        FamilyName = (element as ElementType ?? element.Document.GetElement(element.GetTypeId()) as ElementType)?.FamilyName ?? string.Empty;
        WorksetId = element.WorksetId;
        ParentBrowserItem = parent;
    }

    /// <summary>
    /// Рабочий набор
    /// </summary>
    /// <param name="workset">Рабочий набор</param>
    /// <param name="parent">Группа</param>
    public BrowserItem(Workset workset, IBrowserItem parent)
    {
        // A workset is not an element, so Id is the invalid id and IsWorkset tells the two kinds
        // apart.
        Id = ElementId.InvalidElementId;
        Name = workset.Name;
        CategoryName = string.Empty;
        FamilyName = string.Empty;
        WorksetId = workset.Id;
        IsWorkset = true;
        ParentBrowserItem = parent;
    }

    /// <inheritdoc />
    public ElementId Id { get; }

    /// <inheritdoc />
    public string Name { get; }

    /// <inheritdoc />
    public string CategoryName { get; }

    /// <inheritdoc />
    public string FamilyName { get; }

    /// <inheritdoc />
    public WorksetId WorksetId { get; }

    /// <summary>
    /// Элемент - рабочий набор
    /// </summary>
    public bool IsWorkset { get; }

    /// <inheritdoc />
    public IBrowserItem ParentBrowserItem { get; }

    /// <inheritdoc />
    public bool? Checked
    {
        get => _checked;
        set
        {
            // Setting the same value does nothing: no PropertyChanged and no call to the parent.
            if (_checked == value)
                return;
            _checked = value;
            // After notifying, only a parent that is a BrowserGroupBase is told; any other parent
            // type is not updated.
            OnPropertyChanged();
            (ParentBrowserItem as BrowserGroupBase)?.OnCheckedChanged();
        }
    }

    /// <inheritdoc />
    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            // Unlike Checked, this raises PropertyChanged on every set, even when the value is
            // unchanged.
            _isExpanded = value;
            OnPropertyChanged();
        }
    }

    /// <inheritdoc />
    public ObservableCollection<IBrowserItem> DisplayItems { get; } = new ObservableCollection<IBrowserItem>();

    /// <inheritdoc />
    public List<IBrowserItem> AllItems { get; } = new List<IBrowserItem>();

    /// <inheritdoc />
    public void HideMe() => ParentBrowserItem?.DisplayItems.Remove(this);
}
