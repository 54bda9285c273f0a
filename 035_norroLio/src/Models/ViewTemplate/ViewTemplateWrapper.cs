/*
 * Reads a Revit view template into display strings and control flags. The constructor first stores
 * the document, the shared DataCache and the set of parameter ids the template leaves
 * uncontrolled. It then runs initialisers chosen by view kind: the phase filter for every view,
 * graphics and override lists for non-schedules, appearance for schedules, color schemes for views
 * that are neither 3D nor schedules, and view range and orientation for plans. Each Is…Controlled
 * flag is true unless the parameter's id is in the uncontrolled set. Properties that a view kind
 * never reaches stay null, or false for the plain bools.
 */
namespace norroLio.Models.ViewTemplate;

using System.Globalization;
using Autodesk.Revit.DB;
using Extensions;
using Factories;
using Generic;
using Services;

/// <summary>
/// Wrapper для шаблона вида
/// </summary>
public class ViewTemplateWrapper
{
    /// <summary>
    /// Supplies the category and workset lists that GetOverrideCategories and GetWorksetOverrides
    /// iterate.
    /// </summary>
    private readonly DataCache _dataCache;
    /// <summary>
    /// The template's document; filter, level and workset lookups by id go through it.
    /// </summary>
    private readonly Document _doc;

    // contains parameter ids which are not controlled by the view template
    private readonly ISet<ElementId> _nonControlled;

    /// <summary>
    /// Переопределения графики для категорий
    /// </summary>
    public List<OverideCategory> OverideCategories { get; } = new();

    /// <summary>
    /// Holds one entry per ParameterFilterElement applied to the template, with its graphics,
    /// visibility and enabled state. It is filled only for views that are not schedules.
    /// </summary>
    public List<OverrideFilter> FilterOverrides { get; } = new();

    /// <summary>
    /// Holds the visibility of each workset. It stays empty when the document is not workshared or
    /// the view is a schedule.
    /// </summary>
    public List<OverrideWorkSet> WorksetOverrides { get; } = new();

    /// <summary>
    /// The fields are assigned before any Init call, because IsControlled reads _nonControlled and
    /// the filter and level lookups read _doc.
    /// </summary>
    public ViewTemplateWrapper(View templateView, DataCache dataCache)
    {
        _dataCache = dataCache;
        _doc = templateView.Document;
        // Converted to a hash set, so each IsControlled call is a set lookup.
        _nonControlled = templateView.GetNonControlledTemplateParameterIds().ToHashSet();
        ParamItems = RevitDataFactory.GetNotBuiltParametersItems(templateView);
        InitCommon(templateView);

        // These checks are independent rather than else-if. A ViewPlan runs InitNonSchedule,
        // InitNon3DAndSchedule and InitPlanSpecific; a View3D runs only InitNonSchedule; a
        // ViewSchedule runs only InitSchedule. Each of these follows InitCommon.
        if (templateView is not ViewSchedule)
            InitNonSchedule(templateView);

        if (templateView is ViewSchedule vs)
            InitSchedule(vs);

        if (templateView is not View3D && templateView is not ViewSchedule)
            InitNon3DAndSchedule(templateView);

        if (templateView is ViewPlan vp)
            InitPlanSpecific(vp);
    }

    public string? Scale { get; private set; }
    /// <summary>
    /// Stays null for schedules, which never run InitNonSchedule; the same holds for the other
    /// display pairs below.
    /// </summary>
    public bool? IsScaleControlled { get; private set; }

    public string? DetailLevel { get; private set; }
    public bool? IsDetailLevelControlled { get; private set; }

    public string? DisplayModel { get; private set; }
    public bool? IsDisplayModelControlled { get; private set; }

    public string? PartsVisibility { get; private set; }
    public bool? IsPartsVisibilityControlled { get; private set; }

    public string? Discipline { get; private set; }
    public bool? IsDisciplineControlled { get; private set; }

    public string? ShowHiddenLines { get; private set; }
    public bool? IsShowHiddenLinesControlled { get; private set; }

    public string? PhaseFilter { get; private set; }
    public bool? IsPhaseFilterControlled { get; private set; }

    /// <summary>
    /// This pair and the two color scheme pairs are set only for views that are neither 3D nor
    /// schedules.
    /// </summary>
    public string? ColorSchemeLocation { get; private set; }
    public bool? IsColorSchemeLocationControlled { get; private set; }

    public string? Colorscheme { get; private set; }
    public bool? IsColorschemeControlled { get; private set; }

    public string? SystemColorScheme { get; private set; }
    public bool? IsSystemColorSchemeControlled { get; private set; }

