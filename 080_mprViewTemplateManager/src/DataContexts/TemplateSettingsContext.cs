/*
 * Holds the state of the settings panel for the view templates currently selected in MainContext.
 * UpdateSelectedProperties takes a snapshot of the selection and builds the groups of controlled
 * parameters that all selected templates share. It then raises notifications for the derived
 * properties and calls RefreshValues to reload the name and the nine CommonValue fields. While
 * RefreshValues runs, _isUpdating is true. The Name setter checks it, and each CommonValue
 * receives it as a function, so values loaded from templates are not taken as user edits. Applied
 * changes lead to MainContext.RefreshChangedState.
 */
namespace mprViewTemplateManager.DataContexts;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Models;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;

/// <summary>
/// Контекст панели настроек выбранных шаблонов вида: общие значения (разные значения показываются подсказкой),
/// имя одного выбранного шаблона и параметры, которыми управляют шаблоны
/// </summary>
public class TemplateSettingsContext : ObservableObject
{
    /// <summary>
    /// Source of the selected templates, all templates, document data and the changed-state
    /// refresh.
    /// </summary>
    private readonly MainContext _mainContext;
    /// <summary>
    /// Starts empty, so HasSelection, IsNameEditable and IsViewRangeAvailable are false until the
    /// first update.
    /// </summary>
    private IReadOnlyList<ViewTemplateWrapper> _viewTemplates = Array.Empty<ViewTemplateWrapper>();
    private List<ParamGroup<ControlledParamItem>> _controlledParamGroups = new ();
    /// <summary>
    /// True only inside RefreshValues, including when it exits through an exception, because it is
    /// reset in finally.
    /// </summary>
    private bool _isUpdating;
    private bool _hasNameError;
    private string _name;

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="TemplateSettingsContext"/>.
    /// </summary>
    public TemplateSettingsContext(MainContext mainContext)
    {
        // Must be assigned before the Create calls below. Each one forms a delegate from
        // _mainContext.RefreshChangedState at construction, which needs a non-null context.
        _mainContext = mainContext;
        // Each CommonValue pairs a getter and a setter on the wrapper for one shared setting. The
        // four level pickers and the four offsets follow the same pattern.
        ColorScheme = Create(t => t.ColorScheme, (t, v) => t.ColorScheme = v);
        Top = Create(t => t.Top, (t, v) => t.Top = v);
        CutPlane = Create(t => t.CutPlane, (t, v) => t.CutPlane = v);
        Bottom = Create(t => t.Bottom, (t, v) => t.Bottom = v);
        DepthPlane = Create(t => t.DepthPlane, (t, v) => t.DepthPlane = v);
        TopOffset = Create(t => t.TopOffset, (t, v) => t.TopOffset = v);
        CutPlaneOffset = Create(t => t.CutPlaneOffset, (t, v) => t.CutPlaneOffset = v);
        BottomOffset = Create(t => t.BottomOffset, (t, v) => t.BottomOffset = v);
        DepthPlaneOffset = Create(t => t.DepthPlaneOffset, (t, v) => t.DepthPlaneOffset = v);
    }

    public CommonValue<NamedElementWrapper> ColorScheme { get; }

    public CommonValue<NamedElementWrapper> Top { get; }

    public CommonValue<NamedElementWrapper> CutPlane { get; }

    public CommonValue<NamedElementWrapper> Bottom { get; }

    public CommonValue<NamedElementWrapper> DepthPlane { get; }

    public CommonValue<double?> TopOffset { get; }

    public CommonValue<double?> CutPlaneOffset { get; }

    public CommonValue<double?> BottomOffset { get; }

    public CommonValue<double?> DepthPlaneOffset { get; }

    /// <summary>
    /// Выбран хотя бы один шаблон
    /// </summary>
    public bool HasSelection => _viewTemplates.Count > 0;

    /// <summary>
    /// Имя можно править: выбран один шаблон
    /// </summary>
    public bool IsNameEditable => _viewTemplates.Count == 1;

    /// <summary>
    /// Диапазон вида есть у всех выбранных шаблонов (шаблоны планов)
    /// </summary>
    public bool IsViewRangeAvailable => HasSelection && _viewTemplates.All(t => t.IsViewPlan);

    /// <summary>
    /// Цветовые схемы, которые можно назначить всем выбранным шаблонам
    /// </summary>
    public List<NamedElementWrapper> ColorSchemes => HasSelection
        ? _viewTemplates.Skip(1).Aggregate(
            _viewTemplates[0].ColorSchemes.AsEnumerable(),
            (schemes, t) => schemes.Where(s => t.ColorSchemes.Contains(s))).ToList()
        : new List<NamedElementWrapper>();

    /// <summary>
    /// Уровни для диапазона вида
    /// </summary>
    public List<NamedElementWrapper> Levels => _mainContext.DocumentData?.Levels ?? new List<NamedElementWrapper>();

