// Stand-in of the Revit API for running the add-ins here: MEP curves (ducts, pipes, cable trays, conduits,
// wires), their types, connectors and systems, and insulation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    /// <summary>A connector of an MEP curve or fitting; connecting two joins their AllRefs.</summary>
    public class Connector : IConnector, IOwnedState
    {
        internal List<Connector> Refs = new List<Connector>();
        private XYZ _origin;
        private Transform _coordinateSystem;

        public Connector(Element owner, int id, XYZ origin)
        {
            Owner = owner;
            Id = id;
            _origin = origin;
            _coordinateSystem = Transform.CreateTranslation(origin);
        }

        public Element Owner { get; }

        public int Id { get; }

        public virtual XYZ Origin
        {
            get => _origin;
            set => _origin = value;
        }

        public virtual Transform CoordinateSystem
        {
            get => _coordinateSystem;
            set => _coordinateSystem = value;
        }

        public ConnectorType ConnectorType { get; set; } = ConnectorType.End;

        public ConnectorProfileType Shape { get; set; } = ConnectorProfileType.Round;

        public Domain Domain { get; set; } = Domain.DomainHvac;

        public virtual double Radius { get; set; }

        public virtual double Width { get; set; }

        public virtual double Height { get; set; }

        public double Angle { get; set; }

        public bool IsValidObject => Owner?.IsValidObject ?? true;

        public virtual MEPSystem MEPSystem { get; set; }

        public ConnectorManager ConnectorManager =>
            (Owner as MEPCurve)?.ConnectorManager ?? (Owner as FamilyInstance)?.MEPModel?.ConnectorManager ?? (Owner as FabricationPart)?.ConnectorManager;

        public bool IsConnected => Refs.Count > 0;

        public ConnectorSet AllRefs => new ConnectorSet(Refs);

        public bool IsConnectedTo(Connector connector) => Refs.Contains(connector);

        public void ConnectTo(Connector connector)
        {
            if (connector == this || Refs.Contains(connector))
                return;
            Refs.Add(connector);
            connector.Refs.Add(this);
        }

        public void DisconnectFrom(Connector connector)
        {
            Refs.Remove(connector);
            connector.Refs.Remove(this);
        }
    }

    public interface IConnector
    {
        XYZ Origin { get; }
    }

    public class ConnectorSet : System.Collections.Generic.IEnumerable<Connector>
    {
        private readonly List<Connector> _items;

        public ConnectorSet() => _items = new List<Connector>();

        internal ConnectorSet(IEnumerable<Connector> items) => _items = items.ToList();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public bool Contains(Connector item) => _items.Contains(item);

        public bool Insert(Connector item)
        {
            if (_items.Contains(item))
                return false;
            _items.Add(item);
            return true;
        }

        public int Erase(Connector item) => _items.Remove(item) ? 1 : 0;

        public System.Collections.Generic.IEnumerator<Connector> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ConnectorManager : IOwnedState
    {
        internal List<Connector> Items = new List<Connector>();

        internal ConnectorManager(Element owner) => Owner = owner;

        public Element Owner { get; }

        public ConnectorSet Connectors => new ConnectorSet(Items);

        public ConnectorSet UnusedConnectors => new ConnectorSet(Items.Where(c => !c.IsConnected));

        public Connector Lookup(int index) => Items.FirstOrDefault(c => c.Id == index);

        /// <summary>Adds a connector (the model is built with it).</summary>
        public Connector Add(XYZ origin, ConnectorType connectorType = ConnectorType.End)
        {
            var c = new Connector(Owner, Items.Count, origin) { ConnectorType = connectorType };
            Items.Add(c);
            return c;
        }

        /// <summary>Breaks every link of the connectors to other elements (the owner is deleted).</summary>
        internal void DisconnectAll()
        {
            foreach (var c in Items)
            {
                foreach (var other in c.Refs.ToList())
                    c.DisconnectFrom(other);
            }
        }
    }

    /// <summary>A connector at an end of an MEP curve: it lies where the curve's line ends and faces out of it,
    /// takes its size from the curve and its system from the curve; moving it moves that end of the curve.</summary>
    internal sealed class CurveEndConnector : Connector
    {
        private readonly MEPCurve _curve;
        private readonly int _end;

        public CurveEndConnector(MEPCurve curve, int end)
            : base(curve, end, ((LocationCurve)curve.Location).Curve.GetEndPoint(end))
        {
            _curve = curve;
            _end = end;
        }

        private Curve Line => ((LocationCurve)_curve.Location).Curve;

        public override XYZ Origin
        {
            get => Line.GetEndPoint(_end);
            set => ((LocationCurve)_curve.Location).Curve = _end == 0
                ? DB.Line.CreateBound(value, Line.GetEndPoint(1))
                : DB.Line.CreateBound(Line.GetEndPoint(0), value);
        }

        public override Transform CoordinateSystem
        {
            get
            {
                var dir = (Line.GetEndPoint(1) - Line.GetEndPoint(0)).Normalize();
                var z = _end == 0 ? dir.Negate() : dir;
                var t = Transform.Identity;
                t.Origin = Origin;
                t.BasisZ = z;
                t.BasisX = Math.Abs(z.Z) > 0.999 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(z).Normalize();
                t.BasisY = z.CrossProduct(t.BasisX);
                return t;
            }
            set { }
        }

        public override double Radius
        {
            get => _curve.Diameter / 2;
            set => _curve.Diameter = value * 2;
        }

        public override double Width
        {
            get => _curve.Width;
            set => _curve.Width = value;
        }

        public override double Height
        {
            get => _curve.Height;
            set => _curve.Height = value;
        }

        public override MEPSystem MEPSystem
        {
            get => _curve.MEPSystem;
            set => _curve.MEPSystemId = value?.Id ?? ElementId.InvalidElementId;
        }
    }

    /// <summary>The MEP part of a family instance (a fitting, accessory, terminal or equipment).</summary>
    public class MEPModel
    {
        private ConnectorManager _connectorManager;

        public ConnectorManager ConnectorManager => _connectorManager;

        internal void Attach(Element owner) => _connectorManager ??= new ConnectorManager(owner);

        /// <summary>A copy for a copied instance, with connectors of its own at the same places.</summary>
        internal MEPModel CopyFor(Element owner)
        {
            var copy = (MEPModel)MemberwiseClone();
            copy._connectorManager = null;
            copy.Attach(owner);
            foreach (var c in _connectorManager?.Items ?? new List<Connector>())
                copy._connectorManager.Add(c.Origin, c.ConnectorType);
            return copy;
        }

        /// <summary>
        /// Always an empty set in this stub, even when AssignedSystems holds systems; Revit returns
        /// the electrical systems connected to the element.
        /// </summary>
        public ElementSet GetElectricalSystems() => new ElementSet();

        /// <summary>The electrical systems the model assigned to the equipment.</summary>
        public IList<ElementId> AssignedSystems { get; } = new List<ElementId>();

        public ISet<Electrical.ElectricalSystem> GetAssignedElectricalSystems() =>
            new HashSet<Electrical.ElectricalSystem>(AssignedSystems.Select(id => ConnectorManager?.Owner?.Document.GetElement(id)).OfType<Electrical.ElectricalSystem>());
    }

    /// <summary>A fabrication part (made from a fabrication configuration) with its connectors.</summary>
    public class FabricationPart : Element
    {
        private ConnectorManager _connectorManager;

        public ConnectorManager ConnectorManager => _connectorManager ??= new ConnectorManager(this);
    }

    public class MechanicalFitting : MEPModel
    {
        public PartType PartType { get; set; } = PartType.Undefined;
    }

    public abstract class MEPCurve : HostObject
    {
        private ConnectorManager _connectorManager;

        public ConnectorManager ConnectorManager => _connectorManager ??= MakeConnectors();

        private ConnectorManager MakeConnectors()
        {
            var cm = new ConnectorManager(this);
            if (Location is LocationCurve lc && lc.Curve.IsBound)
            {
                foreach (var end in new[] { 0, 1 })
                {
                    cm.Items.Add(new CurveEndConnector(this, end)
                    {
                        Domain = ConnectorDomain,
                        Shape = (Document?.GetElement(GetTypeId()) as MEPCurveType)?.Shape ?? ConnectorProfileType.Round,
                    });
                }
            }

            return cm;
        }

        internal virtual Domain ConnectorDomain => Domain.DomainHvac;

        /// <summary>Gives a new curve the size parameters of its type's shape (a diameter, or a width and height).</summary>
        internal T WithSizes<T>() where T : MEPCurve
        {
            var shape = (Document?.GetElement(GetTypeId()) as MEPCurveType)?.Shape ?? ConnectorProfileType.Round;
            var sizes = shape == ConnectorProfileType.Round
                ? new[] { BuiltInParameter.RBS_CURVE_DIAMETER_PARAM }
                : new[] { BuiltInParameter.RBS_CURVE_WIDTH_PARAM, BuiltInParameter.RBS_CURVE_HEIGHT_PARAM };
            foreach (var bip in sizes.Where(b => get_Parameter(b) == null))
                AddParameter(bip, StorageType.Double, 0.0, SpecTypeId.Length);
            return (T)this;
        }

        internal override void OnCopied() => _connectorManager = null;

        public double Diameter
        {
            get => Size(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM);
            set => Param(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM, StorageType.Double, SpecTypeId.Length).Store(value);
        }

        public double Width
        {
            get => Size(BuiltInParameter.RBS_CURVE_WIDTH_PARAM);
            set => Param(BuiltInParameter.RBS_CURVE_WIDTH_PARAM, StorageType.Double, SpecTypeId.Length).Store(value);
        }

        public double Height
        {
            get => Size(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM);
            set => Param(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, StorageType.Double, SpecTypeId.Length).Store(value);
        }

        private double Size(BuiltInParameter bip) => get_Parameter(bip)?.AsDouble() ?? 0;

        public Level ReferenceLevel
        {
            get => Document?.GetElement(LevelId) as Level;
            set => LevelId = value?.Id ?? ElementId.InvalidElementId;
        }

        public ElementId MEPSystemId { get; set; } = ElementId.InvalidElementId;

        public MEPSystem MEPSystem => Document?.GetElement(MEPSystemId) as MEPSystem;

        public bool IsPlaceholder { get; set; }

        internal override IEnumerable<BuiltInParameter> LiveParameters() =>
            base.LiveParameters().Concat(new[] { BuiltInParameter.RBS_CURVE_LENGTH_PARAM });

        internal override Parameter LiveParameter(BuiltInParameter bip) =>
            bip == BuiltInParameter.RBS_CURVE_LENGTH_PARAM && Location is LocationCurve lc
                ? Parameter.Live(this, bip, StorageType.Double, () => lc.Curve.Length, null)
                : base.LiveParameter(bip);
    }

    public class MEPCurveType : ElementType
    {
        public ConnectorProfileType Shape { get; set; } = ConnectorProfileType.Round;

        public JunctionType PreferredJunctionType { get; set; }

        public RoutingPreferenceManager RoutingPreferenceManager { get; } = new RoutingPreferenceManager();
    }

    internal static class MepBreak
    {
        public static ElementId Break(Document document, ElementId curveId, XYZ point)
        {
            var curve = document.GetElement(curveId) as MEPCurve ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The id is not an MEP curve.");
            var lc = (LocationCurve)curve.Location;
            var start = lc.Curve.GetEndPoint(0);
            var end = lc.Curve.GetEndPoint(1);
            var at = lc.Curve.Project(point).XYZPoint;
            if (at.IsAlmostEqualTo(start, 1e-6) || at.IsAlmostEqualTo(end, 1e-6))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The point is at an end of the curve.");
            var copy = (MEPCurve)document.CopyOf(curve);
            lc.Curve = Line.CreateBound(start, at);
            copy.Location = new LocationCurve(Line.CreateBound(at, end)) { Owner = copy };

            // What was joined at the far end, and the taps on the far part, go over to the copy.
            var items = curve.ConnectorManager.Items;
            var copyItems = copy.ConnectorManager;
            foreach (var other in items[1].Refs.ToList())
            {
                items[1].DisconnectFrom(other);
                copyItems.Items[1].ConnectTo(other);
            }

            foreach (var tap in items.Where(c => c.ConnectorType == ConnectorType.Curve && (c.Origin - at).DotProduct(end - at) > 0).ToList())
            {
                var moved = copyItems.Add(tap.Origin, ConnectorType.Curve);
                foreach (var other in tap.Refs.ToList())
                {
                    tap.DisconnectFrom(other);
                    moved.ConnectTo(other);
                }

                items.Remove(tap);
            }

            return copy.Id;
        }
    }

    public enum JunctionType
    {
        Tee,
        Tap,
    }

    public class RoutingPreferenceManager
    {
        internal Dictionary<RoutingPreferenceRuleGroupType, List<RoutingPreferenceRule>> Rules =
            new Dictionary<RoutingPreferenceRuleGroupType, List<RoutingPreferenceRule>>();

        public int GetNumberOfRules(RoutingPreferenceRuleGroupType groupType) => Rules.TryGetValue(groupType, out var l) ? l.Count : 0;

        public RoutingPreferenceRule GetRule(RoutingPreferenceRuleGroupType groupType, int index) => Rules[groupType][index];

        public void AddRule(RoutingPreferenceRuleGroupType groupType, RoutingPreferenceRule rule)
        {
            if (!Rules.TryGetValue(groupType, out var l))
                Rules[groupType] = l = new List<RoutingPreferenceRule>();
            l.Add(rule);
        }

        public void RemoveRule(RoutingPreferenceRuleGroupType groupType, int index) => Rules[groupType].RemoveAt(index);

        public PreferredJunctionType PreferredJunctionType { get; set; }
    }

    public enum PreferredJunctionType
    {
        Tee,
        Tap,
    }

    public class RoutingPreferenceRule
    {
        public ElementId MEPPartId { get; set; }

        public string Description { get; set; }
    }

    public class MEPSystem : Element
    {
        /// <summary>
        /// Always an empty set here, whatever the connectors carry; Revit lists the elements that
        /// belong to the system.
        /// </summary>
        public ElementSet Elements => new ElementSet();

        /// <summary>
        /// Fixed to false in this stub; Revit gives true when the system can be divided into
        /// separate systems.
        /// </summary>
        public bool IsSystemDividable() => false;

        /// <summary>Takes out of the system the elements of the connectors and those joined to them in the system
        /// (the part of the network that they lie on).</summary>
        public void Remove(ConnectorSet connectors)
        {
            var queue = new Queue<Connector>(connectors);
            var seen = new HashSet<Element>();
            while (queue.Count > 0)
            {
                var owner = queue.Dequeue().Owner;
                if (!seen.Add(owner))
                    continue;
                var items = (owner as MEPCurve)?.ConnectorManager.Items ?? (owner as FamilyInstance)?.MEPModel?.ConnectorManager?.Items ?? new List<Connector>();
                foreach (var c in items.Where(c => c.MEPSystem?.Id == Id).ToList())
                {
                    foreach (var other in c.Refs.Where(r => r.MEPSystem?.Id == Id))
                        queue.Enqueue(other);
                    c.MEPSystem = null;
                }
            }
        }
    }

    public class MEPSystemType : ElementType
    {
    }

    public class InsulationLiningBase : MEPCurve
    {
        public ElementId HostElementId { get; set; } = ElementId.InvalidElementId;

        public double Thickness { get; set; }

        public static ICollection<ElementId> GetInsulationIds(Document document, ElementId elementId) =>
            document.AllElements().OfType<InsulationLiningBase>().Where(i => i.HostElementId == elementId && (i is DuctInsulation || i is PipeInsulation))
                .Select(i => i.Id).ToList();

        public static ICollection<ElementId> GetLiningIds(Document document, ElementId elementId) =>
            document.AllElements().OfType<DuctLining>().Where(i => i.HostElementId == elementId).Select(i => i.Id).ToList();
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Duct : MEPCurve
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_DuctCurves;

        public DuctType DuctType => Document?.GetElement(GetTypeId()) as DuctType;

        public static Duct Create(Document document, ElementId systemTypeId, ElementId ductTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            var duct = new Duct { LevelId = levelId };
            duct.Location = new LocationCurve(Line.CreateBound(startPoint, endPoint)) { Owner = duct };
            duct.ChangeTypeId(ductTypeId);
            duct.AddParameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM, StorageType.ElementId, systemTypeId);
            return document.AddElement(duct).WithSizes<Duct>();
        }
    }

    public class DuctType : MEPCurveType
    {
    }

    public class FlexDuct : MEPCurve
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_FlexDuctCurves;

        public FlexDuctType FlexDuctType => Document?.GetElement(GetTypeId()) as FlexDuctType;

        public IList<XYZ> Points { get; set; } = new List<XYZ>();
    }

    public class FlexDuctType : MEPCurveType
    {
    }

    public class DuctInsulation : InsulationLiningBase
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_DuctInsulations;
    }

    public class DuctLining : InsulationLiningBase
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_DuctLinings;
    }

    public class DuctInsulationType : ElementType
    {
    }

    public class DuctLiningType : ElementType
    {
    }

    public class MechanicalSystem : MEPSystem
    {
    }

    public class Space : SpatialElement
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_MEPSpaces;

        public GeometryElement ClosedShell =>
            SpatialElementGeometryCalculator.CanCalculateGeometry(this)
                ? new GeometryElement(new[] { new SpatialElementGeometryCalculator(Document).CalculateSpatialElementGeometry(this).GetGeometry() })
                : null;

        public bool IsPointInSpace(XYZ point) => ContainsPoint(point);
    }

    public class SpaceTag : SpatialElementTag
    {
        public ElementId SpaceId { get; set; } = ElementId.InvalidElementId;

        public Space Space => Document.GetElement(SpaceId) as Space;
    }

    public static class MechanicalUtils
    {
        /// <summary>Splits the duct at the point: the duct ends there and a copy runs on; returns the copy's id.</summary>
        public static ElementId BreakCurve(Document document, ElementId ductId, XYZ ptBreak) => MepBreak.Break(document, ductId, ptBreak);
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class Pipe : MEPCurve
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_PipeCurves;

        internal override Domain ConnectorDomain => Domain.DomainPiping;

        public PipeType PipeType => Document?.GetElement(GetTypeId()) as PipeType;

        public static Pipe Create(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            var pipe = new Pipe { LevelId = levelId };
            pipe.Location = new LocationCurve(Line.CreateBound(startPoint, endPoint)) { Owner = pipe };
            pipe.ChangeTypeId(pipeTypeId);
            pipe.AddParameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM, StorageType.ElementId, systemTypeId);
            return document.AddElement(pipe).WithSizes<Pipe>();
        }
    }

    public class PipeType : MEPCurveType
    {
    }

    public class FlexPipe : MEPCurve
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_FlexPipeCurves;

        internal override Domain ConnectorDomain => Domain.DomainPiping;
    }

    public class PipeInsulation : InsulationLiningBase
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_PipeInsulations;
    }

    public class PipeInsulationType : ElementType
    {
    }

    public class PipingSystem : MEPSystem
    {
        public PipeSystemType SystemType { get; set; }
    }

    public static class PlumbingUtils
    {
        public static ElementId BreakCurve(Document document, ElementId pipeId, XYZ ptBreak) => MepBreak.Break(document, pipeId, ptBreak);
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public class CableTray : MEPCurve
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_CableTray;

        internal override Domain ConnectorDomain => Domain.DomainCableTrayConduit;
    }

    public class Conduit : MEPCurve
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Conduit;

        internal override Domain ConnectorDomain => Domain.DomainCableTrayConduit;
    }

    public class Wire : MEPCurve
    {
        internal override Domain ConnectorDomain => Domain.DomainElectrical;
    }

    public class ElectricalSystem : MEPSystem
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_ElectricalCircuit;
    }

    public class ElectricalEquipment : MEPModel
    {
        private CircuitNaming _naming = CircuitNaming.ProjectSetting;

        public ElementId CircuitNamingSchemeId { get; set; } = ElementId.InvalidElementId;

        public CircuitNaming GetCircuitNamingSchemeType() => _naming;

        public void SetCircuitNamingSchemeType(CircuitNaming circuitNaming) => _naming = circuitNaming;
    }

    public class CircuitNamingScheme : Element
    {
    }
}