    // -1005168
    public string? Orientation { get; private set; }
    public bool? IsOrientationControlled { get; private set; }

    // -1005177
    public string? UnderlayOrientation { get; private set; }
    public bool? IsUnderlayOrientationControlled { get; private set; }

    // -1005162
    public bool? IsViewRangeControlled { get; private set; }
    /// <summary>
    /// Each plane pairs a level name, or a localized label, with an offset in millimetres held as
    /// text; all of these are set only for plan views.
    /// </summary>
    public string? Top { get; private set; }
    public string? TopOffset { get; private set; }
    public string? CutPlane { get; private set; }
    public string? CutPlaneOffset { get; private set; }
    public string? Bottom { get; private set; }
    public string? BottomOffset { get; private set; }
    public string? DepthPlane { get; private set; }
    public string? DepthPlaneOffset { get; private set; }

    // -1005181
    public string? DepthClipping { get; private set; }
    public bool? IsDepthClippingControlled { get; private set; }

    /// <summary>
    /// Taken for every view kind, from RevitDataFactory.GetNotBuiltParametersItems.
    /// </summary>
    public List<ParamItem> ParamItems { get; }

    // -1006961
    public bool? IsModelOverrideControlled { get; private set; }

    // -1006962
    public bool? IsAnnotationOverrideControlled { get; private set; }

    // -1006967
    public bool? IsAnalyticalOverrideControlled { get; private set; }

    // -1006964
    public bool? IsFilterOverrideControlled { get; private set; }

    // -1006968
    public bool? IsWorkSetsOverrideControlled { get; private set; }

    // -1006965
    public bool? IsRvtlinkOverrideControlled { get; private set; }

    // -1005131
    public bool? IsModelDisplayControlled { get; private set; }

    // -1005132
    public bool? IsShadowsControlled { get; private set; }

    // -1154615
    public bool? IsSketchyLinesControlled { get; private set; }

    // -1005133
    public bool? IsLightingControlled { get; private set; }

    // -1005137
    public bool? IsPhotoExposureControlled { get; private set; }

    // ---- view schedule ----

    public bool ShowTitle { get; private set; }
    /// <summary>
    /// The schedule values are plain bools, so for other views they read false rather than null.
    /// </summary>
    public bool ShowHeaders { get; private set; }
    public bool ShowGridLines { get; private set; }
    /// <summary>
    /// Null when the text type id is invalid or names no element.
    /// </summary>
    public string? TitleTextType { get; private set; }
    public string? HeaderTextType { get; private set; }
    public string? BodyTextType { get; private set; }
    public bool HasStripedRows { get; private set; }
    public bool StripesOnSheets { get; private set; }
    /// <summary>
    /// Both stripe colors are read even when HasStripedRows is false.
    /// </summary>
    public string? StripeFirstRowColor { get; private set; }
    public string? StripeSecondRowColor { get; private set; }

    // -1007805
    public bool? IsAppearanceScheduleControlled { get; private set; }

    /// <summary>
    /// Runs for every view kind; the phase filter is the only value it reads.
    /// </summary>
    private void InitCommon(View v)
    {
        (var ctrl, string? s) =
            ControlAndString(v, BuiltInParameter.VIEW_PHASE_FILTER);

        IsPhaseFilterControlled = ctrl;
        PhaseFilter = s;
    }

