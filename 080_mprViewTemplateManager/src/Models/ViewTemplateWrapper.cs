/*
 * Wraps a Revit view template for editing its name, color scheme, plan view range and the set of
 * template parameters it does not control. Changes are tracked against a snapshot. StateProperties
 * is gathered once by reflection; GetState captures their values in that order, and
 * IsEqualToOriginalState compares the current values with the snapshot and with the baseline
 * non-controlled set. Every tracked setter calls CheckIfChanged, which does nothing while
 * _isBatchUpdate is set. SetValue writes only differing values back to Revit through TrySet, which
 * turns Revit API failures into error entries in the result service, and then makes the current
 * values the new baseline. RejectChanges restores the snapshot, and RefreshFromRevit rereads
 * everything from the template.
 */
namespace mprViewTemplateManager.Models;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using mprViewTemplateManager.Utils;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;

/// <summary>
/// Обертка вокруг шаблона вида
/// </summary>
public class ViewTemplateWrapper : ObservableObject
{
    /// <summary>
    /// The tolerance is in millimetres, because offsets are compared after FtToMm. A stored
    /// 1200.000 against a Revit value of 1200.0004 counts as unchanged.
    /// </summary>
    private const double OffsetTolerance = 0.001;

    /// <summary>
    /// Covers every public instance property that has both a getter and a setter, except IsChanged.
    /// Adding such a property makes it part of the tracked state automatically. The array order
    /// fixes what each index of _originalState means.
    /// </summary>
    private static readonly PropertyInfo[] StateProperties =
        typeof(ViewTemplateWrapper)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.Name != nameof(IsChanged))
            .ToArray();

    private readonly Services.DocumentData _documentData;
    /// <summary>
    /// Ids of views that use this template, filled through AddViewId. CountViews and
    /// IsUsedViewTemplate are derived from it.
    /// </summary>
    private readonly HashSet<ElementId> _viewIds = new();
    private readonly HashSet<ElementId> _templateParamIds = new();
    /// <summary>
    /// Baseline and current sets of parameter ids the template does not control. Any difference
    /// between them counts as a change.
    /// </summary>
    private readonly HashSet<ElementId> _originalNonControlled = new();
    private readonly HashSet<ElementId> _nonControlled = new();

    /// <summary>
    /// Holds values in the same index order as StateProperties. It must be set before any tracked
    /// setter runs.
    /// </summary>
    private object[] _originalState;
    private bool _isBatchUpdate;
    private string _name;
    private NamedElementWrapper _colorScheme;
    private NamedElementWrapper _top;
    private NamedElementWrapper _cutPlane;
    private NamedElementWrapper _bottom;
    private NamedElementWrapper _depthPlane;
    private double? _topOffset;
    private double? _cutPlaneOffset;
    private double? _bottomOffset;
    private double? _depthPlaneOffset;
    private bool _isChanged;

    public ViewTemplateWrapper(View templateView, Services.DocumentData documentData)
    {
        _documentData = documentData;
        ViewTemplate = templateView;
        Id = templateView.Id;
        ViewType = templateView.ViewType;
        ViewTypeName = ViewTemplateUtils.GetName(templateView.ViewType);
        ColorSchemes = ColorSchemeUtils.GetAvailableColorSchemes(templateView, documentData.ColorSchemes);
        // ReadFromRevit writes backing fields directly, so no setter fires before the snapshot
        // exists. The snapshot therefore holds exactly the values read from Revit.
        ReadFromRevit();
        _originalState = GetState();
    }

    public View ViewTemplate { get; }

    public ElementId Id { get; }

    public ViewType ViewType { get; }

    public string ViewTypeName { get; }

    public List<NamedElementWrapper> ColorSchemes { get; }

    public string Name
    {
        get => _name;
        set
        {
            if (value == _name)
                return;

            _name = value;
            CheckIfChanged();
            OnPropertyChanged();
        }
    }

    public NamedElementWrapper ColorScheme
    {
        get => _colorScheme;
        set
        {
            if (Equals(value, _colorScheme))
                return;

            _colorScheme = value;
            CheckIfChanged();
            OnPropertyChanged();
        }
    }

    public NamedElementWrapper Top
    {
        get => _top;
        set
        {
            if (Equals(value, _top))
                return;

            _top = value;
            CheckIfChanged();
            OnPropertyChanged();
        }
    }

    public NamedElementWrapper CutPlane
    {
        get => _cutPlane;
        set
        {
            if (Equals(value, _cutPlane))
                return;

            _cutPlane = value;
            CheckIfChanged();
            OnPropertyChanged();
        }
    }

    public NamedElementWrapper Bottom
    {
        get => _bottom;
        set
        {
            if (Equals(value, _bottom))
                return;

            _bottom = value;
            CheckIfChanged();
            OnPropertyChanged();
        }
    }

    public NamedElementWrapper DepthPlane
    {
        get => _depthPlane;
        set
        {
            if (Equals(value, _depthPlane))
                return;

            _depthPlane = value;
            CheckIfChanged();
            OnPropertyChanged();
        }
    }

    public double? TopOffset
    {
        get => _topOffset;
        set
        {
            if (Nullable.Equals(value, _topOffset))
                return;

            _topOffset = value;
            CheckIfChanged();
            OnPropertyChanged();
        }
    }

    public double? CutPlaneOffset
    {
        get => _cutPlaneOffset;
        set
        {
            if (Nullable.Equals(value, _cutPlaneOffset))
                return;

            _cutPlaneOffset = value;
            CheckIfChanged();
            OnPropertyChanged();
        }
    }

    public double? BottomOffset
    {
        get => _bottomOffset;
        set
        {
            if (Nullable.Equals(value, _bottomOffset))
                return;

            _bottomOffset = value;
            CheckIfChanged();
            OnPropertyChanged();
        }
    }

    public double? DepthPlaneOffset
    {
        get => _depthPlaneOffset;
        set
        {
            if (Nullable.Equals(value, _depthPlaneOffset))
                return;

            _depthPlaneOffset = value;
            CheckIfChanged();
            OnPropertyChanged();
        }
    }

    public bool IsChanged
    {
        get => _isChanged;
        set
        {
            if (value == _isChanged)
                return;

            _isChanged = value;
            // ChangedToolTip is derived from IsChanged, so it is notified together with it.
            OnPropertyChanged(nameof(ChangedToolTip));
            OnPropertyChanged();
        }
    }

    public string ChangedToolTip => Language.GetItem(IsChanged ? "t55" : "t56");

    public int CountViews => _viewIds.Count;

    /// <summary>
    /// Returns a new list on each call, so callers cannot modify the internal set.
    /// </summary>
    public List<ElementId> ViewIds => _viewIds.ToList();

    public bool IsUsedViewTemplate => CountViews > 0;

    public bool IsViewPlan => ViewTemplate is ViewPlan;

    public IReadOnlyCollection<ElementId> GetTemplateParamIds() => _templateParamIds;

    public bool IsParamSupported(ElementId paramId) => _templateParamIds.Contains(paramId);

    /// <summary>
    /// Any id not in the non-controlled set counts as controlled, including ids the template does
    /// not support.
    /// </summary>
    public bool IsParamControlled(ElementId paramId) => !_nonControlled.Contains(paramId);

    public void SetParamControlled(ElementId paramId, bool isControlled)
    {
        // Ids outside the editable template parameters are ignored, and no change check runs for
        // them.
        if (!IsParamSupported(paramId))
            return;

        if (isControlled)
            _nonControlled.Remove(paramId);
        else
            _nonControlled.Add(paramId);

        CheckIfChanged();
    }

    /// <summary>
    /// Подавляет пересчет <see cref="IsChanged"/> во время массового обновления
    /// </summary>
    public static void BatchUpdate(IReadOnlyList<ViewTemplateWrapper> viewTemplates, Action action)
    {
        // The flag is raised on every template before the action runs, so setters called inside it
        // skip the comparison. The finally block clears the flag and rechecks each template once,
        // even if the action throws.
        foreach (var vt in viewTemplates)
            vt._isBatchUpdate = true;

        try
        {
            action();
        }
        finally
        {
            foreach (var vt in viewTemplates)
            {
                vt._isBatchUpdate = false;
                vt.CheckIfChanged();
            }
        }
    }

    public void RefreshFromRevit()
    {
        ReadFromRevit();
        // Rereading replaces the baseline, so the wrapper holds no pending edits afterwards.
        _originalState = GetState();
        IsChanged = false;
        // An empty property name tells bindings that every property changed. This is needed
        // because ReadFromRevit assigned the fields without notifications.
        OnPropertyChanged(string.Empty);
    }

    public void AddViewId(ElementId viewId) => _viewIds.Add(viewId);

    public void SetValue(ResultService resultService)
    {
        // An empty or whitespace name is never written, and an unchanged name is skipped.
        if (!string.IsNullOrWhiteSpace(Name) && ViewTemplate.Name != Name)
            TrySet(resultService, Language.GetCommonItem("name"), () => ViewTemplate.Name = Name);

        SetColorScheme(resultService);
        SetViewRange(resultService);

        // The sets are compared without regard to order, so the write happens only when membership
        // differs.
        if (!_nonControlled.SetEquals(_originalNonControlled))
        {
            TrySet(
                resultService,
                Language.GetItem("t57"),
                () => ViewTemplate.SetNonControlledTemplateParameterIds(_nonControlled));
        }

        // The values just written become the new baseline, and IsChanged drops to false.
        AcceptChanges();
    }

    public void RejectChanges()
    {
        // Reflection SetValue goes through the public setters. The batch flag stops each of them
        // from rerunning the full comparison mid-restore.
        _isBatchUpdate = true;
        try
        {
            for (var i = 0; i < StateProperties.Length; i++)
                StateProperties[i].SetValue(this, _originalState[i]);
        }
        finally
        {
            _isBatchUpdate = false;
        }

        // The non-controlled set is restored after the properties, and then IsChanged is forced to
        // false.
        _nonControlled.Clear();
        _nonControlled.UnionWith(_originalNonControlled);
        IsChanged = false;
    }

    public void Delete() => ViewTemplate.Document.Delete(ViewTemplate.Id);

    private void AcceptChanges()
    {
        _originalState = GetState();

        _originalNonControlled.Clear();
        _originalNonControlled.UnionWith(_nonControlled);

        IsChanged = false;
    }

    private void ReadFromRevit()
    {
        _templateParamIds.Clear();
        _templateParamIds.UnionWith(ViewTemplateUtils.GetEditableTemplateParamIds(ViewTemplate));

        _nonControlled.Clear();
        // Current and baseline non-controlled sets both start equal to what Revit reports.
        _nonControlled.UnionWith(ViewTemplate.GetNonControlledTemplateParameterIds());

        _originalNonControlled.Clear();
        _originalNonControlled.UnionWith(_nonControlled);

        _name = ViewTemplate.Name;
        // If the template's current scheme is not among the available ones, it is appended so the
        // selection can still show it.
        _colorScheme = ColorSchemeUtils.GetColorScheme(ViewTemplate, ColorSchemes);
        if (!ColorSchemes.Contains(_colorScheme))
            ColorSchemes.Add(_colorScheme);

        // For templates that are not plans, the level and offset fields are left unchanged; on a
        // new wrapper they stay null.
        if (ViewTemplate is ViewPlan vp)
            ReadViewRange(vp);
    }

    private void ReadViewRange(ViewPlan vp)
    {
        var viewRange = vp.GetViewRange();
        _top = GetLevel(viewRange, PlanViewPlane.TopClipPlane);
        _cutPlane = GetLevel(viewRange, PlanViewPlane.CutPlane);
        _bottom = GetLevel(viewRange, PlanViewPlane.BottomClipPlane);
        _depthPlane = GetLevel(viewRange, PlanViewPlane.ViewDepthPlane);

        _topOffset = GetOffset(viewRange, PlanViewPlane.TopClipPlane);
        _cutPlaneOffset = GetOffset(viewRange, PlanViewPlane.CutPlane);
        _bottomOffset = GetOffset(viewRange, PlanViewPlane.BottomClipPlane);
        _depthPlaneOffset = GetOffset(viewRange, PlanViewPlane.ViewDepthPlane);
    }

    private NamedElementWrapper GetLevel(PlanViewRange viewRange, PlanViewPlane plane)
    {
        var levelId = viewRange.GetLevelId(plane);
        return Services.DocumentData.Find(_documentData.Levels, levelId);
    }

    private double? GetOffset(PlanViewRange viewRange, PlanViewPlane plane)
    {
        // Revit offsets are in feet. They are converted to millimetres and rounded to 0.001 mm so
        // comparisons against user input stay stable.
        return Math.Round(viewRange.GetOffset(plane).FtToMm(), 3);
    }

    private void SetColorScheme(ResultService resultService)
    {
        // Skips the write when Revit already has the selected scheme.
        if (Equals(ColorSchemeUtils.GetColorScheme(ViewTemplate, ColorSchemes), ColorScheme))
            return;

        TrySet(resultService, Language.GetItem("t26"), () => ColorSchemeUtils.SetColorScheme(ViewTemplate, ColorScheme));
    }

    private void SetViewRange(ResultService resultService)
    {
        if (ViewTemplate is not ViewPlan vp)
            return;

        // All four planes are edited on one PlanViewRange, which is applied once and only if at
        // least one plane changed. A failure anywhere is reported once under the view range label.
        TrySet(resultService, Language.GetItem("t17"), () =>
        {
            var viewRange = vp.GetViewRange();
            var changed = SetPlane(viewRange, PlanViewPlane.TopClipPlane, Top, TopOffset);
            changed |= SetPlane(viewRange, PlanViewPlane.CutPlane, CutPlane, CutPlaneOffset);
            changed |= SetPlane(viewRange, PlanViewPlane.BottomClipPlane, Bottom, BottomOffset);
            changed |= SetPlane(viewRange, PlanViewPlane.ViewDepthPlane, DepthPlane, DepthPlaneOffset);

            if (changed)
                vp.SetViewRange(viewRange);
        });
    }

    private bool SetPlane(PlanViewRange viewRange, PlanViewPlane plane, NamedElementWrapper level, double? offset)
    {
        var changed = false;

        // A null level or a null offset leaves that part of the plane as it is. An offset is
        // written only when it differs by more than OffsetTolerance millimetres.
        if (level is not null && viewRange.GetLevelId(plane) != level.ElementId)
        {
            viewRange.SetLevelId(plane, level.ElementId);
            changed = true;
        }

        if (offset.HasValue
            && Math.Abs(viewRange.GetOffset(plane).FtToMm() - offset.Value) > OffsetTolerance)
        {
            viewRange.SetOffset(plane, offset.Value.MmToFt());
            changed = true;
        }

        return changed;
    }

    private void TrySet(ResultService resultService, string propertyName, Action setAction)
    {
        try
        {
            setAction();
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            resultService.Add(
                string.Format(Language.GetItem("msg10"), propertyName, Name),
                ResultItemType.Error);
        }
    }

    private void CheckIfChanged()
    {
        // During batch updates or a restore, the comparison is deferred to the caller.
        if (_isBatchUpdate)
            return;

        IsChanged = !IsEqualToOriginalState();
    }

    private bool IsEqualToOriginalState()
    {
        // The set check runs first, before the reflection-based value comparison.
        if (!_nonControlled.SetEquals(_originalNonControlled))
            return false;

        for (var i = 0; i < StateProperties.Length; i++)
        {
            // Uses object.Equals, so boxed nullable offsets compare by value, and a null on both
            // sides counts as equal.
            if (!Equals(StateProperties[i].GetValue(this), _originalState[i]))
                return false;
        }

        return true;
    }

    private object[] GetState()
    {
        var state = new object[StateProperties.Length];
        for (var i = 0; i < StateProperties.Length; i++)
            state[i] = StateProperties[i].GetValue(this);
        return state;
    }
}
