// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): symbol tables (blocks, layers, text styles, dimension styles, line types) and their records.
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

    /// <summary>A table of named records; enumerating it gives the ids of its records that are not erased.</summary>
    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> _records = new List<ObjectId>();

        public ObjectId this[string key] =>
            Find(key) ?? throw new Exception(ErrorStatus.KeyNotFound, key);

        public bool Has(string key) => Find(key) != null;

        public bool Has(ObjectId id) => _records.Contains(id) && !id.IsErased;

        /// <summary>Adds a record to the table (the table must be in a drawing); its name must be new.</summary>
        public ObjectId Add(SymbolTableRecord record)
        {
            if (Database == null)
                throw new Exception(ErrorStatus.NotInDatabase);
            if (string.IsNullOrEmpty(record.Name))
                throw new Exception(ErrorStatus.InvalidInput, "record without a name");
            if (Has(record.Name))
                throw new Exception(ErrorStatus.DuplicateRecordName, record.Name);
            Database.TransactionManager.TopTransaction?.Opened(this);
            var id = Database.AddObject(record, ObjectId);
            _records.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => _records.Where(r => !r.IsErased).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal IEnumerable<ObjectId> RecordIds => _records.Where(r => !r.IsErased);

        internal ObjectId? Find(string key)
        {
            if (key == null)
                return null;
            foreach (var id in _records)
            {
                if (!id.IsErased && string.Equals(((SymbolTableRecord)id.Object).Name, key, StringComparison.OrdinalIgnoreCase))
                    return id;
            }

            return null;
        }

        internal override void ForgetChild(ObjectId id) => _records.Remove(id);

        internal override void ClearOwnedIds() => _records.Clear();

        internal override IEnumerable<ObjectId> OwnedIds => _records;
    }

    public abstract class SymbolTableRecord : DBObject
    {
        private string _name;

        public string Name
        {
            get => _name ?? string.Empty;
            set => _name = value;
        }

        public bool IsDependent => Name.Contains("|");

        public bool IsResolved => true;
    }

    public sealed class BlockTable : SymbolTable
    {
    }

    /// <summary>A block definition, or model or paper space: an ordered list of entities.</summary>
    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";

        private readonly List<ObjectId> _entities = new List<ObjectId>();
        private Point3d _origin;
        private string _comments = string.Empty;
        private ObjectId _layoutId;
        private bool _explodable = true;
        private UnitsValue _units = UnitsValue.Undefined;
        private ObjectId _drawOrderTableId;

        public Point3d Origin
        {
            get => _origin;
            set => _origin = value;
        }

        public string Comments
        {
            get => _comments;
            set => _comments = value ?? string.Empty;
        }

        public bool Explodable
        {
            get => _explodable;
            set => _explodable = value;
        }

        public UnitsValue Units
        {
            get => _units;
            set => _units = value;
        }

        public bool IsLayout => Name.StartsWith("*Model_Space", StringComparison.OrdinalIgnoreCase) || Name.StartsWith("*Paper_Space", StringComparison.OrdinalIgnoreCase);

        public bool IsAnonymous => Name.StartsWith("*") && !IsLayout;

        public bool IsFromExternalReference => false;

        public bool IsFromOverlayReference => false;

        public bool IsDynamicBlock => false;

        public ObjectId LayoutId
        {
            get => _layoutId;
            set => _layoutId = value;
        }

        public bool HasAttributeDefinitions => Entities.OfType<AttributeDefinition>().Any();

        /// <summary>The draw order of the block's entities (the order they were added).</summary>
        public ObjectId DrawOrderTableId
        {
            get
            {
                if (_drawOrderTableId.IsNull && Database != null)
                    _drawOrderTableId = Database.AddObject(new DrawOrderTable(), ObjectId);
                return _drawOrderTableId;
            }
        }

        /// <summary>Adds an entity at the end of the block; the top transaction learns of it.</summary>
        public ObjectId AppendEntity(Entity entity)
        {
            if (Database == null)
                throw new Exception(ErrorStatus.NotInDatabase);
            Database.TransactionManager.TopTransaction?.Opened(this);
            var id = Database.AddObject(entity, ObjectId);
            _entities.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => _entities.Where(e => !e.IsErased).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Block references that show this block (in all blocks of the drawing).</summary>
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity)
        {
            var ids = new ObjectIdCollection();
            if (Database == null)
                return ids;
            foreach (var o in Database.Objects)
            {
                if (o is BlockReference br && !br.IsErased && br.BlockTableRecord == ObjectId)
                    ids.Add(br.ObjectId);
            }

            return ids;
        }

        public ObjectIdCollection GetAnonymousBlockIds() => new ObjectIdCollection();

        internal IEnumerable<Entity> Entities => _entities.Where(e => !e.IsErased).Select(e => (Entity)e.Object);

        internal IReadOnlyList<ObjectId> EntityIds => _entities;

        internal void MoveEntities(IList<ObjectId> ordered)
        {
            var rest = _entities.Where(e => !ordered.Contains(e)).ToList();
            _entities.Clear();
            _entities.AddRange(rest);
            _entities.AddRange(ordered);
        }

        internal override void ForgetChild(ObjectId id) => _entities.Remove(id);

        internal override void ClearOwnedIds()
        {
            _entities.Clear();
            _drawOrderTableId = ObjectId.Null;
            _layoutId = ObjectId.Null;
        }

        internal override IEnumerable<ObjectId> OwnedIds => _entities;
    }

    /// <summary>The draw order of a block's entities.</summary>
    public class DrawOrderTable : DBObject
    {
        public ObjectIdCollection GetFullDrawOrder(byte honorSortentsMask) =>
            new ObjectIdCollection(((BlockTableRecord)OwnerId.Object).EntityIds.Where(e => !e.IsErased));

        public void MoveToTop(ObjectIdCollection ids) => ((BlockTableRecord)OwnerId.Object).MoveEntities(ids.ToList());

        public void MoveToBottom(ObjectIdCollection ids)
        {
            var btr = (BlockTableRecord)OwnerId.Object;
            var rest = btr.EntityIds.Where(e => !ids.Contains(e)).ToList();
            btr.MoveEntities(rest);
        }
    }

    public enum UnitsValue
    {
        Undefined = 0,
        Inches = 1,
        Feet = 2,
        Millimeters = 4,
        Centimeters = 5,
        Meters = 6,
    }

    public sealed class LayerTable : SymbolTable
    {
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        private Color _color = Color.FromColorIndex(ColorMethod.ByAci, 7);
        private ObjectId _linetypeObjectId;
        private LineWeight _lineWeight = LineWeight.ByLineWeightDefault;
        private bool _isOff;
        private bool _isFrozen;
        private bool _isLocked;
        private bool _isPlottable = true;
        private bool _isHidden;
        private bool _viewportVisibilityDefault;
        private string _description = string.Empty;
        private Transparency _transparency;

        public Color Color
        {
            get => _color;
            set => _color = value;
        }

        public ObjectId LinetypeObjectId
        {
            get => _linetypeObjectId;
            set => _linetypeObjectId = value;
        }

        public LineWeight LineWeight
        {
            get => _lineWeight;
            set => _lineWeight = value;
        }

        public bool IsOff
        {
            get => _isOff;
            set => _isOff = value;
        }

        public bool IsFrozen
        {
            get => _isFrozen;
            set => _isFrozen = value;
        }

        public bool IsLocked
        {
            get => _isLocked;
            set => _isLocked = value;
        }

        public bool IsPlottable
        {
            get => _isPlottable;
            set => _isPlottable = value;
        }

        public bool IsHidden
        {
            get => _isHidden;
            set => _isHidden = value;
        }

        public bool IsUsed => Database != null && Database.Objects.OfType<Entity>().Any(e => !e.IsErased && string.Equals(e.Layer, Name, StringComparison.OrdinalIgnoreCase));

        public bool ViewportVisibilityDefault
        {
            get => _viewportVisibilityDefault;
            set => _viewportVisibilityDefault = value;
        }

        public string Description
        {
            get => _description;
            set => _description = value ?? string.Empty;
        }

        public Transparency Transparency
        {
            get => _transparency;
            set => _transparency = value;
        }

        internal override void OnAttached()
        {
            if (_linetypeObjectId.IsNull && Database.LinetypeTableId.Object is LinetypeTable lt && lt.Has("Continuous"))
                _linetypeObjectId = lt["Continuous"];
        }
    }

    public sealed class TextStyleTable : SymbolTable
    {
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        private double _textSize;
        private double _xScale = 1;
        private double _obliquingAngle;
        private string _fileName = string.Empty;
        private string _bigFontFileName = string.Empty;
        private FontDescriptor _font = new FontDescriptor(string.Empty, false, false, 0, 0);
        private bool _isShapeFile;
        private bool _isVertical;
        private double _priorSize = 2.5;
        private byte _flagBits;

        public double TextSize
        {
            get => _textSize;
            set => _textSize = value;
        }

        public double XScale
        {
            get => _xScale;
            set => _xScale = value;
        }

        public double ObliquingAngle
        {
            get => _obliquingAngle;
            set => _obliquingAngle = value;
        }

        public string FileName
        {
            get => _fileName;
            set => _fileName = value ?? string.Empty;
        }

        public string BigFontFileName
        {
            get => _bigFontFileName;
            set => _bigFontFileName = value ?? string.Empty;
        }

        public FontDescriptor Font
        {
            get => _font;
            set => _font = value;
        }

        public bool IsShapeFile
        {
            get => _isShapeFile;
            set => _isShapeFile = value;
        }

        public bool IsVertical
        {
            get => _isVertical;
            set => _isVertical = value;
        }

        public double PriorSize
        {
            get => _priorSize;
            set => _priorSize = value;
        }

        public PaperOrientationStates PaperOrientation { get; private set; } = PaperOrientationStates.False;

        public void SetPaperOrientation(bool isPaperOrientation) =>
            PaperOrientation = isPaperOrientation ? PaperOrientationStates.True : PaperOrientationStates.False;

        public byte FlagBits
        {
            get => _flagBits;
            set => _flagBits = value;
        }
    }

    public enum PaperOrientationStates
    {
        False = 0,
        True = 1,
        NotApplicable = 2,
    }

    public struct FontDescriptor
    {
        public FontDescriptor(string typeFace, bool bold, bool italic, int characterSet, int pitchAndFamily)
        {
            TypeFace = typeFace;
            Bold = bold;
            Italic = italic;
            CharacterSet = characterSet;
            PitchAndFamily = pitchAndFamily;
        }

        public string TypeFace { get; }

        public bool Bold { get; }

        public bool Italic { get; }

        public int CharacterSet { get; }

        public int PitchAndFamily { get; }
    }

    public sealed class LinetypeTable : SymbolTable
    {
    }

    public class LinetypeTableRecord : SymbolTableRecord
    {
        private string _asciiDescription = string.Empty;
        private double _patternLength;
        private int _numDashes;
        private bool _isScaledToFit;

        public string AsciiDescription
        {
            get => _asciiDescription;
            set => _asciiDescription = value ?? string.Empty;
        }

        public string Comments
        {
            get => _asciiDescription;
            set => _asciiDescription = value ?? string.Empty;
        }

        public double PatternLength
        {
            get => _patternLength;
            set => _patternLength = value;
        }

        public int NumDashes
        {
            get => _numDashes;
            set => _numDashes = value;
        }

        public bool IsScaledToFit
        {
            get => _isScaledToFit;
            set => _isScaledToFit = value;
        }
    }

    public sealed class RegAppTable : SymbolTable
    {
    }

    public class RegAppTableRecord : SymbolTableRecord
    {
    }

    public sealed class DimStyleTable : SymbolTable
    {
    }

    /// <summary>A dimension style: the dimension variables.</summary>
    public class DimStyleTableRecord : SymbolTableRecord
    {
        public int Dimadec { get; set; }
        public bool Dimalt { get; set; }
        public int Dimaltd { get; set; } = 2;
        public double Dimaltf { get; set; } = 25.4;
        public double Dimaltrnd { get; set; }
        public int Dimalttd { get; set; } = 2;
        public int Dimalttz { get; set; }
        public int Dimaltu { get; set; } = 2;
        public int Dimaltz { get; set; }
        public string Dimapost { get; set; } = string.Empty;
        public int Dimarcsym { get; set; }
        public double Dimasz { get; set; } = 2.5;
        public int Dimatfit { get; set; } = 3;
        public int Dimaunit { get; set; }
        public int Dimazin { get; set; }
        public ObjectId Dimblk { get; set; }
        public ObjectId Dimblk1 { get; set; }
        public ObjectId Dimblk2 { get; set; }
        public double Dimcen { get; set; } = 2.5;
        public Color Dimclrd { get; set; } = Color.FromColorIndex(ColorMethod.ByBlock, 0);
        public Color Dimclre { get; set; } = Color.FromColorIndex(ColorMethod.ByBlock, 0);
        public Color Dimclrt { get; set; } = Color.FromColorIndex(ColorMethod.ByBlock, 0);
        public int Dimdec { get; set; } = 2;
        public double Dimdle { get; set; }
        public double Dimdli { get; set; } = 3.75;
        public char Dimdsep { get; set; } = ',';
        public double Dimexe { get; set; } = 1.25;
        public double Dimexo { get; set; } = 0.625;
        public int Dimfrac { get; set; }
        public double Dimfxlen { get; set; } = 1;
        public bool DimfxlenOn { get; set; }
        public double Dimgap { get; set; } = 0.625;
        public double Dimjogang { get; set; } = Math.PI / 4;
        public int Dimjust { get; set; }
        public ObjectId Dimldrblk { get; set; }
        public double Dimlfac { get; set; } = 1;
        public bool Dimlim { get; set; }
        public ObjectId Dimltex1 { get; set; }
        public ObjectId Dimltex2 { get; set; }
        public ObjectId Dimltype { get; set; }
        public int Dimlunit { get; set; } = 2;
        public LineWeight Dimlwd { get; set; } = LineWeight.ByBlock;
        public LineWeight Dimlwe { get; set; } = LineWeight.ByBlock;
        public string Dimpost { get; set; } = string.Empty;
        public double Dimrnd { get; set; }
        public bool Dimsah { get; set; }
        public double Dimscale { get; set; } = 1;
        public bool Dimsd1 { get; set; }
        public bool Dimsd2 { get; set; }
        public bool Dimse1 { get; set; }
        public bool Dimse2 { get; set; }
        public bool Dimsoxd { get; set; }
        public int Dimtad { get; set; } = 1;
        public int Dimtdec { get; set; } = 2;
        public double Dimtfac { get; set; } = 1;
        public int Dimtfill { get; set; }
        public Color Dimtfillclr { get; set; } = Color.FromColorIndex(ColorMethod.ByBlock, 0);
        public bool Dimtih { get; set; }
        public bool Dimtix { get; set; }
        public double Dimtm { get; set; }
        public int Dimtmove { get; set; }
        public bool Dimtofl { get; set; } = true;
        public bool Dimtoh { get; set; }
        public bool Dimtol { get; set; }
        public int Dimtolj { get; set; } = 1;
        public double Dimtp { get; set; }
        public double Dimtsz { get; set; }
        public double Dimtvp { get; set; }
        public ObjectId Dimtxsty { get; set; }
        public double Dimtxt { get; set; } = 2.5;
        public int Dimtzin { get; set; }
        public bool Dimupt { get; set; }
        public int Dimzin { get; set; } = 8;

        internal override void OnAttached()
        {
            if (Dimtxsty.IsNull)
                Dimtxsty = Database.Textstyle;
        }
    }
}
