// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): dictionaries, extension data (Xrecord, ResultBuffer, TypedValue), layouts, groups and styles kept in dictionaries.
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
    using Teigha.Colors;
    using Teigha.Geometry;
    using Teigha.Runtime;
#else
    using Autodesk.AutoCAD.Colors;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.Runtime;
#endif
    using Exception = Runtime.Exception;

    /// <summary>DXF group codes (the ones used here).</summary>
    public enum DxfCode
    {
        Invalid = -9999,
        Operator = -4,
        Start = 0,
        Text = 1,
        BlockName = 2,
        AttributeTag = 2,
        Handle = 5,
        LinetypeName = 6,
        TextStyleName = 7,
        LayerName = 8,
        XCoordinate = 10,
        Real = 40,
        TxtSize = 40,
        Angle = 50,
        Color = 62,
        Int16 = 70,
        Int32 = 90,
        ColorRgb = 420,
        ColorName = 430,
        Subclass = 100,
        SoftPointerId = 330,
        HardPointerId = 340,
        ExtendedDataAsciiString = 1000,
        ExtendedDataRegAppName = 1001,
        ExtendedDataControlString = 1002,
        ExtendedDataLayerName = 1003,
        ExtendedDataBinaryChunk = 1004,
        ExtendedDataHandle = 1005,
        ExtendedDataXCoordinate = 1010,
        ExtendedDataReal = 1040,
        ExtendedDataDist = 1041,
        ExtendedDataScale = 1042,
        ExtendedDataInteger16 = 1070,
        ExtendedDataInteger32 = 1071,
    }

    /// <summary>A DXF group code and its value.</summary>
    public struct TypedValue : IEquatable<TypedValue>
    {
        public TypedValue(int typeCode)
            : this(typeCode, null)
        {
        }

        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }

        public object Value { get; }

        public bool Equals(TypedValue other) => TypeCode == other.TypeCode && Equals(Value, other.Value);

        public override bool Equals(object obj) => obj is TypedValue t && Equals(t);

        public override int GetHashCode() => HashCode.Combine(TypeCode, Value);

        public static bool operator ==(TypedValue a, TypedValue b) => a.Equals(b);

        public static bool operator !=(TypedValue a, TypedValue b) => !a.Equals(b);

        public override string ToString() => "(" + TypeCode + "," + Value + ")";
    }

    /// <summary>A list of typed values.</summary>
    public sealed class ResultBuffer : IEnumerable<TypedValue>, IDisposable
    {
        private readonly List<TypedValue> _values = new List<TypedValue>();

        public ResultBuffer()
        {
        }

        public ResultBuffer(params TypedValue[] values)
        {
            if (values != null)
                _values.AddRange(values);
        }

        public void Add(TypedValue value) => _values.Add(value);

        public void Add(object value) => _values.Add((TypedValue)value);

        public TypedValue[] AsArray() => _values.ToArray();

        public IEnumerator<TypedValue> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    /// <summary>A record of typed values kept in a dictionary.</summary>
    public class Xrecord : DBObject
    {
        private ResultBuffer _data;

        public ResultBuffer Data
        {
            get => _data == null ? null : new ResultBuffer(_data.AsArray());
            set => _data = value == null ? null : new ResultBuffer(value.AsArray());
        }

        public bool XlateReferences { get; set; } = true;
    }

    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public ObjectId Value { get; }

        public ObjectId m_value => Value;
    }

    /// <summary>A dictionary of objects by name (names in any case), in the order they were added.</summary>
    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        private readonly List<KeyValuePair<string, ObjectId>> _entries = new List<KeyValuePair<string, ObjectId>>();

        public int Count => Live.Count();

        public bool Contains(string key) => Find(key).HasValue;

        public bool Contains(ObjectId id) => Live.Any(e => e.Value == id);

        public ObjectId GetAt(string key) => Find(key) ?? throw new Exception(ErrorStatus.KeyNotFound, key);

        public ObjectId this[string key] => GetAt(key);

        /// <summary>Adds (or replaces) the entry; the object joins the drawing, owned by the dictionary.</summary>
        public ObjectId SetAt(string key, DBObject value)
        {
            if (Database == null)
                throw new Exception(ErrorStatus.NotInDatabase);
            if (string.IsNullOrEmpty(key))
                throw new Exception(ErrorStatus.InvalidInput, "empty key");
            Database.TransactionManager.TopTransaction?.Opened(this);
            var id = value.Database == null ? Database.AddObject(value, ObjectId) : value.ObjectId;
            var i = _entries.FindIndex(e => !e.Value.IsErased && string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
            if (i >= 0)
            {
                var old = _entries[i].Value;
                _entries[i] = new KeyValuePair<string, ObjectId>(key, id);
                if (old != id)
                    old.Object.Erase();
            }
            else
            {
                _entries.Add(new KeyValuePair<string, ObjectId>(key, id));
            }

            return id;
        }

        public void Remove(string key)
        {
            Database?.TransactionManager.TopTransaction?.Opened(this);
            var i = _entries.FindIndex(e => !e.Value.IsErased && string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
            if (i < 0)
                throw new Exception(ErrorStatus.KeyNotFound, key);
            _entries.RemoveAt(i);
        }

        public void Remove(ObjectId id)
        {
            Database?.TransactionManager.TopTransaction?.Opened(this);
            _entries.RemoveAll(e => e.Value == id);
        }

        public string NameAt(ObjectId id) => Live.FirstOrDefault(e => e.Value == id).Key;

        public IEnumerator<DBDictionaryEntry> GetEnumerator() =>
            Live.Select(e => new DBDictionaryEntry(e.Key, e.Value)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private IEnumerable<KeyValuePair<string, ObjectId>> Live => _entries.Where(e => !e.Value.IsErased);

        private ObjectId? Find(string key)
        {
            foreach (var e in Live)
            {
                if (string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase))
                    return e.Value;
            }

            return null;
        }

        internal override void ForgetChild(ObjectId id) => _entries.RemoveAll(e => e.Value == id);

        internal override void ClearOwnedIds() => _entries.Clear();

        internal override IEnumerable<ObjectId> OwnedIds => _entries.Select(e => e.Value);
    }

    /// <summary>A layout (model or a sheet): its name, tab order and block.</summary>
    public class Layout : DBObject
    {
        public string LayoutName { get; set; } = string.Empty;

        public int TabOrder { get; set; }

        public ObjectId BlockTableRecordId { get; set; }

        public bool ModelType => TabOrder == 0;

        public bool TabSelected { get; set; }

        public Point2d PlotPaperSize { get; set; } = new Point2d(297, 210);

        public PlotRotation PlotRotation { get; set; }

        public string CanonicalMediaName { get; set; } = string.Empty;

        public string PlotConfigurationName { get; set; } = string.Empty;

        public Extents2d Limits { get; set; }

        /// <summary>Ids of the viewports of the layout.</summary>
        public ObjectIdCollection GetViewports() =>
            new ObjectIdCollection(((BlockTableRecord)BlockTableRecordId.Object).Entities.OfType<Viewport>().Select(v => v.ObjectId));
    }

    public enum PlotRotation
    {
        Degrees000 = 0,
        Degrees090 = 1,
        Degrees180 = 2,
        Degrees270 = 3,
    }

    public struct Extents2d
    {
        public Extents2d(Point2d min, Point2d max)
        {
            MinPoint = min;
            MaxPoint = max;
        }

        public Extents2d(double minX, double minY, double maxX, double maxY)
            : this(new Point2d(minX, minY), new Point2d(maxX, maxY))
        {
        }

        public Point2d MinPoint { get; }

        public Point2d MaxPoint { get; }
    }

    /// <summary>The layouts of the working drawing and which one is current.</summary>
    public class LayoutManager
    {
        private static readonly LayoutManager Instance = new LayoutManager();

        public static LayoutManager Current => Instance;

        private static Database Db => HostApplicationServices.WorkingDatabase;

        /// <summary>The name of the current layout.</summary>
        public string CurrentLayout
        {
            get => ((Layout)((BlockTableRecord)Db.CurrentSpaceId.Object).LayoutId.Object)?.LayoutName ?? "Model";
            set => SetCurrentLayoutId(GetLayoutId(value));
        }

        public ObjectId GetLayoutId(string name)
        {
            var dict = (DBDictionary)Db.LayoutDictionaryId.Object;
            return dict.Contains(name) ? dict.GetAt(name) : ObjectId.Null;
        }

        public void SetCurrentLayoutId(ObjectId layoutId)
        {
            if (layoutId.IsNull)
                throw new Exception(ErrorStatus.InvalidInput);
            Db.CurrentSpaceId = ((Layout)layoutId.Object).BlockTableRecordId;
        }

        public int LayoutCount => ((DBDictionary)Db.LayoutDictionaryId.Object).Count;

        public bool LayoutExists(string name) => !GetLayoutId(name).IsNull;
    }

    /// <summary>A named group of entities.</summary>
    public class Group : DBObject
    {
        private readonly List<ObjectId> _entities = new List<ObjectId>();

        public Group()
        {
        }

        public Group(string description, bool selectable)
        {
            Description = description;
            Selectable = selectable;
        }

        public string Name => Database == null || OwnerId.IsNull ? string.Empty : ((DBDictionary)OwnerId.Object).NameAt(ObjectId);

        public string Description { get; set; } = string.Empty;

        public bool Selectable { get; set; } = true;

        public bool IsAnonymous { get; set; }

        public int NumEntities => _entities.Count(e => !e.IsErased);

        public void Append(ObjectId id)
        {
            Database?.TransactionManager.TopTransaction?.Opened(this);
            if (!_entities.Contains(id))
                _entities.Add(id);
        }

        public void Append(ObjectIdCollection ids)
        {
            foreach (ObjectId id in ids)
                Append(id);
        }

        public void Remove(ObjectId id) => _entities.Remove(id);

        public ObjectId[] GetAllEntityIds() => _entities.Where(e => !e.IsErased).ToArray();

        public bool Has(Entity entity) => _entities.Contains(entity.ObjectId);

        internal override void ClearOwnedIds() => _entities.Clear();
    }

    public enum AnnotativeStates
    {
        False = 0,
        True = 1,
        NotApplicable = 2,
    }

    /// <summary>Line weights in hundredths of a millimetre; negative values are ByLayer, ByBlock and the default.</summary>
    public enum LineWeight
    {
        ByLineWeightDefault = -3,
        ByBlock = -2,
        ByLayer = -1,
        LineWeight000 = 0,
        LineWeight005 = 5,
        LineWeight009 = 9,
        LineWeight013 = 13,
        LineWeight015 = 15,
        LineWeight018 = 18,
        LineWeight020 = 20,
        LineWeight025 = 25,
        LineWeight030 = 30,
        LineWeight035 = 35,
        LineWeight040 = 40,
        LineWeight050 = 50,
        LineWeight053 = 53,
        LineWeight060 = 60,
        LineWeight070 = 70,
        LineWeight080 = 80,
        LineWeight090 = 90,
        LineWeight100 = 100,
        LineWeight106 = 106,
        LineWeight120 = 120,
        LineWeight140 = 140,
        LineWeight158 = 158,
        LineWeight200 = 200,
        LineWeight211 = 211,
    }

    public struct Transparency
    {
        public Transparency(byte alpha)
        {
            Alpha = alpha;
            IsByAlpha = true;
        }

        public byte Alpha { get; }

        public bool IsByAlpha { get; }

        public bool IsByLayer => !IsByAlpha;
    }

    /// <summary>A multileader style.</summary>
    public class MLeaderStyle : DBObject
    {
        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public ContentType ContentType { get; set; } = ContentType.MTextContent;

        public LeaderType LeaderLineType { get; set; } = LeaderType.StraightLeader;

        public Color LeaderLineColor { get; set; } = Color.FromColorIndex(ColorMethod.ByBlock, 0);

        public ObjectId LeaderLineTypeId { get; set; }

        public LineWeight LeaderLineWeight { get; set; } = LineWeight.ByBlock;

        public ObjectId ArrowSymbolId { get; set; }

        public double ArrowSize { get; set; } = 4;

        public bool EnableLanding { get; set; } = true;

        public bool EnableDogleg { get; set; } = true;

        public double DoglegLength { get; set; } = 8;

        public double LandingGap { get; set; } = 2;

        public double BreakSize { get; set; } = 3.75;

        public int MaxLeaderSegmentsPoints { get; set; } = 2;

        public AngleConstraint FirstSegmentAngleConstraint { get; set; }

        public AngleConstraint SecondSegmentAngleConstraint { get; set; }

        public ObjectId TextStyleId { get; set; }

        public double TextHeight { get; set; } = 4;

        public Color TextColor { get; set; } = Color.FromColorIndex(ColorMethod.ByBlock, 0);

        public TextAngleType TextAngleType { get; set; } = TextAngleType.HorizontalAngle;

        public TextAlignmentType TextAlignmentType { get; set; } = TextAlignmentType.LeftAlignment;

        public TextAttachmentDirection TextAttachmentDirection { get; set; } = TextAttachmentDirection.TextAttachmentDirectionHorizontal;

        public TextAttachmentType TextAttachmentType { get; set; } = TextAttachmentType.AttachmentMiddle;

        public bool EnableFrameText { get; set; }

        public MText DefaultMText { get; set; }

        public bool TextAlignAlwaysLeft { get; set; }

        public ObjectId BlockId { get; set; }

        public Color BlockColor { get; set; } = Color.FromColorIndex(ColorMethod.ByBlock, 0);

        public Scale3d BlockScale { get; set; } = new Scale3d(1);

        public bool EnableBlockScale { get; set; } = true;

        public bool EnableBlockRotation { get; set; } = true;

        public double BlockRotation { get; set; }

        public BlockConnectionType BlockConnectionType { get; set; }

        public double Scale { get; set; } = 1;

        public DrawMLeaderOrderType DrawMLeaderOrderType { get; set; }

        public DrawLeaderOrderType DrawLeaderOrderType { get; set; }

        public bool IsAnnotative
        {
            get => Annotative == AnnotativeStates.True;
            set => Annotative = value ? AnnotativeStates.True : AnnotativeStates.False;
        }

        /// <summary>Adds the style to the multileader style dictionary of the drawing under its name.</summary>
        public ObjectId PostMLeaderStyleToDb(Database db, string name)
        {
            Name = name;
            var dict = (DBDictionary)db.MLeaderStyleDictionaryId.Object;
            return dict.SetAt(name, this);
        }
    }

    public enum ContentType
    {
        NoneContent = 0,
        BlockContent = 1,
        MTextContent = 2,
        ToleranceContent = 3,
    }

    public enum LeaderType
    {
        InVisibleLeader = 0,
        StraightLeader = 1,
        SplineLeader = 2,
    }

    public enum AngleConstraint
    {
        None = 0,
        Degrees015 = 1,
        Degrees030 = 2,
        Degrees045 = 3,
        Degrees060 = 4,
        Degrees090 = 6,
        DegreesHorz = 12,
    }

    public enum TextAngleType
    {
        InsertAngle = 0,
        HorizontalAngle = 1,
        AlwaysRightReadingAngle = 2,
    }

    public enum TextAlignmentType
    {
        LeftAlignment = 0,
        CenterAlignment = 1,
        RightAlignment = 2,
    }

    public enum TextAttachmentDirection
    {
        TextAttachmentDirectionHorizontal = 0,
        TextAttachmentDirectionVertical = 1,
    }

    public enum TextAttachmentType
    {
        AttachmentTopOfTop = 0,
        AttachmentMiddleOfTop = 1,
        AttachmentMiddle = 2,
        AttachmentMiddleOfBottom = 3,
        AttachmentBottomOfBottom = 4,
        AttachmentBottomLine = 5,
        AttachmentBottomOfTopLine = 6,
        AttachmentBottomOfTop = 7,
        AttachmentAllLine = 8,
        AttachmentCenter = 9,
        AttachmentLinedCenter = 10,
    }

    public enum BlockConnectionType
    {
        ConnectExtents = 0,
        ConnectBase = 1,
    }

    public enum DrawMLeaderOrderType
    {
        DrawContentFirst = 0,
        DrawLeaderFirst = 1,
    }

    public enum DrawLeaderOrderType
    {
        DrawLeaderHeadFirst = 0,
        DrawLeaderTailFirst = 1,
    }

    /// <summary>A table style.</summary>
    public class TableStyle : DBObject
    {
        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public ObjectId TextStyle { get; set; }

        public double HorizontalCellMargin { get; set; } = 1.5;

        public double VerticalCellMargin { get; set; } = 1.5;

        public bool IsTitleSuppressed { get; set; }

        public bool IsHeaderSuppressed { get; set; }

        public FlowDirection FlowDirection { get; set; }

        internal override void OnAttached()
        {
            if (TextStyle.IsNull)
                TextStyle = Database.Textstyle;
        }
    }

    public enum FlowDirection
    {
        TopToBottom = 0,
        BottomToTop = 1,
    }

    /// <summary>A view: its centre, height and width.</summary>
    public class ViewTableRecord : IDisposable
    {
        public Point2d CenterPoint { get; set; }

        public double Height { get; set; }

        public double Width { get; set; }

        public Point3d Target { get; set; }

        public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;

        public double ViewTwist { get; set; }

        public bool IsPaperspaceView { get; set; }

        public AnnotationScale AnnotationScale { get; set; } = new AnnotationScale("1:1", 1, 1);

        public void Dispose()
        {
        }
    }

    /// <summary>A path to a sub-entity: the ids from the outermost container to the entity.</summary>
    public struct FullSubentityPath
    {
        private readonly ObjectId[] _ids;

        public FullSubentityPath(ObjectId[] objectIds, SubentityId subentId)
            : this(objectIds)
        {
            SubentId = subentId;
        }

        internal FullSubentityPath(ObjectId[] objectIds)
        {
            _ids = objectIds ?? Array.Empty<ObjectId>();
            SubentId = default;
        }

        public SubentityId SubentId { get; }

        public ObjectId[] GetObjectIds() => (ObjectId[])(_ids ?? Array.Empty<ObjectId>()).Clone();
    }

    public struct SubentityId
    {
        public SubentityId(SubentityType type, IntPtr index)
        {
            Type = type;
            Index = index;
        }

        public SubentityType Type { get; }

        public IntPtr Index { get; }
    }

    public enum SubentityType
    {
        Null = 0,
        Face = 1,
        Edge = 2,
        Vertex = 3,
    }
}
