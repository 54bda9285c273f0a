// Stand-in of the Revit API for running the add-ins here: rooms, spaces and areas with their boundaries, stairs,
// railings and tags of the architecture namespace.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    /// <summary>A room, space or area: its boundary is held as loops of segments, each bounded by an element.</summary>
    public class SpatialElement : Element
    {
        internal List<List<BoundarySegment>> Boundary = new List<List<BoundarySegment>>();

        public string Number
        {
            get => Param(BuiltInParameter.ROOM_NUMBER, StorageType.String).AsString() ?? string.Empty;
            set => Param(BuiltInParameter.ROOM_NUMBER, StorageType.String).Store(value);
        }

        public override string Name
        {
            get => Param(BuiltInParameter.ROOM_NAME, StorageType.String).AsString() ?? string.Empty;
            set => Param(BuiltInParameter.ROOM_NAME, StorageType.String).Store(value);
        }

        public Level Level => Document?.GetElement(LevelId) as Level;

        /// <summary>The area inside the outer loop less the inner loops.</summary>
        public double Area
        {
            get
            {
                var stored = ParameterList.FirstOrDefault(p => p.Definition is InternalDefinition { BuiltInParameter: BuiltInParameter.ROOM_AREA });
                if (stored != null && stored.HasValue)
                    return stored.AsDouble();
                return Math.Abs(Boundary.Sum(loop => SignedArea(loop.Select(s => s.GetCurve()))));
            }
        }

        public double Perimeter => Boundary.SelectMany(l => l).Sum(s => s.GetCurve().Length);

        /// <summary>Sets the boundary loops (the model is built with them), each curve bounded by the element.</summary>
        public void SetBoundary(IEnumerable<IEnumerable<(Curve Curve, ElementId ElementId)>> loops) =>
            Boundary = loops.Select(l => l.Select(s => new BoundarySegment(s.Curve, s.ElementId)).ToList()).ToList();

        /// <summary>
        /// The options are ignored: the stored loops come back whatever boundary location is asked
        /// for, whereas Revit measures the boundary at the finish, center or core faces as set.
        /// </summary>
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) =>
            Boundary.Select(l => (IList<BoundarySegment>)l.ToList()).ToList();

        internal static double SignedArea(IEnumerable<Curve> curves)
        {
            var pts = curves.SelectMany(c => c.Tessellate().Take(c.Tessellate().Count - 1)).ToList();
            var a = 0.0;
            for (var i = 0; i < pts.Count; i++)
            {
                var p = pts[i];
                var q = pts[(i + 1) % pts.Count];
                a += p.X * q.Y - q.X * p.Y;
            }

            return a / 2;
        }

        /// <summary>Whether the point is inside the outer boundary loop (in plan) and between the level and the upper limit.</summary>
        internal bool ContainsPoint(XYZ point)
        {
            if (Boundary.Count == 0)
                return false;
            var inside = false;
            foreach (var loop in Boundary)
            {
                var pts = loop.SelectMany(s => s.GetCurve().Tessellate().Take(s.GetCurve().Tessellate().Count - 1)).ToList();
                for (var i = 0; i < pts.Count; i++)
                {
                    var a = pts[i];
                    var b = pts[(i + 1) % pts.Count];
                    if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                        inside = !inside;
                }
            }

            if (!inside)
                return false;
            var bottom = (Level?.Elevation ?? double.MinValue) + BaseOffset;
            return point.Z >= bottom - 1e-6 && (LimitOffset <= 0 || point.Z <= bottom + LimitOffset + 1e-6);
        }

        /// <summary>The offset of the bottom from the level.</summary>
        public double BaseOffset { get; set; }

        /// <summary>The height from the bottom to the upper limit.</summary>
        public double LimitOffset { get; set; }

        internal override IEnumerable<BuiltInParameter> LiveParameters() =>
            base.LiveParameters().Concat(new[] { BuiltInParameter.ROOM_AREA, BuiltInParameter.ROOM_VOLUME });

        internal override Parameter LiveParameter(BuiltInParameter bip) =>
            bip == BuiltInParameter.ROOM_AREA ? Parameter.Live(this, bip, StorageType.Double, () => Area, null)
            : bip == BuiltInParameter.ROOM_VOLUME ? Parameter.Live(this, bip, StorageType.Double, () => Area * LimitOffset, null)
            : base.LiveParameter(bip);
    }

    public class BoundarySegment
    {
        private readonly Curve _curve;

        internal BoundarySegment(Curve curve, ElementId elementId)
        {
            _curve = curve;
            ElementId = elementId ?? ElementId.InvalidElementId;
        }

        public ElementId ElementId { get; }

        /// <summary>
        /// Always invalid here; Revit gives the element's id inside a linked model when a link
        /// bounds the segment.
        /// </summary>
        public ElementId LinkElementId => ElementId.InvalidElementId;

        public Curve GetCurve() => _curve;
    }

    public class SpatialElementBoundaryOptions
    {
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; } = SpatialElementBoundaryLocation.Finish;

        public bool StoreFreeBoundaryFaces { get; set; }
    }

    public class SpatialElementGeometryCalculator : IDisposable
    {
        public SpatialElementGeometryCalculator(Document document) : this(document, new SpatialElementBoundaryOptions())
        {
        }

        public SpatialElementGeometryCalculator(Document document, SpatialElementBoundaryOptions options)
        {
        }

        public static bool CanCalculateGeometry(SpatialElement spatialElement) =>
            spatialElement.Boundary.Count > 0 && spatialElement.Area > 0;

        /// <summary>The room's solid: its boundary extruded from its level by its height, each side face bounded by
        /// the element of its segment.</summary>
        public SpatialElementGeometryResults CalculateSpatialElementGeometry(SpatialElement spatialElement)
        {
            var loops = spatialElement.Boundary.Select(l => CurveLoop.Create(l.Select(s => s.GetCurve()).ToList())).ToList();
            var bottom = (spatialElement.Level?.Elevation ?? 0) + spatialElement.BaseOffset;
            // Without an upper limit the stub uses a height of 10, whereas Revit uses the room's
            // computed height.
            var height = spatialElement.LimitOffset > 0 ? spatialElement.LimitOffset : 10;
            var moved = loops.Select(l => CurveLoop.CreateViaTransform(l, Transform.CreateTranslation(new XYZ(0, 0, bottom - l.First().GetEndPoint(0).Z)))).ToList();
            var solid = GeometryCreationUtilities.CreateExtrusionGeometry(moved, XYZ.BasisZ, height);
            return new SpatialElementGeometryResults(solid, spatialElement);
        }

        public void Dispose()
        {
        }
    }

    public class SpatialElementGeometryResults
    {
        private readonly Solid _solid;
        private readonly SpatialElement _element;

        internal SpatialElementGeometryResults(Solid solid, SpatialElement element)
        {
            _solid = solid;
            _element = element;
        }

        public Solid GetGeometry() => _solid;

        /// <summary>The element bounding the face: the boundary segment whose curve lies under it.</summary>
        public IList<SpatialElementBoundarySubface> GetBoundaryFaceInfo(Face face)
        {
            var result = new List<SpatialElementBoundarySubface>();
            // Only vertical planar side faces get boundary info here; Revit also reports the
            // elements bounding the floor and ceiling faces.
            if (!(face is PlanarFace pf) || Math.Abs(pf.FaceNormal.Z) > 1e-6)
                return result;
            foreach (var segment in _element.Boundary.SelectMany(l => l))
            {
                var c = segment.GetCurve();
                var mid = c.Evaluate(0.5, true);
                if (Math.Abs((mid - pf.Origin).DotProduct(pf.FaceNormal)) < 1e-6)
                    result.Add(new SpatialElementBoundarySubface(face, new LinkElementId(segment.ElementId)));
            }

            return result;
        }
    }

    public class SpatialElementBoundarySubface
    {
        internal SpatialElementBoundarySubface(Face face, LinkElementId element)
        {
            SpatialElementFace = face;
            SpatialBoundaryElement = element;
        }

        public Face SpatialElementFace { get; }

        public LinkElementId SpatialBoundaryElement { get; }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Rooms;

        public double UnboundedHeight => LimitOffset;

        public double Volume => Area * UnboundedHeight;

        /// <summary>The room's solid, or null where it has no boundary.</summary>
        public GeometryElement ClosedShell =>
            SpatialElementGeometryCalculator.CanCalculateGeometry(this)
                ? new GeometryElement(new[] { new SpatialElementGeometryCalculator(Document).CalculateSpatialElementGeometry(this).GetGeometry() })
                : null;

        public bool IsPointInRoom(XYZ point) => ContainsPoint(point);
    }

    public class RoomTag : SpatialElementTag
    {
        public ElementId TaggedLocalRoomId { get; set; } = ElementId.InvalidElementId;

        public Room Room => Document.GetElement(TaggedLocalRoomId) as Room;
    }

    public class Stairs : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Stairs;

        public ICollection<ElementId> GetStairsRuns() => Parts<StairsRun>();

        public ICollection<ElementId> GetStairsLandings() => Parts<StairsLanding>();

        /// <summary>
        /// Always empty here; Revit lists the supports of the stairs.
        /// </summary>
        public ICollection<ElementId> GetStairsSupports() => new List<ElementId>();

        public ICollection<ElementId> GetAssociatedRailings() =>
            Document.AllElements().OfType<Railing>().Where(r => r.HostId == Id).Select(r => r.Id).ToList();

        private ICollection<ElementId> Parts<T>() where T : StairsComponent =>
            Document.AllElements().OfType<T>().Where(p => p.StairsId == Id).Select(p => p.Id).ToList();
    }

    public abstract class StairsComponent : Element
    {
        public ElementId StairsId { get; set; } = ElementId.InvalidElementId;

        public Stairs GetStairs() => Document.GetElement(StairsId) as Stairs;
    }

    public class StairsRun : StairsComponent
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_StairsRuns;
    }

    public class StairsLanding : StairsComponent
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_StairsLandings;
    }

    public class Railing : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_StairsRailing;

        public ElementId HostId { get; set; } = ElementId.InvalidElementId;

        public IList<ElementId> GetHandRails() =>
            Document.AllElements().OfType<HandRail>().Where(h => h.RailingId == Id).Select(h => h.Id).ToList();
    }

    public class HandRail : Element
    {
        public ElementId RailingId { get; set; } = ElementId.InvalidElementId;

        /// <summary>
        /// Always empty here; Revit lists the rail's supports.
        /// </summary>
        public IList<ElementId> GetSupports() => new List<ElementId>();
    }
}
