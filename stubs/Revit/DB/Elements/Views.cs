// Stand-in of the Revit API for running the add-ins here: views, sheets, viewports, view templates and the
// graphic overrides and filters that a view holds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class View : Element
    {
        internal List<ElementId> FilterIds = new List<ElementId>();
        internal Dictionary<long, OverrideGraphicSettings> FilterOverrides = new Dictionary<long, OverrideGraphicSettings>();
        internal Dictionary<long, bool> FilterVisibility = new Dictionary<long, bool>();
        internal Dictionary<long, bool> FilterEnabled = new Dictionary<long, bool>();
        internal Dictionary<long, OverrideGraphicSettings> ElementOverrides = new Dictionary<long, OverrideGraphicSettings>();
        internal Dictionary<long, OverrideGraphicSettings> CategoryOverrides = new Dictionary<long, OverrideGraphicSettings>();
        internal HashSet<long> HiddenCategories = new HashSet<long>();
        internal Dictionary<int, WorksetVisibility> WorksetVisibilities = new Dictionary<int, WorksetVisibility>();
        internal Dictionary<long, ElementId> ColorFillSchemes = new Dictionary<long, ElementId>();
        internal HashSet<long> NonControlledTemplateParameters = new HashSet<long>();
        internal HashSet<TemporaryViewMode> TemporaryModes = new HashSet<TemporaryViewMode>();
        internal HashSet<long> TemporaryIsolated;

        public View()
        {
        }

        internal View(ViewType viewType) => ViewType = viewType;

        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Views;

        public ViewType ViewType { get; set; } = ViewType.Undefined;

        public virtual ViewFamily ViewFamily => ViewFamily.Drafting;

        public int Scale { get; set; } = 100;

        public bool IsTemplate { get; set; }

        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;

        public virtual string Title => $"{ViewType}: {Name}";

        public XYZ Origin { get; set; } = XYZ.Zero;

        public XYZ ViewDirection { get; set; } = XYZ.BasisZ;

        public XYZ RightDirection { get; set; } = XYZ.BasisX;

        public XYZ UpDirection { get; set; } = XYZ.BasisY;

        public BoundingBoxXYZ CropBox { get; set; } = new BoundingBoxXYZ { Min = new XYZ(-100, -100, -100), Max = new XYZ(100, 100, 100) };

        public bool CropBoxActive { get; set; }

        public bool CropBoxVisible { get; set; } = true;

        public BoundingBoxUV Outline => new BoundingBoxUV(CropBox.Min.X / Scale, CropBox.Min.Y / Scale, CropBox.Max.X / Scale, CropBox.Max.Y / Scale);

        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Coarse;

        public DisplayStyle DisplayStyle { get; set; } = DisplayStyle.ShadingWithEdges;

        public bool AreAnnotationCategoriesHidden { get; set; }

        public Level GenLevel => Document?.GetElement(GenLevelId) as Level;

        internal ElementId GenLevelId { get; set; } = ElementId.InvalidElementId;

        public SketchPlane SketchPlane { get; set; }

        public ElementId PrimaryViewId { get; set; } = ElementId.InvalidElementId;

        public ElementId GetPrimaryViewId() => PrimaryViewId;

        public ICollection<ElementId> GetDependentViewIds() =>
            Document.AllElements().OfType<View>().Where(v => v.PrimaryViewId == Id).Select(v => v.Id).ToList();

        public ElementId AssociatedAssemblyInstanceId { get; set; } = ElementId.InvalidElementId;

        public bool IsAssemblyView => AssociatedAssemblyInstanceId != ElementId.InvalidElementId;

        public TemporaryViewModes TemporaryViewModes => new TemporaryViewModes(this);

        public bool CanModifyDisplayStyle() => !(this is ViewSchedule) && !(this is ViewSheet);

        public bool AreGraphicsOverridesAllowed() => !(this is ViewSchedule) && !(this is ViewSheet) && ViewType != ViewType.Legend;

        public bool CanViewBeDuplicated(ViewDuplicateOption duplicateOption) =>
            !IsTemplate && (duplicateOption != ViewDuplicateOption.AsDependent || this is ViewPlan || this is ViewSection);

        /// <summary>A copy of the view named "name Copy n"; with detailing its view-specific elements are copied too.</summary>
        public ElementId Duplicate(ViewDuplicateOption duplicateOption)
        {
            if (!CanViewBeDuplicated(duplicateOption))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The view can't be duplicated so.");
            var copy = (View)Document.CopyOf(this);
            var n = 1;
            while (Document.AllElements().OfType<View>().Any(v => v.Name == $"{Name} Copy {n}"))
                n++;
            copy.Name = $"{Name} Copy {n}";
            if (duplicateOption == ViewDuplicateOption.AsDependent)
                copy.PrimaryViewId = Id;
            if (duplicateOption != ViewDuplicateOption.Duplicate)
            {
                foreach (var e in Document.AllElements().Where(e => e.OwnerViewId == Id && !(e is Viewport)).ToList())
                {
                    var c = Document.CopyOf(e);
                    c.OwnerViewId = copy.Id;
                }
            }

            return copy.Id;
        }

        /// <summary>Whether the element shows in the view: elements the view owns, and model elements of shown
        /// categories that it doesn't hide.</summary>
        internal virtual bool Shows(Element e)
        {
            if (e.OwnerViewId == Id)
                return true;
            if (e.OwnerViewId != ElementId.InvalidElementId || e is ElementType || e is View || e.Category == null)
                return false;
            if (e.IsHidden(this) || HiddenCategories.Contains(e.Category.Id.Value))
                return false;
            if (TemporaryIsolated != null && !TemporaryIsolated.Contains(e.Id.Value))
                return false;
            if (!IsWorksetShown(e.WorksetId))
                return false;
            return e.Category.CategoryType == CategoryType.Model || e.Category.CategoryType == CategoryType.Annotation;
        }

        #region Hiding

        /// <summary>
        /// Ids that name no element in the document are skipped here without error, and any found
        /// element is hidden; Revit's HideElements throws an ArgumentException when an id is not in
        /// the document or an element cannot be hidden.
        /// </summary>
        public void HideElements(ICollection<ElementId> elementIds)
        {
            foreach (var e in elementIds.Select(Document.GetElement).Where(e => e != null))
                e.HiddenInViews.Add(Id.Value);
        }

        public void UnhideElements(ICollection<ElementId> elementIds)
        {
            foreach (var e in elementIds.Select(Document.GetElement).Where(e => e != null))
                e.HiddenInViews.Remove(Id.Value);
        }

        public void IsolateElementsTemporary(ICollection<ElementId> elementIds)
        {
            TemporaryIsolated = new HashSet<long>(elementIds.Select(i => i.Value));
            TemporaryModes.Add(TemporaryViewMode.TemporaryHideIsolate);
        }

        public bool IsInTemporaryViewMode(TemporaryViewMode mode) => TemporaryModes.Contains(mode);

        public void DisableTemporaryViewMode(TemporaryViewMode mode)
        {
            TemporaryModes.Remove(mode);
            if (mode == TemporaryViewMode.TemporaryHideIsolate)
                TemporaryIsolated = null;
        }

        public bool IsTemporaryViewPropertiesModeEnabled() => TemporaryModes.Contains(TemporaryViewMode.TemporaryViewProperties);

        public bool EnableTemporaryViewPropertiesMode(ElementId viewTemplateId)
        {
            TemporaryModes.Add(TemporaryViewMode.TemporaryViewProperties);
            TemporaryViewPropertiesId = viewTemplateId;
            return true;
        }

        internal ElementId TemporaryViewPropertiesId = ElementId.InvalidElementId;

        public ElementId GetTemporaryViewPropertiesId() => TemporaryViewPropertiesId;

        public bool GetCategoryHidden(ElementId categoryId) => HiddenCategories.Contains(categoryId.Value);

        #endregion

        #region Overrides and filters

        public OverrideGraphicSettings GetElementOverrides(ElementId elementId) =>
            ElementOverrides.TryGetValue(elementId.Value, out var o) ? new OverrideGraphicSettings(o) : new OverrideGraphicSettings();

        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrideGraphicSettings) =>
            ElementOverrides[elementId.Value] = new OverrideGraphicSettings(overrideGraphicSettings);

        public OverrideGraphicSettings GetCategoryOverrides(ElementId categoryId) =>
            CategoryOverrides.TryGetValue(categoryId.Value, out var o) ? new OverrideGraphicSettings(o) : new OverrideGraphicSettings();

        public void SetCategoryOverrides(ElementId categoryId, OverrideGraphicSettings overrideGraphicSettings) =>
            CategoryOverrides[categoryId.Value] = new OverrideGraphicSettings(overrideGraphicSettings);

        public ICollection<ElementId> GetFilters() => FilterIds.ToList();

        public void AddFilter(ElementId filterElementId)
        {
            if (!FilterIds.Contains(filterElementId))
                FilterIds.Add(filterElementId);
        }

        public void RemoveFilter(ElementId filterElementId)
        {
            FilterIds.Remove(filterElementId);
            FilterOverrides.Remove(filterElementId.Value);
            FilterVisibility.Remove(filterElementId.Value);
            FilterEnabled.Remove(filterElementId.Value);
        }

        public OverrideGraphicSettings GetFilterOverrides(ElementId filterElementId) =>
            FilterOverrides.TryGetValue(filterElementId.Value, out var o) ? new OverrideGraphicSettings(o) : new OverrideGraphicSettings();

        public void SetFilterOverrides(ElementId filterElementId, OverrideGraphicSettings overrideGraphicSettings)
        {
            AddFilter(filterElementId);
            FilterOverrides[filterElementId.Value] = new OverrideGraphicSettings(overrideGraphicSettings);
        }

        public bool GetFilterVisibility(ElementId filterElementId) =>
            !FilterVisibility.TryGetValue(filterElementId.Value, out var v) || v;

        public void SetFilterVisibility(ElementId filterElementId, bool visibility)
        {
            AddFilter(filterElementId);
            FilterVisibility[filterElementId.Value] = visibility;
        }

        public bool GetIsFilterEnabled(ElementId filterElementId) =>
            !FilterEnabled.TryGetValue(filterElementId.Value, out var v) || v;

        public void SetIsFilterEnabled(ElementId filterElementId, bool enable)
        {
            AddFilter(filterElementId);
            FilterEnabled[filterElementId.Value] = enable;
        }

        public WorksetVisibility GetWorksetVisibility(WorksetId worksetId) =>
            WorksetVisibilities.TryGetValue(worksetId.IntegerValue, out var v) ? v : WorksetVisibility.UseGlobalSetting;

        public void SetWorksetVisibility(WorksetId worksetId, WorksetVisibility visible) => WorksetVisibilities[worksetId.IntegerValue] = visible;

        /// <summary>The elements of a workset are shown by the view's own setting, else by the workset's default.</summary>
        private bool IsWorksetShown(WorksetId worksetId)
        {
            var visibility = GetWorksetVisibility(worksetId);
            return visibility == WorksetVisibility.Visible ||
                   visibility == WorksetVisibility.UseGlobalSetting &&
                   Document.GetWorksetTable().GetWorkset(worksetId)?.IsVisibleByDefault != false;
        }

        public ElementId GetColorFillSchemeId(ElementId categoryId) =>
            ColorFillSchemes.TryGetValue(categoryId.Value, out var id) ? id : ElementId.InvalidElementId;

        public void SetColorFillSchemeId(ElementId categoryId, ElementId schemeId) => ColorFillSchemes[categoryId.Value] = schemeId;

        public ISet<ElementId> SupportedColorFillCategoryIds() =>
            new HashSet<ElementId>
            {
                new ElementId(BuiltInCategory.OST_Rooms), new ElementId(BuiltInCategory.OST_Areas), new ElementId(BuiltInCategory.OST_MEPSpaces),
                new ElementId(BuiltInCategory.OST_DuctCurves), new ElementId(BuiltInCategory.OST_PipeCurves),
            };

        public bool CanApplyColorFillScheme(ElementId categoryId, ElementId schemeId) =>
            SupportedColorFillCategoryIds().Contains(categoryId) &&
            (schemeId == ElementId.InvalidElementId || Document.GetElement(schemeId) is ColorFillScheme s && s.CategoryId == categoryId);

        #endregion

        #region Templates

        /// <summary>The parameters a template controls: its stored parameters and its filters, overrides and
        /// visibility settings (as the view-graphics parameters).</summary>
        public IList<ElementId> GetTemplateParameterIds()
        {
            var ids = ParameterList.Select(p => p.Id).Where(i => i != ElementId.InvalidElementId).ToList();
            foreach (var bip in new[]
                     {
                         BuiltInParameter.VIS_GRAPHICS_MODEL, BuiltInParameter.VIS_GRAPHICS_ANNOTATION, BuiltInParameter.VIS_GRAPHICS_FILTERS,
                         BuiltInParameter.VIS_GRAPHICS_WORKSETS, BuiltInParameter.VIS_GRAPHICS_RVT_LINKS, BuiltInParameter.VIEW_DETAIL_LEVEL,
                         BuiltInParameter.VIEW_SCALE_PULLDOWN_METRIC,
                     })
            {
                if (ids.All(i => i.Value != (long)bip))
                    ids.Add(new ElementId(bip));
            }

            return ids;
        }

        public ICollection<ElementId> GetNonControlledTemplateParameterIds() =>
            NonControlledTemplateParameters.Select(i => new ElementId(i)).ToList();

        public void SetNonControlledTemplateParameterIds(ICollection<ElementId> newSet) =>
            NonControlledTemplateParameters = new HashSet<long>(newSet.Select(i => i.Value));

        /// <summary>Copies the template's controlled settings to this view.</summary>
        public void ApplyViewTemplateParameters(View otherView)
        {
            var controlled = new HashSet<long>(otherView.GetTemplateParameterIds().Select(i => i.Value).Except(otherView.NonControlledTemplateParameters));
            if (controlled.Contains((long)BuiltInParameter.VIEW_SCALE_PULLDOWN_METRIC))
                Scale = otherView.Scale;
            if (controlled.Contains((long)BuiltInParameter.VIEW_DETAIL_LEVEL))
                DetailLevel = otherView.DetailLevel;
            if (controlled.Contains((long)BuiltInParameter.VIS_GRAPHICS_FILTERS))
            {
                FilterIds = otherView.FilterIds.ToList();
                FilterOverrides = otherView.FilterOverrides.ToDictionary(p => p.Key, p => new OverrideGraphicSettings(p.Value));
                FilterVisibility = new Dictionary<long, bool>(otherView.FilterVisibility);
                FilterEnabled = new Dictionary<long, bool>(otherView.FilterEnabled);
            }

            if (controlled.Contains((long)BuiltInParameter.VIS_GRAPHICS_MODEL))
            {
                CategoryOverrides = otherView.CategoryOverrides.ToDictionary(p => p.Key, p => new OverrideGraphicSettings(p.Value));
                HiddenCategories = new HashSet<long>(otherView.HiddenCategories);
            }

            if (controlled.Contains((long)BuiltInParameter.VIS_GRAPHICS_WORKSETS))
                WorksetVisibilities = new Dictionary<int, WorksetVisibility>(otherView.WorksetVisibilities);
            foreach (var p in otherView.ParameterList.Where(p => controlled.Contains(p.Id.Value)))
            {
                var mine = ParameterById(p.Id);
                if (mine == null)
                {
                    mine = AddParameter(new Parameter(p.Definition, p.StorageType));
                }

                mine.Store(p.StorageType switch
                {
                    StorageType.String => p.AsString(),
                    StorageType.Double => p.AsDouble(),
                    StorageType.Integer => p.AsInteger(),
                    StorageType.ElementId => p.AsElementId(),
                    _ => null,
                });
            }
        }

        public View CreateViewTemplate()
        {
            var copy = (View)Document.CopyOf(this);
            copy.IsTemplate = true;
            copy.Name = Name + " Template";
            return copy;
        }

        #endregion

        public ViewCropRegionShapeManager GetCropRegionShapeManager() => new ViewCropRegionShapeManager(this);

        /// <summary>The crop region's shape and annotation offsets, kept by the view for its shape managers.</summary>
        internal (CurveLoop Shape, double Top, double Bottom, double Left, double Right) CropRegion;

        internal PointCloudOverrides PointClouds = new PointCloudOverrides();

        public PointCloudOverrides GetPointCloudOverrides() => PointClouds;

        internal override void OnCopied() => PointClouds = new PointCloudOverrides { Settings = new Dictionary<string, PointCloudOverrideSettings>(PointClouds.Settings) };

        public bool IsViewValidForTemplateCreation() => !IsTemplate && !(this is ViewSheet) && !(this is ViewSchedule);

        internal override IEnumerable<BuiltInParameter> LiveParameters()
        {
            yield return BuiltInParameter.VIEW_NAME;
            yield return BuiltInParameter.VIEW_SCALE;
            yield return BuiltInParameter.VIEW_DETAIL_LEVEL;
        }

        internal override Parameter LiveParameter(BuiltInParameter bip)
        {
            switch (bip)
            {
                case BuiltInParameter.VIEW_NAME:
                    return Parameter.Live(this, bip, StorageType.String, () => Name, v =>
                    {
                        Name = (string)v;
                        return true;
                    });
                case BuiltInParameter.VIEW_SCALE:
                case BuiltInParameter.VIEW_SCALE_PULLDOWN_METRIC:
                    return Parameter.Live(this, bip, StorageType.Integer, () => Scale, v =>
                    {
                        Scale = (int)v;
                        return true;
                    });
                case BuiltInParameter.VIEW_DETAIL_LEVEL:
                    return Parameter.Live(this, bip, StorageType.Integer, () => (int)DetailLevel, v =>
                    {
                        DetailLevel = (ViewDetailLevel)(int)v;
                        return true;
                    });
                default:
                    return base.LiveParameter(bip);
            }
        }
    }

    /// <summary>The visibility of point cloud scans and regions in a view.</summary>
    public class PointCloudOverrides : IOwnedState
    {
        internal Dictionary<string, PointCloudOverrideSettings> Settings = new Dictionary<string, PointCloudOverrideSettings>();

        public PointCloudOverrideSettings GetPointCloudScanOverrideSettings(ElementId elementId, string scanTag, Document document) => Get("scan", elementId, scanTag);

        public void SetPointCloudScanOverrideSettings(ElementId elementId, PointCloudOverrideSettings settings, string scanTag, Document document) =>
            Settings[Key("scan", elementId, scanTag)] = new PointCloudOverrideSettings { Visible = settings.Visible };

        public PointCloudOverrideSettings GetPointCloudRegionOverrideSettings(ElementId elementId, string regionTag, Document document) => Get("region", elementId, regionTag);

        public void SetPointCloudRegionOverrideSettings(ElementId elementId, PointCloudOverrideSettings settings, string regionTag, Document document) =>
            Settings[Key("region", elementId, regionTag)] = new PointCloudOverrideSettings { Visible = settings.Visible };

        private PointCloudOverrideSettings Get(string kind, ElementId id, string tag) =>
            Settings.TryGetValue(Key(kind, id, tag), out var s) ? new PointCloudOverrideSettings { Visible = s.Visible } : new PointCloudOverrideSettings();

        private static string Key(string kind, ElementId id, string tag) => $"{kind}|{id}|{tag}";
    }

    public class PointCloudOverrideSettings
    {
        public bool Visible { get; set; } = true;
    }

    public class TemporaryViewModes
    {
        private readonly View _view;

        internal TemporaryViewModes(View view) => _view = view;

        public void DeactivateAllModes()
        {
            foreach (var mode in _view.TemporaryModes.ToList())
                _view.DisableTemporaryViewMode(mode);
        }
    }

    public class ViewCropRegionShapeManager
    {
        private readonly View _view;

        internal ViewCropRegionShapeManager(View view) => _view = view;

        public bool CanHaveShape => _view is ViewPlan || _view is ViewSection;

        public bool CanHaveAnnotationCrop => !(_view is View3D) && !(_view is ViewSheet) && !(_view is ViewSchedule);

        // the shape and the offsets are the view's: each manager of the view reads and writes them there
        public double TopAnnotationCropOffset { get => _view.CropRegion.Top; set => _view.CropRegion.Top = value; }

        public double BottomAnnotationCropOffset { get => _view.CropRegion.Bottom; set => _view.CropRegion.Bottom = value; }

        public double LeftAnnotationCropOffset { get => _view.CropRegion.Left; set => _view.CropRegion.Left = value; }

        public double RightAnnotationCropOffset { get => _view.CropRegion.Right; set => _view.CropRegion.Right = value; }

        public bool ShapeSet => Shape != null;

        internal CurveLoop Shape { get => _view.CropRegion.Shape; private set => _view.CropRegion.Shape = value; }

        public IList<CurveLoop> GetCropShape() => Shape == null ? new List<CurveLoop>() : new List<CurveLoop> { Shape };

        /// <summary>
        /// The boundary is stored without any check, and CanHaveShape is not consulted; Revit's
        /// SetCropShape throws an ArgumentException for a loop that IsCropRegionShapeValid rejects.
        /// </summary>
        public void SetCropShape(CurveLoop boundary)
        {
            Shape = boundary;
            var box = BoundingBoxXYZ.Of(boundary.SelectMany(c => c.Tessellate()));
            _view.CropBox = new BoundingBoxXYZ { Min = new XYZ(box.Min.X, box.Min.Y, _view.CropBox.Min.Z), Max = new XYZ(box.Max.X, box.Max.Y, _view.CropBox.Max.Z) };
            _view.CropBoxActive = true;
        }

        public void RemoveCropRegionShape()
        {
            Shape = null;
        }
    }

    public class ViewPlan : View
    {
        private PlanViewRange _viewRange = new PlanViewRange();

        public ViewPlan() : base(ViewType.FloorPlan)
        {
        }

        public override ViewFamily ViewFamily => ViewFamily.FloorPlan;

        public PlanViewRange GetViewRange() => new PlanViewRange(_viewRange);

        public void SetViewRange(PlanViewRange newViewRange) => _viewRange = new PlanViewRange(newViewRange);

        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            var level = document.GetElement(levelId) as Level ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The level is not in the document.");
            var plan = new ViewPlan { Name = level.Name, GenLevelId = levelId, Origin = new XYZ(0, 0, level.Elevation) };
            plan.ChangeTypeId(viewFamilyTypeId);
            var n = 1;
            var name = plan.Name;
            while (document.AllElements().OfType<ViewPlan>().Any(v => v.Name == name && v.ViewType == plan.ViewType))
                name = $"{plan.Name} ({n++})";
            plan.Name = name;
            plan._viewRange.SetLevelId(PlanViewPlane.CutPlane, levelId);
            plan._viewRange.SetLevelId(PlanViewPlane.TopClipPlane, levelId);
            plan._viewRange.SetLevelId(PlanViewPlane.BottomClipPlane, levelId);
            plan._viewRange.SetLevelId(PlanViewPlane.ViewDepthPlane, levelId);
            return document.AddElement(plan);
        }
    }

    public class PlanViewRange : IOwnedState
    {
        internal Dictionary<PlanViewPlane, ElementId> Levels = new Dictionary<PlanViewPlane, ElementId>();
        internal Dictionary<PlanViewPlane, double> Offsets = new Dictionary<PlanViewPlane, double>
        {
            { PlanViewPlane.TopClipPlane, 2300 / 304.8 },
            { PlanViewPlane.CutPlane, 1200 / 304.8 },
        };

        public PlanViewRange()
        {
        }

        internal PlanViewRange(PlanViewRange source)
        {
            Levels = new Dictionary<PlanViewPlane, ElementId>(source.Levels);
            Offsets = new Dictionary<PlanViewPlane, double>(source.Offsets);
        }

        public static ElementId Current => new ElementId(-2L);

        public double GetOffset(PlanViewPlane planViewPlane) => Offsets.TryGetValue(planViewPlane, out var o) ? o : 0;

        public void SetOffset(PlanViewPlane planViewPlane, double offset) => Offsets[planViewPlane] = offset;

        public ElementId GetLevelId(PlanViewPlane planViewPlane) =>
            Levels.TryGetValue(planViewPlane, out var id) ? id : ElementId.InvalidElementId;

        public void SetLevelId(PlanViewPlane planViewPlane, ElementId levelId) => Levels[planViewPlane] = levelId;
    }

    public class View3D : View
    {
        private BoundingBoxXYZ _sectionBox;

        public View3D() : base(ViewType.ThreeD)
        {
        }

        public override ViewFamily ViewFamily => ViewFamily.ThreeDimensional;

        public bool IsSectionBoxActive
        {
            get => _sectionBox != null;
            set
            {
                if (!value)
                    _sectionBox = null;
                else
                    _sectionBox ??= CropBox;
            }
        }

        public bool IsLocked { get; set; }

        public BoundingBoxXYZ GetSectionBox() => _sectionBox ?? new BoundingBoxXYZ { Min = CropBox.Min, Max = CropBox.Max, Enabled = false };

        public void SetSectionBox(BoundingBoxXYZ boundingBox) =>
            _sectionBox = boundingBox == null ? null : new BoundingBoxXYZ { Min = boundingBox.Min, Max = boundingBox.Max, Transform = boundingBox.Transform };

        public ViewOrientation3D GetOrientation() => new ViewOrientation3D(Origin, UpDirection, ViewDirection.Negate());

        /// <summary>
        /// IsLocked is not consulted, so a locked view is reoriented like any other; Revit throws
        /// an InvalidOperationException when SetOrientation is called on a locked 3D view.
        /// </summary>
        public void SetOrientation(ViewOrientation3D newViewOrientation3D)
        {
            Origin = newViewOrientation3D.EyePosition;
            UpDirection = newViewOrientation3D.UpDirection;
            ViewDirection = newViewOrientation3D.ForwardDirection.Negate();
            RightDirection = UpDirection.CrossProduct(ViewDirection).Normalize();
        }

        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            var view = new View3D { Name = "{3D}" };
            var n = 1;
            while (document.AllElements().OfType<View3D>().Any(v => v.Name == view.Name))
                view.Name = $"{{3D}} {n++}";
            view.ChangeTypeId(viewFamilyTypeId);
            view.SetOrientation(new ViewOrientation3D(new XYZ(1, 1, 1), new XYZ(-1, -1, 2).Normalize(), new XYZ(-1, -1, -1).Normalize()));
            return document.AddElement(view);
        }
    }

    public class ViewOrientation3D
    {
        public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection)
        {
            // The vectors are stored as given, with no check; Revit's constructor throws when the
            // up direction is not perpendicular to the forward direction.
            EyePosition = eyePosition;
            UpDirection = upDirection;
            ForwardDirection = forwardDirection;
        }

        public XYZ EyePosition { get; }

        public XYZ UpDirection { get; }

        public XYZ ForwardDirection { get; }
    }

    public class ViewSection : View
    {
        public ViewSection() : base(ViewType.Section)
        {
            // the far clip offset: how deep the view looks
            AddParameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR, StorageType.Double, 0.0, SpecTypeId.Length);
        }

        public override ViewFamily ViewFamily => ViewType == ViewType.Elevation ? ViewFamily.Elevation : ViewFamily.Section;

        public static ViewSection CreateSection(Document document, ElementId viewFamilyTypeId, BoundingBoxXYZ sectionBox)
        {
            var t = sectionBox.Transform ?? Transform.Identity;
            var view = new ViewSection
            {
                Name = "Section " + (document.AllElements().OfType<ViewSection>().Count() + 1),
                CropBox = new BoundingBoxXYZ { Min = sectionBox.Min, Max = sectionBox.Max, Transform = t },
                CropBoxActive = true,
                Origin = t.Origin,
                RightDirection = t.BasisX,
                UpDirection = t.BasisY,
                ViewDirection = t.BasisZ,
            };
            view.ChangeTypeId(viewFamilyTypeId);
            view.get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR).Set(sectionBox.Max.Z - sectionBox.Min.Z);
            return document.AddElement(view);
        }
    }

    public class ViewDrafting : View
    {
        public ViewDrafting() : base(ViewType.DraftingView)
        {
        }

        public static ViewDrafting Create(Document document, ElementId viewFamilyTypeId)
        {
            var view = new ViewDrafting { Name = "Drafting View " + (document.AllElements().OfType<ViewDrafting>().Count() + 1) };
            view.ChangeTypeId(viewFamilyTypeId);
            return document.AddElement(view);
        }
    }

    public class ViewFamilyType : ElementType
    {
        public ViewFamily ViewFamily { get; set; }
    }

    public class ElevationMarker : Element
    {
        private readonly ElementId[] _views = new ElementId[4];

        public bool IsAvailableIndex(int index) => _views[index] == null;

        public static ElevationMarker CreateElevationMarker(Document document, ElementId viewFamilyTypeId, XYZ origin, int initialViewScale)
        {
            var marker = new ElevationMarker { Location = new LocationPoint(origin) };
            marker.ChangeTypeId(viewFamilyTypeId);
            marker._scale = initialViewScale;
            return document.AddElement(marker);
        }

        private int _scale = 100;

        /// <summary>An elevation looking along -X, +Y, +X or -Y for the indexes 0 to 3.</summary>
        public ViewSection CreateElevation(Document document, ElementId viewPlanId, int index)
        {
            // viewPlanId is ignored in this stub, and the elevation is made whatever it names; in
            // Revit it must be the id of a plan view in which the marker is shown.
            if (!IsAvailableIndex(index))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The index is taken.");
            var look = index switch { 0 => XYZ.BasisX.Negate(), 1 => XYZ.BasisY, 2 => XYZ.BasisX, _ => XYZ.BasisY.Negate() };
            var origin = (Location as LocationPoint)?.Point ?? XYZ.Zero;
            var view = new ViewSection
            {
                ViewType = ViewType.Elevation,
                Name = "Elevation " + (document.AllElements().OfType<ViewSection>().Count(v => v.ViewType == ViewType.Elevation) + 1),
                Scale = _scale,
                Origin = origin,
                ViewDirection = look.Negate(),
                UpDirection = XYZ.BasisZ,
                RightDirection = XYZ.BasisZ.CrossProduct(look.Negate()),
            };
            view.ChangeTypeId(GetTypeId());
            document.AddElement(view);
            _views[index] = view.Id;
            return view;
        }
    }

    public class ViewSheet : View
    {
        public ViewSheet() : base(ViewType.DrawingSheet)
        {
        }

        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Sheets;

        public string SheetNumber
        {
            get => Param(BuiltInParameter.SHEET_NUMBER, StorageType.String).AsString() ?? string.Empty;
            set => Param(BuiltInParameter.SHEET_NUMBER, StorageType.String).Store(value);
        }

        public ElementId SheetCollectionId { get; set; } = ElementId.InvalidElementId;

        public bool IsPlaceholder { get; set; }

        public ISet<ElementId> GetAllPlacedViews() =>
            new HashSet<ElementId>(Document.AllElements().OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.ViewId)
                .Concat(Document.AllElements().OfType<ScheduleSheetInstance>().Where(s => s.OwnerViewId == Id).Select(s => s.ScheduleId)));

        public ICollection<ElementId> GetAllViewports() =>
            Document.AllElements().OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.Id).ToList();

        public override string Title => $"Sheet: {SheetNumber} - {Name}";

        internal override bool Shows(Element e) => e.OwnerViewId == Id;

        public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
        {
            var n = document.AllElements().OfType<ViewSheet>().Count() + 1;
            var sheet = document.AddElement(new ViewSheet { Name = "Unnamed" });
            while (document.AllElements().OfType<ViewSheet>().Any(s => s.SheetNumber == "A" + n))
                n++;
            sheet.SheetNumber = "A" + n;
            if (titleBlockTypeId != ElementId.InvalidElementId && document.GetElement(titleBlockTypeId) is FamilySymbol symbol)
                document.Create.NewFamilyInstance(XYZ.Zero, symbol, sheet);
            return sheet;
        }

        internal override IEnumerable<BuiltInParameter> LiveParameters() =>
            base.LiveParameters().Concat(new[] { BuiltInParameter.SHEET_NAME });

        internal override Parameter LiveParameter(BuiltInParameter bip) =>
            bip == BuiltInParameter.SHEET_NAME
                ? Parameter.Live(this, bip, StorageType.String, () => Name, v =>
                {
                    Name = (string)v;
                    return true;
                })
                : base.LiveParameter(bip);
    }

    public class Viewport : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Viewports;

        public ElementId ViewId { get; set; } = ElementId.InvalidElementId;

        public ElementId SheetId => OwnerViewId;

        public XYZ LabelOffset { get; set; } = XYZ.Zero;

        public double LabelLineLength { get; set; }

        public ViewportRotation Rotation { get; set; } = ViewportRotation.None;

        private XYZ _center = XYZ.Zero;

        public XYZ GetBoxCenter() => _center;

        public void SetBoxCenter(XYZ newCenterPoint) => _center = newCenterPoint;

        /// <summary>The view's crop box scaled down to the sheet, about the box center.</summary>
        public Outline GetBoxOutline()
        {
            var view = Document.GetElement(ViewId) as View;
            var w = view == null ? 0 : (view.CropBox.Max.X - view.CropBox.Min.X) / view.Scale / 2;
            var h = view == null ? 0 : (view.CropBox.Max.Y - view.CropBox.Min.Y) / view.Scale / 2;
            if (Rotation != ViewportRotation.None)
                (w, h) = (h, w);
            return new Outline(new XYZ(_center.X - w, _center.Y - h, 0), new XYZ(_center.X + w, _center.Y + h, 0));
        }

        public Transform GetProjectionToSheetTransform()
        {
            var view = Document.GetElement(ViewId) as View;
            var scale = 1.0 / (view?.Scale ?? 1);
            var mid = view == null ? XYZ.Zero : (view.CropBox.Min + view.CropBox.Max) / 2;
            var t = Transform.CreateTranslation(_center).Multiply(Transform.Identity.ScaleBasis(scale));
            return t.Multiply(Transform.CreateTranslation(mid.Negate()));
        }

        /// <summary>
        /// Schedules pass this check here as any other non-sheet, non-template view; in Revit
        /// schedules go on sheets through ScheduleSheetInstance, and this test is false for them.
        /// </summary>
        public static bool CanAddViewToSheet(Document document, ElementId viewSheetId, ElementId viewId) =>
            document.GetElement(viewSheetId) is ViewSheet && document.GetElement(viewId) is View v && !(v is ViewSheet) && !v.IsTemplate &&
            (v.ViewType == ViewType.Legend || document.AllElements().OfType<Viewport>().All(p => p.ViewId != viewId));

        public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
        {
            if (!CanAddViewToSheet(document, viewSheetId, viewId))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The view can't be placed on the sheet.");
            var viewport = new Viewport { ViewId = viewId, OwnerViewId = viewSheetId, _center = point };
            return document.AddElement(viewport);
        }

        internal override IEnumerable<BuiltInParameter> LiveParameters() =>
            base.LiveParameters().Concat(new[] { BuiltInParameter.VIEWPORT_VIEW_NAME, BuiltInParameter.VIEWPORT_SHEET_NAME });

        internal override Parameter LiveParameter(BuiltInParameter bip)
        {
            switch (bip)
            {
                case BuiltInParameter.VIEWPORT_VIEW_NAME:
                    return Parameter.Live(this, bip, StorageType.String, () => Document.GetElement(ViewId)?.Name, null);
                case BuiltInParameter.VIEWPORT_SHEET_NAME:
                    return Parameter.Live(this, bip, StorageType.String, () => Document.GetElement(SheetId)?.Name, null);
                case BuiltInParameter.VIEWPORT_DETAIL_NUMBER:
                    return Param(BuiltInParameter.VIEWPORT_DETAIL_NUMBER, StorageType.String);
                default:
                    return base.LiveParameter(bip);
            }
        }
    }

    public class ScheduleSheetInstance : Element
    {
        public ElementId ScheduleId { get; set; } = ElementId.InvalidElementId;

        public XYZ Point { get; set; } = XYZ.Zero;

        public bool IsTitleblockRevisionSchedule { get; set; }

        public int SegmentIndex { get; set; } = -1;

        public static ScheduleSheetInstance Create(Document document, ElementId viewSheetId, ElementId scheduleId, XYZ origin) =>
            document.AddElement(new ScheduleSheetInstance { OwnerViewId = viewSheetId, ScheduleId = scheduleId, Point = origin });
    }

    public class ViewSet : System.Collections.Generic.IEnumerable<View>
    {
        private readonly List<View> _items = new List<View>();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public bool Contains(View view) => _items.Contains(view);

        public bool Insert(View view)
        {
            if (_items.Contains(view))
                return false;
            _items.Add(view);
            return true;
        }

        public void Clear() => _items.Clear();

        public System.Collections.Generic.IEnumerator<View> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SheetCollection : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_SheetCollection;

        public static SheetCollection Create(Document document, string name) =>
            document.AddElement(new SheetCollection { Name = name });
    }

    public class ViewSheetSet : Element, IViewSheetSet
    {
        public ViewSet Views { get; set; } = new ViewSet();
    }

    public class OverrideGraphicSettings
    {
        public OverrideGraphicSettings()
        {
        }

        public OverrideGraphicSettings(OverrideGraphicSettings other)
        {
            foreach (var p in typeof(OverrideGraphicSettings).GetProperties().Where(p => p.CanWrite))
                p.SetValue(this, p.GetValue(other));
        }

        public int ProjectionLineWeight { get; private set; } = -1;

        public Color ProjectionLineColor { get; private set; } = Color.InvalidColorValue;

        public ElementId ProjectionLinePatternId { get; private set; } = ElementId.InvalidElementId;

        public bool IsSurfaceForegroundPatternVisible { get; private set; } = true;

        public ElementId SurfaceForegroundPatternId { get; private set; } = ElementId.InvalidElementId;

        public Color SurfaceForegroundPatternColor { get; private set; } = Color.InvalidColorValue;

        public bool IsSurfaceBackgroundPatternVisible { get; private set; } = true;

        public ElementId SurfaceBackgroundPatternId { get; private set; } = ElementId.InvalidElementId;

        public Color SurfaceBackgroundPatternColor { get; private set; } = Color.InvalidColorValue;

        public int Transparency { get; private set; }

        public int CutLineWeight { get; private set; } = -1;

        public Color CutLineColor { get; private set; } = Color.InvalidColorValue;

        public ElementId CutLinePatternId { get; private set; } = ElementId.InvalidElementId;

        public bool IsCutForegroundPatternVisible { get; private set; } = true;

        public ElementId CutForegroundPatternId { get; private set; } = ElementId.InvalidElementId;

        public Color CutForegroundPatternColor { get; private set; } = Color.InvalidColorValue;

        public bool IsCutBackgroundPatternVisible { get; private set; } = true;

        public ElementId CutBackgroundPatternId { get; private set; } = ElementId.InvalidElementId;

        public Color CutBackgroundPatternColor { get; private set; } = Color.InvalidColorValue;

        public bool Halftone { get; private set; }

        public ViewDetailLevel DetailLevel { get; private set; } = ViewDetailLevel.Undefined;

        public OverrideGraphicSettings SetProjectionLineColor(Color color) => With(() => ProjectionLineColor = color);

        public OverrideGraphicSettings SetProjectionLinePatternId(ElementId linePatternId) => With(() => ProjectionLinePatternId = linePatternId);

        public OverrideGraphicSettings SetSurfaceForegroundPatternVisible(bool visible) => With(() => IsSurfaceForegroundPatternVisible = visible);

        public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId fillPatternId) => With(() => SurfaceForegroundPatternId = fillPatternId);

        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color color) => With(() => SurfaceForegroundPatternColor = color);

        public OverrideGraphicSettings SetSurfaceBackgroundPatternVisible(bool visible) => With(() => IsSurfaceBackgroundPatternVisible = visible);

        public OverrideGraphicSettings SetSurfaceBackgroundPatternId(ElementId fillPatternId) => With(() => SurfaceBackgroundPatternId = fillPatternId);

        public OverrideGraphicSettings SetSurfaceBackgroundPatternColor(Color color) => With(() => SurfaceBackgroundPatternColor = color);

        public OverrideGraphicSettings SetSurfaceTransparency(int transparency) => With(() => Transparency = transparency);

        public OverrideGraphicSettings SetCutLineColor(Color color) => With(() => CutLineColor = color);

        public OverrideGraphicSettings SetCutLinePatternId(ElementId linePatternId) => With(() => CutLinePatternId = linePatternId);

        public OverrideGraphicSettings SetCutForegroundPatternVisible(bool visible) => With(() => IsCutForegroundPatternVisible = visible);

        public OverrideGraphicSettings SetCutForegroundPatternId(ElementId fillPatternId) => With(() => CutForegroundPatternId = fillPatternId);

        public OverrideGraphicSettings SetCutForegroundPatternColor(Color color) => With(() => CutForegroundPatternColor = color);

        public OverrideGraphicSettings SetCutBackgroundPatternVisible(bool visible) => With(() => IsCutBackgroundPatternVisible = visible);

        public OverrideGraphicSettings SetCutBackgroundPatternId(ElementId fillPatternId) => With(() => CutBackgroundPatternId = fillPatternId);

        public OverrideGraphicSettings SetCutBackgroundPatternColor(Color color) => With(() => CutBackgroundPatternColor = color);

        private OverrideGraphicSettings With(Action set)
        {
            set();
            return this;
        }
    }

    /// <summary>A filter element: a named element filter applied to categories (a view filter).</summary>
    public abstract class FilterElement : Element
    {
    }

    public class ParameterFilterElement : FilterElement
    {
        private List<ElementId> _categories = new List<ElementId>();
        private ElementFilter _filter;

        public ICollection<ElementId> GetCategories() => _categories.ToList();

        public bool SetCategories(ICollection<ElementId> categories)
        {
            _categories = categories.ToList();
            return true;
        }

        public ElementFilter GetElementFilter() => _filter;

        public bool SetElementFilter(ElementFilter elementFilter)
        {
            _filter = elementFilter;
            return true;
        }

        public void ClearRules() => _filter = null;

        public static bool IsNameUnique(Document document, string name) =>
            document.AllElements().OfType<ParameterFilterElement>().All(f => f.Name != name);

        public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories) =>
            Create(document, name, categories, null);

        public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories, ElementFilter elementFilter)
        {
            if (!IsNameUnique(document, name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.");
            var filter = new ParameterFilterElement { Name = name, _categories = categories.ToList(), _filter = elementFilter };
            return document.AddElement(filter);
        }
    }

    public class SelectionFilterElement : FilterElement
    {
        private HashSet<long> _ids = new HashSet<long>();

        public ICollection<ElementId> GetElementIds() => _ids.Select(i => new ElementId(i)).ToList();

        public void SetElementIds(ICollection<ElementId> ids) => _ids = new HashSet<long>(ids.Select(i => i.Value));

        public bool Contains(ElementId id) => _ids.Contains(id.Value);

        public static SelectionFilterElement Create(Document document, string name) =>
            document.AddElement(new SelectionFilterElement { Name = name });
    }

    public class PhaseFilter : Element
    {
        internal Dictionary<ElementOnPhaseStatus, PhaseStatusPresentation> Presentations = new Dictionary<ElementOnPhaseStatus, PhaseStatusPresentation>();

        public PhaseStatusPresentation GetPhaseStatusPresentation(ElementOnPhaseStatus status) =>
            Presentations.TryGetValue(status, out var p) ? p : PhaseStatusPresentation.ShowByCategory;
    }

    public class BrowserOrganization : Element
    {
        internal List<Func<View, bool>> Filters = new List<Func<View, bool>>();

        internal BrowserOrganizationType Kind { get; set; }

        /// <summary>The browser parameters by which views are sorted into folders (built-in or project parameter ids).</summary>
        public IList<ElementId> FolderParameterIds { get; } = new List<ElementId>();

        public SortingOrder SortingOrder { get; set; } = SortingOrder.Ascending;

        public bool AreFiltersSatisfied(ElementId elementId) =>
            Document.GetElement(elementId) is View v && Filters.All(f => f(v));

        /// <summary>The folders the view lies in: the values of the folder parameters.</summary>
        public IList<FolderItemInfo> GetFolderItems(ElementId elementId)
        {
            var view = Document.GetElement(elementId);
            return FolderParameterIds.Select(id => new FolderItemInfo(id, view?.ParameterById(id)?.AsValueString() ?? string.Empty)).ToList();
        }

        public static BrowserOrganization GetCurrentBrowserOrganizationForViews(Document document) => Of(document, BrowserOrganizationType.Views);

        public static BrowserOrganization GetCurrentBrowserOrganizationForSheets(Document document) => Of(document, BrowserOrganizationType.Sheets);

        public static BrowserOrganization GetCurrentBrowserOrganizationForSchedules(Document document) => Of(document, BrowserOrganizationType.Schedules);

        private static BrowserOrganization Of(Document document, BrowserOrganizationType kind) =>
            document.AllElements().OfType<BrowserOrganization>().FirstOrDefault(b => b.Kind == kind) ??
            document.AddElement(new BrowserOrganization { Kind = kind, Name = "All" });
    }

    internal enum BrowserOrganizationType
    {
        Views,
        Sheets,
        Schedules,
    }

    public enum SortingOrder
    {
        Ascending,
        Descending,
    }

    public class FolderItemInfo : IDisposable
    {
        public void Dispose()
        {
        }

        public FolderItemInfo(ElementId elementId, string name)
        {
            ElementId = elementId;
            Name = name;
        }

        public ElementId ElementId { get; }

        public string Name { get; }
    }
}
