// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): dimensions (rotated, aligned, arc, angular), hatches, leaders and multileaders.
#if NANOCAD
namespace Teigha.DatabaseServices
#else
namespace Autodesk.AutoCAD.DatabaseServices
#endif
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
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

    /// <summary>
    /// A dimension: its measurement, its text (empty or "&lt;&gt;" for the measured value) and its dimension variables,
    /// taken from its style unless overridden on the dimension.
    /// </summary>
    public abstract partial class Dimension : Entity
    {
        private readonly Dictionary<string, object> _overrides = new Dictionary<string, object>();
        private ObjectId _dimensionStyle;
        private string _dimensionText = string.Empty;
        private Point3d _textPosition;
        private bool _usingDefaultTextPosition = true;
        private double _textRotation;
        private Vector3d _normal = Vector3d.ZAxis;
        private string _prefix = string.Empty;
        private string _suffix = string.Empty;

        public ObjectId DimensionStyle
        {
            get => _dimensionStyle;
            set => _dimensionStyle = value;
        }

        public string DimensionStyleName
        {
            get => _dimensionStyle.Object is DimStyleTableRecord r ? r.Name : string.Empty;
            set => _dimensionStyle = LookUp(Database?.DimStyleTableId ?? HostApplicationServices.WorkingDatabase.DimStyleTableId, value);
        }

        /// <summary>The text written: empty for the measurement, "&lt;&gt;" stands for it inside a text.</summary>
        public string DimensionText
        {
            get => _dimensionText;
            set => _dimensionText = value ?? string.Empty;
        }

        public abstract double Measurement { get; }

        /// <summary>The text as shown: the formatted measurement put into the dimension text.</summary>
        public string FormattedText
        {
            get
            {
                var measured = FormatMeasurement(Measurement);
                if (string.IsNullOrEmpty(_dimensionText))
                    return measured;
                return _dimensionText.Replace("<>", measured);
            }
        }

        public string Prefix
        {
            get => _prefix;
            set => _prefix = value ?? string.Empty;
        }

        public string Suffix
        {
            get => _suffix;
            set => _suffix = value ?? string.Empty;
        }

        public Point3d TextPosition
        {
            get => _usingDefaultTextPosition ? DefaultTextPosition : _textPosition;
            set
            {
                _textPosition = value;
                _usingDefaultTextPosition = false;
            }
        }

        public bool UsingDefaultTextPosition
        {
            get => _usingDefaultTextPosition;
            set => _usingDefaultTextPosition = value;
        }

        public double TextRotation
        {
            get => _textRotation;
            set => _textRotation = value;
        }

        public Vector3d Normal
        {
            get => _normal;
            set => _normal = value.GetNormal();
        }

        public double Elevation { get; set; }

        public AttachmentPoint TextAttachment { get; set; } = AttachmentPoint.MiddleCenter;

        public ObjectId DimBlockId => ObjectId.Null;

        public Point3d DimBlockPosition => Point3d.Origin;

        /// <summary>Makes the style's variables the dimension's own (overrides dropped).</summary>
        public void SetDimstyleData(DimStyleTableRecord style)
        {
            _dimensionStyle = style.ObjectId;
            _overrides.Clear();
        }

        public DimStyleTableRecord GetDimstyleData()
        {
            var style = _dimensionStyle.Object is DimStyleTableRecord r ? (DimStyleTableRecord)r.Clone() : new DimStyleTableRecord();
            foreach (var o in _overrides)
                typeof(DimStyleTableRecord).GetProperty(o.Key)?.SetValue(style, o.Value);
            return style;
        }

        /// <summary>Writes the measurement with the dimension's decimals, separator, factor, rounding, suffix.</summary>
        internal string FormatMeasurement(double value)
        {
            var v = value * Var<double>(nameof(DimStyleTableRecord.Dimlfac));
            var round = Var<double>(nameof(DimStyleTableRecord.Dimrnd));
            if (round > 0)
                v = Math.Round(v / round) * round;
            var dec = Var<int>(nameof(DimStyleTableRecord.Dimdec));
            var s = v.ToString("F" + Math.Max(0, Math.Min(8, dec)), CultureInfo.InvariantCulture);
            if ((Var<int>(nameof(DimStyleTableRecord.Dimzin)) & 8) != 0 && s.Contains("."))
                s = s.TrimEnd('0').TrimEnd('.');
            s = s.Replace('.', Var<char>(nameof(DimStyleTableRecord.Dimdsep)));
            var post = Var<string>(nameof(DimStyleTableRecord.Dimpost));
            s = string.IsNullOrEmpty(post) ? s : post.Contains("<>") ? post.Replace("<>", s) : s + post;
            return _prefix + s + _suffix;
        }

        internal T Var<T>(string name)
        {
            if (_overrides.TryGetValue(name, out var v))
                return (T)v;
            var style = _dimensionStyle.Object as DimStyleTableRecord
                        ?? (Database?.Dimstyle.Object as DimStyleTableRecord)
                        ?? DefaultStyle;
            return (T)typeof(DimStyleTableRecord).GetProperty(name).GetValue(style);
        }

        internal void SetVar(string name, object value)
        {
            Database?.TransactionManager.TopTransaction?.Opened(this);
            _overrides[name] = value;
        }

        private static readonly DimStyleTableRecord DefaultStyle = new DimStyleTableRecord();

        internal double TextHeight => Var<double>(nameof(DimStyleTableRecord.Dimtxt)) * Var<double>(nameof(DimStyleTableRecord.Dimscale));

        internal abstract Point3d DefaultTextPosition { get; }

        /// <summary>The lines of the dimension (extension lines and the dimension line or arc).</summary>
        internal abstract IEnumerable<Seg> Lines();

        internal override IEnumerable<Seg> Outline()
        {
            var text = FormattedText;
            var h = TextHeight;
            var w = TextMetrics.Width(text, h, 1);
            var x = Vector3d.XAxis.RotateBy(_textRotation, _normal);
            var y = _normal.CrossProduct(x);
            var corner = TextPosition - x * (w / 2) - y * (h / 2);
            return Lines().Concat(Box(corner, x, y, w, h));
        }

        public override void TransformBy(Matrix3d transform)
        {
            if (!_usingDefaultTextPosition)
                _textPosition = _textPosition.TransformBy(transform);
            var n = _normal.TransformBy(transform);
            if (!n.IsZeroLength())
                _normal = n.GetNormal();
            TransformPoints(transform);
        }

        internal abstract void TransformPoints(Matrix3d transform);

        /// <summary>Lines and the text of the dimension.</summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (var s in Lines())
            {
                Entity e = s is LineSeg l ? new Line(l.P0, l.P1) : (Entity)Arc.FromSeg((ArcSeg)s);
                e.SetPropertiesFrom(this);
                entitySet.Add(e);
            }

            var t = new MText { Contents = FormattedText, TextHeight = TextHeight, Location = TextPosition, Attachment = AttachmentPoint.MiddleCenter, Rotation = _textRotation };
            t.SetPropertiesFrom(this);
            entitySet.Add(t);
        }

        internal override void OnAttached()
        {
            base.OnAttached();
            if (_dimensionStyle.IsNull)
                _dimensionStyle = Database.Dimstyle;
        }

        public override void SetDatabaseDefaults(Database db)
        {
            base.SetDatabaseDefaults(db);
            _dimensionStyle = db.Dimstyle;
        }

        internal static Seg LineOrPoint(Point3d a, Point3d b) => new LineSeg(a, b);
    }

    /// <summary>The dimension variables that a dimension may override.</summary>
    public abstract partial class Dimension
    {
        public ObjectId Dimblk { get => Var<ObjectId>(nameof(Dimblk)); set => SetVar(nameof(Dimblk), value); }
        public ObjectId Dimblk1 { get => Var<ObjectId>(nameof(Dimblk1)); set => SetVar(nameof(Dimblk1), value); }
        public ObjectId Dimblk2 { get => Var<ObjectId>(nameof(Dimblk2)); set => SetVar(nameof(Dimblk2), value); }
        public ObjectId Dimldrblk { get => Var<ObjectId>(nameof(Dimldrblk)); set => SetVar(nameof(Dimldrblk), value); }
        public bool Dimsah { get => Var<bool>(nameof(Dimsah)); set => SetVar(nameof(Dimsah), value); }
        public double Dimasz { get => Var<double>(nameof(Dimasz)); set => SetVar(nameof(Dimasz), value); }
        public double Dimtxt { get => Var<double>(nameof(Dimtxt)); set => SetVar(nameof(Dimtxt), value); }
        public double Dimscale { get => Var<double>(nameof(Dimscale)); set => SetVar(nameof(Dimscale), value); }
        public ObjectId Dimtxsty { get => Var<ObjectId>(nameof(Dimtxsty)); set => SetVar(nameof(Dimtxsty), value); }
        public int Dimdec { get => Var<int>(nameof(Dimdec)); set => SetVar(nameof(Dimdec), value); }
        public double Dimlfac { get => Var<double>(nameof(Dimlfac)); set => SetVar(nameof(Dimlfac), value); }
        public string Dimpost { get => Var<string>(nameof(Dimpost)); set => SetVar(nameof(Dimpost), value ?? string.Empty); }
        public double Dimrnd { get => Var<double>(nameof(Dimrnd)); set => SetVar(nameof(Dimrnd), value); }
        public int Dimzin { get => Var<int>(nameof(Dimzin)); set => SetVar(nameof(Dimzin), value); }
        public char Dimdsep { get => Var<char>(nameof(Dimdsep)); set => SetVar(nameof(Dimdsep), value); }
        public int Dimtad { get => Var<int>(nameof(Dimtad)); set => SetVar(nameof(Dimtad), value); }
        public double Dimgap { get => Var<double>(nameof(Dimgap)); set => SetVar(nameof(Dimgap), value); }
        public double Dimexe { get => Var<double>(nameof(Dimexe)); set => SetVar(nameof(Dimexe), value); }
        public double Dimexo { get => Var<double>(nameof(Dimexo)); set => SetVar(nameof(Dimexo), value); }
        public bool Dimse1 { get => Var<bool>(nameof(Dimse1)); set => SetVar(nameof(Dimse1), value); }
        public bool Dimse2 { get => Var<bool>(nameof(Dimse2)); set => SetVar(nameof(Dimse2), value); }
        public bool Dimsd1 { get => Var<bool>(nameof(Dimsd1)); set => SetVar(nameof(Dimsd1), value); }
        public bool Dimsd2 { get => Var<bool>(nameof(Dimsd2)); set => SetVar(nameof(Dimsd2), value); }
        public bool Dimtih { get => Var<bool>(nameof(Dimtih)); set => SetVar(nameof(Dimtih), value); }
        public bool Dimtoh { get => Var<bool>(nameof(Dimtoh)); set => SetVar(nameof(Dimtoh), value); }
        public bool Dimtix { get => Var<bool>(nameof(Dimtix)); set => SetVar(nameof(Dimtix), value); }
        public int Dimtmove { get => Var<int>(nameof(Dimtmove)); set => SetVar(nameof(Dimtmove), value); }
        public int Dimatfit { get => Var<int>(nameof(Dimatfit)); set => SetVar(nameof(Dimatfit), value); }
        public int Dimlunit { get => Var<int>(nameof(Dimlunit)); set => SetVar(nameof(Dimlunit), value); }
        public Color Dimclrd { get => Var<Color>(nameof(Dimclrd)); set => SetVar(nameof(Dimclrd), value); }
        public Color Dimclre { get => Var<Color>(nameof(Dimclre)); set => SetVar(nameof(Dimclre), value); }
        public Color Dimclrt { get => Var<Color>(nameof(Dimclrt)); set => SetVar(nameof(Dimclrt), value); }
        public double Dimdle { get => Var<double>(nameof(Dimdle)); set => SetVar(nameof(Dimdle), value); }
        public double Dimtsz { get => Var<double>(nameof(Dimtsz)); set => SetVar(nameof(Dimtsz), value); }
        public bool Dimtofl { get => Var<bool>(nameof(Dimtofl)); set => SetVar(nameof(Dimtofl), value); }
        public int Dimarcsym { get => Var<int>(nameof(Dimarcsym)); set => SetVar(nameof(Dimarcsym), value); }
        public double Dimcen { get => Var<double>(nameof(Dimcen)); set => SetVar(nameof(Dimcen), value); }
        public LineWeight Dimlwd { get => Var<LineWeight>(nameof(Dimlwd)); set => SetVar(nameof(Dimlwd), value); }
        public LineWeight Dimlwe { get => Var<LineWeight>(nameof(Dimlwe)); set => SetVar(nameof(Dimlwe), value); }
        public int Dimadec { get => Var<int>(nameof(Dimadec)); set => SetVar(nameof(Dimadec), value); }
        public int Dimaunit { get => Var<int>(nameof(Dimaunit)); set => SetVar(nameof(Dimaunit), value); }
        public string Dimapost { get => Var<string>(nameof(Dimapost)); set => SetVar(nameof(Dimapost), value ?? string.Empty); }
    }

    /// <summary>A linear dimension measured along a direction (its rotation).</summary>
    public class RotatedDimension : Dimension
    {
        public RotatedDimension()
        {
        }

        public RotatedDimension(double rotation, Point3d line1Point, Point3d line2Point, Point3d dimensionLinePoint, string dimensionText, ObjectId dimensionStyle)
        {
            Rotation = rotation;
            XLine1Point = line1Point;
            XLine2Point = line2Point;
            DimLinePoint = dimensionLinePoint;
            DimensionText = dimensionText;
            DimensionStyle = dimensionStyle;
        }

        public double Rotation { get; set; }

        public double Oblique { get; set; }

        public Point3d XLine1Point { get; set; }

        public Point3d XLine2Point { get; set; }

        public Point3d DimLinePoint { get; set; }

        private Vector3d Dir => Vector3d.XAxis.RotateBy(Rotation, Normal);

        public override double Measurement => Math.Abs((XLine2Point - XLine1Point).DotProduct(Dir));

        private Point3d Foot(Point3d p) => DimLinePoint + Dir * (p - DimLinePoint).DotProduct(Dir);

        internal override Point3d DefaultTextPosition
        {
            get
            {
                var a = Foot(XLine1Point);
                var b = Foot(XLine2Point);
                var up = Normal.CrossProduct(Dir).GetNormal();
                return a + (b - a) / 2 + up * (TextHeight / 2 + Dimgap);
            }
        }

        internal override IEnumerable<Seg> Lines()
        {
            var a = Foot(XLine1Point);
            var b = Foot(XLine2Point);
            yield return new LineSeg(XLine1Point, a);
            yield return new LineSeg(XLine2Point, b);
            yield return new LineSeg(a, b);
        }

        internal override void TransformPoints(Matrix3d transform)
        {
            var dir = Dir.TransformBy(transform);
            XLine1Point = XLine1Point.TransformBy(transform);
            XLine2Point = XLine2Point.TransformBy(transform);
            DimLinePoint = DimLinePoint.TransformBy(transform);
            Rotation = dir.AngleOnPlane(new Plane(Point3d.Origin, Normal));
        }

        internal override IEnumerable<Point3d> GripPoints() => new[] { XLine1Point, XLine2Point, DimLinePoint, TextPosition };

        /// <summary>
        /// The two measured points, then the ends of the first and the second extension line, Dimexe beyond the dimension
        /// line: an extension line keeps its direction when its point lies on the dimension line.
        /// </summary>
        internal override IEnumerable<Point3d> StretchPoints()
        {
            var up = Normal.CrossProduct(Dir).GetNormal();
            var beyond = up * (up.DotProduct(DimLinePoint - XLine1Point + (DimLinePoint - XLine2Point)) < 0 ? -Dimexe : Dimexe);
            return new[] { XLine1Point, XLine2Point, Foot(XLine1Point) + beyond, Foot(XLine2Point) + beyond };
        }

        internal override void MoveStretchPoint(int index, Vector3d offset)
        {
            switch (index)
            {
                case 0:
                    XLine1Point += offset;
                    break;
                case 1:
                    XLine2Point += offset;
                    break;
                default:
                    DimLinePoint += offset;
                    break;
            }
        }
    }

    /// <summary>A linear dimension measured between its two points.</summary>
    public class AlignedDimension : Dimension
    {
        public AlignedDimension()
        {
        }

        public AlignedDimension(Point3d line1Point, Point3d line2Point, Point3d dimensionLinePoint, string dimensionText, ObjectId dimensionStyle)
        {
            XLine1Point = line1Point;
            XLine2Point = line2Point;
            DimLinePoint = dimensionLinePoint;
            DimensionText = dimensionText;
            DimensionStyle = dimensionStyle;
        }

        public Point3d XLine1Point { get; set; }

        public Point3d XLine2Point { get; set; }

        public Point3d DimLinePoint { get; set; }

        public double Oblique { get; set; }

        private Vector3d Dir => XLine1Point.DistanceTo(XLine2Point) < 1e-12 ? Vector3d.XAxis : (XLine2Point - XLine1Point).GetNormal();

        public override double Measurement => XLine1Point.DistanceTo(XLine2Point);

        private Point3d Foot(Point3d p) => DimLinePoint + Dir * (p - DimLinePoint).DotProduct(Dir);

        internal override Point3d DefaultTextPosition
        {
            get
            {
                var a = Foot(XLine1Point);
                var b = Foot(XLine2Point);
                return a + (b - a) / 2 + Normal.CrossProduct(Dir).GetNormal() * (TextHeight / 2 + Dimgap);
            }
        }

        internal override IEnumerable<Seg> Lines()
        {
            var a = Foot(XLine1Point);
            var b = Foot(XLine2Point);
            yield return new LineSeg(XLine1Point, a);
            yield return new LineSeg(XLine2Point, b);
            yield return new LineSeg(a, b);
        }

        internal override void TransformPoints(Matrix3d transform)
        {
            XLine1Point = XLine1Point.TransformBy(transform);
            XLine2Point = XLine2Point.TransformBy(transform);
            DimLinePoint = DimLinePoint.TransformBy(transform);
        }

        internal override IEnumerable<Point3d> GripPoints() => new[] { XLine1Point, XLine2Point, DimLinePoint, TextPosition };

        /// <summary>The two measured points, then the ends of the dimension line at the first and the second extension line.</summary>
        internal override IEnumerable<Point3d> StretchPoints() => new[] { XLine1Point, XLine2Point, Foot(XLine1Point), Foot(XLine2Point) };

        internal override void MoveStretchPoint(int index, Vector3d offset)
        {
            switch (index)
            {
                case 0:
                    XLine1Point += offset;
                    break;
                case 1:
                    XLine2Point += offset;
                    break;
                default:
                    DimLinePoint += offset;
                    break;
            }
        }
    }

    /// <summary>An arc length dimension: the arc about the center from the first to the second point that passes the arc point's side.</summary>
    public class ArcDimension : Dimension
    {
        public ArcDimension(Point3d centerPoint, Point3d xLine1Point, Point3d xLine2Point, Point3d arcPoint, string dimensionText, ObjectId dimensionStyle)
        {
            CenterPoint = centerPoint;
            XLine1Point = xLine1Point;
            XLine2Point = xLine2Point;
            ArcPoint = arcPoint;
            DimensionText = dimensionText;
            DimensionStyle = dimensionStyle;
        }

        public Point3d CenterPoint { get; set; }

        public Point3d XLine1Point { get; set; }

        public Point3d XLine2Point { get; set; }

        public Point3d ArcPoint { get; set; }

        public Point3d Leader1Point { get; set; }

        public Point3d Leader2Point { get; set; }

        public bool HasLeader { get; set; }

        public int ArcSymbolType { get; set; }

        public bool IsPartial { get; set; }

        public double ArcStartParam { get; set; }

        public double ArcEndParam { get; set; }

        /// <summary>The measured arc: counter-clockwise from the first point, or clockwise when the arc point lies on that side.</summary>
        private ArcSeg MeasuredArc(double radius)
        {
            var plane = new Plane(CenterPoint, Normal);
            var a1 = (XLine1Point - CenterPoint).AngleOnPlane(plane);
            var a2 = (XLine2Point - CenterPoint).AngleOnPlane(plane);
            var ap = (ArcPoint - CenterPoint).AngleOnPlane(plane);
            var sweep = Fmt2.Norm(a2 - a1);
            var rel = Fmt2.Norm(ap - a1);
            return rel <= sweep
                ? ArcSeg.InPlane(CenterPoint, radius, Normal, a1, sweep)
                : ArcSeg.InPlane(CenterPoint, radius, Normal, a2, 2 * Math.PI - sweep);
        }

        public override double Measurement
        {
            get
            {
                var r = XLine1Point.DistanceTo(CenterPoint);
                return MeasuredArc(r).Length;
            }
        }

        internal override Point3d DefaultTextPosition
        {
            get
            {
                var arc = MeasuredArc(ArcPoint.DistanceTo(CenterPoint));
                return arc.PointAt(arc.Length / 2);
            }
        }

        internal override IEnumerable<Seg> Lines()
        {
            var arc = MeasuredArc(ArcPoint.DistanceTo(CenterPoint));
            yield return new LineSeg(XLine1Point, XLine1Point + (XLine1Point - CenterPoint).GetNormal() * (arc.Radius - XLine1Point.DistanceTo(CenterPoint)));
            yield return new LineSeg(XLine2Point, XLine2Point + (XLine2Point - CenterPoint).GetNormal() * (arc.Radius - XLine2Point.DistanceTo(CenterPoint)));
            yield return arc;
        }

        internal override void TransformPoints(Matrix3d transform)
        {
            CenterPoint = CenterPoint.TransformBy(transform);
            XLine1Point = XLine1Point.TransformBy(transform);
            XLine2Point = XLine2Point.TransformBy(transform);
            ArcPoint = ArcPoint.TransformBy(transform);
        }

        internal override IEnumerable<Point3d> GripPoints() => new[] { XLine1Point, XLine2Point, ArcPoint, TextPosition };
    }

    /// <summary>An angular dimension between two lines, measured in the sector where the arc point lies.</summary>
    public class LineAngularDimension2 : Dimension
    {
        public LineAngularDimension2()
        {
        }

        public LineAngularDimension2(Point3d xLine1Start, Point3d xLine1End, Point3d xLine2Start, Point3d xLine2End, Point3d arcPoint, string dimensionText, ObjectId dimensionStyle)
        {
            XLine1Start = xLine1Start;
            XLine1End = xLine1End;
            XLine2Start = xLine2Start;
            XLine2End = xLine2End;
            ArcPoint = arcPoint;
            DimensionText = dimensionText;
            DimensionStyle = dimensionStyle;
        }

        public Point3d XLine1Start { get; set; }

        public Point3d XLine1End { get; set; }

        public Point3d XLine2Start { get; set; }

        public Point3d XLine2End { get; set; }

        public Point3d ArcPoint { get; set; }

        private Point3d Center
        {
            get
            {
                var hits = Seg.Intersect(new LineSeg(XLine1Start, XLine1End), new LineSeg(XLine2Start, XLine2End), true, true).ToList();
                return hits.Count == 0 ? XLine1Start : XLine1Start + (XLine1End - XLine1Start).GetNormal() * hits[0].Item1;
            }
        }

        private (double Start, double Sweep) Sector()
        {
            var c = Center;
            var plane = new Plane(c, Normal);
            var d1 = (XLine1End - XLine1Start).AngleOnPlane(plane);
            var d2 = (XLine2End - XLine2Start).AngleOnPlane(plane);
            var ap = (ArcPoint - c).AngleOnPlane(plane);
            foreach (var a in new[] { d1, d1 + Math.PI })
            {
                foreach (var b in new[] { d2, d2 + Math.PI })
                {
                    var sweep = Fmt2.Norm(b - a);
                    if (sweep <= Math.PI + 1e-12 && Fmt2.Norm(ap - a) <= sweep)
                        return (a, sweep);
                }
            }

            return (d1, Fmt2.Norm(d2 - d1));
        }

        public override double Measurement => Sector().Sweep;

        internal override Point3d DefaultTextPosition
        {
            get
            {
                var (start, sweep) = Sector();
                var arc = ArcSeg.InPlane(Center, Math.Max(1e-9, ArcPoint.DistanceTo(Center)), Normal, start, sweep);
                return arc.PointAt(arc.Length / 2);
            }
        }

        internal override IEnumerable<Seg> Lines()
        {
            var (start, sweep) = Sector();
            yield return new LineSeg(XLine1Start, XLine1End);
            yield return new LineSeg(XLine2Start, XLine2End);
            yield return ArcSeg.InPlane(Center, Math.Max(1e-9, ArcPoint.DistanceTo(Center)), Normal, start, sweep);
        }

        internal override void TransformPoints(Matrix3d transform)
        {
            XLine1Start = XLine1Start.TransformBy(transform);
            XLine1End = XLine1End.TransformBy(transform);
            XLine2Start = XLine2Start.TransformBy(transform);
            XLine2End = XLine2End.TransformBy(transform);
            ArcPoint = ArcPoint.TransformBy(transform);
        }

        internal override IEnumerable<Point3d> GripPoints() => new[] { XLine1Start, XLine1End, XLine2Start, XLine2End, ArcPoint };

        /// <summary>The ends of the two lines, the text position, then the point on the arc.</summary>
        internal override IEnumerable<Point3d> StretchPoints() => new[] { XLine1Start, XLine1End, XLine2Start, XLine2End, TextPosition, ArcPoint };

        internal override void MoveStretchPoint(int index, Vector3d offset)
        {
            switch (index)
            {
                case 0:
                    XLine1Start += offset;
                    break;
                case 1:
                    XLine1End += offset;
                    break;
                case 2:
                    XLine2Start += offset;
                    break;
                case 3:
                    XLine2End += offset;
                    break;
                case 4:
                    TextPosition += offset;
                    break;
                default:
                    ArcPoint += offset;
                    break;
            }
        }
    }

    /// <summary>An angular dimension by a center and two points, measured on the arc point's side.</summary>
    public class Point3AngularDimension : Dimension
    {
        public Point3AngularDimension()
        {
        }

        public Point3AngularDimension(Point3d centerPoint, Point3d xLine1Point, Point3d xLine2Point, Point3d arcPoint, string dimensionText, ObjectId dimensionStyle)
        {
            CenterPoint = centerPoint;
            XLine1Point = xLine1Point;
            XLine2Point = xLine2Point;
            ArcPoint = arcPoint;
            DimensionText = dimensionText;
            DimensionStyle = dimensionStyle;
        }

        public Point3d CenterPoint { get; set; }

        public Point3d XLine1Point { get; set; }

        public Point3d XLine2Point { get; set; }

        public Point3d ArcPoint { get; set; }

        private (double Start, double Sweep) Sector()
        {
            var plane = new Plane(CenterPoint, Normal);
            var a1 = (XLine1Point - CenterPoint).AngleOnPlane(plane);
            var a2 = (XLine2Point - CenterPoint).AngleOnPlane(plane);
            var ap = (ArcPoint - CenterPoint).AngleOnPlane(plane);
            var sweep = Fmt2.Norm(a2 - a1);
            return Fmt2.Norm(ap - a1) <= sweep ? (a1, sweep) : (a2, 2 * Math.PI - sweep);
        }

        public override double Measurement => Sector().Sweep;

        internal override Point3d DefaultTextPosition
        {
            get
            {
                var (start, sweep) = Sector();
                var arc = ArcSeg.InPlane(CenterPoint, Math.Max(1e-9, ArcPoint.DistanceTo(CenterPoint)), Normal, start, sweep);
                return arc.PointAt(arc.Length / 2);
            }
        }

        internal override IEnumerable<Seg> Lines()
        {
            var (start, sweep) = Sector();
            yield return new LineSeg(CenterPoint, XLine1Point);
            yield return new LineSeg(CenterPoint, XLine2Point);
            yield return ArcSeg.InPlane(CenterPoint, Math.Max(1e-9, ArcPoint.DistanceTo(CenterPoint)), Normal, start, sweep);
        }

        internal override void TransformPoints(Matrix3d transform)
        {
            CenterPoint = CenterPoint.TransformBy(transform);
            XLine1Point = XLine1Point.TransformBy(transform);
            XLine2Point = XLine2Point.TransformBy(transform);
            ArcPoint = ArcPoint.TransformBy(transform);
        }

        internal override IEnumerable<Point3d> GripPoints() => new[] { CenterPoint, XLine1Point, XLine2Point, ArcPoint };

        /// <summary>The points on the two lines, the vertex, the point on the arc, then the text position.</summary>
        internal override IEnumerable<Point3d> StretchPoints() => new[] { XLine1Point, XLine2Point, CenterPoint, ArcPoint, TextPosition };

        internal override void MoveStretchPoint(int index, Vector3d offset)
        {
            switch (index)
            {
                case 0:
                    XLine1Point += offset;
                    break;
                case 1:
                    XLine2Point += offset;
                    break;
                case 2:
                    CenterPoint += offset;
                    break;
                case 3:
                    ArcPoint += offset;
                    break;
                default:
                    TextPosition += offset;
                    break;
            }
        }
    }

    /// <summary>A radius dimension: from the center to the chord point.</summary>
    public class RadialDimension : Dimension
    {
        public RadialDimension()
        {
        }

        public RadialDimension(Point3d center, Point3d chordPoint, double leaderLength, string dimensionText, ObjectId dimensionStyle)
        {
            Center = center;
            ChordPoint = chordPoint;
            LeaderLength = leaderLength;
            DimensionText = dimensionText;
            DimensionStyle = dimensionStyle;
        }

        public Point3d Center { get; set; }

        public Point3d ChordPoint { get; set; }

        public double LeaderLength { get; set; }

        public override double Measurement => Center.DistanceTo(ChordPoint);

        internal override Point3d DefaultTextPosition => ChordPoint + (ChordPoint - Center).GetNormal() * LeaderLength;

        internal override IEnumerable<Seg> Lines()
        {
            yield return new LineSeg(Center, ChordPoint);
        }

        internal override void TransformPoints(Matrix3d transform)
        {
            Center = Center.TransformBy(transform);
            ChordPoint = ChordPoint.TransformBy(transform);
        }
    }

    /// <summary>A diameter dimension: between two opposite chord points.</summary>
    public class DiametricDimension : Dimension
    {
        public DiametricDimension()
        {
        }

        public DiametricDimension(Point3d chordPoint, Point3d farChordPoint, double leaderLength, string dimensionText, ObjectId dimensionStyle)
        {
            ChordPoint = chordPoint;
            FarChordPoint = farChordPoint;
            LeaderLength = leaderLength;
            DimensionText = dimensionText;
            DimensionStyle = dimensionStyle;
        }

        public Point3d ChordPoint { get; set; }

        public Point3d FarChordPoint { get; set; }

        public double LeaderLength { get; set; }

        public override double Measurement => ChordPoint.DistanceTo(FarChordPoint);

        internal override Point3d DefaultTextPosition => ChordPoint + (ChordPoint - FarChordPoint).GetNormal() * LeaderLength;

        internal override IEnumerable<Seg> Lines()
        {
            yield return new LineSeg(FarChordPoint, ChordPoint);
        }

        internal override void TransformPoints(Matrix3d transform)
        {
            ChordPoint = ChordPoint.TransformBy(transform);
            FarChordPoint = FarChordPoint.TransformBy(transform);
        }
    }

    /// <summary>An ordinate dimension: the X (or Y) distance of the defining point from the origin.</summary>
    public class OrdinateDimension : Dimension
    {
        public OrdinateDimension()
        {
        }

        public OrdinateDimension(bool useXAxis, Point3d definingPoint, Point3d leaderEndPoint, string dimensionText, ObjectId dimensionStyle)
        {
            UsingXAxis = useXAxis;
            DefiningPoint = definingPoint;
            LeaderEndPoint = leaderEndPoint;
            DimensionText = dimensionText;
            DimensionStyle = dimensionStyle;
        }

        public bool UsingXAxis { get; set; }

        public Point3d Origin { get; set; }

        public Point3d DefiningPoint { get; set; }

        public Point3d LeaderEndPoint { get; set; }

        public override double Measurement => Math.Abs(UsingXAxis ? DefiningPoint.X - Origin.X : DefiningPoint.Y - Origin.Y);

        internal override Point3d DefaultTextPosition => LeaderEndPoint;

        internal override IEnumerable<Seg> Lines()
        {
            yield return new LineSeg(DefiningPoint, LeaderEndPoint);
        }

        internal override void TransformPoints(Matrix3d transform)
        {
            Origin = Origin.TransformBy(transform);
            DefiningPoint = DefiningPoint.TransformBy(transform);
            LeaderEndPoint = LeaderEndPoint.TransformBy(transform);
        }
    }

    public enum HatchPatternType
    {
        UserDefined = 0,
        PreDefined = 1,
        CustomDefined = 2,
    }

    [Flags]
    public enum HatchLoopTypes
    {
        Default = 0,
        External = 1,
        Polyline = 2,
        Derived = 4,
        Textbox = 8,
        Outermost = 16,
    }

    /// <summary>A hatch: a pattern inside boundary loops.</summary>
    public class Hatch : Entity
    {
        private readonly List<List<Seg>> _loops = new List<List<Seg>>();

        public string PatternName { get; private set; } = "SOLID";

        public HatchPatternType PatternType { get; private set; } = HatchPatternType.PreDefined;

        public double PatternScale { get; set; } = 1;

        public double PatternAngle { get; set; }

        public bool IsSolidFill => string.Equals(PatternName, "SOLID", StringComparison.OrdinalIgnoreCase);

        public bool Associative { get; set; }

        public Vector3d Normal { get; set; } = Vector3d.ZAxis;

        public double Elevation { get; set; }

        public int NumberOfLoops => _loops.Count;

        public void SetHatchPattern(HatchPatternType patType, string patName)
        {
            PatternType = patType;
            PatternName = patName ?? string.Empty;
        }

        /// <summary>Adds a loop made of the curves of the ids.</summary>
        public void AppendLoop(HatchLoopTypes loopType, ObjectIdCollection dbObjIds) =>
            _loops.Add(dbObjIds.Cast<ObjectId>().SelectMany(id => ((Entity)id.Object).Outline()).ToList());

        public void EvaluateHatch(bool underEstimateNumLines)
        {
        }

        /// <summary>The enclosed area of the loops (outer minus inner is not told apart here: the sum).</summary>
        public double Area => _loops.Sum(l => l.Count == 0 ? 0 : Polyline.FromSegs(l, Normal, true).Area);

        internal override IEnumerable<Seg> Outline() => _loops.SelectMany(l => l);

        public override void TransformBy(Matrix3d transform)
        {
            foreach (var loop in _loops)
            {
                for (var i = 0; i < loop.Count; i++)
                    loop[i] = loop[i].Transform(transform);
            }
        }
    }

    /// <summary>A leader: a line through vertices ending in an arrow.</summary>
    public class Leader : Curve
    {
        private readonly List<Point3d> _vertices = new List<Point3d>();

        public int NumVertices => _vertices.Count;

        public bool HasArrowHead { get; set; } = true;

        public ObjectId DimensionStyle { get; set; }

        public ObjectId Annotation { get; set; }

        public void AppendVertex(Point3d vertex) => _vertices.Add(vertex);

        public Point3d VertexAt(int index) => _vertices[index];

        public void SetVertexAt(int index, Point3d vertex) => _vertices[index] = vertex;

        internal override IReadOnlyList<Seg> Segs
        {
            get
            {
                var segs = new List<Seg>();
                for (var i = 0; i + 1 < _vertices.Count; i++)
                    segs.Add(new LineSeg(_vertices[i], _vertices[i + 1]));
                return segs;
            }
        }

        public override double EndParam => Math.Max(0, _vertices.Count - 1);

        internal override double DistAtParam(double param)
        {
            var segs = Segs;
            var k = Math.Min((int)Math.Floor(param), segs.Count - 1);
            return k < 0 ? 0 : segs.Take(k).Sum(s => s.Length) + (param - k) * segs[k].Length;
        }

        internal override double ParamAtDist(double dist)
        {
            var segs = Segs;
            var acc = 0.0;
            for (var k = 0; k < segs.Count; k++)
            {
                var l = segs[k].Length;
                if (dist <= acc + l + 1e-12 && l > 0)
                    return k + (dist - acc) / l;
                acc += l;
            }

            return EndParam;
        }

        public override void TransformBy(Matrix3d transform)
        {
            for (var i = 0; i < _vertices.Count; i++)
                _vertices[i] = _vertices[i].TransformBy(transform);
        }

        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (LineSeg s in Segs)
                entitySet.Add(new Line(s.P0, s.P1));
        }

        internal override void OnAttached()
        {
            base.OnAttached();
            if (DimensionStyle.IsNull)
                DimensionStyle = Database.Dimstyle;
        }
    }

    /// <summary>A multileader: leaders (each with lines of vertices) pointing at a multiline text or a block.</summary>
    public class MLeader : Entity
    {
        private readonly List<LeaderData> _leaders = new List<LeaderData>();
        private MText _mText;

        public ObjectId MLeaderStyle { get; set; }

        public ContentType ContentType { get; set; } = ContentType.MTextContent;

        /// <summary>A copy of the text; setting it sets the text (its location is the text location).</summary>
        public MText MText
        {
            get => _mText == null ? null : (MText)_mText.Clone();
            set
            {
                _mText = value == null ? null : (MText)value.Clone();
                if (_mText != null)
                    ContentType = ContentType.MTextContent;
            }
        }

        public Point3d TextLocation
        {
            get => _mText?.Location ?? Point3d.Origin;
            set
            {
                _mText ??= new MText();
                _mText.Location = value;
            }
        }

        public Point3d BlockPosition { get; set; }

        public ObjectId BlockContentId { get; set; }

        public double BlockRotation { get; set; }

        public Scale3d BlockScale { get; set; } = new Scale3d(1);

        public bool EnableDogleg { get; set; } = true;

        public bool EnableLanding { get; set; } = true;

        public double LandingGap { get; set; } = 2;

        public double DoglegLength { get; set; } = 8;

        public ObjectId ArrowSymbolId { get; set; }

        public double ArrowSize { get; set; } = 4;

        public double Scale { get; set; } = 1;

        public bool EnableFrameText { get; set; }

        public LeaderType LeaderLineType { get; set; } = LeaderType.StraightLeader;

        public Color LeaderLineColor { get; set; } = Color.FromColorIndex(ColorMethod.ByBlock, 0);

        public ObjectId TextStyleId
        {
            get => _mText?.TextStyleId ?? ObjectId.Null;
            set
            {
                _mText ??= new MText();
                _mText.TextStyleId = value;
            }
        }

        public double TextHeight
        {
            get => _mText?.TextHeight ?? 0;
            set
            {
                _mText ??= new MText();
                _mText.TextHeight = value;
            }
        }

        public TextAttachmentType TextAttachmentType { get; set; } = TextAttachmentType.AttachmentMiddle;

        public TextAngleType TextAngleType { get; set; } = TextAngleType.HorizontalAngle;

        public TextAlignmentType TextAlignmentType { get; set; } = TextAlignmentType.LeftAlignment;

        public TextAttachmentDirection TextAttachmentDirection { get; set; }

        public bool TextAlignAlwaysLeft { get; set; }

        public int LeaderCount => _leaders.Count;

        public int LeaderLineCount => _leaders.Sum(l => l.Lines.Count);

        /// <summary>Adds a leader; returns its index.</summary>
        public int AddLeader()
        {
            _leaders.Add(new LeaderData());
            return _leaders.Count - 1;
        }

        /// <summary>Adds a line to a leader (a new leader when the index is past the last); returns the line index.</summary>
        public int AddLeaderLine(int leaderIndex)
        {
            while (leaderIndex >= _leaders.Count)
                AddLeader();
            var index = LeaderLineCount;
            _leaders[leaderIndex].Lines.Add(new LeaderLineData { Index = index });
            return index;
        }

        public int AddLeaderLine(Point3d point)
        {
            var i = AddLeaderLine(_leaders.Count);
            AddFirstVertex(i, point);
            return i;
        }

        public void AddFirstVertex(int leaderLineIndex, Point3d point) => Line(leaderLineIndex).Vertices.Insert(0, point);

        public void AddLastVertex(int leaderLineIndex, Point3d point) => Line(leaderLineIndex).Vertices.Add(point);

        public Point3d GetFirstVertex(int leaderLineIndex) => Line(leaderLineIndex).Vertices.First();

        public Point3d GetLastVertex(int leaderLineIndex) => Line(leaderLineIndex).Vertices.Last();

        public void SetFirstVertex(int leaderLineIndex, Point3d point) => Line(leaderLineIndex).Vertices[0] = point;

        public void SetLastVertex(int leaderLineIndex, Point3d point)
        {
            var v = Line(leaderLineIndex).Vertices;
            v[v.Count - 1] = point;
        }

        public int VerticesCount(int leaderLineIndex) => Line(leaderLineIndex).Vertices.Count;

        public Point3d GetVertex(int leaderLineIndex, int index) => Line(leaderLineIndex).Vertices[index];

        public List<int> GetLeaderIndexes() => Enumerable.Range(0, _leaders.Count).ToList();

        public List<int> GetLeaderLineIndexes(int leaderIndex) => _leaders[leaderIndex].Lines.Select(l => l.Index).ToList();

        public void SetDoglegLength(int leaderIndex, double value) => _leaders[leaderIndex].DoglegLength = value;

        public double GetDoglegLength(int leaderIndex) => _leaders[leaderIndex].DoglegLength;

        private LeaderLineData Line(int index) =>
            _leaders.SelectMany(l => l.Lines).FirstOrDefault(l => l.Index == index) ?? throw new Exception(ErrorStatus.InvalidIndex);

        internal override IEnumerable<Seg> Outline()
        {
            var segs = new List<Seg>();
            foreach (var line in _leaders.SelectMany(l => l.Lines))
            {
                for (var i = 0; i + 1 < line.Vertices.Count; i++)
                    segs.Add(new LineSeg(line.Vertices[i], line.Vertices[i + 1]));
            }

            if (_mText != null && ContentType == ContentType.MTextContent)
                segs.AddRange(_mText.Outline());
            return segs;
        }

        public override void TransformBy(Matrix3d transform)
        {
            foreach (var line in _leaders.SelectMany(l => l.Lines))
            {
                for (var i = 0; i < line.Vertices.Count; i++)
                    line.Vertices[i] = line.Vertices[i].TransformBy(transform);
            }

            _mText?.TransformBy(transform);
            BlockPosition = BlockPosition.TransformBy(transform);
        }

        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (var line in _leaders.SelectMany(l => l.Lines))
            {
                for (var i = 0; i + 1 < line.Vertices.Count; i++)
                    entitySet.Add(new Line(line.Vertices[i], line.Vertices[i + 1]));
            }

            if (_mText != null)
                entitySet.Add(MText);
        }

        internal override void OnAttached()
        {
            base.OnAttached();
            if (MLeaderStyle.IsNull)
                MLeaderStyle = Database.MLeaderstyle;
        }

        private sealed class LeaderData : IOwnedState
        {
            public List<LeaderLineData> Lines = new List<LeaderLineData>();
            public double DoglegLength = 8;
        }

        private sealed class LeaderLineData : IOwnedState
        {
            public int Index;
            public List<Point3d> Vertices = new List<Point3d>();
        }
    }
}