    /// <summary>
    /// Имя выбранного шаблона. Пустое имя или имя другого шаблона не назначается и отмечается ошибкой
    /// </summary>
    public string Name
    {
        get => _name;
        set
        {
            // Returning on an equal value avoids both a notification and revalidation.
            if (value == _name)
                return;
            _name = value;
            OnPropertyChanged();
            // During reloads, or when zero or several templates are selected, the text is only
            // stored and is neither validated nor applied.
            if (_isUpdating || !IsNameEditable)
                return;

            var viewTemplate = _viewTemplates[0];
            // Rejects a blank name, and a name that any other wrapper in AllViewTemplates already
            // has when case is ignored. For example, typing "plan 1" while another template is
            // named "Plan 1" sets the error. The selected wrapper itself is excluded, so changing
            // only the case of its own name is accepted.
            HasNameError = string.IsNullOrWhiteSpace(value) ||
                           _mainContext.AllViewTemplates.Any(t => t != viewTemplate &&
                                                                  string.Equals(t.Name, value, StringComparison.OrdinalIgnoreCase));
            // A rejected name stays in the box but is never written to the template.
            if (HasNameError)
                return;

            // The wrapper takes the new name, and the main context then recomputes whether
            // anything has changed.
            viewTemplate.Name = value;
            _mainContext.RefreshChangedState();
        }
    }

    /// <summary>
    /// Введенное имя нельзя назначить
    /// </summary>
    public bool HasNameError
    {
        get => _hasNameError;
        private set
        {
            // Returning on an equal value avoids a needless notification.
            if (value == _hasNameError)
                return;
            _hasNameError = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Параметры, которыми могут управлять все выбранные шаблоны, по группам
    /// </summary>
    public List<ParamGroup<ControlledParamItem>> ControlledParamGroups
    {
        get => _controlledParamGroups;
        private set
        {
            // There is no equality check here, so every rebuild notifies bindings.
            _controlledParamGroups = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Перестроить панель по выбранным шаблонам
    /// </summary>
    public void UpdateSelectedProperties()
    {
        // Taking a copy keeps the panel on this selection until the next call, even if
        // MainContext's selection changes.
        _viewTemplates = _mainContext.SelectedViewTemplates.ToList();
        // Clears any name error left from the previous selection.
        HasNameError = false;

        var documentData = _mainContext.DocumentData;
        // Keeps only the parameter ids that every selected template controls. It starts from the
        // first template's set and intersects with each of the others. For example, {1,2,3} and
        // {2,3,4} give {2,3}. With no selection the set stays empty.
        var paramIds = new HashSet<ElementId>(_viewTemplates.FirstOrDefault()?.GetTemplateParamIds() ?? Array.Empty<ElementId>());
        foreach (var viewTemplate in _viewTemplates.Skip(1))
            paramIds.IntersectWith(viewTemplate.GetTemplateParamIds());

        // Names, group names and order are read through the first template's view only. With no
        // selection the view is null, but the id set is empty, so the lambdas below never run.
        var view = _viewTemplates.FirstOrDefault()?.ViewTemplate;
        // Items are sorted by Order and then by ordinal name. GroupBy keeps groups in the order
        // their keys first appear, so each group's position follows the lowest Order among its
        // items.
        ControlledParamGroups = paramIds
            .Select(id => new ControlledParamItem(
                id,
                documentData.GetParamName(view, id),
                documentData.GetParamGroupName(view, id),
                documentData.GetParamOrder(view, id),
                _viewTemplates,
                _mainContext.RefreshChangedState))
            .OrderBy(i => i.Order)
            .ThenBy(i => i.Name, new OrdinalStringComparer())
            .GroupBy(i => i.GroupName)
            .Select(g => new ParamGroup<ControlledParamItem>(g.Key, g))
            .ToList();

        // These properties are computed and have no setters, so they must be announced by hand
        // after _viewTemplates changes.
        OnPropertyChanged(nameof(HasSelection));
        OnPropertyChanged(nameof(IsNameEditable));
        OnPropertyChanged(nameof(IsViewRangeAvailable));
        OnPropertyChanged(nameof(ColorSchemes));
        OnPropertyChanged(nameof(Levels));
        // Runs last, so the name is set only after IsNameEditable already reflects the new
        // selection.
        RefreshValues();
    }

    /// <summary>
    /// Обновить значения и состояния параметров после отмены изменений
    /// </summary>
    public void UpdateChangedFlags()
    {
        // Used after a cancel. It clears the name error, lets each controlled item refresh its own
        // state, reloads the shared values, and then has the main context recompute its changed
        // state.
        HasNameError = false;
        foreach (var item in ControlledParamGroups.SelectMany(g => g.Items))
            item.RefreshState();
        RefreshValues();
        _mainContext.RefreshChangedState();
    }

    private void RefreshValues()
    {
        // Set before any value is loaded, so the Name setter and the CommonValues treat what
        // follows as a reload rather than as edits.
        _isUpdating = true;
        try
        {
            // The name is shown only for a single selection; otherwise it is cleared to null.
            Name = IsNameEditable ? _viewTemplates[0].Name : null;
            foreach (var commonValue in new CommonValue[]
                     {
                         ColorScheme, Top, CutPlane, Bottom, DepthPlane, TopOffset, CutPlaneOffset, BottomOffset, DepthPlaneOffset
                     })
            {
                commonValue.Refresh(_viewTemplates);
            }
        }
        finally
        {
            // Resetting in finally ensures that later user edits are not ignored if a refresh
            // throws.
            _isUpdating = false;
        }
    }

    /// <summary>
    /// The last argument reads _isUpdating each time it is called, not a copy taken at
    /// construction.
    /// </summary>
    private CommonValue<T> Create<T>(Func<ViewTemplateWrapper, T> getValue, Action<ViewTemplateWrapper, T> setValue) =>
        new (getValue, setValue, _mainContext.RefreshChangedState, () => _isUpdating);
}