    /// <summary>
    /// Reads the display settings, then rebuilds the category, filter and workset lists. Each list
    /// is cleared before it is filled, so a repeated call does not duplicate entries.
    /// </summary>
    private void InitNonSchedule(View v)
    {
        (var ctrl, string? s) =
            ControlAndString(v, BuiltInParameter.VIEW_SCALE);

        IsScaleControlled = ctrl;
        Scale = s;

        (ctrl, s) = ControlAndString(v, BuiltInParameter.VIEW_DETAIL_LEVEL);
        IsDetailLevelControlled = ctrl;
        DetailLevel = s;

        (ctrl, s) = ControlAndString(v, BuiltInParameter.VIEW_MODEL_DISPLAY_MODE);
        IsDisplayModelControlled = ctrl;
        DisplayModel = s;

        (ctrl, s) = ControlAndString(v, BuiltInParameter.VIEW_PARTS_VISIBILITY);
        IsPartsVisibilityControlled = ctrl;
        PartsVisibility = s;

        (ctrl, s) = ControlAndString(v, BuiltInParameter.VIEW_DISCIPLINE);
        IsDisciplineControlled = ctrl;
        Discipline = s;

        (ctrl, s) = ControlAndString(v, BuiltInParameter.VIEW_SHOW_HIDDEN_LINES);
        IsShowHiddenLinesControlled = ctrl;
        ShowHiddenLines = s;

        // Only categories that are hidden or carry at least one override end up here; see
        // GetOverrideCategories.
        OverideCategories.Clear();
        OverideCategories.AddRange(GetOverrideCategories(v));

        // For these graphics groups only the control state is recorded; no value is read.
        IsModelOverrideControlled = IsControlled(BuiltInParameter.VIS_GRAPHICS_MODEL);
        IsAnnotationOverrideControlled = IsControlled(BuiltInParameter.VIS_GRAPHICS_ANNOTATION);
        IsAnalyticalOverrideControlled = IsControlled(BuiltInParameter.VIS_GRAPHICS_ANALYTICAL_MODEL);
        IsFilterOverrideControlled = IsControlled(BuiltInParameter.VIS_GRAPHICS_FILTERS);
        IsWorkSetsOverrideControlled = IsControlled(BuiltInParameter.VIS_GRAPHICS_WORKSETS);
        IsRvtlinkOverrideControlled = IsControlled(BuiltInParameter.VIS_GRAPHICS_RVT_LINKS);

        IsModelDisplayControlled = IsControlled(BuiltInParameter.GRAPHIC_DISPLAY_OPTIONS_MODEL);
        IsShadowsControlled = IsControlled(BuiltInParameter.GRAPHIC_DISPLAY_OPTIONS_SHADOWS);
        IsSketchyLinesControlled = IsControlled(BuiltInParameter.GRAPHIC_DISPLAY_OPTIONS_SKETCHY_LINES);
        IsLightingControlled = IsControlled(BuiltInParameter.GRAPHIC_DISPLAY_OPTIONS_LIGHTING);
        IsPhotoExposureControlled = IsControlled(BuiltInParameter.GRAPHIC_DISPLAY_OPTIONS_PHOTO_EXPOSURE);

        FilterOverrides.Clear();
        // The temporary list is presized to the filter count, and entries are appended in the
        // order GetFilters returns.
        var filters = v.GetFilters();
        if (filters.Any())
        {
            var filterOverrides = new List<OverrideFilter>(filters.Count);
            foreach (var filterId in filters)
            {
                // Ids whose element is missing, or is not a ParameterFilterElement, are skipped,
                // so FilterOverrides can be shorter than the filter count.
                if (_doc.GetElement(filterId) is not ParameterFilterElement filter)
                    continue;
                
                var overrides = v.GetFilterOverrides(filterId);
                var visible = v.GetFilterVisibility(filterId);
                var enabled = v.GetIsFilterEnabled(filterId);
                filterOverrides.Add(new OverrideFilter(filter, overrides, visible, enabled));
            }
            
            FilterOverrides.AddRange(filterOverrides);
        }

        // Worksets
        WorksetOverrides.Clear();
        // Worksets exist only in workshared documents; otherwise the list stays empty.
        if (_doc.IsWorkshared)
            WorksetOverrides.AddRange(GetWorksetOverrides(v));
    }

    /// <summary>
    /// The location keeps a possible null, while a missing scheme name is replaced by the localized
    /// t62 text. After this method, Colorscheme and SystemColorScheme are never null.
    /// </summary>
    private void InitNon3DAndSchedule(View v)
    {
        // Color scheme location
        (var controlled, string? s) = ControlAndString(v, BuiltInParameter.COLOR_SCHEME_LOCATION);
        IsColorSchemeLocationControlled = controlled;
        ColorSchemeLocation = s;
        
        // Color scheme
        (controlled, s) = ControlAndString(v, BuiltInParameter.VIEW_SCHEMA_SETTING_FOR_BUILDING);
        IsColorschemeControlled = controlled;
        Colorscheme = s;
        // Null here means the parameter is missing or has no value string.
        if (Colorscheme == null)
            Colorscheme = ModPlusAPI.Language.GetItem("t62");

        // System color scheme name
        (controlled, s) = ControlAndString(v, BuiltInParameter.VIEW_SCHEMA_SETTING_FOR_SYSTEM);
        IsSystemColorSchemeControlled = controlled;
        SystemColorScheme = s;
        if (SystemColorScheme == null)
            SystemColorScheme = ModPlusAPI.Language.GetItem("t62");
    }

