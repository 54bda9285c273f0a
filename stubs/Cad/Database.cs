// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): the in-memory drawing database, object ids and handles.
#if NANOCAD
namespace Teigha.DatabaseServices
#else
namespace Autodesk.AutoCAD.DatabaseServices
#endif
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
#if NANOCAD
    using Teigha.Geometry;
    using Teigha.Runtime;
#else
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.Runtime;
#endif
    using Exception = Runtime.Exception;

    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1,
        ForNotify = 2,
    }

    public enum FileOpenMode
    {
        OpenForReadAndReadShare = 1,
        OpenForReadAndWriteNoShare = 2,
        OpenForReadAndAllShare = 3,
        OpenTryForReadShare = 4,
    }

    public enum DwgVersion
    {
        Current = 0,
        AC1024 = 1,
        AC1027 = 2,
        AC1032 = 3,
        Newest = 4,
    }

    public enum DuplicateRecordCloning
    {
        NotApplicable = 0,
        Ignore = 1,
        Replace = 2,
        XrefMangleName = 3,
        MangleName = 4,
    }

    /// <summary>The handle of an object: its number in the drawing, written in hex.</summary>
    public struct Handle : IEquatable<Handle>
    {
        public Handle(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public bool Equals(Handle other) => Value == other.Value;

        public override bool Equals(object obj) => obj is Handle h && Equals(h);

        public override int GetHashCode() => Value.GetHashCode();

        public static bool operator ==(Handle a, Handle b) => a.Value == b.Value;

        public static bool operator !=(Handle a, Handle b) => a.Value != b.Value;

        public override string ToString() => Value.ToString("X");
    }

    /// <summary>The id of an object of a drawing: it hands out the object it stands for.</summary>
    public struct ObjectId : IEquatable<ObjectId>, IComparable<ObjectId>
    {
        internal ObjectId(DBObject obj)
        {
            Object = obj;
        }

        internal DBObject Object { get; }

        public static ObjectId Null => default;

        public bool IsNull => Object == null;

        public bool IsValid => Object != null;

        public bool IsErased => Object != null && Object.IsErased;

        public bool IsEffectivelyErased => IsErased;

        public bool IsResident => Object != null;

        public bool IsWellBehaved => Object != null && !Object.IsErased;

        public Database Database => Object?.Database;

        public Handle Handle => Object?.Handle ?? default;

        public long OldIdPtr => Object?.Handle.Value ?? 0;

        public RXClass ObjectClass => Object == null ? null : RXClass.Of(Object.GetType());

        /// <summary>Opens the object through the top transaction of its database.</summary>
        public DBObject GetObject(OpenMode mode) => GetObject(mode, false, false);

        public DBObject GetObject(OpenMode mode, bool openErased) => GetObject(mode, openErased, false);

        public DBObject GetObject(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (Object == null)
                throw new Exception(ErrorStatus.NullObjectId);
            var top = Object.Database?.TransactionManager.TopTransaction;
            if (top == null)
                throw new Exception(ErrorStatus.NoActiveTransactions);
            return top.GetObject(this, mode, openErased, forceOpenOnLockedLayer);
        }

        /// <summary>Opens the object with no transaction (closed again by Close or Dispose).</summary>
        public DBObject Open(OpenMode mode) => Open(mode, false, false);

        public DBObject Open(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (Object == null)
                throw new Exception(ErrorStatus.NullObjectId);
            if (Object.IsErased && !openErased)
                throw new Exception(ErrorStatus.WasErased);
            Object.OpenedAs(mode);
            return Object;
        }

        public bool Equals(ObjectId other) => ReferenceEquals(Object, other.Object);

        public override bool Equals(object obj) => obj is ObjectId id && Equals(id);

        public override int GetHashCode() => Object == null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(Object);

        public int CompareTo(ObjectId other) => OldIdPtr.CompareTo(other.OldIdPtr);

        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);

        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);

        public static bool operator <(ObjectId a, ObjectId b) => a.OldIdPtr < b.OldIdPtr;

        public static bool operator >(ObjectId a, ObjectId b) => a.OldIdPtr > b.OldIdPtr;

        public override string ToString() => "(" + (Object == null ? "0" : Object.Handle.ToString()) + ")";
    }

    public class ObjectIdCollection : IList<ObjectId>, IList
    {
        private readonly List<ObjectId> _ids = new List<ObjectId>();

        public ObjectIdCollection() { }

        public ObjectIdCollection(ObjectId[] ids) => _ids.AddRange(ids);

        public ObjectIdCollection(IEnumerable<ObjectId> ids) => _ids.AddRange(ids);

        public int Count => _ids.Count;

        public bool IsReadOnly => false;

        public bool IsFixedSize => false;

        public bool IsSynchronized => false;

        public object SyncRoot => this;

        public ObjectId this[int index]
        {
            get => _ids[index];
            set => _ids[index] = value;
        }

        object IList.this[int index]
        {
            get => _ids[index];
            set => _ids[index] = (ObjectId)value;
        }

        public int Add(ObjectId id)
        {
            _ids.Add(id);
            return _ids.Count - 1;
        }

        void ICollection<ObjectId>.Add(ObjectId id) => _ids.Add(id);

        int IList.Add(object value) => Add((ObjectId)value);

        public void Clear() => _ids.Clear();

        public bool Contains(ObjectId id) => _ids.Contains(id);

        bool IList.Contains(object value) => value is ObjectId id && Contains(id);

        public int IndexOf(ObjectId id) => _ids.IndexOf(id);

        int IList.IndexOf(object value) => value is ObjectId id ? IndexOf(id) : -1;

        public void Insert(int index, ObjectId id) => _ids.Insert(index, id);

        void IList.Insert(int index, object value) => Insert(index, (ObjectId)value);

        public bool Remove(ObjectId id) => _ids.Remove(id);

        void IList.Remove(object value) => Remove((ObjectId)value);

        public void RemoveAt(int index) => _ids.RemoveAt(index);

        public void CopyTo(ObjectId[] array, int index) => _ids.CopyTo(array, index);

        void ICollection.CopyTo(Array array, int index) => ((ICollection)_ids).CopyTo(array, index);

        public IEnumerator<ObjectId> GetEnumerator() => _ids.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _ids.GetEnumerator();
    }

    public class DBObjectCollection : List<DBObject>, IDisposable
    {
        public DBObjectCollection() { }

        public void Dispose()
        {
            foreach (var o in this)
                o?.Dispose();
        }
    }

    /// <summary>Pairs of source and clone ids made by a cloning.</summary>
    public class IdMapping : IEnumerable<IdPair>, IDisposable
    {
        private readonly Dictionary<ObjectId, IdPair> _pairs = new Dictionary<ObjectId, IdPair>();

        public IdPair this[ObjectId key] => _pairs.TryGetValue(key, out var p) ? p : throw new Exception(ErrorStatus.KeyNotFound);

        public bool Contains(ObjectId key) => _pairs.ContainsKey(key);

        public void Add(IdPair pair) => _pairs[pair.Key] = pair;

        public Database OriginalDatabase { get; internal set; }

        public Database DestinationDatabase { get; internal set; }

        public IEnumerator<IdPair> GetEnumerator() => _pairs.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() { }
    }

    public struct IdPair
    {
        public IdPair(ObjectId key, ObjectId value, bool isCloned)
        {
            Key = key;
            Value = value;
            IsCloned = isCloned;
        }

        public ObjectId Key { get; }

        public ObjectId Value { get; }

        public bool IsCloned { get; }
    }

    /// <summary>
    /// The drawing: its objects by handle, its symbol tables (blocks with model and paper space, layers, text styles,
    /// dimension styles, line types, registered applications), the named objects dictionary (groups, layouts,
    /// multileader and table styles) and its current settings.
    /// </summary>
    public partial class Database : IDisposable
    {
        private readonly Dictionary<long, DBObject> _objects = new Dictionary<long, DBObject>();
        private long _nextHandle = 1;

        public Database()
            : this(true, false)
        {
        }

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            if (buildDefaultDrawing)
                BuildDefaultDrawing();
        }

        public TransactionManager TransactionManager { get; }

        public string Filename { get; internal set; } = string.Empty;

        public string OriginalFileName => Filename;

        public ObjectId BlockTableId { get; private set; }

        public ObjectId LayerTableId { get; private set; }

        public ObjectId TextStyleTableId { get; private set; }

        public ObjectId DimStyleTableId { get; private set; }

        public ObjectId LinetypeTableId { get; private set; }

        public ObjectId RegAppTableId { get; private set; }

        public ObjectId NamedObjectsDictionaryId { get; private set; }

        public ObjectId GroupDictionaryId => NamedDictionary("ACAD_GROUP");

        public ObjectId LayoutDictionaryId => NamedDictionary("ACAD_LAYOUT");

        public ObjectId MLeaderStyleDictionaryId => NamedDictionary("ACAD_MLEADERSTYLE");

        public ObjectId TableStyleDictionaryId => NamedDictionary("ACAD_TABLESTYLE");

        /// <summary>The space new entities go to: model space unless a layout is current.</summary>
        public ObjectId CurrentSpaceId
        {
            get => _currentSpaceId.IsNull || _currentSpaceId.IsErased ? ModelSpaceId : _currentSpaceId;
            set => _currentSpaceId = value;
        }

        private ObjectId _currentSpaceId;

        internal ObjectId ModelSpaceId => ((BlockTable)BlockTableId.Object)[BlockTableRecord.ModelSpace];

        internal ObjectId PaperSpaceId => ((BlockTable)BlockTableId.Object)[BlockTableRecord.PaperSpace];

        /// <summary>True while model space is current.</summary>
        public bool TileMode
        {
            get => CurrentSpaceId == ModelSpaceId;
            set => CurrentSpaceId = value ? ModelSpaceId : PaperSpaceId;
        }

        /// <summary>Current layer.</summary>
        public ObjectId Clayer { get; set; }

        /// <summary>Current text style.</summary>
        public ObjectId Textstyle { get; set; }

        /// <summary>Current dimension style.</summary>
        public ObjectId Dimstyle { get; set; }

        /// <summary>Current line type of new entities.</summary>
        public ObjectId Celtype { get; set; }

        /// <summary>Current multileader style.</summary>
        public ObjectId MLeaderstyle { get; set; }

        /// <summary>Current table style.</summary>
        public ObjectId Tablestyle { get; set; }

        public double Textsize { get; set; } = 2.5;

        public double Ltscale { get; set; } = 1;

        public double Celtscale { get; set; } = 1;

        public double Dimscale { get; set; } = 1;

        public int Insunits { get; set; } = 4;

        public int Measurement { get; set; } = 1;

        public Point3d Insbase { get; set; }

        public Point3d Extmin { get; set; }

        public Point3d Extmax { get; set; }

        public Vector3d Ucsxdir { get; set; } = Vector3d.XAxis;

        public Vector3d Ucsydir { get; set; } = Vector3d.YAxis;

        public Point3d Ucsorg { get; set; }

        /// <summary>Current annotation scale.</summary>
        public AnnotationScale Cannoscale { get; set; } = new AnnotationScale("1:1", 1, 1);

        public ObjectContextManager ObjectContextManager => _objectContextManager ??= new ObjectContextManager(this);

        private ObjectContextManager _objectContextManager;

        /// <summary>Copies the dimension variables of a style into the drawing's current ones.</summary>
        public void SetDimstyleData(DimStyleTableRecord style)
        {
            Dimscale = style.Dimscale;
            CurrentDimstyleData = (DimStyleTableRecord)style.Clone();
        }

        internal DimStyleTableRecord CurrentDimstyleData { get; private set; }

        /// <summary>Marks the start of an undo group (no undo here beyond transactions).</summary>
        public void StartUndoRecord()
        {
        }

        /// <summary>The object of a handle, if the drawing has it.</summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier) =>
            _objects.TryGetValue(objHandle.Value, out var o) ? o.ObjectId : (createIfNotFound ? ObjectId.Null : throw new Exception(ErrorStatus.InvalidKey));

        public bool TryGetObjectId(Handle handle, out ObjectId id)
        {
            id = _objects.TryGetValue(handle.Value, out var o) ? o.ObjectId : ObjectId.Null;
            return !id.IsNull;
        }

        /// <summary>Copies objects of this drawing into the owner of another (or this) drawing, with what they refer to.</summary>
        public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation) =>
            Cloner.Clone(this, identifiers, id, mapping, cloning);

        public void DeepCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, bool deferXlation) =>
            Cloner.Clone(this, identifiers, id, mapping, DuplicateRecordCloning.Ignore);

        public void Dispose() { }

        /// <summary>Reads a drawing file written by SaveAs into this (empty) drawing.</summary>
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password) =>
            DrawingFile.Read(this, fileName);

        public void ReadDwgFile(string fileName, System.IO.FileShare shareMode, bool allowCPConversion, string password) =>
            DrawingFile.Read(this, fileName);

        /// <summary>Writes the drawing to a file (a plain text file of its objects, read back by ReadDwgFile).</summary>
        public void SaveAs(string fileName, DwgVersion version)
        {
            DrawingFile.Write(this, fileName);
            Filename = fileName;
        }

        public void SaveAs(string fileName, bool bBakAndRename, DwgVersion version, object security) => SaveAs(fileName, version);

        internal IEnumerable<DBObject> Objects => _objects.Values;

        /// <summary>Adds an object to the drawing under an owner; the top transaction learns of it, so that Abort takes it out again.</summary>
        internal ObjectId AddObject(DBObject obj, ObjectId ownerId)
        {
            if (obj.Database != null && !obj.ObjectId.IsNull)
                throw new Exception(ErrorStatus.AlreadyInDb);
            obj.Attach(this, new Handle(_nextHandle++), ownerId);
            _objects.Add(obj.Handle.Value, obj);
            TransactionManager.TopTransaction?.Created(obj);
            return obj.ObjectId;
        }

        /// <summary>Puts an object read from a file into the drawing under its handle.</summary>
        internal void Load(DBObject obj, Handle handle)
        {
            obj.Loaded(this, handle);
            _objects[handle.Value] = obj;
            _nextHandle = Math.Max(_nextHandle, handle.Value + 1);
        }

        /// <summary>Takes an object out of the drawing (an aborted creation).</summary>
        internal void RemoveObject(DBObject obj)
        {
            _objects.Remove(obj.Handle.Value);
            if (!obj.OwnerId.IsNull)
                obj.OwnerId.Object?.ForgetChild(obj.ObjectId);
            obj.Detach();
        }

        private ObjectId NamedDictionary(string key)
        {
            var nod = (DBDictionary)NamedObjectsDictionaryId.Object;
            return nod != null && nod.Contains(key) ? nod.GetAt(key) : ObjectId.Null;
        }

        private void BuildDefaultDrawing()
        {
            var blocks = new BlockTable();
            BlockTableId = AddObject(blocks, ObjectId.Null);
            var layers = new LayerTable();
            LayerTableId = AddObject(layers, ObjectId.Null);
            var styles = new TextStyleTable();
            TextStyleTableId = AddObject(styles, ObjectId.Null);
            var linetypes = new LinetypeTable();
            LinetypeTableId = AddObject(linetypes, ObjectId.Null);
            var dimStyles = new DimStyleTable();
            DimStyleTableId = AddObject(dimStyles, ObjectId.Null);
            var regApps = new RegAppTable();
            RegAppTableId = AddObject(regApps, ObjectId.Null);
            regApps.Add(new RegAppTableRecord { Name = "ACAD" });

            linetypes.Add(new LinetypeTableRecord { Name = "ByBlock" });
            linetypes.Add(new LinetypeTableRecord { Name = "ByLayer" });
            var continuous = linetypes.Add(new LinetypeTableRecord { Name = "Continuous", AsciiDescription = "Solid line" });
            Celtype = linetypes["ByLayer"];

            Clayer = layers.Add(new LayerTableRecord { Name = "0", LinetypeObjectId = continuous });
            Textstyle = styles.Add(new TextStyleTableRecord { Name = "Standard", FileName = "txt" });
            Dimstyle = dimStyles.Add(new DimStyleTableRecord { Name = "Standard", Dimtxsty = Textstyle });

            blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            blocks.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });

            var nod = new DBDictionary();
            NamedObjectsDictionaryId = AddObject(nod, ObjectId.Null);
            nod.SetAt("ACAD_GROUP", new DBDictionary());
            var layouts = new DBDictionary();
            nod.SetAt("ACAD_LAYOUT", layouts);
            var model = new Layout { LayoutName = "Model", TabOrder = 0, BlockTableRecordId = ModelSpaceId };
            layouts.SetAt("Model", model);
            ((BlockTableRecord)ModelSpaceId.Object).LayoutId = model.ObjectId;
            var sheet = new Layout { LayoutName = "Layout1", TabOrder = 1, BlockTableRecordId = PaperSpaceId };
            layouts.SetAt("Layout1", sheet);
            ((BlockTableRecord)PaperSpaceId.Object).LayoutId = sheet.ObjectId;
            var mleaderStyles = new DBDictionary();
            nod.SetAt("ACAD_MLEADERSTYLE", mleaderStyles);
            MLeaderstyle = mleaderStyles.SetAt("Standard", new MLeaderStyle { Name = "Standard" });
            var tableStyles = new DBDictionary();
            nod.SetAt("ACAD_TABLESTYLE", tableStyles);
            Tablestyle = tableStyles.SetAt("Standard", new TableStyle { Name = "Standard" });
        }
    }

    /// <summary>Helpers about the symbols of a drawing.</summary>
    public static class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database db) => db.ModelSpaceId;

        public static ObjectId GetBlockPaperSpaceId(Database db) => db.PaperSpaceId;

        public static bool IsBlockModelSpaceName(string name) => string.Equals(name, BlockTableRecord.ModelSpace, StringComparison.OrdinalIgnoreCase);

        public static bool IsBlockPaperSpaceName(string name) => string.Equals(name, BlockTableRecord.PaperSpace, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The working database of the host (the active drawing's).</summary>
    public static class HostApplicationServices
    {
        private static Database _workingDatabase;

        public static Database WorkingDatabase
        {
            get => _workingDatabase ??= new Database();
            set => _workingDatabase = value;
        }
    }

    /// <summary>An annotation scale: paper units to drawing units.</summary>
    public class AnnotationScale
    {
        public AnnotationScale(string name, double paperUnits, double drawingUnits)
        {
            Name = name;
            PaperUnits = paperUnits;
            DrawingUnits = drawingUnits;
        }

        public string Name { get; set; }

        public double PaperUnits { get; set; }

        public double DrawingUnits { get; set; }

        public double Scale => DrawingUnits == 0 ? 1 : PaperUnits / DrawingUnits;

        public override bool Equals(object obj) => obj is AnnotationScale s && s.Name == Name;

        public override int GetHashCode() => Name?.GetHashCode() ?? 0;
    }

    /// <summary>The annotation scales of a drawing, by collection name.</summary>
    public class ObjectContextManager
    {
        private readonly Dictionary<string, ObjectContextCollection> _collections = new Dictionary<string, ObjectContextCollection>();

        internal ObjectContextManager(Database db)
        {
            var scales = new ObjectContextCollection("ACDB_ANNOTATIONSCALES");
            scales.Add(db.Cannoscale);
            _collections.Add(scales.Name, scales);
        }

        public ObjectContextCollection GetContextCollection(string name) =>
            _collections.TryGetValue(name, out var c) ? c : null;
    }

    public class ObjectContextCollection : IEnumerable<AnnotationScale>
    {
        private readonly List<AnnotationScale> _items = new List<AnnotationScale>();

        internal ObjectContextCollection(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public AnnotationScale CurrentContext { get; set; }

        public bool HasContext(string name) => _items.Any(i => i.Name == name);

        public AnnotationScale GetContext(string name) => _items.FirstOrDefault(i => i.Name == name);

        public void AddContext(AnnotationScale scale)
        {
            if (!HasContext(scale.Name))
                _items.Add(scale);
        }

        internal void Add(AnnotationScale scale)
        {
            _items.Add(scale);
            CurrentContext ??= scale;
        }

        public IEnumerator<AnnotationScale> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
