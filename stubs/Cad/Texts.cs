// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): texts, multiline texts, attributes and block references.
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
    using System.Text;
    using System.Text.RegularExpressions;
#if NANOCAD
    using Teigha.Geometry;
    using Teigha.Runtime;
#else
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.Runtime;
#endif
    using Exception = Runtime.Exception;

    /// <summary>Where a text hangs from its point: rows top, middle, bottom (1..9) for multiline texts, and the one-line text justifications.</summary>
    public enum AttachmentPoint
    {
        TopLeft = 1,
        TopCenter = 2,
        TopRight = 3,
        MiddleLeft = 4,
        MiddleCenter = 5,
        MiddleRight = 6,
        BottomLeft = 7,
        BottomCenter = 8,
        BottomRight = 9,
        BaseLeft = 10,
        BaseCenter = 11,
        BaseRight = 12,
        BaseAlign = 13,
        BottomAlign = 14,
        MiddleAlign = 15,
        TopAlign = 16,
        BaseFit = 17,
        BottomFit = 18,
        MiddleFit = 19,
        TopFit = 20,
        BaseMid = 21,
        BottomMid = 22,
        MiddleMid = 23,
        TopMid = 24,
    }

    public enum TextHorizontalMode
    {
        TextLeft = 0,
        TextCenter = 1,
        TextRight = 2,
        TextAlign = 3,
        TextMid = 4,
        TextFit = 5,
    }

    public enum TextVerticalMode
    {
        TextBase = 0,
        TextBottom = 1,
        TextVerticalMid = 2,
        TextTop = 3,
    }

    /// <summary>Text measures of the stand-in: every character is 0.8 of the text height wide (times the width factor).</summary>
    internal static class TextMetrics
    {
        public const double CharWidth = 0.8;

        /// <summary>Line pitch of multiline text, in text heights.</summary>
        public const double LinePitch = 5.0 / 3.0;

        public static double Width(string text, double height, double widthFactor) =>
            (text ?? string.Empty).Length * CharWidth * height * (widthFactor == 0 ? 1 : widthFactor);

        /// <summary>Offsets of the anchor from the left-top corner: column 0..2 (left, centre, right), row 0..2 (top, middle, bottom) or 3 (base line).</summary>
        public static (int Column, int Row) Anchor(AttachmentPoint a)
        {
            var i = (int)a;
            if (i >= 1 && i <= 9)
                return ((i - 1) % 3, (i - 1) / 3);
            switch (a)
            {
                case AttachmentPoint.BaseLeft:
                case AttachmentPoint.BaseAlign:
                case AttachmentPoint.BaseFit:
                    return (0, 3);
                case AttachmentPoint.BaseCenter:
                case AttachmentPoint.BaseMid:
                    return (1, 3);
                case AttachmentPoint.BaseRight:
                    return (2, 3);
                case AttachmentPoint.BottomAlign:
                case AttachmentPoint.BottomFit:
                    return (0, 2);
                case AttachmentPoint.BottomMid:
                    return (1, 2);
                case AttachmentPoint.MiddleAlign:
                case AttachmentPoint.MiddleFit:
                    return (0, 1);
                case AttachmentPoint.MiddleMid:
                    return (1, 1);
                case AttachmentPoint.TopAlign:
                case AttachmentPoint.TopFit:
                    return (0, 0);
                case AttachmentPoint.TopMid:
                    return (1, 0);
                default:
                    return (0, 3);
            }
        }

        /// <summary>The plain text of multiline text contents (formatting codes taken out, \P made a line break).</summary>
        public static string Plain(string contents)
        {
            if (string.IsNullOrEmpty(contents))
                return string.Empty;
            var sb = new StringBuilder();
            for (var i = 0; i < contents.Length; i++)
            {
                var c = contents[i];
                if (c == '{' || c == '}')
                    continue;
                if (c != '\\' || i + 1 >= contents.Length)
                {
                    sb.Append(c);
                    continue;
                }

                var code = contents[++i];
                switch (code)
                {
                    case 'P':
                        sb.Append('\n');
                        break;
                    case '~':
                        sb.Append(' ');
                        break;
                    case '\\':
                    case '{':
                    case '}':
                        sb.Append(code);
                        break;
                    case 'L':
                    case 'l':
                    case 'O':
                    case 'o':
                    case 'K':
                    case 'k':
                        break;
                    case 'S':
                    {
                        var end = contents.IndexOf(';', i);
                        var stack = end < 0 ? contents.Substring(i + 1) : contents.Substring(i + 1, end - i - 1);
                        sb.Append(Regex.Replace(stack, "[\\^#]", "/"));
                        i = end < 0 ? contents.Length : end;
                        break;
                    }

                    default:
                    {
                        // \f, \H, \C, \T, \Q, \W, \A, \p ...: up to the semicolon.
                        var end = contents.IndexOf(';', i);
                        i = end < 0 ? contents.Length : end;
                        break;
                    }
                }
            }

            return sb.ToString();
        }
    }

    /// <summary>A one-line text. Position is the left end of its base line; a justified text hangs from its alignment point.</summary>
    public class DBText : Entity
    {
        private Point3d _position;
        private Point3d _alignmentPoint;
        private string _textString = string.Empty;
        private double _height;
        private double _widthFactor = 1;
        private double _rotation;
        private double _oblique;
        private ObjectId _textStyleId;
        private TextHorizontalMode _horizontalMode;
        private TextVerticalMode _verticalMode;
        private Vector3d _normal = Vector3d.ZAxis;
        private double _thickness;
        private bool _isMirroredInX;
        private bool _isMirroredInY;

        public Point3d Position
        {
            get
            {
                if (IsDefaultAlignment)
                    return _position;
                var (col, row) = TextMetrics.Anchor(Justify);
                var w = TextMetrics.Width(_textString, _height, _widthFactor);
                var dx = col * w / 2;
                var dy = row == 3 ? 0 : _height - row * _height / 2;
                return _alignmentPoint - XDir * dx - YDir * dy;
            }

            set
            {
                if (!IsDefaultAlignment)
                    _alignmentPoint += value - Position;
                _position = value;
            }
        }

        public Point3d AlignmentPoint
        {
            get => IsDefaultAlignment ? _position : _alignmentPoint;
            set => _alignmentPoint = value;
        }

        public bool IsDefaultAlignment => _horizontalMode == TextHorizontalMode.TextLeft && _verticalMode == TextVerticalMode.TextBase;

        public string TextString
        {
            get => _textString;
            set => _textString = value ?? string.Empty;
        }

        public double Height
        {
            get => _height;
            set => _height = value;
        }

        public double WidthFactor
        {
            get => _widthFactor;
            set => _widthFactor = value;
        }

        public double Rotation
        {
            get => _rotation;
            set => _rotation = value;
        }

        public double Oblique
        {
            get => _oblique;
            set => _oblique = value;
        }

        public ObjectId TextStyleId
        {
            get => _textStyleId;
            set => _textStyleId = value;
        }

        public string TextStyleName => _textStyleId.Object is TextStyleTableRecord r ? r.Name : string.Empty;

        public TextHorizontalMode HorizontalMode
        {
            get => _horizontalMode;
            set => _horizontalMode = value;
        }

        public TextVerticalMode VerticalMode
        {
            get => _verticalMode;
            set => _verticalMode = value;
        }

        public AttachmentPoint Justify
        {
            get
            {
                switch (_horizontalMode)
                {
                    case TextHorizontalMode.TextAlign:
                        return AttachmentPoint.BaseAlign;
                    case TextHorizontalMode.TextFit:
                        return AttachmentPoint.BaseFit;
                    case TextHorizontalMode.TextMid:
                        return AttachmentPoint.BaseMid;
                }

                var col = (int)_horizontalMode;
                switch (_verticalMode)
                {
                    case TextVerticalMode.TextTop:
                        return (AttachmentPoint)(1 + col);
                    case TextVerticalMode.TextVerticalMid:
                        return (AttachmentPoint)(4 + col);
                    case TextVerticalMode.TextBottom:
                        return (AttachmentPoint)(7 + col);
                    default:
                        return (AttachmentPoint)(10 + col);
                }
            }

            set
            {
                var position = Position;
                var (col, row) = TextMetrics.Anchor(value);
                _horizontalMode = value == AttachmentPoint.BaseAlign ? TextHorizontalMode.TextAlign
                    : value == AttachmentPoint.BaseFit ? TextHorizontalMode.TextFit
                    : value == AttachmentPoint.BaseMid ? TextHorizontalMode.TextMid
                    : (TextHorizontalMode)col;
                _verticalMode = row == 0 ? TextVerticalMode.TextTop : row == 1 ? TextVerticalMode.TextVerticalMid : row == 2 ? TextVerticalMode.TextBottom : TextVerticalMode.TextBase;
                _position = position;
                if (!IsDefaultAlignment)
                {
                    var w = TextMetrics.Width(_textString, _height, _widthFactor);
                    var dy = row == 3 ? 0 : _height - row * _height / 2;
                    _alignmentPoint = position + XDir * (col * w / 2) + YDir * dy;
                }
            }
        }

        public Vector3d Normal
        {
            get => _normal;
            set => _normal = value.GetNormal();
        }

        public double Thickness
        {
            get => _thickness;
            set => _thickness = value;
        }

        public bool IsMirroredInX
        {
            get => _isMirroredInX;
            set => _isMirroredInX = value;
        }

        public bool IsMirroredInY
        {
            get => _isMirroredInY;
            set => _isMirroredInY = value;
        }

        public bool HasFields => false;

        /// <summary>Fields are not kept here: the text is already plain.</summary>
        public void ConvertFieldToText()
        {
        }

        /// <summary>Recomputes the position from the alignment point (done on reading here).</summary>
        public void AdjustAlignment(Database db)
        {
        }

        public void SetFromStyle()
        {
            if (_textStyleId.Object is TextStyleTableRecord r)
            {
                if (r.TextSize > 0)
                    _height = r.TextSize;
                _widthFactor = r.XScale;
                _oblique = r.ObliquingAngle;
            }
        }

        internal Vector3d XDir
        {
            get
            {
                var cs = new Plane(Point3d.Origin, _normal).GetCoordinateSystem();
                return cs.Xaxis.RotateBy(_rotation, _normal);
            }
        }

        internal Vector3d YDir => _normal.CrossProduct(XDir).GetNormal();

        internal override IEnumerable<Seg> Outline() =>
            Box(Position, XDir, YDir, TextMetrics.Width(_textString, _height, _widthFactor), _height);

        public override void TransformBy(Matrix3d transform)
        {
            var x = XDir.TransformBy(transform);
            var y = YDir.TransformBy(transform);
            var n = x.CrossProduct(y);
            var scale = y.Length;
            var alignment = _alignmentPoint.TransformBy(transform);
            _position = _position.TransformBy(transform);
            _alignmentPoint = alignment;
            _height *= scale;
            if (!n.IsZeroLength())
                _normal = n.GetNormal();
            _rotation = x.AngleOnPlane(new Plane(Point3d.Origin, _normal));
            if (scale > 0)
                _widthFactor *= x.Length / scale;
        }

        internal override IEnumerable<Point3d> GripPoints()
        {
            yield return IsDefaultAlignment ? _position : _alignmentPoint;
        }

        internal override void OnAttached()
        {
            base.OnAttached();
            if (_textStyleId.IsNull)
                _textStyleId = Database.Textstyle;
            if (_height == 0)
                _height = Database.Textsize;
        }

        public override void SetDatabaseDefaults(Database db)
        {
            base.SetDatabaseDefaults(db);
            _textStyleId = db.Textstyle;
            _height = db.Textsize;
        }
    }

    /// <summary>A multiline text: contents with formatting codes, hanging from its location by its attachment point.</summary>
    public class MText : Entity
    {
        private Point3d _location;
        private string _contents = string.Empty;
        private double _textHeight;
        private double _width;
        private double _height;
        private double _rotation;
        private AttachmentPoint _attachment = AttachmentPoint.TopLeft;
        private ObjectId _textStyleId;
        private Vector3d _normal = Vector3d.ZAxis;
        private double _lineSpacingFactor = 1;
        private LineSpacingStyle _lineSpacingStyle = LineSpacingStyle.AtLeast;
        private FlowDirection _flowDirection;
        private bool _backgroundFill;
        private bool _useBackgroundColor;

        public Point3d Location
        {
            get => _location;
            set => _location = value;
        }

        public string Contents
        {
            get => _contents;
            set => _contents = value ?? string.Empty;
        }

        /// <summary>The text without formatting codes.</summary>
        public string Text => TextMetrics.Plain(_contents);

        public double TextHeight
        {
            get => _textHeight;
            set => _textHeight = value;
        }

        /// <summary>Width of the box the text wraps in (0: no wrapping).</summary>
        public double Width
        {
            get => _width;
            set => _width = value;
        }

        public double Height
        {
            get => _height;
            set => _height = value;
        }

        public double Rotation
        {
            get => _rotation;
            set => _rotation = value;
        }

        public Vector3d Direction
        {
            get => XDir;
            set => _rotation = value.AngleOnPlane(new Plane(Point3d.Origin, _normal));
        }

        public AttachmentPoint Attachment
        {
            get => _attachment;
            set => _attachment = value;
        }

        public ObjectId TextStyleId
        {
            get => _textStyleId;
            set => _textStyleId = value;
        }

        public Vector3d Normal
        {
            get => _normal;
            set => _normal = value.GetNormal();
        }

        public double LineSpacingFactor
        {
            get => _lineSpacingFactor;
            set => _lineSpacingFactor = value;
        }

        public LineSpacingStyle LineSpaceDistance => _lineSpacingStyle;

        public LineSpacingStyle LineSpacingStyle
        {
            get => _lineSpacingStyle;
            set => _lineSpacingStyle = value;
        }

        public FlowDirection FlowDirection
        {
            get => _flowDirection;
            set => _flowDirection = value;
        }

        public bool BackgroundFill
        {
            get => _backgroundFill;
            set => _backgroundFill = value;
        }

        public bool UseBackgroundColor
        {
            get => _useBackgroundColor;
            set => _useBackgroundColor = value;
        }

        public bool HasFields => false;

        public void ConvertFieldToText()
        {
        }

        /// <summary>Takes the text height of the text style (when it has one).</summary>
        public void SetFromStyle()
        {
            if (_textStyleId.Object is TextStyleTableRecord r && r.TextSize > 0)
                _textHeight = r.TextSize;
        }

        public void SetAttachmentMovingLocation(AttachmentPoint value)
        {
            var corner = Corner;
            _attachment = value;
            var (col, row) = TextMetrics.Anchor(value);
            _location = corner + XDir * (col * ActualWidth / 2) - YDir * (Math.Min(row, 2) * ActualHeight / 2);
        }

        /// <summary>Lines of the plain text, wrapped at spaces to the box width when it has one.</summary>
        internal List<string> Lines
        {
            get
            {
                var lines = new List<string>();
                foreach (var raw in Text.Split('\n'))
                {
                    if (_width <= 0 || _textHeight <= 0)
                    {
                        lines.Add(raw);
                        continue;
                    }

                    var maxChars = Math.Max(1, (int)Math.Floor(_width / (TextMetrics.CharWidth * _textHeight) + 1e-9));
                    var rest = raw;
                    while (rest.Length > maxChars)
                    {
                        var cut = rest.LastIndexOf(' ', maxChars);
                        if (cut <= 0)
                            cut = rest.IndexOf(' ');
                        if (cut <= 0)
                            break;
                        lines.Add(rest.Substring(0, cut));
                        rest = rest.Substring(cut + 1);
                    }

                    lines.Add(rest);
                }

                return lines;
            }
        }

        public double ActualWidth => Lines.Select(l => TextMetrics.Width(l, _textHeight, 1)).DefaultIfEmpty(0).Max();

        public double ActualHeight
        {
            get
            {
                var n = Lines.Count;
                return n == 0 ? 0 : _textHeight + (n - 1) * _textHeight * TextMetrics.LinePitch * _lineSpacingFactor;
            }
        }

        internal Vector3d XDir
        {
            get
            {
                var cs = new Plane(Point3d.Origin, _normal).GetCoordinateSystem();
                return cs.Xaxis.RotateBy(_rotation, _normal);
            }
        }

        internal Vector3d YDir => _normal.CrossProduct(XDir).GetNormal();

        /// <summary>Top-left corner of the text's box.</summary>
        internal Point3d Corner
        {
            get
            {
                var (col, row) = TextMetrics.Anchor(_attachment);
                return _location - XDir * (col * ActualWidth / 2) + YDir * (Math.Min(row, 2) * ActualHeight / 2);
            }
        }

        internal override IEnumerable<Seg> Outline() =>
            Box(Corner - YDir * ActualHeight, XDir, YDir, ActualWidth, ActualHeight);

        public override void TransformBy(Matrix3d transform)
        {
            var x = XDir.TransformBy(transform);
            var y = YDir.TransformBy(transform);
            var scale = y.Length;
            _location = _location.TransformBy(transform);
            _textHeight *= scale;
            _width *= scale;
            var n = x.CrossProduct(y);
            if (!n.IsZeroLength())
                _normal = n.GetNormal();
            _rotation = x.AngleOnPlane(new Plane(Point3d.Origin, _normal));
        }

        /// <summary>One one-line text per line.</summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            var corner = Corner;
            var lines = Lines;
            for (var i = 0; i < lines.Count; i++)
            {
                var t = new DBText
                {
                    TextString = lines[i],
                    Height = _textHeight,
                    Rotation = _rotation,
                    Normal = _normal,
                    TextStyleId = _textStyleId,
                    Position = corner - YDir * (_textHeight + i * _textHeight * TextMetrics.LinePitch * _lineSpacingFactor),
                };
                t.SetPropertiesFrom(this);
                entitySet.Add(t);
            }
        }

        internal override IEnumerable<Point3d> GripPoints()
        {
            yield return _location;
        }

        internal override void OnAttached()
        {
            base.OnAttached();
            if (_textStyleId.IsNull)
                _textStyleId = Database.Textstyle;
            if (_textHeight == 0)
                _textHeight = Database.Textsize;
        }

        public override void SetDatabaseDefaults(Database db)
        {
            base.SetDatabaseDefaults(db);
            _textStyleId = db.Textstyle;
            _textHeight = db.Textsize;
        }
    }

    public enum LineSpacingStyle
    {
        AtLeast = 1,
        Exactly = 2,
    }

    /// <summary>An attribute definition of a block: a text with a tag and a prompt.</summary>
    public class AttributeDefinition : DBText
    {
        public string Tag { get; set; } = string.Empty;

        public string Prompt { get; set; } = string.Empty;

        public bool Constant { get; set; }

        public bool Invisible { get; set; }

        public bool Verifiable { get; set; }

        public bool Preset { get; set; }

        public bool LockPositionInBlock { get; set; }

        public bool IsMTextAttributeDefinition { get; set; }

        public MText MTextAttributeDefinition { get; set; }
    }

    /// <summary>An attribute of a block reference: a text with a tag.</summary>
    public class AttributeReference : DBText
    {
        public string Tag { get; set; } = string.Empty;

        public bool Constant { get; set; }

        public bool Invisible { get; set; }

        public bool LockPositionInBlock { get; set; }

        public bool IsMTextAttribute { get; set; }

        public MText MTextAttribute { get; set; }

        /// <summary>Takes the definition's text, tag and look, placed by the block reference's transform.</summary>
        public void SetAttributeFromBlock(AttributeDefinition attributeDefinition, Matrix3d blockTransform)
        {
            SetPropertiesFrom(attributeDefinition);
            Tag = attributeDefinition.Tag;
            TextString = attributeDefinition.TextString;
            Height = attributeDefinition.Height;
            WidthFactor = attributeDefinition.WidthFactor;
            Rotation = attributeDefinition.Rotation;
            TextStyleId = attributeDefinition.TextStyleId;
            Normal = attributeDefinition.Normal;
            Invisible = attributeDefinition.Invisible;
            Constant = attributeDefinition.Constant;
            LockPositionInBlock = attributeDefinition.LockPositionInBlock;
            Position = attributeDefinition.Position;
            Justify = attributeDefinition.Justify;
            AlignmentPoint = attributeDefinition.AlignmentPoint;
            TransformBy(blockTransform);
        }

        public void SetAttributeFromBlock(Matrix3d blockTransform) => TransformBy(blockTransform);

        public void UpdateMTextAttribute()
        {
        }
    }

    /// <summary>The attributes of a block reference; enumerating it gives their ids.</summary>
    public class AttributeCollection : IEnumerable<ObjectId>
    {
        private readonly BlockReference _owner;

        internal AttributeCollection(BlockReference owner)
        {
            _owner = owner;
        }

        public int Count => _owner.AttributeIds.Count(a => !a.IsErased);

        public ObjectId this[int index] => _owner.AttributeIds.Where(a => !a.IsErased).ElementAt(index);

        public ObjectId AppendAttribute(AttributeReference attributeReference) => _owner.AppendAttribute(attributeReference);

        public IEnumerator<ObjectId> GetEnumerator() => _owner.AttributeIds.Where(a => !a.IsErased).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A block shown at a point, turned and scaled, with its own attributes.</summary>
    public class BlockReference : Entity
    {
        private readonly List<ObjectId> _attributes = new List<ObjectId>();
        private readonly List<AttributeReference> _pendingAttributes = new List<AttributeReference>();
        private Point3d _position;
        private ObjectId _blockTableRecord;
        private double _rotation;
        private Scale3d _scaleFactors = new Scale3d(1);
        private Vector3d _normal = Vector3d.ZAxis;

        public BlockReference()
        {
        }

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            _position = position;
            _blockTableRecord = blockTableRecord;
        }

        public Point3d Position
        {
            get => _position;
            set => _position = value;
        }

        public ObjectId BlockTableRecord
        {
            get => _blockTableRecord;
            set => _blockTableRecord = value;
        }

        public ObjectId DynamicBlockTableRecord => _blockTableRecord;

        public ObjectId AnonymousBlockTableRecord => ObjectId.Null;

        public bool IsDynamicBlock => false;

        public string Name => _blockTableRecord.Object is BlockTableRecord r ? r.Name : string.Empty;

        public double Rotation
        {
            get => _rotation;
            set => _rotation = value;
        }

        public Scale3d ScaleFactors
        {
            get => _scaleFactors;
            set => _scaleFactors = value;
        }

        public Vector3d Normal
        {
            get => _normal;
            set => _normal = value.GetNormal();
        }

        public AttributeCollection AttributeCollection => new AttributeCollection(this);

        public DynamicBlockReferencePropertyCollection DynamicBlockReferencePropertyCollection => new DynamicBlockReferencePropertyCollection();

        /// <summary>Block coordinates to world: base point to the position, scaled, turned in the plane of the normal.</summary>
        public Matrix3d BlockTransform
        {
            get
            {
                var origin = _blockTableRecord.Object is BlockTableRecord r ? r.Origin : Point3d.Origin;
                var scale = new Matrix3d(new[]
                {
                    _scaleFactors.X, 0, 0, 0,
                    0, _scaleFactors.Y, 0, 0,
                    0, 0, _scaleFactors.Z, 0,
                    0, 0, 0, 1.0
                });
                var toPlane = Matrix3d.PlaneToWorld(_normal);
                var ocsPosition = _position.TransformBy(Matrix3d.WorldToPlane(_normal));
                return toPlane
                       * Matrix3d.Displacement(ocsPosition.GetAsVector())
                       * Matrix3d.Rotation(_rotation, Vector3d.ZAxis, Point3d.Origin)
                       * scale
                       * Matrix3d.Displacement(origin.GetAsVector().Negate());
            }
        }

        internal IReadOnlyList<ObjectId> AttributeIds => _attributes;

        internal ObjectId AppendAttribute(AttributeReference attribute)
        {
            if (Database == null)
            {
                _pendingAttributes.Add(attribute);
                return ObjectId.Null;
            }

            Database.TransactionManager.TopTransaction?.Opened(this);
            var id = Database.AddObject(attribute, ObjectId);
            _attributes.Add(id);
            return id;
        }

        /// <summary>Copies of the block's entities placed as this reference shows them.</summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            if (!(_blockTableRecord.Object is BlockTableRecord btr))
                throw new Exception(ErrorStatus.NullObjectId);
            var m = BlockTransform;
            foreach (var e in btr.Entities)
            {
                var copy = (Entity)e.Clone();
                if (copy.Layer == "0")
                    copy.Layer = Layer;
                copy.TransformBy(m);
                entitySet.Add(copy);
            }
        }

        internal override IEnumerable<Seg> Outline()
        {
            if (!(_blockTableRecord.Object is BlockTableRecord btr))
                return Enumerable.Empty<Seg>();
            var m = BlockTransform;
            var segs = btr.Entities.Where(e => !(e is AttributeDefinition)).SelectMany(e => e.Outline()).Select(s => s.Transform(m)).ToList();
            segs.AddRange(_attributes.Where(a => !a.IsErased).SelectMany(a => ((Entity)a.Object).Outline()));
            return segs;
        }

        public override void TransformBy(Matrix3d transform)
        {
            var x = Vector3d.XAxis.TransformBy(BlockTransform).TransformBy(transform);
            var y = Vector3d.YAxis.TransformBy(BlockTransform).TransformBy(transform);
            var z = Vector3d.ZAxis.TransformBy(BlockTransform).TransformBy(transform);
            var origin = _blockTableRecord.Object is BlockTableRecord r ? r.Origin : Point3d.Origin;
            _position = origin.TransformBy(BlockTransform).TransformBy(transform);
            var n = x.CrossProduct(y);
            if (!n.IsZeroLength())
                _normal = n.GetNormal();
            _rotation = x.AngleOnPlane(new Plane(Point3d.Origin, _normal));
            var sx = x.Length;
            var sy = y.Length;
            var sz = z.Length * (transform.Determinant() < 0 ? -1 : 1);
            _scaleFactors = new Scale3d(_scaleFactors.X < 0 ? -sx : sx, _scaleFactors.Y < 0 ? -sy : sy, _scaleFactors.Z < 0 ? -sz : sz);
            foreach (var a in _attributes.Where(a => !a.IsErased))
                ((Entity)a.Object).TransformBy(transform);
        }

        internal override IEnumerable<Point3d> GripPoints()
        {
            yield return _position;
        }

        internal override void OnAttached()
        {
            base.OnAttached();
            foreach (var a in _pendingAttributes)
                _attributes.Add(Database.AddObject(a, ObjectId));
            _pendingAttributes.Clear();
        }

        public override void Erase(bool erasing)
        {
            base.Erase(erasing);
            foreach (var a in _attributes)
                a.Object.Erase(erasing);
        }

        internal override void ForgetChild(ObjectId id) => _attributes.Remove(id);

        internal override void ClearOwnedIds()
        {
            var copies = _attributes.Where(a => !a.IsErased).Select(a => (AttributeReference)a.Object.Clone()).ToList();
            _attributes.Clear();
            _pendingAttributes.AddRange(copies);
        }

        internal override IEnumerable<ObjectId> OwnedIds => _attributes;
    }

    public class DynamicBlockReferencePropertyCollection : List<DynamicBlockReferenceProperty>
    {
    }

    public class DynamicBlockReferenceProperty
    {
        public string PropertyName { get; set; } = string.Empty;

        public object Value { get; set; }

        public bool ReadOnly { get; set; }
    }
}
