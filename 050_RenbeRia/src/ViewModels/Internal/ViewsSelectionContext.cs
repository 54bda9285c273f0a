/*
 * Builds and manages the view-picking tree for the active Revit document. The constructor records
 * the open views, then collects views, schedules and/or sheets and arranges them into groups that
 * follow the project browser organization. It then flattens them into Rows and checks any
 * pre-selected ids. The tree lives in Items, and GetAllViews walks it to yield every view node;
 * selection counts, search filtering, pre-selection and the open-views command all go through that
 * walk. Changing the search text or the only-checked toggle re-runs ApplyFilter. Each created
 * TreeView is subscribed to so that selection or visibility changes re-raise SelectedCount and
 * IsAnySelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using RenbeRia.Models.Internal.ViewsTree;
using System.Windows.Input;
using RenbeRia.Utils;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;

// ReSharper disable once CheckNamespace

namespace RenbeRia.ViewModels.Internal;

using View = Autodesk.Revit.DB.View;

/// <summary>
/// Контекст для окна выбора видов
/// </summary>
internal class ViewsSelectionContext : ObservableObject
{
    /// <summary>
    /// Ids of the views open in the UI, captured once in the constructor and never refreshed; they
    /// drive the open-views button visibility and CheckOpenedViewsCommand.
    /// </summary>
    private readonly List<ElementId> _openedViewIds;
    private string _searchValue;
    private bool _showOnlyChecked;

    /// <summary>
    /// Контекст для окна выбора видов
    /// </summary>
    /// <param name="includeSchedules">Добавить спецификации в список</param>
    /// <param name="includeDependedViews">Добавить зависимые виды в список</param>
    /// <param name="onlyViewTypes">Применить фильтр по типам видов</param>
    [Obsolete("Используйте конструктор с аргументами includeViews и includeSheets")]
    public ViewsSelectionContext(bool includeSchedules, bool includeDependedViews, List<ViewType> onlyViewTypes)
        : this(
            onlyViewTypes == null || onlyViewTypes.Any(t => !IsScheduleViewType(t)),
            includeSchedules || (onlyViewTypes != null && onlyViewTypes.Any(IsScheduleViewType)),
            false,
            includeDependedViews,
            onlyViewTypes)
    {
    }

    /// <summary>
    /// Контекст для окна выбора видов
    /// </summary>
    /// <param name="includeViews">Добавить виды имеющие расположение на листах в список</param>
    /// <param name="includeSchedules">Добавить спецификации в список</param>
    /// <param name="includeSheets">Добавить листы в список</param>
    /// <param name="includeDependedViews">Добавить зависимые виды в список</param>
    /// <param name="onlyViewTypes">Применить фильтр по типам видов</param>
    public ViewsSelectionContext(
        bool includeViews,
        bool includeSchedules,
        bool includeSheets,
        bool includeDependedViews,
        List<ViewType> onlyViewTypes,
        List<ElementId>? preSelected = null)
    {
        _openedViewIds = GetOpenViewIds().ToList();

        // BuildTree assigns Title and Items, so it must run before Rows is flattened and before
        // anything calls GetAllViews, which yields nothing while Items is null.
        BuildTree(includeViews, includeSchedules, includeSheets, includeDependedViews, onlyViewTypes);
        Rows = GetRows(Items).ToList<object>();

        // The button shows only when the tree contains at least one open view; for example, if
        // only a 3D view is open but the tree holds only sheets, the sets do not overlap and the
        // button stays hidden.
        IsVisibleCheckOpenedViewsButton = new HashSet<ElementId>(GetAllViews().Select(v => v.Id))
            .Overlaps(_openedViewIds);

        // Runs last because it needs the finished tree; checking nodes here also fires the count
        // notifications through TreeViewOnPropertyChanged.
        ApplyPreSelected(preSelected);
    }
    
    /// <summary>
    /// Заголовок в зависимости от выбранных значений
    /// </summary>
    public string Title { get; private set; }
    
    /// <summary>
    /// Список найденных элементов
    /// </summary>
    public List<BaseTreeItem> Items { get; private set; }
    
    /// <summary>
    /// Все строки дерева: группы, виды и зависимые виды
    /// </summary>
    public List<object> Rows { get; }

    /// <summary>
    /// Строка поиска
    /// </summary>
    public string SearchValue
    {
        get => _searchValue;
        set
        {
            // Skipping equal values avoids a full re-walk of the tree when a binding writes back
            // the same text.
            if (_searchValue == value)
                return;
            _searchValue = value;
            OnPropertyChanged();
            // Every real change re-evaluates visibility of all view nodes.
            ApplyFilter();
        }
    }

    /// <summary>
    /// Показать только отмеченные
    /// </summary>
    public bool ShowOnlyChecked
    {
        get => _showOnlyChecked;
        set
        {
            // Same guard as SearchValue: an unchanged flag does not trigger filtering.
            if (_showOnlyChecked == value)
                return;
            _showOnlyChecked = value;
            OnPropertyChanged();
            ApplyFilter();
        }
    }

    /// <summary>
    /// Id выбранных видов
    /// </summary>
    public List<ElementId> SelectedViewIds => GetAllViews().Where(v => v.IsSelected && v.IsVisible).Select(v => v.Id).ToList();

    /// <summary>
    /// Кол-во выбранных видов
    /// </summary>
    public int SelectedCount => GetAllViews().Count(v => v.IsSelected && v.IsVisible);

    /// <summary>
    /// Есть по крайней мере один выбранный вид
    /// </summary>
    public bool IsAnySelected => SelectedCount > 0;
    
    /// <summary>
    /// Отображать кнопку "только открытые виды"
    /// </summary>
    public bool IsVisibleCheckOpenedViewsButton { get; }
    
    /// <summary>
    /// Изменили состояние отметки элемента в дереве видов
    /// </summary>
    public ICommand BrowserViewCheckStatusChangedCommand => new RelayCommand<MultiBindingValues>(
        objects =>
        {
            // Values[1] holds every tree row. A view can appear more than once, and all its rows
            // (those of the same id) are kept in the same checked state.
            var sourceItem = (TreeView)objects.Values[0];
            var items = ((IList<object>)objects.Values[1]).OfType<TreeView>();
            foreach (var item in items.Where(i => i != sourceItem && i.Id == sourceItem.Id))
            {
                // Each duplicate row is its own TreeView subscribed in CreateTreeView, so this
                // assignment also re-raises the count notifications; the source row is skipped
                // because it already holds the value.
                item.IsSelected = sourceItem.IsSelected;
            }
        });

    /// <summary>
    /// Изменили состояние отметки группы в дереве видов
    /// </summary>
    public ICommand BrowserGroupCheckStatusChangedCommand => new RelayCommand<MultiBindingValues>(
        objects =>
        {
            // Values[1] holds every tree row. Rows of the same group have its name, parent and
            // sheet collection.
            var sourceItem = (TreeGroup)objects.Values[0];
            var items = ((IList<object>)objects.Values[1]).OfType<TreeGroup>();
            foreach (var item in items.Where(i => i != sourceItem && i.Name == sourceItem.Name &&
                                                  i.ParentGroup == sourceItem.ParentGroup &&
                                                  i.SheetCollectionId == sourceItem.SheetCollectionId))
            {
                // Matching on SheetCollectionId as well keeps a sheet collection group and a plain
                // folder with the same name and parent from being checked together.
                item.IsSelected = sourceItem.IsSelected;
            }
        });

    /// <summary>
    /// Развернуть все элементы
    /// </summary>
    public ICommand ExpandAllCommand => new RelayCommand(() => SetExpandState(true));

    /// <summary>
    /// Свернуть все элементы
    /// </summary>
    public ICommand CollapseAllCommand => new RelayCommand(() => SetExpandState(false));

    /// <summary>
    /// Проверить открытые виды
    /// </summary>
    public ICommand CheckOpenedViewsCommand => new RelayCommand(
        () =>
        {
            SafeExecute.Execute(() =>
            {
                var flatItems = GetAllViews();
                foreach (var flatItem in flatItems)
                {
                    // The command only adds checks: views already checked but not open stay
                    // checked. List.Contains is a linear scan for each view.
                    if (_openedViewIds.Contains(flatItem.Id))
                        flatItem.IsSelected = true;
                }
            });
        });

    /// <summary>
    /// The three schedule kinds. They are excluded from the views branch, and the obsolete
    /// constructor uses them to turn a type filter into include flags; for example, onlyViewTypes =
    /// [Schedule] gives includeViews false and includeSchedules true.
    /// </summary>
    private static bool IsScheduleViewType(ViewType viewType) =>
        viewType == ViewType.Schedule || viewType == ViewType.ColumnSchedule || viewType == ViewType.PanelSchedule;

    private void BuildTree(
        bool includeViews,
        bool includeSchedules,
        bool includeSheets,
        bool includeDependedViews,
        List<ViewType> onlyViewTypes)
    {
        // Computed from the flags before Items is reset; it does not depend on what the collectors
        // find.
        Title = GetTitle(includeViews, includeSchedules, includeSheets);
        Items = new List<BaseTreeItem>();

        var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
        // Section header groups are used only when two or more kinds are requested; with views
        // alone, the branch items go straight to the root of Items.
        var hasMultiSections = CountOf(includeViews, includeSchedules, includeSheets) > 1;

        if (includeViews)
        {
            // Views keeps non-template, non-sheet, non-schedule views whose type is not in the
            // excluded list. A null onlyViewTypes means no type restriction.
            var allViews = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(View))
                .OfType<View>()
                .Where(v =>
                {
                    if (v.IsTemplate)
                        return false;
                    if (v is ViewSheet)
                        return false;
                    if (!IsModelView(v))
                        return false;
                    if (IsScheduleViewType(v.ViewType))
                        return false;
                    if (onlyViewTypes != null && !onlyViewTypes.Contains(v.ViewType))
                        return false;

                    return true;
                });

            // Only the views branch can carry dependent views; the schedule and sheet branches
            // pass false.
            var items = GetItemsOfBrowserOrganization(
                allViews,
                BrowserOrganization.GetCurrentBrowserOrganizationForViews(doc),
                includeDependedViews);

            AddBranch(items, hasMultiSections ? Language.GetCommonItem("views") : null);
        }

        if (includeSchedules)
        {
            // Only standalone schedules remain: no templates, no title block revision schedules,
            // no internal keynote schedules, and none tied to an owner view or an assembly
            // instance.
            var allSchedules = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Schedules)
                .OfType<ViewSchedule>()
                .Where(v =>
                    !v.IsTemplate &&
                    !v.IsTitleblockRevisionSchedule &&
                    !v.IsInternalKeynoteSchedule &&
                    v.OwnerViewId == ElementId.InvalidElementId &&
                    v.AssociatedAssemblyInstanceId == ElementId.InvalidElementId);

            var items = GetItemsOfBrowserOrganization(
                allSchedules,
                BrowserOrganization.GetCurrentBrowserOrganizationForSchedules(doc),
                false);

            AddBranch(items, hasMultiSections ? Language.GetItem("RevitDlls", "h202") : null);
        }

        if (includeSheets)
        {
            // Placeholder sheets are dropped along with templates.
            var allSheets = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(ViewSheet))
                .OfType<ViewSheet>()
                .Where(v => !v.IsTemplate && !v.IsPlaceholder);

            // Sheet collections are passed in so that sheets can be nested under their collection
            // group.
            var items = GetItemsOfBrowserOrganization(
                allSheets,
                BrowserOrganization.GetCurrentBrowserOrganizationForSheets(doc),
                false,
                GetSheetCollectionGroups(doc));

            AddBranch(items, hasMultiSections ? Language.GetCommonItem("sheets") : null);
        }
    }

    private void AddBranch(IEnumerable<BaseTreeItem> treeItems, string? topGroupName)
    {
        // A null or empty name means the branch is merged into the root without a wrapping group.
        if (string.IsNullOrEmpty(topGroupName))
        {
            Items.AddRange(treeItems);
        }
        else
        {
            // The wrapping header is a root-level group: no parent, level 0.
            var group = new TreeGroup(topGroupName, null, 0);
            foreach (var item in treeItems)
            {
                group.AddChild(item);
            }

            Items.Add(group);
        }
    }

    /// <summary>
    /// Lazy iterator that re-walks Items on every enumeration, so each read of SelectedCount or
    /// SelectedViewIds costs a full pass. Root groups delegate to TreeGroup.GetViews; a root view
    /// yields itself, then its dependents.
    /// </summary>
    private IEnumerable<TreeView> GetAllViews()
    {
        if (Items == null)
            yield break;
        
        foreach (var item in Items)
        {
            if (item is TreeGroup treeGroup)
            {
                foreach (var groupView in treeGroup.GetViews())
                    yield return groupView;
            }
            else if (item is TreeView treeView)
            {
                yield return treeView;
                foreach (var dependedView in treeView.DependedViews)
                    yield return dependedView;
            }
        }
    }

    /// <summary>
    /// Yields every row of the given items and of their groups and dependent views, in tree order.
    /// </summary>
    private static IEnumerable<BaseTreeItem> GetRows(IEnumerable<BaseTreeItem> items)
    {
        foreach (var item in items)
        {
            yield return item;
            // Any item that is not a TreeGroup is cast to TreeView, so the tree must hold only
            // these two kinds. Recursion is depth-first, with each parent before its children.
            IEnumerable<BaseTreeItem> children = item is TreeGroup group ? group.Children : ((TreeView)item).DependedViews;
            foreach (var child in GetRows(children))
                yield return child;
        }
    }

    private string GetTitle(bool hasViews, bool hasSchedules, bool hasSheets)
    {
        // Two or more kinds give the combined title. Otherwise schedules win over sheets, and
        // views alone, or no flags at all, fall through to the default title.
        if (CountOf(hasViews, hasSchedules, hasSheets) > 1)
            return Language.GetItem("RevitDlls", "h214");
        if (hasSchedules)
            return Language.GetItem("RevitDlls", "h203");
        if (hasSheets)
            return Language.GetItem("RevitDlls", "h213");
        
        return Language.GetItem("RevitDlls", "h199");
    }

    private int CountOf(params bool[] values) => values.Count(v => v);

    /// <summary>
    /// Each sheet collection becomes a root-level group (level 0, no parent) that carries its
    /// element id.
    /// </summary>
    private static List<TreeGroup> GetSheetCollectionGroups(Document doc)
    {
        return new FilteredElementCollector(doc)
            .OfCategory(BuiltInCategory.OST_SheetCollection)
            .OfClass(typeof(SheetCollection))
            .OfType<SheetCollection>()
            .Select(c => new TreeGroup(c.Name, null, 0)
            {
                SheetCollectionId = c.Id
            })
            .ToList();
    }

    /// <summary>
    /// A group matches a folder only if the parent is the same object, the name is equal, and both
    /// are either sheet collections or not. Collections must also share the id, so a plain folder
    /// named "Set A" and a sheet collection named "Set A" stay separate groups.
    /// </summary>
    private static bool IsMatchGroup(TreeGroup group, FolderItemWrapper folderItem, TreeGroup? parentGroup)
    {
        if (!ReferenceEquals(group.ParentGroup, parentGroup) || group.Name != folderItem.Name)
            return false;

        var groupIsSheetCollection = IsValidId(group.SheetCollectionId);
        var folderIsSheetCollection = IsValidId(folderItem.SheetCollectionId);
        if (groupIsSheetCollection != folderIsSheetCollection)
            return false;

        // The null-forgiving operator is valid here because IsValidId has already rejected a null
        // id.
        return !groupIsSheetCollection || group.SheetCollectionId!.Equals(folderItem.SheetCollectionId);
    }

    /// <summary>
    /// Null and InvalidElementId both count as "no id".
    /// </summary>
    private static bool IsValidId(ElementId? id) => id != null && id != ElementId.InvalidElementId;

    private IEnumerable<BaseTreeItem> GetItemsOfBrowserOrganization(
        IEnumerable<View> views,
        BrowserOrganization browserOrganization,
        bool includeDependedViews,
        List<TreeGroup>? sheetCollectionGroups = null)
    {
        // Collects group and view registrations; the same object later serves as the comparer for
        // ordering.
        var sorting = new BrowserOrganizationSorting<BaseTreeItem>(browserOrganization);
        // Groups indexed by depth, so a lookup at a given level only compares groups at that same
        // depth.
        var levelGroups = new Dictionary<int, List<TreeGroup>>();
        var rootItems = new List<BaseTreeItem>();

        // Sheet collections are added as root groups at level 0 up front, even if no sheet ends up
        // inside them.
        if (sheetCollectionGroups != null && sheetCollectionGroups.Any())
        {
            foreach (var scGroup in sheetCollectionGroups)
            {
                sorting.RegisterGroup(scGroup, scGroup.Name);
                rootItems.Add(scGroup);
            }

            levelGroups.Add(0, sheetCollectionGroups.ToList());
        }

        var depended = new Dictionary<ElementId, List<View>>();
        var treeViews = new List<(TreeView TreeView, bool ShowTitleInView)>();
        // Views rejected by the browser organization filters are skipped entirely, including
        // dependents.
        foreach (var view in views.Where(v => browserOrganization.AreFiltersSatisfied(v.Id)))
        {
            // A valid primary view id marks a dependent view. It is buffered by its primary id and
            // attached after the loop, because the primary may be enumerated later; when
            // includeDependedViews is false it is dropped.
            var primaryViewId = view.GetPrimaryViewId();
            if (primaryViewId != null && primaryViewId != ElementId.InvalidElementId)
            {
                if (includeDependedViews)
                {
                    if (depended.TryGetValue(primaryViewId, out var dependedViews))
                        dependedViews.Add(view);
                    else
                        depended[primaryViewId] = [view];
                }
            }
            else
            {
                // One wrapper per folder level; index 0 is the outermost level in the loop below.
                var items = GetFolderItems(browserOrganization, view);

                // A sheet inside a collection gets the collection prepended as level 0, so the
                // walk below finds the pre-registered collection group through IsMatchGroup (same
                // name, null parent, same id).
                if (view is ViewSheet sheet
                    && IsValidId(sheet.SheetCollectionId)
                    && levelGroups.TryGetValue(0, out var topGroups))
                {
                    var matchedSheetCollection = topGroups
                        .FirstOrDefault(g => g.SheetCollectionId == sheet.SheetCollectionId);
                    if (matchedSheetCollection != null)
                    {
                        items.Insert(0, new FolderItemWrapper(matchedSheetCollection.Name, matchedSheetCollection.SheetCollectionId));
                    }
                }

                // The title is shown only for ungrouped views that are neither sheets nor
                // schedules; dependents inherit this flag from their primary in the second pass.
                var showTitle = items.Count == 0 && view is not ViewSheet && view is not ViewSchedule;
                var treeView = CreateTreeView(view, showTitle, sorting);
                treeViews.Add((treeView, showTitle));

                if (items.Count == 0)
                {
                    rootItems.Add(treeView);
                }
                else
                {
                    TreeGroup? parentGroup = null;
                    // Walks the folder path, reusing or creating one group per level. For a path
                    // [Floor Plans, Level 1], level 0 resolves a root "Floor Plans" group, level 1
                    // resolves "Level 1" under it, and the view is added to that last group.
                    for (var level = 0; level < items.Count; level++)
                    {
                        var folderItem = items[level];

                        TreeGroup? group = null;
                        if (levelGroups.TryGetValue(level, out var groups))
                            group = groups.FirstOrDefault(g => IsMatchGroup(g, folderItem, parentGroup));

                        if (group == null)
                        {
                            group = new TreeGroup(folderItem.Name, parentGroup, level)
                            {
                                SheetCollectionId = folderItem.SheetCollectionId
                            };

                            // Groups with a grouping path are registered together with the view
                            // and that path; other groups are registered by name only.
                            if (folderItem.GroupingPath != null)
                                sorting.RegisterGroup(group, view, folderItem.GroupingPath, folderItem.Name);
                            else
                                sorting.RegisterGroup(group, folderItem.Name);

                            // New groups are indexed by level so that later views with the same
                            // path reuse them.
                            if (levelGroups.ContainsKey(level))
                                levelGroups[level].Add(group);
                            else
                                levelGroups.Add(level, [group]);

                            if (parentGroup == null)
                                rootItems.Add(group);
                            else
                                parentGroup.AddChild(group);
                        }

                        parentGroup = group;
                    }
                    
                    // parentGroup cannot be null here: items has at least one entry, and each
                    // iteration assigns a group.
                    parentGroup!.AddChild(treeView);
                }
            }
        }

        // Second pass attaches dependents to their primaries. Dependents whose primary was
        // filtered out, or was not added as a TreeView, never appear.
        foreach (var (treeView, showTitleInView) in treeViews)
        {
            if (!depended.TryGetValue(treeView.Id, out var dependedViews))
                continue;
            foreach (var dependedView in dependedViews)
                treeView.AddDependedView(CreateTreeView(dependedView, showTitleInView, sorting));
        }

        // Sheet collection groups come first (false sorts before true); everything else is ordered
        // by the registered browser sorting.
        var result = rootItems
            .OrderBy(i => !(i is TreeGroup { IsSheetCollection: true }))
            .ThenBy(i => i, sorting)
            .ToList();
        
        // Root groups and root views then order their own contents with the same comparer.
        foreach (var item in result)
        {
            if (item is TreeGroup treeGroup)
                treeGroup.Sort(sorting);
            else if (item is TreeView treeView)
                treeView.SortDependedViews(sorting);
        }

        return result;
    }

    private TreeView CreateTreeView(
        View view,
        bool showTitle,
        BrowserOrganizationSorting<BaseTreeItem> sorting)
    {
        // Every node, including dependents, is registered for sorting and subscribed so that
        // changes to selection or visibility update the count properties.
        var treeView = new TreeView(view, showTitle);
        sorting.RegisterView(treeView, view, treeView.Name);
        treeView.PropertyChanged += TreeViewOnPropertyChanged;
        return treeView;
    }

    private static List<FolderItemWrapper> GetFolderItems(BrowserOrganization browserOrganization, View view)
    {
        var items = new List<FolderItemWrapper>();
        foreach (var folderItem in browserOrganization.GetFolderItems(view.Id))
        {
            // Each API folder item is disposed right after wrapping, so only the wrapper outlives
            // this loop.
            using (folderItem)
            {
                items.Add(new FolderItemWrapper(folderItem));
            }
        }

        return items;
    }

    private bool IsModelView(View view)
    {
        // Views of any type listed here are left out of the views branch; every other type passes.
        // The array is rebuilt on each call.
        var notModelViews = new[]
        {
            ViewType.ProjectBrowser,
            ViewType.Report,
            ViewType.SystemBrowser,
            ViewType.CostReport,
            ViewType.LoadsReport,
            ViewType.PresureLossReport,
            ViewType.Rendering,
            ViewType.SystemsAnalysisReport
        };
        return !notModelViews.Contains(view.ViewType);
    }

    private void TreeViewOnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only these two properties affect the counts, because counts include only views that are
        // both selected and visible.
        if (e.PropertyName is nameof(TreeView.IsSelected) or nameof(TreeView.IsVisible))
        {
            OnPropertyChanged(nameof(SelectedCount));
            OnPropertyChanged(nameof(IsAnySelected));
        }
    }
    
    private void ApplyPreSelected(List<ElementId>? preSelected)
    {
        // Null or empty leaves every node unchecked.
        if (preSelected == null || preSelected.Count == 0)
            return;

        // A HashSet gives fast lookups per node; ids that match no tree node are simply ignored.
        var set = new HashSet<ElementId>(preSelected);
        foreach (var view in GetAllViews())
        {
            if (set.Contains(view.Id))
                view.IsSelected = true;
        }
    }

    private void ApplyFilter()
    {
        SafeExecute.Execute(() =>
        {
            // Guards the case where filtering is triggered before the tree exists or when it is
            // empty.
            if (Items == null || !Items.Any())
                return;

            // 1. Установка видимости
            var searchValue = SearchValue;
            var hasSearchValue = !string.IsNullOrEmpty(searchValue);
            var needShowFilteredElements = hasSearchValue || ShowOnlyChecked;

            foreach (var treeView in GetAllViews())
            {
                // A case-insensitive substring match, so "lev" matches "Level 1"; an empty search
                // leaves every view visible.
                var isVisible = !hasSearchValue
                                || treeView.Name.IndexOf(searchValue, StringComparison.OrdinalIgnoreCase) > -1;

                // The only-checked filter applies on top of the text match, so a view must pass
                // both to stay visible.
                if (isVisible && ShowOnlyChecked)
                    isVisible = treeView.IsSelected;

                // Hidden views also drop out of SelectedViewIds and SelectedCount even while
                // checked. Only view nodes are changed here; group nodes are left as they are.
                treeView.IsVisible = isVisible;
                // Search expansion is on whenever either filter is active and off once both are
                // cleared.
                treeView.IsExpandedBySearch = needShowFilteredElements;
            }
        });
    }

    private void SetExpandState(bool isExpanded)
    {
        SafeExecute.Execute(() =>
        {
            if (Items == null)
                return;

            foreach (var item in Items)
            {
                SetExpandState(item, isExpanded);
            }
        });
    }

    private static void SetExpandState(BaseTreeItem treeItem, bool isExpanded)
    {
        // Collapsing also clears search expansion so filtered branches fold; expanding leaves that
        // flag untouched.
        if (!isExpanded)
            treeItem.IsExpandedBySearch = false;

        // Recurses through group children and dependent views, so the whole subtree gets the same
        // state.
        treeItem.IsExpanded = isExpanded;
        switch (treeItem)
        {
            case TreeGroup treeGroup:
            {
                foreach (var child in treeGroup.Children)
                {
                    SetExpandState(child, isExpanded);
                }

                return;
            }
            case TreeView view:
            {
                foreach (var depended in view.DependedViews)
                {
                    SetExpandState(depended, isExpanded);
                }
                break;
            }
        }
    }

    private IEnumerable<ElementId> GetOpenViewIds()
    {
        // The ids of all UI views open in the active document at the time of the call.
        foreach (var openUiView in ModPlus.UiApplication.ActiveUIDocument.GetOpenUIViews())
        {
            yield return openUiView.ViewId;
        }
    }
}
