// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): objects of the drawing, transactions that open them and undo their changes on abort.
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
    using System.Reflection;
#if NANOCAD
    using Teigha.GraphicsInterface;
    using Teigha.Runtime;
#else
    using Autodesk.AutoCAD.GraphicsInterface;
    using Autodesk.AutoCAD.Runtime;
#endif
    using Exception = Runtime.Exception;

    /// <summary>An object of the drawing. Its state is its fields: a transaction copies them on opening and puts them back on abort.</summary>
    public abstract class DBObject : Drawable
    {
        private ObjectId _ownerId;
        private ObjectId _extensionDictionary;
        private ResultBuffer _xData;
        private bool _isErased;
        private AnnotativeStates _annotative = AnnotativeStates.False;
        private readonly List<string> _contexts = new List<string>();

        [NonState]
        private Database _database;

        [NonState]
        private Handle _handle;

        [NonState]
        private OpenMode? _openMode;

        [NonState]
        private bool _isNewObject;

        public ObjectId ObjectId => _database == null ? ObjectId.Null : new ObjectId(this);

        public override ObjectId Id => ObjectId;

        public Handle Handle => _handle;

        public Database Database => _database;

        public ObjectId OwnerId => _ownerId;

        public ObjectId ExtensionDictionary => _extensionDictionary;

        public bool IsErased => _isErased;

        public bool IsNewObject => _isNewObject;

        public bool IsWriteEnabled => _openMode == OpenMode.ForWrite || _database == null;

        public bool IsReadEnabled => _openMode != null || _database == null;

        public bool IsNotifyEnabled => _openMode == OpenMode.ForNotify;

        public bool IsTransactionResident => _openMode != null;

        public override bool IsPersistent => _database != null;

        /// <summary>True when the object's erase status changed while it was open (not tracked here: false).</summary>
        public bool IsEraseStatusToggled => false;

        /// <summary>The object's automation (COM) object, called late-bound.</summary>
        public object AcadObject => new AutomationObject(this);

        public bool HasSaveVersionOverride { get; set; }

        /// <summary>Extended data: groups of (code, value) under registered application names (code 1001).</summary>
        public ResultBuffer XData
        {
            get => _xData == null ? null : new ResultBuffer(_xData.AsArray());
            set => _xData = SetXData(_xData, value);
        }

        public ResultBuffer GetXDataForApplication(string applicationName)
        {
            if (_xData == null)
                return null;
            var result = new List<TypedValue>();
            var inApp = false;
            foreach (var v in _xData)
            {
                if (v.TypeCode == (short)DxfCode.ExtendedDataRegAppName)
                    inApp = string.Equals(v.Value as string, applicationName, StringComparison.OrdinalIgnoreCase);
                if (inApp)
                    result.Add(v);
            }

            return result.Count == 0 ? null : new ResultBuffer(result.ToArray());
        }

        /// <summary>Setting XData replaces the groups of the applications it names and keeps the others; an application with no values is removed.</summary>
        private static ResultBuffer SetXData(ResultBuffer old, ResultBuffer value)
        {
            if (value == null)
                return null;
            var groups = new List<List<TypedValue>>();
            void Split(ResultBuffer rb)
            {
                if (rb == null)
                    return;
                foreach (var v in rb)
                {
                    if (v.TypeCode == (short)DxfCode.ExtendedDataRegAppName)
                    {
                        groups.RemoveAll(g => string.Equals((string)g[0].Value, (string)v.Value, StringComparison.OrdinalIgnoreCase));
                        groups.Add(new List<TypedValue> { v });
                    }
                    else if (groups.Count > 0)
                    {
                        groups[groups.Count - 1].Add(v);
                    }
                }
            }

            Split(old);
            Split(value);
            groups.RemoveAll(g => g.Count == 1);
            return groups.Count == 0 ? null : new ResultBuffer(groups.SelectMany(g => g).ToArray());
        }

        public AnnotativeStates Annotative
        {
            get => _annotative;
            set => _annotative = value;
        }

        /// <summary>Adds an annotation scale to an annotative object.</summary>
        public void AddContext(AnnotationScale scale)
        {
            if (scale != null && !_contexts.Contains(scale.Name))
                _contexts.Add(scale.Name);
        }

        public bool HasContext(AnnotationScale scale) => scale != null && _contexts.Contains(scale.Name);

        public void CreateExtensionDictionary()
        {
            if (!_extensionDictionary.IsNull)
                return;
            if (_database == null)
                throw new Exception(ErrorStatus.NotInDatabase);
            _extensionDictionary = _database.AddObject(new DBDictionary(), ObjectId);
        }

        public void ReleaseExtensionDictionary()
        {
            if (_extensionDictionary.IsNull)
                return;
            if (((DBDictionary)_extensionDictionary.Object).Count > 0)
                throw new Exception(ErrorStatus.NotApplicable);
            _extensionDictionary.Object.Erase();
            _extensionDictionary = ObjectId.Null;
        }

        public void Erase() => Erase(true);

        public virtual void Erase(bool erasing)
        {
            if (_database == null)
                throw new Exception(ErrorStatus.NotInDatabase);
            _database.TransactionManager.TopTransaction?.Opened(this);
            _isErased = erasing;
        }

        public void UpgradeOpen()
        {
            _database?.TransactionManager.TopTransaction?.Opened(this);
            _openMode = OpenMode.ForWrite;
        }

        public void DowngradeOpen() => _openMode = OpenMode.ForRead;

        public void UpgradeFromNotify() => _openMode = OpenMode.ForWrite;

        public void DowngradeToNotify(bool wasWritable) => _openMode = OpenMode.ForNotify;

        public void Close() => _openMode = null;

        public void Cancel() => _openMode = null;

        /// <summary>A copy of the object's state, not in any drawing.</summary>
        public override object Clone()
        {
            var copy = (DBObject)StateCopy.CloneObject(this);
            copy._database = null;
            copy._handle = default;
            copy._ownerId = ObjectId.Null;
            copy._extensionDictionary = ObjectId.Null;
            copy._openMode = null;
            copy._isErased = false;
            copy._isNewObject = true;
            copy.ClearOwnedIds();
            return copy;
        }

        /// <summary>Takes the state of another object of its kind, keeping its own identity and owner.</summary>
        public void CopyFrom(RXObject source) => StateCopy.Overwrite(this, (DBObject)source);

        /// <summary>Clears ids of owned sub-objects in a fresh copy (they stay with the original).</summary>
        internal virtual void ClearOwnedIds()
        {
        }

        /// <summary>Ids of the objects this one owns (dropped from it when an aborted creation is taken out).</summary>
        internal virtual void ForgetChild(ObjectId id)
        {
        }

        /// <summary>The objects this one owns, for cloning between drawings.</summary>
        internal virtual IEnumerable<ObjectId> OwnedIds => Enumerable.Empty<ObjectId>();

        internal void Attach(Database db, Handle handle, ObjectId ownerId)
        {
            _database = db;
            _handle = handle;
            _ownerId = ownerId;
            _isNewObject = true;
            OnAttached();
        }

        /// <summary>Called when the object joins a drawing: takes the drawing's defaults for what was not set.</summary>
        internal virtual void OnAttached()
        {
        }

        internal void Loaded(Database db, Handle handle)
        {
            _database = db;
            _handle = handle;
        }

        internal void Detach()
        {
            _database = null;
            _handle = default;
            _isErased = true;
        }

        internal void SetOwner(ObjectId ownerId) => _ownerId = ownerId;

        internal void OpenedAs(OpenMode mode) => _openMode = mode;

        internal void EndOpen()
        {
            _openMode = null;
            _isNewObject = false;
        }

        internal void ThrowIfErased()
        {
            if (_isErased)
                throw new Exception(ErrorStatus.WasErased);
        }

        protected override void DeleteUnmanagedObject()
        {
        }
    }

    /// <summary>A group of operations on the drawing: Commit keeps them, Abort (or Dispose without Commit) puts the opened objects back as they were and takes the created ones out.</summary>
    public class Transaction : IDisposable
    {
        private readonly Dictionary<DBObject, DBObject> _snapshots = new Dictionary<DBObject, DBObject>(ReferenceEqualityComparer.Instance);
        private readonly List<DBObject> _created = new List<DBObject>();
        private readonly HashSet<DBObject> _opened = new HashSet<DBObject>(ReferenceEqualityComparer.Instance);
        private bool _ended;

        internal Transaction(TransactionManager manager)
        {
            TransactionManager = manager;
        }

        public TransactionManager TransactionManager { get; }

        public bool IsDisposed { get; private set; }

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (_ended)
                throw new Exception(ErrorStatus.NoActiveTransactions);
            var obj = id.Object ?? throw new Exception(ErrorStatus.NullObjectId);
            if (obj.Database == null)
                throw new Exception(ErrorStatus.WasErased);
            if (obj.IsErased && !openErased)
                throw new Exception(ErrorStatus.WasErased);
            if (mode == OpenMode.ForWrite && !forceOpenOnLockedLayer && obj is Entity entity && entity.IsOnLockedLayer())
                throw new Exception(ErrorStatus.OnLockedLayer);
            Opened(obj);
            if (mode == OpenMode.ForWrite || !obj.IsWriteEnabled || !_opened.Contains(obj))
                obj.OpenedAs(mode == OpenMode.ForWrite || (obj.IsWriteEnabled && _opened.Contains(obj)) ? OpenMode.ForWrite : mode);
            _opened.Add(obj);
            return obj;
        }

        /// <summary>Ids of all objects open in this transaction.</summary>
        public DBObjectCollection GetAllObjects()
        {
            var c = new DBObjectCollection();
            c.AddRange(_opened);
            return c;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (obj.Database == null)
                throw new Exception(ErrorStatus.NotInDatabase);
            if (add)
            {
                Created(obj);
                _opened.Add(obj);
                obj.OpenedAs(OpenMode.ForWrite);
            }
            else
            {
                _created.Remove(obj);
                obj.Database.RemoveObject(obj);
            }
        }

        public void Commit()
        {
            if (_ended)
                throw new Exception(ErrorStatus.NoActiveTransactions);
            _ended = true;
            var parent = TransactionManager.Pop(this);
            if (parent != null)
            {
                foreach (var pair in _snapshots)
                {
                    if (!parent._snapshots.ContainsKey(pair.Key) && !parent._created.Contains(pair.Key))
                        parent._snapshots.Add(pair.Key, pair.Value);
                }

                parent._created.AddRange(_created);
                foreach (var o in _opened)
                    parent._opened.Add(o);
            }
            else
            {
                foreach (var o in _opened)
                    o.EndOpen();
            }

            TransactionManager.RaiseEnded(this, true);
        }

        public void Abort()
        {
            if (_ended)
                return;
            _ended = true;
            TransactionManager.Pop(this);
            foreach (var pair in _snapshots)
                StateCopy.Restore(pair.Key, pair.Value);
            for (var i = _created.Count - 1; i >= 0; i--)
            {
                if (_created[i].Database != null)
                    _created[i].Database.RemoveObject(_created[i]);
            }

            foreach (var o in _opened)
                o.EndOpen();
            TransactionManager.RaiseEnded(this, false);
        }

        public void Dispose()
        {
            if (!_ended)
                Abort();
            IsDisposed = true;
        }

        /// <summary>Remembers the object's state before this transaction first touches it.</summary>
        internal void Opened(DBObject obj)
        {
            if (_created.Contains(obj) || _snapshots.ContainsKey(obj))
                return;
            _snapshots.Add(obj, StateCopy.Snapshot(obj));
        }

        internal void Created(DBObject obj)
        {
            if (!_created.Contains(obj))
                _created.Add(obj);
            _opened.Add(obj);
        }
    }

    /// <summary>A transaction that opens and closes objects one by one (the same here).</summary>
    public class OpenCloseTransaction : Transaction
    {
        internal OpenCloseTransaction(TransactionManager manager)
            : base(manager)
        {
        }
    }

    /// <summary>Starts transactions on a drawing; the last started one is on top.</summary>
    public class TransactionManager
    {
        private readonly List<Transaction> _stack = new List<Transaction>();

        internal TransactionManager(Database database)
        {
            Database = database;
        }

        internal Database Database { get; }

        public Transaction TopTransaction => _stack.Count == 0 ? null : _stack[_stack.Count - 1];

        public int NumberOfActiveTransactions => _stack.Count;

        /// <summary>Raised when a transaction ends (committed or not); the stand-in's runners use it to report changes.</summary>
        public event EventHandler<TransactionEndedEventArgs> TransactionEnded;

        public Transaction StartTransaction()
        {
            var t = new Transaction(this);
            _stack.Add(t);
            return t;
        }

        public OpenCloseTransaction StartOpenCloseTransaction()
        {
            var t = new OpenCloseTransaction(this);
            _stack.Add(t);
            return t;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) =>
            (TopTransaction ?? throw new Exception(ErrorStatus.NoActiveTransactions)).GetObject(id, mode, openErased, forceOpenOnLockedLayer);

        public void AddNewlyCreatedDBObject(DBObject obj, bool add) =>
            (TopTransaction ?? throw new Exception(ErrorStatus.NoActiveTransactions)).AddNewlyCreatedDBObject(obj, add);

        /// <summary>Asks for the screen to be redrawn (nothing to draw here).</summary>
        public void QueueForGraphicsFlush()
        {
        }

        public void FlushGraphics()
        {
        }

        public void EnableGraphicsFlush(bool doEnable)
        {
        }

        internal Transaction Pop(Transaction t)
        {
            var i = _stack.LastIndexOf(t);
            if (i < 0)
                return null;
            if (i != _stack.Count - 1)
                throw new Exception(ErrorStatus.NotApplicable, "a nested transaction is still active");
            _stack.RemoveAt(i);
            return TopTransaction;
        }

        internal void RaiseEnded(Transaction t, bool committed) =>
            TransactionEnded?.Invoke(this, new TransactionEndedEventArgs(committed, _stack.Count));
    }

    public class TransactionEndedEventArgs : EventArgs
    {
        internal TransactionEndedEventArgs(bool committed, int numberOfActiveTransactions)
        {
            Committed = committed;
            NumberOfActiveTransactions = numberOfActiveTransactions;
        }

        public bool Committed { get; }

        public int NumberOfActiveTransactions { get; }
    }

    /// <summary>Marks a field that is not part of an object's state (not copied, not put back).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class NonStateAttribute : Attribute
    {
    }

    /// <summary>Marks a class whose instances belong to one object's state and are copied with it.</summary>
    internal interface IOwnedState
    {
    }

    /// <summary>Copies the state of objects: value fields as they are, lists and owned parts anew.</summary>
    internal static class StateCopy
    {
        private static readonly MethodInfo MemberwiseCloneMethod =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private static readonly Dictionary<Type, FieldInfo[]> FieldsByType = new Dictionary<Type, FieldInfo[]>();

        public static DBObject Snapshot(DBObject obj) => (DBObject)CloneObject(obj);

        public static void Restore(DBObject target, DBObject snapshot)
        {
            foreach (var f in Fields(target.GetType()))
                f.SetValue(target, Copy(f.GetValue(snapshot)));
        }

        /// <summary>Gives an object the state of another of its kind, keeping its own identity, owner and owned objects.</summary>
        public static void Overwrite(DBObject target, DBObject source)
        {
            foreach (var f in Fields(target.GetType()))
            {
                if (f.DeclaringType == typeof(DBObject) || f.FieldType == typeof(List<ObjectId>) || f.FieldType == typeof(ObjectId) && f.Name.Contains("layoutId"))
                    continue;
                f.SetValue(target, Copy(f.GetValue(source)));
            }
        }

        public static object CloneObject(object obj)
        {
            var copy = MemberwiseCloneMethod.Invoke(obj, null);
            foreach (var f in Fields(obj.GetType()))
                f.SetValue(copy, Copy(f.GetValue(obj)));
            return copy;
        }

        public static object Copy(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string _:
                    return value;
                case IOwnedState _:
                case ResultBuffer _:
                case DBObject d when d.Database == null:
                    return CloneObject(value);
                case Array array:
                {
                    var a = (Array)array.Clone();
                    for (var i = 0; i < a.Length; i++)
                        a.SetValue(Copy(a.GetValue(i)), i);
                    return a;
                }

                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                {
                    var l = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                        l.Add(Copy(item));
                    return l;
                }

                case IDictionary dictionary when value.GetType().IsGenericType:
                {
                    var d = (IDictionary)Activator.CreateInstance(value.GetType(), GetComparer(value));
                    foreach (DictionaryEntry e in dictionary)
                        d.Add(e.Key, Copy(e.Value));
                    return d;
                }

                default:
                    return value;
            }
        }

        private static object[] GetComparer(object dictionary)
        {
            var p = dictionary.GetType().GetProperty("Comparer");
            return new[] { p?.GetValue(dictionary) };
        }

        private static FieldInfo[] Fields(Type type)
        {
            lock (FieldsByType)
            {
                if (FieldsByType.TryGetValue(type, out var fields))
                    return fields;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => f.GetCustomAttribute<NonStateAttribute>() == null && !typeof(Delegate).IsAssignableFrom(f.FieldType)));
                }

                fields = list.ToArray();
                FieldsByType.Add(type, fields);
                return fields;
            }
        }
    }

    /// <summary>DXF names of the object types.</summary>
    internal static class DxfNames
    {
        private static readonly Dictionary<Type, string> Names = new Dictionary<Type, string>
        {
            [typeof(Line)] = "LINE",
            [typeof(Polyline)] = "LWPOLYLINE",
            [typeof(Polyline2d)] = "POLYLINE",
            [typeof(Polyline3d)] = "POLYLINE",
            [typeof(Circle)] = "CIRCLE",
            [typeof(Arc)] = "ARC",
            [typeof(Ellipse)] = "ELLIPSE",
            [typeof(Spline)] = "SPLINE",
            [typeof(Xline)] = "XLINE",
            [typeof(Ray)] = "RAY",
            [typeof(DBPoint)] = "POINT",
            [typeof(DBText)] = "TEXT",
            [typeof(MText)] = "MTEXT",
            [typeof(AttributeReference)] = "ATTRIB",
            [typeof(AttributeDefinition)] = "ATTDEF",
            [typeof(BlockReference)] = "INSERT",
            [typeof(Table)] = "ACAD_TABLE",
            [typeof(Hatch)] = "HATCH",
            [typeof(Solid)] = "SOLID",
            [typeof(Wipeout)] = "WIPEOUT",
            [typeof(Region)] = "REGION",
            [typeof(Leader)] = "LEADER",
            [typeof(MLeader)] = "MULTILEADER",
            [typeof(Viewport)] = "VIEWPORT",
            [typeof(Vertex2d)] = "VERTEX",
            [typeof(DBDictionary)] = "DICTIONARY",
            [typeof(Xrecord)] = "XRECORD",
            [typeof(Group)] = "GROUP",
            [typeof(Layout)] = "LAYOUT",
            [typeof(MLeaderStyle)] = "MLEADERSTYLE",
            [typeof(TableStyle)] = "TABLESTYLE",
            [typeof(LayerTableRecord)] = "LAYER",
            [typeof(TextStyleTableRecord)] = "STYLE",
            [typeof(DimStyleTableRecord)] = "DIMSTYLE",
            [typeof(LinetypeTableRecord)] = "LTYPE",
            [typeof(BlockTableRecord)] = "BLOCK_RECORD",
            [typeof(RegAppTableRecord)] = "APPID",
        };

        public static string Of(Type type)
        {
            if (typeof(Dimension).IsAssignableFrom(type) && type != typeof(Dimension))
                return "DIMENSION";
            return Names.TryGetValue(type, out var n) ? n : string.Empty;
        }
    }
}
