// Stand-in of the Revit API for running the add-ins here: host elements (walls, floors, ceilings, roofs,
// toposolids) and their types, with the Create methods that add them to a document.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Imitates Revit host elements and their types on top of the stub Document. Each Create method
    /// builds the element, sets its type id, attaches its parameters and adds it to the document.
    /// Floors and toposolids also get a Sketch that holds their loops. Types hand out copies of
    /// their CompoundStructure, and the layer widths give a wall's width and a floor's thickness. A
    /// curtain wall's grid rebuilds its cells and panels, replacing the old panels, whenever a grid
    /// line is added. Wall joins and face lookups are answered from parameters and from the
    /// element's stored geometry.
    /// </summary>
    public class HostObject : Element
    {
        /// <summary>The openings, doors and windows the host holds.</summary>
        public IList<ElementId> FindInserts(bool addRectOpenings, bool includeShadows, bool includeEmbeddedWalls, bool includeSharedEmbeddedInserts) =>
            Document.AllElements()
                .Where(e => (e is FamilyInstance fi && fi.HostId == Id) || (addRectOpenings && e is Opening o && o.HostId == Id) ||
                            (includeEmbeddedWalls && e is Wall w && w.HostWallId == Id))
                .Select(e => e.Id).ToList();

        public ElementId SketchId { get; set; } = ElementId.InvalidElementId;
    }

    public class HostObjAttributes : ElementType
    {
        private CompoundStructure _structure;

        public CompoundStructure GetCompoundStructure() => _structure == null ? null : new CompoundStructure(_structure);

        public void SetCompoundStructure(CompoundStructure structure) => _structure = structure == null ? null : new CompoundStructure(structure);

        /// <summary>The width of the type's layers.</summary>
        internal double LayersWidth => _structure?.GetWidth() ?? 0;
    }

    public class CompoundStructure : IOwnedState
    {
        internal List<CompoundStructureLayer> Layers = new List<CompoundStructureLayer>();

        public CompoundStructure()
        {
        }

        internal CompoundStructure(CompoundStructure other)
        {
            Layers = other.Layers.Select(l => new CompoundStructureLayer(l.Width, l.Function, l.MaterialId) { LayerId = l.LayerId }).ToList();
            VariableLayerIndex = other.VariableLayerIndex;
        }

        public int LayerCount => Layers.Count;

        public int VariableLayerIndex { get; set; } = -1;

        public IList<CompoundStructureLayer> GetLayers() => Layers.ToList();

        public void SetLayers(IList<CompoundStructureLayer> layers)
        {
            Layers = layers.ToList();
            for (var i = 0; i < Layers.Count; i++)
                Layers[i].LayerId = i;
        }

        public double GetWidth() => Layers.Sum(l => l.Width);

        public ElementId GetMaterialId(int layerIdx) => Layers[layerIdx].MaterialId;
    }

    public class CompoundStructureLayer
    {
        public CompoundStructureLayer()
        {
        }

        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
        {
            Width = width;
            Function = function;
            MaterialId = materialId;
        }

        public double Width { get; set; }

        public MaterialFunctionAssignment Function { get; set; }

        public ElementId MaterialId { get; set; } = ElementId.InvalidElementId;

        public int LayerId { get; internal set; }
    }

    public class WallType : HostObjAttributes
    {
        private double _width;

        public WallKind Kind { get; set; } = WallKind.Basic;

        /// <summary>The width of the layers, or the width set by the model.</summary>
        public double Width
        {
            get => LayersWidth > 0 ? LayersWidth : _width;
            set => _width = value;
        }

        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Walls;
    }

    public class Wall : HostObject
    {
        private bool _flipped;

        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Walls;

        public WallType WallType
        {
            get => Document?.GetElement(GetTypeId()) as WallType;
            set => ChangeTypeId(value.Id);
        }

        public double Width => WallType?.Width ?? 0;

        public bool Flipped => _flipped;

        public void Flip() => _flipped = !_flipped;

        /// <summary>The exterior side: to the right of the location line, or to the left when flipped.</summary>
        public XYZ Orientation
        {
            get
            {
                var curve = (Location as LocationCurve)?.Curve;
                if (curve == null)
                    return XYZ.BasisY;
                var tangent = curve is Line l ? l.Direction : curve.ComputeDerivatives(0.5, true).BasisX.Normalize();
                var right = tangent.CrossProduct(XYZ.BasisZ).Normalize();
                return _flipped ? right.Negate() : right;
            }
        }

        public CurtainGrid CurtainGrid => WallType?.Kind == WallKind.Curtain ? CurtainGridOf ??= new CurtainGrid { Owner = this } : null;

        internal CurtainGrid CurtainGridOf;

        internal override void OnCopied() => CurtainGridOf = null;

        public ElementId StackedWallOwnerId { get; set; } = ElementId.InvalidElementId;

        public bool IsStackedWall => WallType?.Kind == WallKind.Stacked;

        public bool IsStackedWallMember => StackedWallOwnerId != ElementId.InvalidElementId;

        public IList<ElementId> GetStackedWallMemberIds() =>
            Document.AllElements().OfType<Wall>().Where(w => w.StackedWallOwnerId == Id).Select(w => w.Id).ToList();

        public ElementId HostWallId { get; set; } = ElementId.InvalidElementId;

        public Sketch CreateProfileSketch()
        {
            var sketch = Document.AddElement(new Sketch { OwnerId = Id });
            SketchId = sketch.Id;
            return sketch;
        }

        /// <summary>
        /// This stub only clears SketchId, and the Sketch element stays in the document, unlike
        /// Revit, which removes the profile sketch and returns the wall to its plain shape.
        /// </summary>
        public void RemoveProfileSketch() => SketchId = ElementId.InvalidElementId;

        /// <summary>A wall along the curve on the level, with the default wall type and a height of 10 feet.</summary>
        public static Wall Create(Document document, Curve curve, ElementId levelId, bool structural)
        {
            var typeId = document.GetDefaultElementTypeId(ElementTypeGroup.WallType);
            if (typeId == ElementId.InvalidElementId)
                typeId = document.AllElements().OfType<WallType>().FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
            return Create(document, curve, typeId, levelId, 10, 0, false, structural);
        }

        public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip, bool structural)
        {
            var wall = new Wall { LevelId = levelId };
            wall.Location = new LocationCurve(curve) { Owner = wall };
            wall.ChangeTypeId(wallTypeId);
            wall._flipped = flip;
            wall.AddParameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM, StorageType.Double, height, SpecTypeId.Length);
            wall.AddParameter(BuiltInParameter.WALL_BASE_OFFSET, StorageType.Double, offset, SpecTypeId.Length);
            wall.AddParameter(BuiltInParameter.WALL_BASE_CONSTRAINT, StorageType.ElementId, levelId);
            wall.AddParameter(BuiltInParameter.WALL_HEIGHT_TYPE, StorageType.ElementId, ElementId.InvalidElementId);
            wall.AddParameter(BuiltInParameter.WALL_TOP_OFFSET, StorageType.Double, 0.0, SpecTypeId.Length);
            wall.AddParameter(BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT, StorageType.Integer, structural ? 1 : 0, SpecTypeId.Boolean.YesNo);
            wall.AddParameter(BuiltInParameter.WALL_KEY_REF_PARAM, StorageType.Integer, (int)WallLocationLine.WallCenterline);
            wall.AddParameter(BuiltInParameter.WALL_ATTR_ROOM_BOUNDING, StorageType.Integer, 1, SpecTypeId.Boolean.YesNo);
            return document.AddElement(wall);
        }

        /// <summary>
        /// This stub builds a plain straight wall along the profile's lowest curve, with a height
        /// equal to the profile's Z range, unlike Revit, which gives the wall the shape of the
        /// profile. Here an empty profile throws from First.
        /// </summary>
        public static Wall Create(Document document, IList<Curve> profile, ElementId wallTypeId, ElementId levelId, bool structural)
        {
            var bottom = profile.OrderBy(c => Math.Min(c.GetEndPoint(0).Z, c.GetEndPoint(1).Z)).First();
            var height = profile.SelectMany(c => new[] { c.GetEndPoint(0).Z, c.GetEndPoint(1).Z }).Max() -
                         profile.SelectMany(c => new[] { c.GetEndPoint(0).Z, c.GetEndPoint(1).Z }).Min();
            return Create(document, bottom, wallTypeId, levelId, height, 0, false, structural);
        }
    }

    public class CurtainGrid
    {
        internal List<ElementId> Mullions = new List<ElementId>();
        internal List<ElementId> Panels = new List<ElementId>();
        internal List<ElementId> ULines = new List<ElementId>();
        internal List<ElementId> VLines = new List<ElementId>();

        public ICollection<ElementId> GetMullionIds() => Mullions.ToList();

        public ICollection<ElementId> GetPanelIds()
        {
            MakeCells();
            return Panels.ToList();
        }

        public ICollection<ElementId> GetUGridLineIds() => ULines.ToList();

        public ICollection<ElementId> GetVGridLineIds() => VLines.ToList();

        /// <summary>The cells of the grid, by the u and v grid lines below and before them (invalid at the wall's edges).</summary>
        internal List<(ElementId U, ElementId V, CurtainCell Cell, ElementId Panel)> Cells = new List<(ElementId, ElementId, CurtainCell, ElementId)>();

        public ICollection<CurtainCell> GetCurtainCells()
        {
            MakeCells();
            return Cells.Select(c => c.Cell).ToList();
        }

        public Panel GetPanel(ElementId uGridLineId, ElementId vGridLineId)
        {
            MakeCells();
            var panel = Cells.FirstOrDefault(c => c.U == uGridLineId && c.V == vGridLineId).Panel;
            return panel == null ? null : Owner?.Document.GetElement(panel) as Panel;
        }

        /// <summary>A grid line of a straight wall through the point: a u line is level at its height, a v line upright
        /// at its place along the wall; the cells and their panels are made again.</summary>
        public CurtainGridLine AddGridLine(bool isUGridLine, XYZ position, bool oneSegmentOnly)
        {
            // oneSegmentOnly is ignored here, and the line always spans the whole wall, unlike
            // Revit, which with true adds only the segment in the cell containing the position.
            var (start, end, bottom, top) = Extent();
            Line curve;
            if (isUGridLine)
            {
                curve = Line.CreateBound(new XYZ(start.X, start.Y, position.Z), new XYZ(end.X, end.Y, position.Z));
            }
            else
            {
                var direction = (end - start).Normalize();
                var along = start + direction * direction.DotProduct(new XYZ(position.X, position.Y, start.Z) - start);
                curve = Line.CreateBound(new XYZ(along.X, along.Y, bottom), new XYZ(along.X, along.Y, top));
            }

            var segments = new CurveArray();
            segments.Append(curve);
            var line = Owner.Document.AddElement(new CurtainGridLine { FullCurve = curve, ExistingSegmentCurves = segments, IsUGridLine = isUGridLine });
            (isUGridLine ? ULines : VLines).Add(line.Id);
            _cellsMade = false;
            MakeCells();
            return line;
        }

        internal Element Owner { get; set; }

        private bool _cellsMade;

        /// <summary>The base and top corners of the wall along its location line.</summary>
        private (XYZ Start, XYZ End, double Bottom, double Top) Extent()
        {
            var curve = ((LocationCurve)Owner.Location).Curve;
            var bottom = curve.GetEndPoint(0).Z + (Owner.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET)?.AsDouble() ?? 0);
            var top = bottom + (Owner.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM)?.AsDouble() ?? 0);
            var start = curve.GetEndPoint(0);
            var end = curve.GetEndPoint(1);
            return (new XYZ(start.X, start.Y, bottom), new XYZ(end.X, end.Y, bottom), bottom, top);
        }

        /// <summary>One cell between each two neighbouring u lines (and the wall's base and top) and each two
        /// neighbouring v lines (and the wall's ends), each with a panel of its size.</summary>
        private void MakeCells()
        {
            if (_cellsMade || Owner?.Document == null || Owner.Location is not LocationCurve)
                return;
            _cellsMade = true;
            var doc = Owner.Document;
            if (Panels.Count > 0)
                doc.Delete(Panels.ToList());
            Panels.Clear();
            Cells.Clear();
            var (start, end, bottom, top) = Extent();
            var direction = (end - start).Normalize();
            var rows = new List<(ElementId Id, double Z)> { (ElementId.InvalidElementId, bottom) };
            rows.AddRange(ULines.Select(id => (id, ((CurtainGridLine)doc.GetElement(id)).FullCurve.GetEndPoint(0).Z)).OrderBy(r => r.Item2));
            rows.Add((ElementId.InvalidElementId, top));
            var columns = new List<(ElementId Id, double At)> { (ElementId.InvalidElementId, 0) };
            columns.AddRange(VLines.Select(id => (id, direction.DotProduct(((CurtainGridLine)doc.GetElement(id)).FullCurve.GetEndPoint(0) - start)))
                .OrderBy(c => c.Item2));
            columns.Add((ElementId.InvalidElementId, start.DistanceTo(end)));
            for (var i = 0; i < rows.Count - 1; i++)
            {
                for (var j = 0; j < columns.Count - 1; j++)
                {
                    var corners = new[]
                    {
                        start + direction * columns[j].At + XYZ.BasisZ * (rows[i].Z - bottom),
                        start + direction * columns[j + 1].At + XYZ.BasisZ * (rows[i].Z - bottom),
                        start + direction * columns[j + 1].At + XYZ.BasisZ * (rows[i + 1].Z - bottom),
                        start + direction * columns[j].At + XYZ.BasisZ * (rows[i + 1].Z - bottom),
                    };
                    var loop = new CurveArray();
                    for (var k = 0; k < 4; k++)
                        loop.Append(Line.CreateBound(corners[k], corners[(k + 1) % 4]));
                    var cell = new CurtainCell();
                    cell.CurveLoops.Append(loop);
                    var panel = doc.AddElement(new Panel { HostId = Owner.Id });
                    panel.AddParameter(BuiltInParameter.HOST_AREA_COMPUTED, StorageType.Double,
                        (columns[j + 1].At - columns[j].At) * (rows[i + 1].Z - rows[i].Z), SpecTypeId.Area, true);
                    Panels.Add(panel.Id);
                    Cells.Add((rows[i].Id, columns[j].Id, cell, panel.Id));
                }
            }
        }
    }

    public class CurtainGridSet : System.Collections.Generic.IEnumerable<CurtainGrid>
    {
        private readonly List<CurtainGrid> _items;

        internal CurtainGridSet(IEnumerable<CurtainGrid> items) => _items = items.ToList();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public System.Collections.Generic.IEnumerator<CurtainGrid> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A panel of a curtain grid.</summary>
    public class Panel : FamilyInstance
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_CurtainWallPanels;

        public PanelType PanelType => Document?.GetElement(GetTypeId()) as PanelType;

        /// <summary>The panel this one is embedded in (a panel hosting a wall), if any.</summary>
        public ElementId HostPanelId { get; set; } = ElementId.InvalidElementId;

        public ElementId FindHostPanel() => HostPanelId;
    }

    public class PanelType : FamilySymbol
    {
    }

    public class CurtainCell
    {
        public CurveArrArray CurveLoops { get; internal set; } = new CurveArrArray();
    }

    public class Mullion : FamilyInstance
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_CurtainWallMullions;

        public MullionType MullionType => Document?.GetElement(GetTypeId()) as MullionType;

        public Curve LocationCurve => (Location as LocationCurve)?.Curve;
    }

    public class MullionType : FamilySymbol
    {
    }

    public class CurtainGridLine : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_CurtainGridsWall;

        public bool IsUGridLine { get; internal set; }

        public Curve FullCurve { get; set; }

        public CurveArray ExistingSegmentCurves { get; set; } = new CurveArray();
    }

    public abstract class CeilingAndFloor : HostObject
    {
    }

    public class FloorType : HostObjAttributes
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Floors;
    }

    public class Floor : CeilingAndFloor
    {
        internal List<CurveLoop> Profile = new List<CurveLoop>();

        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Floors;

        public FloorType FloorType
        {
            get => Document?.GetElement(GetTypeId()) as FloorType;
            set => ChangeTypeId(value.Id);
        }

        public double SpanDirectionAngle { get; set; }

        public SlabShapeEditor GetSlabShapeEditor() => SlabShapeEditor ??= new SlabShapeEditor();

        internal SlabShapeEditor SlabShapeEditor;

        internal override void OnCopied() => SlabShapeEditor = null;

        /// <summary>The loops of the floor's outline.</summary>
        public IList<CurveLoop> GetProfile() => Profile.Select(CurveLoop.CreateViaCopy).ToList();

        public static Floor Create(Document document, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId) =>
            Create(document, profile, floorTypeId, levelId, false, null, 0);

        /// <summary>A floor of the loops on the level; its sketch holds the loops, its solid their extrusion down by the
        /// type's thickness.</summary>
        public static Floor Create(Document document, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId, bool isStructural, Line slopeArrow, double slope)
        {
            // slopeArrow and slope are ignored in this stub, so the floor is always flat, unlike
            // Revit, which slopes it along the arrow.
            if (profile == null || profile.Count == 0 || profile.Any(l => l.IsOpen()))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The profile must be closed loops.");
            var floor = new Floor { LevelId = levelId, Profile = profile.Select(CurveLoop.CreateViaCopy).ToList() };
            floor.ChangeTypeId(floorTypeId);
            var type = document.GetElement(floorTypeId) as FloorType;
            var thickness = type?.LayersWidth > 0 ? type.LayersWidth : type?.get_Parameter(BuiltInParameter.FLOOR_ATTR_DEFAULT_THICKNESS_PARAM)?.AsDouble() ?? 0;
            floor.AddParameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, StorageType.Double, 0.0, SpecTypeId.Length);
            floor.AddParameter(BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL, StorageType.Integer, isStructural ? 1 : 0, SpecTypeId.Boolean.YesNo);
            floor.AddParameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM, StorageType.Double, thickness, SpecTypeId.Length, true);
            floor.AddParameter(BuiltInParameter.STRUCTURAL_FLOOR_CORE_THICKNESS, StorageType.Double, 0.0, SpecTypeId.Length);
            document.AddElement(floor);
            var sketch = document.AddElement(new Sketch { OwnerId = floor.Id });
            foreach (var loop in profile)
            {
                var arr = new CurveArray();
                foreach (var c in loop)
                    arr.Append(c);
                sketch.Loops.Add(arr);
            }

            floor.SketchId = sketch.Id;
            if (thickness > 0)
            {
                var solid = GeometryCreationUtilities.CreateExtrusionGeometry(profile, XYZ.BasisZ.Negate(), thickness);
                floor.GeometryObjects.Add(solid);
            }

            return floor;
        }
    }

    public class SlabShapeEditor
    {
        internal List<XYZ> Points = new List<XYZ>();

        public SlabShapeVertexArray SlabShapeVertices => new SlabShapeVertexArray(Points.Select(p => new SlabShapeVertex(p)));

        public bool IsEnabled => Points.Count > 0;

        /// <summary>
        /// Enable does nothing in this stub, and IsEnabled turns true only once a point is drawn,
        /// unlike Revit, where IsEnabled is true right after Enable.
        /// </summary>
        public void Enable()
        {
        }

        public SlabShapeVertex DrawPoint(XYZ location)
        {
            Points.Add(location);
            return new SlabShapeVertex(location);
        }

        /// <summary>The split lines drawn between two vertices of the shape.</summary>
        internal List<(XYZ Start, XYZ End)> SplitLines = new List<(XYZ Start, XYZ End)>();

        public void DrawSplitLine(SlabShapeVertex vertex1, SlabShapeVertex vertex2) =>
            SplitLines.Add((vertex1.Position, vertex2.Position));
    }

    public class SlabShapeVertexArray : System.Collections.Generic.IEnumerable<SlabShapeVertex>
    {
        private readonly List<SlabShapeVertex> _items;

        internal SlabShapeVertexArray(IEnumerable<SlabShapeVertex> items) => _items = items.ToList();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public SlabShapeVertex get_Item(int index) => _items[index];

        public System.Collections.Generic.IEnumerator<SlabShapeVertex> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SlabShapeVertex
    {
        internal SlabShapeVertex(XYZ position) => Position = position;

        public XYZ Position { get; }
    }

    public class CeilingType : HostObjAttributes
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Ceilings;
    }

    public class Ceiling : CeilingAndFloor
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Ceilings;

        /// <summary>
        /// The profile is ignored in this stub, and the ceiling gets no sketch or geometry, unlike
        /// Revit, which uses the loops as the ceiling's boundary.
        /// </summary>
        public static Ceiling Create(Document document, IList<CurveLoop> profile, ElementId ceilingTypeId, ElementId levelId)
        {
            var ceiling = new Ceiling { LevelId = levelId };
            ceiling.ChangeTypeId(ceilingTypeId);
            ceiling.AddParameter(BuiltInParameter.CEILING_HEIGHTABOVELEVEL_PARAM, StorageType.Double, 0.0, SpecTypeId.Length);
            return document.AddElement(ceiling);
        }
    }

    public class RoofBase : HostObject
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Roofs;
    }

    public class Toposolid : HostObject
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Toposolid;

        public ElementId HostTopoId { get; set; } = ElementId.InvalidElementId;

        internal SlabShapeEditor SlabShapeEditor;

        internal override void OnCopied() => SlabShapeEditor = null;

        public SlabShapeEditor GetSlabShapeEditor() => SlabShapeEditor ??= new SlabShapeEditor();

        /// <summary>
        /// Unlike Floor.Create in this stub, no solid is made, so the face lookups in
        /// HostObjectUtils find nothing on a new toposolid. Revit builds the toposolid's geometry
        /// from the loops.
        /// </summary>
        public static Toposolid Create(Document document, IList<CurveLoop> profileLoops, ElementId topoTypeId, ElementId levelId)
        {
            var topo = new Toposolid { LevelId = levelId };
            topo.ChangeTypeId(topoTypeId);
            topo.AddParameter(BuiltInParameter.TOPOSOLID_HEIGHTABOVELEVEL_PARAM, StorageType.Double, 0.0, SpecTypeId.Length);
            document.AddElement(topo);
            var sketch = document.AddElement(new Sketch { OwnerId = topo.Id });
            foreach (var loop in profileLoops)
            {
                var arr = new CurveArray();
                foreach (var c in loop)
                    arr.Append(c);
                sketch.Loops.Add(arr);
            }

            topo.SketchId = sketch.Id;
            return topo;
        }
    }

    public static class WallUtils
    {
        /// <summary>
        /// This stub keeps the join state in a named parameter, which is created on first use and
        /// visible through LookupParameter. Any end other than 0 counts as the far end, whereas
        /// Revit rejects ends other than 0 and 1.
        /// </summary>
        public static void DisallowWallJoinAtEnd(Wall wall, int end) => wall.Param(JoinParameter(end), StorageType.Integer).Store(0);

        public static void AllowWallJoinAtEnd(Wall wall, int end) => wall.Param(JoinParameter(end), StorageType.Integer).Store(1);

        public static bool IsWallJoinAllowedAtEnd(Wall wall, int end) => wall.LookupParameter(JoinParameter(end))?.AsInteger() != 0;

        private static string JoinParameter(int end) => end == 0 ? "Join at start" : "Join at end";

        private static Parameter Param(this Wall wall, string name, StorageType storageType) =>
            wall.LookupParameter(name) ?? wall.AddParameter(name, storageType, null, null, true);
    }

    public static class HostObjectUtils
    {
        /// <summary>The references to the host's side faces whose normals point to the exterior (or interior) side.</summary>
        public static IList<Reference> GetSideFaces(HostObject hostObject, ShellLayerType shellLayerType)
        {
            var wanted = hostObject is Wall w ? (shellLayerType == ShellLayerType.Exterior ? w.Orientation : w.Orientation.Negate()) : XYZ.BasisX;
            return Faces(hostObject, f => f.FaceNormal.IsAlmostEqualTo(wanted, 1e-6));
        }

        public static IList<Reference> GetTopFaces(HostObject hostObject) => Faces(hostObject, f => f.FaceNormal.Z > 1e-6);

        public static IList<Reference> GetBottomFaces(HostObject hostObject) => Faces(hostObject, f => f.FaceNormal.Z < -1e-6);

        private static IList<Reference> Faces(HostObject hostObject, Func<PlanarFace, bool> wanted)
        {
            var geometry = hostObject.get_Geometry(new Options { ComputeReferences = true });
            if (geometry == null)
                return new List<Reference>();
            return geometry.OfType<Solid>().SelectMany(s => s.FaceList).Where(wanted).Select(f => f.Reference).Where(r => r != null).ToList();
        }
    }
}