    /// <summary>
    /// Reads the levels and offsets of the view range, then orientation, underlay orientation and
    /// depth clipping.
    /// </summary>
    private void InitPlanSpecific(ViewPlan vp)
    {
        // The view range is read whether or not the template controls it.
        IsViewRangeControlled = IsControlled(BuiltInParameter.PLAN_VIEW_RANGE);
        var vr = vp.GetViewRange();
        Top = GetLevelName(vr.GetLevelId(PlanViewPlane.TopClipPlane));
        CutPlane = GetLevelName(vr.GetLevelId(PlanViewPlane.CutPlane));
        Bottom = GetLevelName(vr.GetLevelId(PlanViewPlane.BottomClipPlane));
        DepthPlane = GetLevelName(vr.GetLevelId(PlanViewPlane.ViewDepthPlane));

        // Each offset is converted from internal feet to millimetres; for example, 4 ft gives
        // "1219.2".
        TopOffset = MmOffset(vr, PlanViewPlane.TopClipPlane);
        CutPlaneOffset = MmOffset(vr, PlanViewPlane.CutPlane);
        BottomOffset = MmOffset(vr, PlanViewPlane.BottomClipPlane);
        DepthPlaneOffset = MmOffset(vr, PlanViewPlane.ViewDepthPlane);

        // Orientation
        (var controlled, string? s) = ControlAndString(vp, BuiltInParameter.PLAN_VIEW_NORTH);
        IsOrientationControlled = controlled;
        Orientation = s;

        // Underlay Orientation
        (controlled, s) = ControlAndString(vp, BuiltInParameter.VIEW_UNDERLAY_ORIENTATION);
        IsUnderlayOrientationControlled = controlled;
        UnderlayOrientation = s;

        // Depth Clipping
        IsDepthClippingControlled = IsControlled(BuiltInParameter.VIEW_BACK_CLIPPING);
        // A missing parameter gives a null int?, which falls to the discard arm, as does any
        // integer other than 0, 1 or 2. Both cases leave DepthClipping null.
        DepthClipping = vp.get_Parameter(BuiltInParameter.VIEW_BACK_CLIPPING)?.AsInteger() switch
        {
            0 => ModPlusAPI.Language.GetItem("t64"),
            1 => ModPlusAPI.Language.GetItem("t65"),
            2 => ModPlusAPI.Language.GetItem("t66"),
            _ => null
        };
    }

    /// <summary>
    /// Pairs the control flag with the display string, so each Init step fills one property pair
    /// per call.
    /// </summary>
    private (bool Controlled, string? Value) ControlAndString(
        View v,
        BuiltInParameter bip) =>
        (IsControlled(bip), GetParamString(v, bip));

    /// <summary>
    /// A parameter counts as controlled whenever its id is absent from the uncontrolled set,
    /// including parameters the view does not have.
    /// </summary>
    private bool IsControlled(BuiltInParameter bip) =>
        !_nonControlled.Contains(new ElementId(bip));

    /// <summary>
    /// AsValueString returns the formatted display text; a missing parameter yields null.
    /// </summary>
    private static string? GetParamString(Element e, BuiltInParameter bip) =>
        e.get_Parameter(bip)?.AsValueString();

    /// <summary>
    /// Only the appearance control flag depends on the template's control state. The other values
    /// are read straight from the ScheduleDefinition and the ViewSchedule.
    /// </summary>
    private void InitSchedule(ViewSchedule vs)
    {
        Document doc = vs.Document;
        ScheduleDefinition def = vs.Definition;

        // Appearance
        IsAppearanceScheduleControlled = IsControlled(BuiltInParameter.SCHEDULE_APPEARANCE_HEADER_NAME);

        // Show Title
        ShowTitle = def.ShowTitle;
        // Show Headers
        ShowHeaders = def.ShowHeaders;
        // ShowGridlines
        ShowGridLines = def.ShowGridLines;

        // The text type ids are resolved in the schedule's own document.
        TitleTextType = GetName(doc, vs.TitleTextTypeId);
        HeaderTextType = GetName(doc, vs.HeaderTextTypeId);
        BodyTextType = GetName(doc, vs.BodyTextTypeId);

        HasStripedRows = vs.HasStripedRows;
        StripesOnSheets = vs.UseStripedRowsOnSheets;
        StripeFirstRowColor = vs.GetStripedRowsColor(StripedRowPattern.FirstRow).ToRgbString();
        StripeSecondRowColor = vs.GetStripedRowsColor(StripedRowPattern.SecondRow).ToRgbString();
    }

    /// <summary>
    /// Returns null for InvalidElementId without a lookup, and null when the id names no element.
    /// </summary>
    private static string? GetName(Document doc, ElementId id) =>
        id == ElementId.InvalidElementId ? null : doc.GetElement(id)?.Name;

