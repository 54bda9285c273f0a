/*
 * Builds the view model for choosing which view template parameters to copy from one source
 * template to one or more targets. The constructor intersects the source's editable parameter ids
 * with each target's, counts the source ids that drop out, and turns the common ids into items
 * sorted by order and then by name. Changing the search text regroups only the matching items into
 * ParamGroups. Each item calls back into OnSelectionChanged so HasSelectedParams is re-raised.
 * GetSelectedParamIds reads selection across all items, including those hidden by the search.
 */
namespace mprViewTemplateManager.DataContexts;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Models;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using Services;

/// <summary>
/// Контекст окна выбора параметров для копирования
/// </summary>
public class CopySettingsContext : ObservableObject
{
    private readonly List<CopyParamItem> _allParamItems;
    private readonly int _countSkippedParams;
    private string _paramSearchText;
    private List<ParamGroup<CopyParamItem>> _paramGroups = new();
    private bool _isCopyControlledFlags = true;

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="CopySettingsContext"/>.
    /// </summary>
    public CopySettingsContext(ViewTemplateWrapper source, IReadOnlyList<ViewTemplateWrapper> targets, DocumentData documentData)
    {
        SourceName = source.Name;
        // One target shows its own name; several show a localized format string filled with the
        // target count.
        TargetsText = targets.Count == 1
            ? targets[0].Name
            : string.Format(Language.GetItem("t49"), targets.Count);

        var view = source.ViewTemplate;
        var sourceParamIds = source.GetTemplateParamIds();

        // Starts from a copy of the source ids and narrows it by each target: source {A,B,C} with
        // targets {A,B} and {B,C} leaves {B}. With an empty target list the set stays equal to the
        // source ids.
        var commonParamIds = new HashSet<ElementId>(sourceParamIds);
        foreach (var target in targets)
            commonParamIds.IntersectWith(target.GetTemplateParamIds());

        // Number of source parameters missing from at least one target; never negative, since the
        // common set is a subset of the source ids. In the example above it is 3 - 1 = 2.
        _countSkippedParams = sourceParamIds.Count - commonParamIds.Count;

        // Every item gets OnSelectionChanged as its callback. Items are ordered by the document's
        // parameter order, then by ordinal name.
        _allParamItems = commonParamIds
            .Select(id => new CopyParamItem(
                id,
                documentData.GetParamName(view, id),
                documentData.GetParamGroupName(view, id),
                documentData.GetParamOrder(view, id),
                source.IsParamControlled(id),
                OnSelectionChanged))
            .OrderBy(i => i.Order)
            .ThenBy(i => i.Name, new OrdinalStringComparer())
            .ToList();

        // The search text is still null here, so the first grouping shows every item.
        UpdateParamGroups();
    }

    public string SourceName { get; }
    
    public string TargetsText { get; }

    public bool HasParams => _allParamItems.Count > 0;

    public bool HasSkippedParams => _countSkippedParams > 0;

    public string SkippedParamsText => string.Format(Language.GetItem("t50"), _countSkippedParams);

    /// <summary>
    /// Have at least 1 selected item
    /// </summary>
    public bool HasSelectedParams => _allParamItems.Any(i => i.IsSelected);

    public List<ParamGroup<CopyParamItem>> ParamGroups
    {
        get => _paramGroups;
        private set
        {
            // List equality is by reference and UpdateParamGroups always builds a new list, so
            // each regrouping raises the change.
            if (Equals(value, _paramGroups))
                return;

            _paramGroups = value;
            OnPropertyChanged();
        }
    }

    public string ParamSearchText
    {
        get => _paramSearchText;
        set
        {
            if (value == _paramSearchText)
                return;

            _paramSearchText = value;
            OnPropertyChanged();
            // Regroups after every search change, so ParamGroups always reflects the current
            // filter.
            UpdateParamGroups();
        }
    }

    public bool IsCopyControlledFlags
    {
        get => _isCopyControlledFlags;
        set
        {
            if (value == _isCopyControlledFlags)
                return;

            _isCopyControlledFlags = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Select all ShownItems
    /// </summary>
    public ICommand SelectAllCommand => new RelayCommand(() => SafeExecute.Execute(() => SetShownSelected(true)));

    /// <summary>
    /// Clear selection ShownItems
    /// </summary>
    public ICommand SelectNoneCommand => new RelayCommand(() => SafeExecute.Execute(() => SetShownSelected(false)));

    /// <summary>
    /// Select exactly the params controlled by the source among all items
    /// </summary>
    public ICommand SelectControlledCommand => new RelayCommand(() => SafeExecute.Execute(() =>
    {
        // Acts on every item, including items hidden by the search.
        foreach (var item in _allParamItems)
            item.IsSelected = item.IsControlledBySource;
    }));

    public List<ElementId> GetSelectedParamIds()
    {
        return _allParamItems
            .Where(i => i.IsSelected)
            .Select(i => i.ParamId)
            .ToList();
    }

    private void UpdateParamGroups()
    {
        IEnumerable<CopyParamItem> filteredItems = _allParamItems;

        // A null or whitespace search shows all items; otherwise the match is a case-insensitive
        // substring of Name.
        if (!string.IsNullOrWhiteSpace(ParamSearchText))
        {
            filteredItems = filteredItems
                .Where(i => i.Name.IndexOf(ParamSearchText, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        // Groups are ordered by the smallest item order they contain, then by ordinal group name.
        // Inside a group, items keep the sorted order of _allParamItems.
        ParamGroups = filteredItems
            .GroupBy(i => i.GroupName)
            .OrderBy(g => g.Min(i => i.Order))
            .ThenBy(g => g.Key, new OrdinalStringComparer())
            .Select(g => new ParamGroup<CopyParamItem>(g.Key, g))
            .ToList();
    }

    /// <summary>
    /// Touches only items currently shown in ParamGroups, i.e. those matching the search.
    /// </summary>
    private void SetShownSelected(bool isSelected)
    {
        foreach (var item in ParamGroups.SelectMany(g => g.Items))
            item.IsSelected = isSelected;
    }

    /// <summary>
    /// Passed to each item so any selection change refreshes bindings that depend on
    /// HasSelectedParams.
    /// </summary>
    private void OnSelectionChanged()
    {
        OnPropertyChanged(nameof(HasSelectedParams));
    }
}
