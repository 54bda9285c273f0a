// Stand-in of the Revit API for running the add-ins here: reinforcement (rebar sets laid out along a normal,
// bar, hook and cover types, shapes, area and path reinforcement, couplers) and other structural elements.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>A rebar set: the curves of its first bar, copied along the normal by the spacing for each position.</summary>
    public class Rebar : Element
    {
        internal List<Curve> Curves = new List<Curve>();
        internal ElementId[] HookTypes = { ElementId.InvalidElementId, ElementId.InvalidElementId };
        internal RebarHookOrientation[] HookOrientations = { RebarHookOrientation.Left, RebarHookOrientation.Left };
        internal double[] HookRotations = { 0, 0 };
        internal Dictionary<long, RebarPresentationMode> PresentationModes = new Dictionary<long, RebarPresentationMode>();
        internal HashSet<long> SolidViews = new HashSet<long>();
        internal HashSet<long> UnobscuredViews = new HashSet<long>();
        private int _quantity = 1;
        private double _spacing;

        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Rebar;

        public ElementId HostId { get; set; } = ElementId.InvalidElementId;

        public ElementId ShapeId { get; set; } = ElementId.InvalidElementId;

        public XYZ Normal { get; set; } = XYZ.BasisZ;

        public RebarStyle Style { get; set; } = RebarStyle.Standard;

        public RebarLayoutRule LayoutRule { get; private set; } = RebarLayoutRule.Single;

        public int Quantity => LayoutRule == RebarLayoutRule.Single ? 1 : _quantity;

        public int NumberOfBarPositions => Quantity;

        public double MaxSpacing => _spacing;

        public bool IncludeFirstBar { get; set; } = true;

        public bool IncludeLastBar { get; set; } = true;

        public bool BarsOnNormalSide { get; set; } = true;

        public ElementId GetHostId() => HostId;

        public ElementId GetShapeId() => ShapeId;

        public ElementId GetHookTypeId(int end) => HookTypes[end];

        public void SetHookTypeId(int end, ElementId hookTypeId) => HookTypes[end] = hookTypeId;

        public RebarHookOrientation GetHookOrientation(int end) => HookOrientations[end];

        public double GetHookRotationAngle(int end) => HookRotations[end];

        public void SetHookRotationAngle(double angle, int end) => HookRotations[end] = angle;

        public bool CanUseHookType(ElementId proposedHookId) =>
            proposedHookId == ElementId.InvalidElementId || Document.GetElement(proposedHookId) is RebarHookType h && (h.Style == Style || Style == RebarStyle.Standard);

        public RebarShapeDrivenAccessor GetShapeDrivenAccessor() => new RebarShapeDrivenAccessor(this);

        internal void SetLayout(RebarLayoutRule rule, int quantity, double spacing, bool barsOnNormalSide, bool includeFirst, bool includeLast)
        {
            LayoutRule = rule;
            _quantity = Math.Max(1, quantity);
            _spacing = spacing;
            BarsOnNormalSide = barsOnNormalSide;
            IncludeFirstBar = includeFirst;
            IncludeLastBar = includeLast;
        }

        public IList<Curve> GetCenterlineCurves(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius) =>
            GetCenterlineCurves(adjustForSelfIntersection, suppressHooks, suppressBendRadius, MultiplanarOption.IncludeOnlyPlanarCurves, 0);

        /// <summary>The curves of the bar at the position: the first bar's curves moved along the normal.</summary>
        public IList<Curve> GetCenterlineCurves(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius, MultiplanarOption multiplanarOption, int barPositionIndex)
        {
            // Only the bar position moves the curves in this stub: adjustForSelfIntersection,
            // suppressHooks, suppressBendRadius and multiplanarOption are ignored, and the curves
            // never carry hook or bend arcs. Revit instead adds hook and bend curves unless they
            // are suppressed. Example: spacing 0.5 and index 3 with bars on the normal side give a
            // shift of 1.5 along the unit normal, and -1.5 when BarsOnNormalSide is false.
            var shift = Normal.Normalize() * (_spacing * barPositionIndex * (BarsOnNormalSide ? 1 : -1));
            var t = Transform.CreateTranslation(shift);
            return Curves.Select(c => c.CreateTransformed(t)).ToList();
        }

        public bool HasPresentationOverrides(View view) => PresentationModes.ContainsKey(view.Id.Value);

        public RebarPresentationMode GetPresentationMode(View view) =>
            PresentationModes.TryGetValue(view.Id.Value, out var m) ? m : RebarPresentationMode.All;

        public void SetPresentationMode(View view, RebarPresentationMode presentationMode) => PresentationModes[view.Id.Value] = presentationMode;

        public bool IsSolidInView(View3D view) => SolidViews.Contains(view.Id.Value);

        public void SetSolidInView(View3D view, bool solid)
        {
            if (solid)
                SolidViews.Add(view.Id.Value);
            else
                SolidViews.Remove(view.Id.Value);
        }

        public bool IsUnobscuredInView(View view) => UnobscuredViews.Contains(view.Id.Value);

        public void SetUnobscuredInView(View view, bool unobscured)
        {
            if (unobscured)
                UnobscuredViews.Add(view.Id.Value);
            else
                UnobscuredViews.Remove(view.Id.Value);
        }

        /// <summary>A rebar of the curves; a rebar shape that matches the curve count is used or made.</summary>
        public static Rebar CreateFromCurves(
            Document document, RebarStyle style, RebarBarType barType, RebarHookType startHook, RebarHookType endHook, Element host, XYZ norm,
            IList<Curve> curves, RebarHookOrientation startHookOrient, RebarHookOrientation endHookOrient, bool useExistingShapeIfPossible, bool createNewShape)
        {
            if (curves == null || curves.Count == 0)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The rebar needs curves.");
            var shape = useExistingShapeIfPossible
                ? document.AllElements().OfType<RebarShape>().FirstOrDefault(s => s.SegmentCount == curves.Count && s.RebarStyle == style)
                : null;
            if (shape == null && !createNewShape && !useExistingShapeIfPossible)
                return null;
            shape ??= document.AddElement(new RebarShape { Name = "Shape " + (document.AllElements().OfType<RebarShape>().Count() + 1), RebarStyle = style, SegmentCount = curves.Count });
            return Make(document, style, barType, host, norm, curves, shape.Id, startHook?.Id, endHook?.Id, startHookOrient, endHookOrient);
        }

        public static Rebar CreateFromCurvesAndShape(
            Document document, RebarShape rebarShape, RebarBarType barType, RebarHookType startHook, RebarHookType endHook, Element host, XYZ norm,
            IList<Curve> curves, RebarHookOrientation startHookOrient, RebarHookOrientation endHookOrient) =>
            Make(document, rebarShape.RebarStyle, barType, host, norm, curves, rebarShape.Id, startHook?.Id, endHook?.Id, startHookOrient, endHookOrient);

        /// <summary>A rebar of the shape's curves (its segments along the X and Y vectors from the origin).</summary>
        public static Rebar CreateFromRebarShape(Document document, RebarShape rebarShape, RebarBarType barType, Element host, XYZ origin, XYZ xVec, XYZ yVec)
        {
            var curves = rebarShape.CurvesAt(origin, xVec, yVec);
            return Make(document, rebarShape.RebarStyle, barType, host, xVec.CrossProduct(yVec).Normalize(), curves, rebarShape.Id, null, null,
                RebarHookOrientation.Left, RebarHookOrientation.Left);
        }

        private static Rebar Make(
            Document document, RebarStyle style, RebarBarType barType, Element host, XYZ norm, IList<Curve> curves, ElementId shapeId,
            ElementId startHook, ElementId endHook, RebarHookOrientation startOrient, RebarHookOrientation endOrient)
        {
            var rebar = new Rebar
            {
                Style = style,
                HostId = host?.Id ?? ElementId.InvalidElementId,
                Normal = norm.Normalize(),
                ShapeId = shapeId,
                Curves = curves.Select(c => c.Clone()).ToList(),
            };
            rebar.HookTypes = new[] { startHook ?? ElementId.InvalidElementId, endHook ?? ElementId.InvalidElementId };
            rebar.HookOrientations = new[] { startOrient, endOrient };
            rebar.ChangeTypeId(barType.Id);
            rebar.AddParameter(BuiltInParameter.REBAR_BAR_DIAMETER, StorageType.Double, barType.BarModelDiameter, SpecTypeId.BarDiameter, true);
            return document.AddElement(rebar);
        }
    }

    public enum RebarPresentationMode
    {
        All,
        FirstLast,
        Middle,
        Select,
    }

    public class RebarShapeDrivenAccessor
    {
        private readonly Rebar _rebar;

        internal RebarShapeDrivenAccessor(Rebar rebar) => _rebar = rebar;

        public XYZ Normal => _rebar.Normal;

        public bool BarsOnNormalSide
        {
            get => _rebar.BarsOnNormalSide;
            set => _rebar.BarsOnNormalSide = value;
        }

        public double ArrayLength => _rebar.MaxSpacing * (_rebar.Quantity - 1);

        public void SetLayoutAsSingle() => _rebar.SetLayout(RebarLayoutRule.Single, 1, 0, true, true, true);

        public void SetLayoutAsFixedNumber(int numberOfBarPositions, double arrayLength, bool barsOnNormalSide, bool includeFirstBar, bool includeLastBar) =>
            _rebar.SetLayout(RebarLayoutRule.FixedNumber, numberOfBarPositions, numberOfBarPositions > 1 ? arrayLength / (numberOfBarPositions - 1) : 0,
                barsOnNormalSide, includeFirstBar, includeLastBar);

        public void SetLayoutAsMaximumSpacing(double spacing, double arrayLength, bool barsOnNormalSide, bool includeFirstBar, bool includeLastBar)
        {
            var n = (int)Math.Ceiling(arrayLength / spacing - 1e-9) + 1;
            _rebar.SetLayout(RebarLayoutRule.MaximumSpacing, n, n > 1 ? arrayLength / (n - 1) : 0, barsOnNormalSide, includeFirstBar, includeLastBar);
        }

        public void SetLayoutAsNumberWithSpacing(int numberOfBarPositions, double spacing, bool barsOnNormalSide, bool includeFirstBar, bool includeLastBar) =>
            _rebar.SetLayout(RebarLayoutRule.NumberWithSpacing, numberOfBarPositions, spacing, barsOnNormalSide, includeFirstBar, includeLastBar);

        public void SetLayoutAsMinimumClearSpacing(double spacing, double arrayLength, bool barsOnNormalSide, bool includeFirstBar, bool includeLastBar)
        {
            var diameter = (_rebar.Document.GetElement(_rebar.GetTypeId()) as RebarBarType)?.BarModelDiameter ?? 0;
            var step = spacing + diameter;
            var n = (int)Math.Floor(arrayLength / step + 1e-9) + 1;
            _rebar.SetLayout(RebarLayoutRule.MinimumClearSpacing, n, step, barsOnNormalSide, includeFirstBar, includeLastBar);
        }

        public void SetRebarShapeId(ElementId rebarShapeId) => _rebar.ShapeId = rebarShapeId;

        public IList<Curve> ComputeDrivingCurves() => _rebar.GetCenterlineCurves(false, true, true);

        public Line GetDistributionPath()
        {
            var start = _rebar.Curves.FirstOrDefault()?.GetEndPoint(0) ?? XYZ.Zero;
            var length = Math.Max(ArrayLength, 1e-6);
            return Line.CreateBound(start, start + _rebar.Normal * (_rebar.BarsOnNormalSide ? length : -length));
        }
    }

    public class RebarBarType : ElementType
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Rebar;

        public double BarModelDiameter { get; set; } = 10 / 304.8;

        public double BarNominalDiameter { get; set; } = 10 / 304.8;

        public RebarDeformationType DeformationType { get; set; } = RebarDeformationType.Deformed;

        public double StandardBendDiameter { get; set; } = 40 / 304.8;

        public double StirrupTieBendDiameter { get; set; } = 20 / 304.8;

        public static RebarBarType Create(Document document) =>
            document.AddElement(new RebarBarType { Name = "Bar " + (document.AllElements().OfType<RebarBarType>().Count() + 1) });

        public static ElementId CreateDefaultRebarBarType(Document document) => Create(document).Id;
    }

    public class RebarHookType : ElementType
    {
        public double HookAngle { get; set; } = Math.PI / 2;

        public RebarStyle Style { get; set; } = RebarStyle.Standard;

        public double StraightLineMultiplier { get; set; } = 12;

        public static RebarHookType Create(Document document, double angle, double multiplier) =>
            document.AddElement(new RebarHookType { HookAngle = angle, StraightLineMultiplier = multiplier, Name = "Hook " + Math.Round(angle * 180 / Math.PI) });
    }

    public class RebarCoverType : ElementType
    {
        public double CoverDistance { get; set; } = 25 / 304.8;

        public static RebarCoverType Create(Document document, string name, double coverDistance) =>
            document.AddElement(new RebarCoverType { Name = name, CoverDistance = coverDistance });
    }

    /// <summary>A rebar shape: the number of its segments; its definition gives their parameters.</summary>
    public class RebarShape : ElementType
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Rebar;

        public RebarStyle RebarStyle { get; set; } = RebarStyle.Standard;

        public int SegmentCount { get; set; } = 1;

        internal double[] DefaultHookAngles = { 0, 0 };

        internal RebarShapeDefinition Definition { get; set; }

        public int GetDefaultHookAngle(int index) => (int)Math.Round(DefaultHookAngles[index] * 180 / Math.PI);

        public RebarShapeDefinition GetRebarShapeDefinition() => Definition ??= new RebarShapeDefinitionBySegments(SegmentCount);

        /// <summary>The segments laid out alternately along X and Y from the origin, one foot each.</summary>
        internal IList<Curve> CurvesAt(XYZ origin, XYZ xVec, XYZ yVec)
        {
            var curves = new List<Curve>();
            var p = origin;
            for (var i = 0; i < SegmentCount; i++)
            {
                var next = p + (i % 2 == 0 ? xVec : yVec).Normalize();
                curves.Add(Line.CreateBound(p, next));
                p = next;
            }

            return curves;
        }
    }

    public abstract class RebarShapeDefinition
    {
        internal List<ElementId> Parameters = new List<ElementId>();

        public IList<ElementId> GetParameters() => Parameters.ToList();

        /// <summary>
        /// The default value is ignored in this stub, which keeps only the id, while Revit gives
        /// the shape definition the parameter with that default.
        /// </summary>
        public void AddParameter(ElementId paramId, double defaultValue) => Parameters.Add(paramId);
    }

    public class RebarShapeDefinitionBySegments : RebarShapeDefinition
    {
        internal RebarShapeDefinitionBySegments(int numberOfSegments) => NumberOfSegments = numberOfSegments;

        public int NumberOfSegments { get; }
    }

    public class RebarShapeDefinitionByArc : RebarShapeDefinition
    {
    }

    public class RebarHostData
    {
        private readonly Element _host;

        private RebarHostData(Element host) => _host = host;

        public static RebarHostData GetRebarHostData(Element host) => host == null ? null : new RebarHostData(host);

        public IList<Rebar> GetRebarsInHost() =>
            _host.Document.AllElements().OfType<Rebar>().Where(r => r.HostId == _host.Id).ToList();

        public IList<AreaReinforcement> GetAreaReinforcementsInHost() =>
            _host.Document.AllElements().OfType<AreaReinforcement>().Where(r => r.HostId == _host.Id).ToList();
    }

    /// <summary>What the reinforcement systems share: their host and the rebars they hold.</summary>
    public abstract class ReinforcementSystem : Element
    {
        public ElementId HostId { get; set; } = ElementId.InvalidElementId;

        public ElementId GetHostId() => HostId;

        public IList<ElementId> GetRebarInSystemIds() =>
            Document.AllElements().OfType<RebarInSystem>().Where(r => r.SystemId == Id).Select(r => r.Id).ToList();
    }

    public class AreaReinforcement : ReinforcementSystem
    {
        internal List<Curve> Boundary = new List<Curve>();

        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_AreaRein;

        /// <summary>Area reinforcement of the host inside the curves, its major direction given.</summary>
        public static AreaReinforcement Create(Document document, Element hostElement, IList<Curve> curveArray, XYZ majorDirection,
            ElementId areaReinforcementTypeId, ElementId rebarBarTypeId, ElementId rebarHookTypeId)
        {
            // The hook type id is ignored in this stub, while Revit applies the given hook type to
            // the bars of the area reinforcement.
            var area = new AreaReinforcement { HostId = hostElement.Id, Direction = majorDirection, Boundary = curveArray.ToList() };
            area.ChangeTypeId(areaReinforcementTypeId);
            foreach (var bip in new[]
                     {
                         BuiltInParameter.REBAR_SYSTEM_ACTIVE_TOP_DIR_1, BuiltInParameter.REBAR_SYSTEM_ACTIVE_TOP_DIR_2,
                         BuiltInParameter.REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_1, BuiltInParameter.REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_2,
                     })
                area.AddParameter(bip, StorageType.Integer, 1, SpecTypeId.Boolean.YesNo);
            foreach (var bip in new[]
                     {
                         BuiltInParameter.REBAR_SYSTEM_BAR_TYPE_TOP_DIR_1, BuiltInParameter.REBAR_SYSTEM_BAR_TYPE_TOP_DIR_2,
                         BuiltInParameter.REBAR_SYSTEM_BAR_TYPE_BOTTOM_DIR_1, BuiltInParameter.REBAR_SYSTEM_BAR_TYPE_BOTTOM_DIR_2,
                     })
                area.AddParameter(bip, StorageType.ElementId, rebarBarTypeId);
            foreach (var bip in new[]
                     {
                         BuiltInParameter.REBAR_SYSTEM_SPACING_TOP_DIR_1, BuiltInParameter.REBAR_SYSTEM_SPACING_TOP_DIR_2,
                         BuiltInParameter.REBAR_SYSTEM_SPACING_BOTTOM_DIR_1, BuiltInParameter.REBAR_SYSTEM_SPACING_BOTTOM_DIR_2,
                     })
                area.AddParameter(bip, StorageType.Double, 200 / 304.8, SpecTypeId.ReinforcementSpacing);
            foreach (var bip in new[] { BuiltInParameter.REBAR_SYSTEM_ADDL_TOP_OFFSET, BuiltInParameter.REBAR_SYSTEM_ADDL_BOTTOM_OFFSET })
                area.AddParameter(bip, StorageType.Double, 0.0, SpecTypeId.Length);
            return document.AddElement(area);
        }

        public XYZ Direction { get; set; } = XYZ.BasisX;
    }

    public class AreaReinforcementType : ElementType
    {
        public static ElementId CreateDefaultAreaReinforcementType(Document document) =>
            document.AddElement(new AreaReinforcementType { Name = "Area Reinforcement " + (document.AllElements().OfType<AreaReinforcementType>().Count() + 1) }).Id;
    }

    /// <summary>The reinforcement settings of a document.</summary>
    public class ReinforcementSettings : Element
    {
        public bool RebarShapeDefinesHooks { get; set; }

        public static ReinforcementSettings GetReinforcementSettings(Document document) =>
            document.AllElements().OfType<ReinforcementSettings>().FirstOrDefault() ?? document.AddElement(new ReinforcementSettings());
    }

    public class PathReinforcement : ReinforcementSystem
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_PathRein;
    }

    public class RebarInSystem : Element
    {
        internal List<Curve> Curves = new List<Curve>();

        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Rebar;

        public ElementId SystemId { get; set; } = ElementId.InvalidElementId;

        public int NumberOfBarPositions { get; set; } = 1;

        public double MaxSpacing { get; set; }

        public XYZ Normal { get; set; } = XYZ.BasisZ;

        public ElementId ShapeId { get; set; } = ElementId.InvalidElementId;

        public ElementId GetShapeId() => ShapeId;

        /// <summary>
        /// The three flags are ignored in this stub and the stored curves come back as they are,
        /// while Revit adds hook and bend curves unless they are suppressed.
        /// </summary>
        public IList<Curve> GetCenterlineCurves(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius) => Curves.ToList();
    }

    public class RebarContainer : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Rebar;

        public ElementId HostId { get; set; } = ElementId.InvalidElementId;

        public ElementId GetHostId() => HostId;
    }

    public class RebarCoupler : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Coupler;

        internal List<RebarReinforcementData> Coupled = new List<RebarReinforcementData>();

        public IList<RebarReinforcementData> GetCoupledReinforcementData() => Coupled.ToList();

        public static RebarCoupler Create(Document document, ElementId typeId, RebarReinforcementData first, RebarReinforcementData second, out RebarCouplerError error)
        {
            // The error is always ValidationSuccessfuly in this stub and the two bars are never
            // checked. Revit validates the pair and reports an error, giving no coupler, when the
            // coupler can't join them.
            error = RebarCouplerError.ValidationSuccessfuly;
            var coupler = new RebarCoupler { Coupled = new List<RebarReinforcementData> { first, second }.Where(d => d != null).ToList() };
            coupler.ChangeTypeId(typeId);
            return document.AddElement(coupler);
        }
    }

    public enum RebarCouplerError
    {
        ValidationSuccessfuly,
        InvalidDiameter,
    }

    public class RebarReinforcementData
    {
        private RebarReinforcementData(ElementId rebarId, int end)
        {
            RebarId = rebarId;
            End = end;
        }

        public ElementId RebarId { get; }

        public int End { get; }

        public static RebarReinforcementData Create(ElementId rebarId, int end) => new RebarReinforcementData(rebarId, end);

        public ElementId GetId() => RebarId;
    }

    public class FabricArea : Element
    {
    }

    public class FabricSheet : Element
    {
    }

    public class Truss : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Truss;

        internal List<ElementId> MemberIds = new List<ElementId>();

        public ICollection<ElementId> Members => MemberIds.ToList();
    }
}