    /// <summary>
    /// Formats with at most three decimals, trailing zeros dropped, and the invariant dot separator
    /// in any locale. For example, 0.1 ft gives 30.48 mm, which becomes "30.48", and 1 ft becomes
    /// "304.8".
    /// </summary>
    private string? MmOffset(PlanViewRange vr, PlanViewPlane plane)
    {
        double valueInFeet = vr.GetOffset(plane);
        double valueInMm = UnitUtils.ConvertFromInternalUnits(valueInFeet, UnitTypeId.Millimeters);
        return valueInMm.ToString("0.###", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// An invalid id maps to the localized t67 text, and the ids -3 and -2 map to t69 and t68. Any
    /// other id is looked up in _doc and gives null if no element exists.
    /// </summary>
    private string? GetLevelName(ElementId levelId)
    {
        if (levelId == ElementId.InvalidElementId)
            return ModPlusAPI.Language.GetItem("t67");

        return levelId.IntegerValue switch
        {
            -3 => ModPlusAPI.Language.GetItem("t69"),
            -2 => ModPlusAPI.Language.GetItem("t68"),
            _ => _doc.GetElement(levelId)?.Name
        };
    }

    /// <summary>
    /// Walks each category from the DataCache, then each of its subcategories. Subcategories get
    /// the parent's name as ParentCategoryName, and top-level categories get null, so each parent
    /// comes before its children in the result.
    /// </summary>
    private List<OverideCategory> GetOverrideCategories(
        View viewTemplate)
    {
        Document doc = viewTemplate.Document;
        var result = new List<OverideCategory>();
        IReadOnlyList<Category> categories = _dataCache.GetCategories(doc);
        foreach (Category c in categories)
        {
            Add(c, null);
            foreach (Category sc in c.SubCategories)
                Add(sc, c.Name);
        }

        return result;

        // This local function captures result, doc and viewTemplate, and adds an entry only when
        // the category passes both guards below.
        void Add(Category c, string? parentName)
        {
            bool isHidden = viewTemplate.GetCategoryHidden(c.Id);
            OverrideGraphicSettings ogs = viewTemplate.GetCategoryOverrides(c.Id);
            if (ogs == null)
                return;

            // Visible with default graphics is skipped. Hidden is kept even with no overrides, and
            // visible with halftone is kept.
            if (!isHidden && !HasAnyOverride(ogs))
                return;

            var item = new OverideCategory(c, doc, ogs, isHidden) { ParentCategoryName = parentName };
            result.Add(item);
        }
    }

    /// <summary>
    /// Pairs each workset from the DataCache with its visibility in the template; a document that
    /// is not workshared returns an empty list.
    /// </summary>
    private List<OverrideWorkSet> GetWorksetOverrides(View viewTemplate)
    {
        Document doc = viewTemplate.Document;
        var result = new List<OverrideWorkSet>();
        if (!doc.IsWorkshared)
            return result;
        
        var worksets = _dataCache.GetWorkSets(doc);
        foreach (Workset ws in worksets)
        {
            result.Add(new OverrideWorkSet(ws, viewTemplate.GetWorksetVisibility(ws.Id)));
        }

        return result;
    }

    /// <summary>
    /// Returns true if any one setting departs from its default: a valid color, a set pattern or
    /// line pattern id, a positive line weight or transparency, a detail level other than
    /// Undefined, halftone on, or any of the four pattern visibility flags off. The first true term
    /// ends the evaluation.
    /// </summary>
    private static bool HasAnyOverride(OverrideGraphicSettings ogs)
    {
        return ogs.CutBackgroundPatternColor.IsValid
               || ogs.CutBackgroundPatternId != ElementId.InvalidElementId
               || ogs.CutForegroundPatternColor.IsValid
               || ogs.CutForegroundPatternId != ElementId.InvalidElementId
               || ogs.CutLineColor.IsValid
               || ogs.CutLinePatternId != ElementId.InvalidElementId
               || ogs.CutLineWeight > 0
               || ogs.DetailLevel != ViewDetailLevel.Undefined
               || ogs.Halftone
               || !ogs.IsCutBackgroundPatternVisible
               || !ogs.IsCutForegroundPatternVisible
               || !ogs.IsSurfaceBackgroundPatternVisible
               || !ogs.IsSurfaceForegroundPatternVisible
               || ogs.ProjectionLineColor.IsValid
               || ogs.ProjectionLinePatternId != ElementId.InvalidElementId
               || ogs.ProjectionLineWeight > 0
               || ogs.SurfaceBackgroundPatternColor.IsValid
               || ogs.SurfaceBackgroundPatternId != ElementId.InvalidElementId
               || ogs.SurfaceForegroundPatternColor.IsValid
               || ogs.SurfaceForegroundPatternId != ElementId.InvalidElementId
               || ogs.Transparency > 0;
    }
}
