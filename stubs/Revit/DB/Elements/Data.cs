// Stand-in of the Revit API for running the add-ins here: materials, patterns, phases, worksets, project
// information, parameter elements and bindings, shared parameter files, global parameters and colors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Keeps document data as in-memory elements added to a Document: materials, fill and line
    /// patterns, phases, worksets, parameter elements, bindings, global parameters, color schemes
    /// and appearance assets. Lookups scan the document's elements by type and name, and creators
    /// add new elements through AddElement. Worksets live in the document's WorksetTable, where
    /// each new id is one above the highest in use (0 for the first), and the first user workset
    /// added becomes the active one. Binding a definition in BindingMap also adds a matching
    /// parameter element if none exists yet. Shared parameter files are read when opened and
    /// rewritten in full whenever a group or definition is created.
    /// </summary>
    public class Color
    {
        private readonly bool _valid = true;

        public Color(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        private Color()
        {
            _valid = false;
        }

        internal static Color InvalidColorValue => new Color();

        public byte Red { get; }

        public byte Green { get; }

        public byte Blue { get; }

        public bool IsValid => _valid;

        public override bool Equals(object obj) => obj is Color c && c._valid == _valid && c.Red == Red && c.Green == Green && c.Blue == Blue;

        public override int GetHashCode() => HashCode.Combine(_valid, Red, Green, Blue);
    }

    public class Material : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Materials;

        public Color Color { get; set; } = new Color(127, 127, 127);

        public int Transparency { get; set; }

        public string MaterialClass { get; set; } = string.Empty;

        public bool UseRenderAppearanceForShading { get; set; }

        public ElementId AppearanceAssetId { get; set; } = ElementId.InvalidElementId;

        public ElementId SurfaceForegroundPatternId { get; set; } = ElementId.InvalidElementId;

        public Color SurfaceForegroundPatternColor { get; set; } = new Color(0, 0, 0);

        public ElementId SurfaceBackgroundPatternId { get; set; } = ElementId.InvalidElementId;

        public Color SurfaceBackgroundPatternColor { get; set; } = new Color(0, 0, 0);

        public ElementId CutForegroundPatternId { get; set; } = ElementId.InvalidElementId;

        public Color CutForegroundPatternColor { get; set; } = new Color(0, 0, 0);

        public ElementId CutBackgroundPatternId { get; set; } = ElementId.InvalidElementId;

        public Color CutBackgroundPatternColor { get; set; } = new Color(0, 0, 0);

        public static ElementId Create(Document document, string name)
        {
            if (!IsNameUnique(document, name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.");
            return document.AddElement(new Material { Name = name }).Id;
        }

        public static bool IsNameUnique(Document document, string name) =>
            document.AllElements().OfType<Material>().All(m => m.Name != name);

        public Material Duplicate(string name)
        {
            if (!IsNameUnique(Document, name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.");
            var copy = (Material)Document.CopyOf(this);
            copy.Name = name;
            return copy;
        }
    }

    public class FillPattern
    {
        private readonly List<FillGrid> _grids;

        public FillPattern()
        {
            _grids = new List<FillGrid>();
            IsSolidFill = true;
        }

        /// <summary>
        /// The host orientation argument is ignored in this stub, so the pattern keeps no record of
        /// it, unlike Revit, whose FillPattern keeps the orientation it is given.
        /// </summary>
        public FillPattern(string name, FillPatternTarget target, FillPatternHostOrientation hostOrientation, double angle, double spacing)
        {
            Name = name;
            Target = target;
            _grids = new List<FillGrid> { new FillGrid { Angle = angle, Offset = spacing } };
        }

        public string Name { get; set; } = string.Empty;

        public FillPatternTarget Target { get; set; } = FillPatternTarget.Drafting;

        public bool IsSolidFill { get; }

        public IList<FillGrid> GetFillGrids() => _grids.ToList();

        public bool IsEqual(FillPattern other) =>
            other != null && other.Target == Target && other.IsSolidFill == IsSolidFill && other._grids.Count == _grids.Count &&
            other._grids.Zip(_grids, (a, b) => a.Angle == b.Angle && a.Offset == b.Offset && a.Shift == b.Shift).All(x => x);
    }

    public enum FillPatternHostOrientation
    {
        ToView,
        ToHost,
    }

    public class FillGrid
    {
        public double Angle { get; set; }

        public UV Origin { get; set; } = UV.Zero;

        public double Offset { get; set; }

        public double Shift { get; set; }

        /// <summary>
        /// Always an empty list in this stub, unlike Revit, which returns the lengths of the grid's
        /// dash and space segments.
        /// </summary>
        public IList<double> GetSegments() => new List<double>();
    }

    public class FillPatternElement : Element
    {
        private FillPattern _pattern = new FillPattern();

        public FillPattern GetFillPattern() => _pattern;

        public static FillPatternElement Create(Document document, FillPattern fillPattern) =>
            document.AddElement(new FillPatternElement { Name = fillPattern.Name, _pattern = fillPattern });
    }

    public class LinePattern
    {
        private readonly List<LinePatternSegment> _segments = new List<LinePatternSegment>();

        public LinePattern(string name) => Name = name;

        public string Name { get; set; }

        public IList<LinePatternSegment> GetSegments() => _segments.ToList();

        public void SetSegments(IList<LinePatternSegment> segments)
        {
            _segments.Clear();
            _segments.AddRange(segments);
        }
    }

    public class LinePatternSegment
    {
        public LinePatternSegment()
        {
        }

        public LinePatternSegment(LinePatternSegmentType type, double length)
        {
            Type = type;
            Length = length;
        }

        public LinePatternSegmentType Type { get; set; }

        public double Length { get; set; }
    }

    public class LinePatternElement : Element
    {
        private LinePattern _pattern;

        public LinePattern GetLinePattern() => _pattern ?? new LinePattern(Name);

        public static LinePatternElement Create(Document document, LinePattern linePattern) =>
            document.AddElement(new LinePatternElement { Name = linePattern.Name, _pattern = linePattern });

        public static LinePatternElement GetLinePatternElementByName(Document document, string name) =>
            document.AllElements().OfType<LinePatternElement>().FirstOrDefault(e => e.Name == name);
    }

    public class Phase : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Phases;
    }

    public class PhaseArray : System.Collections.Generic.IEnumerable<Phase>
    {
        private readonly List<Phase> _items;

        internal PhaseArray(IEnumerable<Phase> items) => _items = items.ToList();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public Phase get_Item(int index) => _items[index];

        public System.Collections.Generic.IEnumerator<Phase> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DesignOption : Element
    {
        /// <summary>The active design option of the document, set by the model.</summary>
        public static ElementId GetActiveDesignOptionId(Document document) =>
            document.AllElements().OfType<DesignOption>().FirstOrDefault(o => o.IsActive)?.Id ?? ElementId.InvalidElementId;

        public bool IsActive { get; set; }
    }

    public class ProjectInfo : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_ProjectInformation;

        public string Number { get; set; } = string.Empty;

        public string Address { get; set; } = string.Empty;

        public string Status { get; set; } = string.Empty;

        public string Author { get; set; } = string.Empty;
    }

    public class ProjectPosition
    {
        public ProjectPosition(double eastWest, double northSouth, double elevation, double angle)
        {
            EastWest = eastWest;
            NorthSouth = northSouth;
            Elevation = elevation;
            Angle = angle;
        }

        public double EastWest { get; set; }

        public double NorthSouth { get; set; }

        public double Elevation { get; set; }

        public double Angle { get; set; }
    }

    /// <summary>The project base point (its position set by the model).</summary>
    public class BasePoint : Element
    {
        public XYZ Position { get; set; } = XYZ.Zero;

        public bool IsShared { get; set; }

        public static BasePoint GetProjectBasePoint(Document document) =>
            document.AllElements().OfType<BasePoint>().FirstOrDefault(b => !b.IsShared) ?? document.AddElement(new BasePoint());
    }

    /// <summary>The area and volume settings of a document.</summary>
    public class AreaVolumeSettings : Element
    {
        internal Dictionary<SpatialElementType, SpatialElementBoundaryLocation> Locations = new Dictionary<SpatialElementType, SpatialElementBoundaryLocation>();

        public SpatialElementBoundaryLocation GetSpatialElementBoundaryLocation(SpatialElementType spatialElementType) =>
            Locations.TryGetValue(spatialElementType, out var l) ? l : SpatialElementBoundaryLocation.Finish;

        public static AreaVolumeSettings GetAreaVolumeSettings(Document document) =>
            document.AllElements().OfType<AreaVolumeSettings>().FirstOrDefault() ?? document.AddElement(new AreaVolumeSettings());
    }

    public class ProjectLocationSet : System.Collections.Generic.IEnumerable<ProjectLocation>
    {
        private readonly List<ProjectLocation> _items;

        internal ProjectLocationSet(IEnumerable<ProjectLocation> items) => _items = items.ToList();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public System.Collections.Generic.IEnumerator<ProjectLocation> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ProjectLocation : Element
    {
        public Transform Transform { get; set; } = Transform.Identity;

        public Transform GetTransform() => Transform;

        /// <summary>The whole transform from the project's coordinates to the shared ones.</summary>
        public Transform GetTotalTransform() => Transform;

        /// <summary>Where the point of the project lies in shared coordinates (east, north, elevation).</summary>
        public ProjectPosition GetProjectPosition(XYZ point)
        {
            var p = Transform.OfPoint(point);
            var x = Transform.BasisX;
            return new ProjectPosition(p.X, p.Y, p.Z, Math.Atan2(x.Y, x.X));
        }
    }

    #region Worksets

    public class WorksetId : IEquatable<WorksetId>
    {
        public WorksetId(int id) => IntegerValue = id;

        public static WorksetId InvalidWorksetId => new WorksetId(-1);

        public int IntegerValue { get; }

        public bool Equals(WorksetId other) => other is not null && other.IntegerValue == IntegerValue;

        public override bool Equals(object obj) => Equals(obj as WorksetId);

        public override int GetHashCode() => IntegerValue;

        public override string ToString() => IntegerValue.ToString();

        public static bool operator ==(WorksetId a, WorksetId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(WorksetId a, WorksetId b) => !(a == b);
    }

    public class Workset
    {
        internal Workset(WorksetId id, string name, WorksetKind kind)
        {
            Id = id;
            Name = name;
            Kind = kind;
        }

        public WorksetId Id { get; }

        public string Name { get; internal set; }

        public WorksetKind Kind { get; }

        public bool IsOpen { get; set; } = true;

        public bool IsEditable { get; set; } = true;

        public bool IsVisibleByDefault { get; set; } = true;

        public bool IsDefaultWorkset { get; set; }

        public string Owner { get; set; } = string.Empty;

        public Guid UniqueId { get; } = Guid.NewGuid();

        /// <summary>
        /// Always true in this stub, even for a workset that DeleteWorkset has removed, unlike
        /// Revit, which reports false once the object is no longer valid.
        /// </summary>
        public bool IsValidObject => true;

        public static Workset Create(Document document, string name)
        {
            if (!WorksetTable.IsWorksetNameUnique(document, name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.");
            return document.WorksetTable.Add(name, WorksetKind.UserWorkset);
        }
    }

    /// <summary>The worksets of a document; the model adds user worksets with Workset.Create or AddWorkset.</summary>
    public class WorksetTable : IOwnedState, IDisposable
    {
        internal List<Workset> Worksets = new List<Workset>();
        private readonly Document _document;
        private int _activeId = -1;

        internal WorksetTable(Document document) => _document = document;

        internal Workset Add(string name, WorksetKind kind)
        {
            var workset = new Workset(new WorksetId(Worksets.Count == 0 ? 0 : Worksets.Max(w => w.Id.IntegerValue) + 1), name, kind);
            Worksets.Add(workset);
            if (_activeId < 0 && kind == WorksetKind.UserWorkset)
                _activeId = workset.Id.IntegerValue;
            return workset;
        }

        public Workset GetWorkset(WorksetId id) => Worksets.FirstOrDefault(w => w.Id == id);

        public Workset GetWorkset(Guid guid) => Worksets.FirstOrDefault(w => w.UniqueId == guid);

        public WorksetId GetActiveWorksetId() => new WorksetId(_activeId);

        public void Dispose()
        {
        }

        public static bool IsWorksetNameUnique(Document document, string name) => document.WorksetTable.Worksets.All(w => w.Name != name);

        /// <summary>
        /// No uniqueness check on the new name in this stub, unlike Revit, which throws when
        /// another workset already has that name.
        /// </summary>
        public static void RenameWorkset(Document document, WorksetId worksetId, string name) =>
            document.WorksetTable.GetWorkset(worksetId).Name = name;

        public static void DeleteWorkset(Document document, WorksetId worksetId, DeleteWorksetSettings deleteSettings)
        {
            var table = document.WorksetTable;
            var target = deleteSettings?.DeleteWorksetOption == DeleteWorksetOption.MoveElementsToWorkset ? deleteSettings.WorksetId : null;
            foreach (var e in document.AllElements().Where(e => e.WorksetId == worksetId).ToList())
            {
                if (target != null)
                    e.WorksetId = target;
                else
                    document.Delete(e.Id);
            }

            table.Worksets.RemoveAll(w => w.Id == worksetId);
        }
    }

    public class DeleteWorksetSettings
    {
        public DeleteWorksetSettings()
        {
        }

        public DeleteWorksetSettings(DeleteWorksetOption deleteWorksetOption, WorksetId worksetId)
        {
            DeleteWorksetOption = deleteWorksetOption;
            WorksetId = worksetId;
        }

        public DeleteWorksetOption DeleteWorksetOption { get; set; } = DeleteWorksetOption.DeleteAllElements;

        public WorksetId WorksetId { get; set; }
    }

    public enum DeleteWorksetOption
    {
        DeleteAllElements,
        MoveElementsToWorkset,
    }

    public class FilteredWorksetCollector : IEnumerable<Workset>, IDisposable
    {
        private readonly Document _document;
        private readonly List<Func<Workset, bool>> _filters = new List<Func<Workset, bool>>();

        public FilteredWorksetCollector(Document document) => _document = document;

        public FilteredWorksetCollector OfKind(WorksetKind worksetKind)
        {
            _filters.Add(w => w.Kind == worksetKind);
            return this;
        }

        public IList<Workset> ToWorksets() => this.ToList();

        public void Dispose()
        {
        }

        public IEnumerator<Workset> GetEnumerator() =>
            _document.WorksetTable.Worksets.Where(w => _filters.All(f => f(w))).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class WorksetConfiguration : IDisposable
    {
        private readonly HashSet<int> _open = new HashSet<int>();
        private bool _listed;

        public WorksetConfiguration()
        {
        }

        public WorksetConfiguration(WorksetConfigurationOption option) => Option = option;

        internal WorksetConfigurationOption Option { get; }

        public void Open(IList<WorksetId> worksetIds)
        {
            _listed = true;
            _open.UnionWith(worksetIds.Select(i => i.IntegerValue));
        }

        public void Close(IList<WorksetId> worksetIds)
        {
            _listed = true;
            _open.ExceptWith(worksetIds.Select(i => i.IntegerValue));
        }

        /// <summary>Where worksets were listed, the user worksets of the opened document are open as listed.</summary>
        internal void ApplyTo(Document document)
        {
            if (!_listed || document == null)
                return;
            foreach (var workset in document.WorksetTable.Worksets.Where(w => w.Kind == WorksetKind.UserWorkset))
                workset.IsOpen = _open.Contains(workset.Id.IntegerValue);
        }

        public void Dispose()
        {
        }
    }

    public class WorksetPreview
    {
        internal WorksetPreview(WorksetId id, string name)
        {
            Id = id;
            Name = name;
        }

        public WorksetId Id { get; }

        public string Name { get; }

        public bool IsDefaultWorkset { get; internal set; }

        public string Owner { get; internal set; } = string.Empty;
    }

    public static class WorksharingUtils
    {
        /// <summary>
        /// Every element reads as owned by nobody in this stub, whatever the document or element,
        /// unlike Revit, which reports the element's actual worksharing ownership.
        /// </summary>
        public static CheckoutStatus GetCheckoutStatus(Document document, ElementId elementId) => CheckoutStatus.OwnedByNobody;

        public static CheckoutStatus GetCheckoutStatus(Document document, ElementId elementId, out string owner)
        {
            owner = string.Empty;
            return CheckoutStatus.OwnedByNobody;
        }

        /// <summary>
        /// Always an empty list in this stub, ignoring the path, unlike Revit, which reads the user
        /// worksets stored in the model at that path.
        /// </summary>
        public static IList<WorksetPreview> GetUserWorksetInfo(ModelPath path) => new List<WorksetPreview>();
    }

    #endregion

    #region Parameter elements and bindings

    /// <summary>A set of properties (of a material asset) kept as an element.</summary>
    public class PropertySetElement : Element
    {
    }

    public class ParameterElement : Element
    {
        internal InternalDefinition Definition;

        public InternalDefinition GetDefinition()
        {
            if (Definition != null)
            {
                Definition.Id = Id;
                Definition.Name = Name;
            }

            return Definition;
        }

        public static ParameterElement Create(Document document, string name, ForgeTypeId dataType) =>
            document.AddElement(new ParameterElement { Name = name, Definition = new InternalDefinition(name, dataType) });
    }

    public class SharedParameterElement : ParameterElement
    {
        public Guid GuidValue { get; internal set; }

        public static SharedParameterElement Lookup(Document document, Guid guid) =>
            document.AllElements().OfType<SharedParameterElement>().FirstOrDefault(e => e.GuidValue == guid);

        public static SharedParameterElement Create(Document document, ExternalDefinition definition) =>
            document.AddElement(new SharedParameterElement
            {
                Name = definition.Name,
                GuidValue = definition.GUID,
                Definition = new InternalDefinition(definition.Name, definition.GetDataType()) { SharedGuid = definition.GUID },
            });
    }

    public class GlobalParameter : ParameterElement
    {
        private ParameterValue _value;

        public ParameterValue GetValue() => _value;

        public void SetValue(ParameterValue value) => _value = value;

        public bool IsReporting { get; set; }

        /// <summary>
        /// No name check in this stub, unlike Revit, which throws when a global parameter of that
        /// name already exists in the document.
        /// </summary>
        public static GlobalParameter Create(Document document, string name, ForgeTypeId specTypeId) =>
            document.AddElement(new GlobalParameter { Name = name, Definition = new InternalDefinition(name, specTypeId) });
    }

    public abstract class ParameterValue
    {
        internal abstract object Boxed { get; }
    }

    public class StringParameterValue : ParameterValue
    {
        public StringParameterValue()
        {
        }

        public StringParameterValue(string value) => Value = value;

        public new string Value { get; set; }

        internal override object Boxed => Value;
    }

    public class DoubleParameterValue : ParameterValue
    {
        public DoubleParameterValue()
        {
        }

        public DoubleParameterValue(double value) => Value = value;

        public new double Value { get; set; }

        internal override object Boxed => Value;
    }

    public class IntegerParameterValue : ParameterValue
    {
        public IntegerParameterValue()
        {
        }

        public IntegerParameterValue(int value) => Value = value;

        public new int Value { get; set; }

        internal override object Boxed => Value;
    }

    public class ElementIdParameterValue : ParameterValue
    {
        public ElementIdParameterValue()
        {
        }

        public ElementIdParameterValue(ElementId value) => Value = value;

        public new ElementId Value { get; set; }

        internal override object Boxed => Value;
    }

    public class NullParameterValue : ParameterValue
    {
        internal override object Boxed => null;
    }

    public abstract class Binding
    {
    }

    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) => Categories = categories ?? new CategorySet();

        public CategorySet Categories { get; set; }
    }

    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding() : base(new CategorySet())
        {
        }

        public InstanceBinding(CategorySet categories) : base(categories)
        {
        }
    }

    public class TypeBinding : ElementBinding
    {
        public TypeBinding() : base(new CategorySet())
        {
        }

        public TypeBinding(CategorySet categories) : base(categories)
        {
        }
    }

    /// <summary>The project and shared parameters of a document bound to categories. Binding a definition makes a
    /// parameter element for it; each element of a bound category then has the parameter.</summary>
    public class BindingMap : IEnumerable, IOwnedState
    {
        internal List<KeyValuePair<Definition, Binding>> Items = new List<KeyValuePair<Definition, Binding>>();
        private readonly Document _document;

        internal BindingMap(Document document) => _document = document;

        public int Size => Items.Count;

        public bool IsEmpty => Items.Count == 0;

        public bool Contains(Definition key) => Find(key) >= 0;

        [System.Runtime.CompilerServices.IndexerName("ItemAt")]
        public Binding this[Definition key] => get_Item(key);

        public Binding get_Item(Definition key)
        {
            var i = Find(key);
            return i < 0 ? null : Items[i].Value;
        }

        private int Find(Definition key) =>
            Items.FindIndex(p => ReferenceEquals(p.Key, key) || p.Key.Name == key.Name && SameGuid(p.Key, key));

        private static bool SameGuid(Definition a, Definition b) => Guid(a) == Guid(b);

        private static Guid Guid(Definition d) => d is ExternalDefinition e ? e.GUID : (d as InternalDefinition)?.SharedGuid ?? System.Guid.Empty;

        public bool Insert(Definition key, Binding item) => Insert(key, item, key.GetGroupTypeId());

        /// <summary>
        /// The group argument is ignored in this stub, unlike Revit, which places the bound
        /// parameter under that group.
        /// </summary>
        public bool Insert(Definition key, Binding item, ForgeTypeId groupTypeId)
        {
            if (Contains(key))
                return false;
            Items.Add(new KeyValuePair<Definition, Binding>(key, item));
            if (key is ExternalDefinition external && SharedParameterElement.Lookup(_document, external.GUID) == null)
                SharedParameterElement.Create(_document, external);
            else if (!(key is ExternalDefinition) && _document.AllElements().OfType<ParameterElement>().All(p => p.Name != key.Name))
                ParameterElement.Create(_document, key.Name, key.GetDataType());
            return true;
        }

        /// <summary>
        /// The parameter group is dropped in this stub and the definition's own group is passed on,
        /// which the overload above then ignores as well, unlike Revit, which uses the given group.
        /// </summary>
        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup) => Insert(key, item);

        public bool ReInsert(Definition key, Binding item)
        {
            var i = Find(key);
            if (i < 0)
                return false;
            Items[i] = new KeyValuePair<Definition, Binding>(Items[i].Key, item);
            return true;
        }

        /// <summary>
        /// The group argument is ignored in this stub and only the binding is replaced, unlike
        /// Revit, which also moves the parameter to that group.
        /// </summary>
        public bool ReInsert(Definition key, Binding item, ForgeTypeId groupTypeId) => ReInsert(key, item);

        public bool Remove(Definition key)
        {
            var i = Find(key);
            if (i < 0)
                return false;
            Items.RemoveAt(i);
            return true;
        }

        public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(Items);

        public IEnumerator GetEnumerator() => Items.Select(p => p.Value).GetEnumerator();
    }

    public class DefinitionBindingMapIterator : IEnumerator
    {
        private readonly IList<KeyValuePair<Definition, Binding>> _items;
        private int _index = -1;

        internal DefinitionBindingMapIterator(IList<KeyValuePair<Definition, Binding>> items) => _items = items.ToList();

        public Definition Key => _items[_index].Key;

        public object Current => _items[_index].Value;

        public bool MoveNext() => ++_index < _items.Count;

        public void Reset() => _index = -1;
    }

    #endregion

    #region Shared parameter files

    public class ExternalDefinitionCreationOptions : IDisposable
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType)
        {
            Name = name;
            Type = dataType;
        }

        public string Name { get; set; }

        public ForgeTypeId Type { get; set; }

        public Guid GUID { get; set; } = Guid.NewGuid();

        public string Description { get; set; } = string.Empty;

        public bool Visible { get; set; } = true;

        public bool UserModifiable { get; set; } = true;

        public bool HideWhenNoValue { get; set; }

        public void Dispose()
        {
        }
    }

    /// <summary>A shared parameter file: groups of definitions, read from and written back to a tab-separated text
    /// file ("GROUP" and "PARAM" lines).</summary>
    public class DefinitionFile
    {
        internal DefinitionFile(string filename)
        {
            Filename = filename;
            Groups = new DefinitionGroups(this);
            Load();
        }

        public string Filename { get; }

        public DefinitionGroups Groups { get; }

        private void Load()
        {
            if (!File.Exists(Filename))
                return;
            var groups = new Dictionary<string, DefinitionGroup>();
            foreach (var line in File.ReadAllLines(Filename))
            {
                var cells = line.Split('\t');
                if (cells[0] == "GROUP" && cells.Length >= 3)
                    groups[cells[1]] = Groups.Add(cells[2], false);
                else if (cells[0] == "PARAM" && cells.Length >= 6 && Guid.TryParse(cells[1], out var guid) && groups.TryGetValue(cells[5], out var group))
                {
                    var d = new ExternalDefinition(cells[2], new ForgeTypeId(cells[3]), guid) { OwnerGroup = group };
                    if (cells.Length > 7)
                        d.Visible = cells[7] != "0";
                    if (cells.Length > 8)
                        d.Description = cells[8];
                    group.Definitions.Items.Add(d);
                }
            }
        }

        internal void Save()
        {
            var lines = new List<string> { "*META\tVERSION\tMINVERSION", "META\t2\t1", "*GROUP\tID\tNAME" };
            var groups = Groups.Items;
            for (var i = 0; i < groups.Count; i++)
                lines.Add($"GROUP\t{i + 1}\t{groups[i].Name}");
            lines.Add("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE");
            for (var i = 0; i < groups.Count; i++)
            {
                foreach (var d in groups[i].Definitions.Items)
                    lines.Add($"PARAM\t{d.GUID}\t{d.Name}\t{d.GetDataType().TypeId}\t\t{i + 1}\t{(d.Visible ? 1 : 0)}\t{d.Description}\t{(d.UserModifiable ? 1 : 0)}");
            }

            File.WriteAllLines(Filename, lines);
        }
    }

    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        private readonly DefinitionFile _file;

        internal DefinitionGroups(DefinitionFile file) => _file = file;

        internal List<DefinitionGroup> Items { get; } = new List<DefinitionGroup>();

        public int Size => Items.Count;

        public bool IsEmpty => Items.Count == 0;

        public DefinitionGroup get_Item(string name) => Items.FirstOrDefault(g => g.Name == name);

        [System.Runtime.CompilerServices.IndexerName("ItemAt")]
        public DefinitionGroup this[string name] => get_Item(name);

        public DefinitionGroup Create(string name) => Add(name, true);

        internal DefinitionGroup Add(string name, bool save)
        {
            var group = get_Item(name) ?? new DefinitionGroup(_file, name);
            if (!Items.Contains(group))
                Items.Add(group);
            if (save)
                _file.Save();
            return group;
        }

        public IEnumerator<DefinitionGroup> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, string name)
        {
            Name = name;
            Definitions = new Definitions(file, this);
        }

        public string Name { get; }

        public Definitions Definitions { get; }
    }

    public class Definitions : IEnumerable<Definition>
    {
        private readonly DefinitionFile _file;
        private readonly DefinitionGroup _group;

        internal Definitions(DefinitionFile file, DefinitionGroup group)
        {
            _file = file;
            _group = group;
        }

        internal List<ExternalDefinition> Items { get; } = new List<ExternalDefinition>();

        public int Size => Items.Count;

        public bool IsEmpty => Items.Count == 0;

        public bool Contains(Definition definition) => Items.Any(d => d.Name == definition.Name);

        public Definition get_Item(string name) => Items.FirstOrDefault(d => d.Name == name);

        [System.Runtime.CompilerServices.IndexerName("ItemAt")]
        public Definition this[string name] => get_Item(name);

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (Items.Any(d => d.Name == options.Name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use in the group.");
            var d = new ExternalDefinition(options.Name, options.Type, options.GUID)
            {
                OwnerGroup = _group,
                Description = options.Description,
                Visible = options.Visible,
                UserModifiable = options.UserModifiable,
                HideWhenNoValue = options.HideWhenNoValue,
            };
            Items.Add(d);
            _file.Save();
            return d;
        }

        public IEnumerator<Definition> GetEnumerator() => Items.Cast<Definition>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal static class DefinitionFiles
    {
        public static DefinitionFile Open(string path) => string.IsNullOrEmpty(path) || !File.Exists(path) ? null : new DefinitionFile(path);
    }

    #endregion

    public class ColorFillScheme : Element
    {
        public ElementId CategoryId { get; set; } = ElementId.InvalidElementId;

        public ElementId AreaSchemeId { get; set; } = ElementId.InvalidElementId;

        public string Title { get; set; } = string.Empty;

        /// <summary>The parameter whose values the scheme colors.</summary>
        public ElementId ParameterDefinition { get; set; } = ElementId.InvalidElementId;

        internal List<ColorFillSchemeEntry> Entries = new List<ColorFillSchemeEntry>();

        public IList<ColorFillSchemeEntry> GetEntries() => Entries.Select(e => e.Copy()).ToList();

        public void SetEntries(IList<ColorFillSchemeEntry> entries) => Entries = entries.Select(e => e.Copy()).ToList();
    }

    /// <summary>A value of a color fill scheme with its color, fill pattern and visibility.</summary>
    public class ColorFillSchemeEntry
    {
        private string _stringValue = string.Empty;
        private double _doubleValue;

        public ColorFillSchemeEntry(StorageType storageType) => StorageType = storageType;

        public StorageType StorageType { get; }

        public Color Color { get; set; } = new Color(0, 0, 0);

        public ElementId FillPatternId { get; set; } = ElementId.InvalidElementId;

        public bool IsVisible { get; set; } = true;

        public string GetStringValue() => _stringValue;

        public void SetStringValue(string value) => _stringValue = value;

        public double GetDoubleValue() => _doubleValue;

        public void SetDoubleValue(double value) => _doubleValue = value;

        internal ColorFillSchemeEntry Copy() => (ColorFillSchemeEntry)MemberwiseClone();
    }

    public class AppearanceAssetElement : Element
    {
        internal Visual.Asset Asset = new Visual.Asset();

        public Visual.Asset GetRenderingAsset() => Asset;

        public AppearanceAssetElement Duplicate(string name)
        {
            var copy = (AppearanceAssetElement)Document.CopyOf(this);
            copy.Name = name;
            copy.Asset = Asset.Copy();
            return copy;
        }

        public static AppearanceAssetElement Create(Document document, string name, Visual.Asset asset) =>
            document.AddElement(new AppearanceAssetElement { Name = name, Asset = asset });
    }
}

namespace Autodesk.Revit.DB.Visual
{
    public class AssetProperty
    {
        internal AssetProperty(string name) => Name = name;

        public string Name { get; }

        internal AssetProperty Copy() => (AssetProperty)MemberwiseClone();
    }

    public class AssetPropertyString : AssetProperty
    {
        public AssetPropertyString(string name, string value) : base(name) => Value = value;

        public string Value { get; set; }
    }

    public class AssetPropertyDouble : AssetProperty
    {
        public AssetPropertyDouble(string name, double value) : base(name) => Value = value;

        public double Value { get; set; }
    }

    public class Asset : AssetProperty
    {
        internal List<AssetProperty> Properties = new List<AssetProperty>();

        public Asset() : base(string.Empty)
        {
        }

        public Asset(string name) : base(name)
        {
        }

        public int Size => Properties.Count;

        public AssetProperty Get(int index) => Properties[index];

        public AssetProperty FindByName(string name) => Properties.FirstOrDefault(p => p.Name == name);

        internal Asset Copy() => new Asset(Name) { Properties = Properties.Select(p => p.Copy()).ToList() };
    }

    /// <summary>Edits an appearance asset; a commit keeps the changes, anything else drops them.</summary>
    public class AppearanceAssetEditScope : IDisposable
    {
        private readonly Document _document;
        private AppearanceAssetElement _element;
        private Asset _editable;

        public AppearanceAssetEditScope(Document document) => _document = document;

        public bool IsActive => _editable != null;

        public Asset Start(ElementId assetElementId)
        {
            _element = (AppearanceAssetElement)_document.GetElement(assetElementId);
            _editable = _element.Asset.Copy();
            return _editable;
        }

        /// <summary>
        /// The updateMaterialPreviews flag is ignored in this stub, unlike Revit, which refreshes
        /// material previews when it is true; here the edited copy only replaces the element's
        /// asset.
        /// </summary>
        public void Commit(bool updateMaterialPreviews)
        {
            _element.Asset = _editable;
            _editable = null;
        }

        public void Cancel() => _editable = null;

        public void Dispose() => _editable = null;
    }
}
