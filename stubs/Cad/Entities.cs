// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): entities and curves (lines, polylines, circles, arcs ...) with their geometry.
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

    public enum Intersect
    {
        OnBothOperands = 0,
        ExtendThis = 1,
        ExtendArgument = 2,
        ExtendBoth = 3,
    }

    /// <summary>An axis-aligned box; a new empty box (made without points) takes the first point added as both corners.</summary>
    public struct Extents3d : IEquatable<Extents3d>
    {
        private bool _hasPoints;

        public Extents3d(Point3d min, Point3d max)
        {
            MinPoint = new Point3d(Math.Min(min.X, max.X), Math.Min(min.Y, max.Y), Math.Min(min.Z, max.Z));
            MaxPoint = new Point3d(Math.Max(min.X, max.X), Math.Max(min.Y, max.Y), Math.Max(min.Z, max.Z));
            _hasPoints = true;
        }

        public Point3d MinPoint { get; private set; }

        public Point3d MaxPoint { get; private set; }

        public void AddPoint(Point3d p)
        {
            var min = _hasPoints ? MinPoint : p;
            var max = _hasPoints ? MaxPoint : p;
            Seg.Grow(ref min, ref max, p);
            MinPoint = min;
            MaxPoint = max;
            _hasPoints = true;
        }

        public void AddExtents(Extents3d e)
        {
            AddPoint(e.MinPoint);
            AddPoint(e.MaxPoint);
        }

        public void TransformBy(Matrix3d m)
        {
            var corners = Corners().Select(c => c.TransformBy(m)).ToList();
            MinPoint = corners[0];
            MaxPoint = corners[0];
            foreach (var c in corners)
                AddPoint(c);
        }

        public void Set(Point3d min, Point3d max)
        {
            MinPoint = min;
            MaxPoint = max;
            _hasPoints = true;
        }

        public bool IsEqualTo(Extents3d other) => MinPoint.IsEqualTo(other.MinPoint) && MaxPoint.IsEqualTo(other.MaxPoint);

        public bool Equals(Extents3d other) => IsEqualTo(other);

        public override bool Equals(object obj) => obj is Extents3d e && Equals(e);

        public override int GetHashCode() => MinPoint.GetHashCode() ^ MaxPoint.GetHashCode();

        internal IEnumerable<Point3d> Corners()
        {
            foreach (var x in new[] { MinPoint.X, MaxPoint.X })
            foreach (var y in new[] { MinPoint.Y, MaxPoint.Y })
            foreach (var z in new[] { MinPoint.Z, MaxPoint.Z })
                yield return new Point3d(x, y, z);
        }

        public override string ToString() => "(" + MinPoint + "," + MaxPoint + ")";
    }

    /// <summary>An entity: drawn on a layer with a colour, line type and line weight, in a block.</summary>
    public abstract class Entity : DBObject
    {
        private string _layer;
        private Color _color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        private string _linetype;
        private LineWeight _lineWeight = LineWeight.ByLayer;
        private double _linetypeScale = 1;
        private bool _visible = true;
        private Transparency _transparency;
        private string _plotStyleName = "ByLayer";

        public string Layer
        {
            get => _layer ?? "0";
            set => _layer = value;
        }

        public ObjectId LayerId
        {
            get => LookUp(Database?.LayerTableId, Layer);
            set => _layer = value.IsNull ? null : ((SymbolTableRecord)value.Object).Name;
        }

        public Color Color
        {
            get => _color;
            set => _color = value ?? Color.FromColorIndex(ColorMethod.ByLayer, 256);
        }

        public int ColorIndex
        {
            get => _color.ColorIndex;
            set => _color = Color.FromColorIndex(ColorMethod.ByAci, (short)value);
        }

        public EntityColor EntityColor => _color.EntityColor;

        public string Linetype
        {
            get => _linetype ?? "ByLayer";
            set => _linetype = value;
        }

        public ObjectId LinetypeId
        {
            get => LookUp(Database?.LinetypeTableId, Linetype);
            set => _linetype = value.IsNull ? null : ((SymbolTableRecord)value.Object).Name;
        }

        public LineWeight LineWeight
        {
            get => _lineWeight;
            set => _lineWeight = value;
        }

        public double LinetypeScale
        {
            get => _linetypeScale;
            set => _linetypeScale = value;
        }

        public bool Visible
        {
            get => _visible;
            set => _visible = value;
        }

        public Transparency Transparency
        {
            get => _transparency;
            set => _transparency = value;
        }

        public string PlotStyleName
        {
            get => _plotStyleName;
            set => _plotStyleName = value;
        }

        public ObjectId BlockId => OwnerId;

        public string BlockName => OwnerId.Object is BlockTableRecord btr ? btr.Name : string.Empty;

        public virtual bool IsPlanar => true;

        /// <summary>The entity's box; eNullExtents when it has none.</summary>
        public virtual Extents3d GeometricExtents =>
            Chain.Extents(Outline()) ?? throw new Exception(ErrorStatus.NullExtents);

        public Extents3d? Bounds
        {
            get
            {
                try
                {
                    return GeometricExtents;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>Takes the current layer, line type and styles of the drawing.</summary>
        public void SetDatabaseDefaults() => SetDatabaseDefaults(Database ?? HostApplicationServices.WorkingDatabase);

        public virtual void SetDatabaseDefaults(Database db)
        {
            _layer = ((SymbolTableRecord)db.Clayer.Object)?.Name;
            _linetype = ((SymbolTableRecord)db.Celtype.Object)?.Name;
            _linetypeScale = db.Celtscale;
            _color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        }

        /// <summary>Copies layer, colour, line type, line weight and visibility of another entity.</summary>
        public void SetPropertiesFrom(Entity entity)
        {
            _layer = entity._layer;
            _color = entity._color;
            _linetype = entity._linetype;
            _lineWeight = entity._lineWeight;
            _linetypeScale = entity._linetypeScale;
            _visible = entity._visible;
            _transparency = entity._transparency;
        }

        /// <summary>Moves, turns, scales or mirrors the entity.</summary>
        public virtual void TransformBy(Matrix3d transform) => throw new Exception(ErrorStatus.NotApplicable, GetType().Name);

        public virtual Entity GetTransformedCopy(Matrix3d transform)
        {
            var copy = (Entity)Clone();
            copy.TransformBy(transform);
            return copy;
        }

        /// <summary>Breaks the entity into simpler ones, not in the drawing.</summary>
        public virtual void Explode(DBObjectCollection entitySet) => throw new Exception(ErrorStatus.NotApplicable, GetType().Name);

        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker) =>
            IntersectWith(entityPointer, intersectType, points, thisGraphicSystemMarker.ToInt64(), otherGraphicSystemMarker.ToInt64());

        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, long thisGraphicSystemMarker, long otherGraphicSystemMarker)
        {
            foreach (var p in Chain.Intersections(Outline().ToList(), entityPointer.Outline().ToList(), intersectType))
                points.Add(p);
        }

        /// <summary>Intersections of the two entities seen along the plane's normal (both flattened onto the plane).</summary>
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Plane projectionPlane, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            var flatten = Matrix3d.Projection(projectionPlane, projectionPlane.Normal);
            var a = Outline().Select(s => s.Transform(flatten)).ToList();
            var b = entityPointer.Outline().Select(s => s.Transform(flatten)).ToList();
            var own = Outline().ToList();
            foreach (var p in Chain.Intersections(a, b, intersectType))
            {
                // The point is taken back to this entity.
                var (q, _) = Chain.Closest(own, p, true);
                points.Add(own.Count > 0 ? q : p);
            }
        }

        /// <summary>Points that stretching moves (the ends and vertices).</summary>
        public virtual void GetStretchPoints(Point3dCollection stretchPoints)
        {
            foreach (var p in StretchPoints())
                stretchPoints.Add(p);
        }

        public void GetGripPoints(Point3dCollection gripPoints, IntegerCollection snapModes, IntegerCollection geometryIds)
        {
            foreach (var p in GripPoints())
                gripPoints.Add(p);
        }

        public void MoveStretchPointsAt(IntegerCollection indices, Vector3d offset)
        {
            foreach (var i in indices)
                MoveStretchPoint(i, offset);
        }

        internal virtual IEnumerable<Point3d> GripPoints()
        {
            var segs = Outline().ToList();
            if (segs.Count == 0)
                yield break;
            yield return segs[0].Start;
            foreach (var s in segs)
                yield return s.End;
        }

        /// <summary>The points of GetStretchPoints, in the order MoveStretchPointsAt takes them (the grip points unless told).</summary>
        internal virtual IEnumerable<Point3d> StretchPoints() => GripPoints();

        internal virtual void MoveStretchPoint(int index, Vector3d offset) => TransformBy(Matrix3d.Displacement(offset));

        public void Highlight()
        {
        }

        public void Unhighlight()
        {
        }

        public void Draw()
        {
        }

        public void RecordGraphicsModified(bool setModified)
        {
        }

        /// <summary>The pieces that the entity is drawn with (its outline for non-curves).</summary>
        internal virtual IEnumerable<Seg> Outline() => Enumerable.Empty<Seg>();

        internal bool IsOnLockedLayer() =>
            LookUp(Database?.LayerTableId, Layer).Object is LayerTableRecord layer && layer.IsLocked;

        internal override void OnAttached()
        {
            if (_layer == null)
                _layer = ((SymbolTableRecord)Database.Clayer.Object)?.Name;
        }

        internal static Seg[] Box(Point3d origin, Vector3d xDir, Vector3d yDir, double width, double height)
        {
            var p0 = origin;
            var p1 = origin + xDir * width;
            var p2 = p1 + yDir * height;
            var p3 = origin + yDir * height;
            return new Seg[] { new LineSeg(p0, p1), new LineSeg(p1, p2), new LineSeg(p2, p3), new LineSeg(p3, p0) };
        }

        internal static ObjectId LookUp(ObjectId? tableId, string name)
        {
            if (tableId == null || tableId.Value.IsNull || string.IsNullOrEmpty(name))
                return ObjectId.Null;
            var table = (SymbolTable)tableId.Value.Object;
            return table.Find(name) ?? ObjectId.Null;
        }
    }

    /// <summary>A curve: its points are found by parameter and by distance from its start.</summary>
    public abstract class Curve : Entity
    {
        /// <summary>The curve's pieces in world coordinates, from start to end.</summary>
        internal abstract IReadOnlyList<Seg> Segs { get; }

        internal override IEnumerable<Seg> Outline() => Segs;

        public virtual Point3d StartPoint
        {
            get => Segs.Count == 0 ? Point3d.Origin : Segs[0].Start;
            set => throw new Exception(ErrorStatus.NotApplicable);
        }

        public virtual Point3d EndPoint
        {
            get => Segs.Count == 0 ? Point3d.Origin : Segs[Segs.Count - 1].End;
            set => throw new Exception(ErrorStatus.NotApplicable);
        }

        public virtual double StartParam => 0;

        public virtual double EndParam => Chain.Length(Segs);

        public virtual bool Closed
        {
            get => Segs.Count > 0 && StartPoint.IsEqualTo(EndPoint);
            set => throw new Exception(ErrorStatus.NotApplicable);
        }

        public bool IsPeriodic => false;

        public virtual Vector3d Normal
        {
            get => Vector3d.ZAxis;
            set => throw new Exception(ErrorStatus.NotApplicable);
        }

        /// <summary>The area enclosed by the curve (closed by a straight line from end to start).</summary>
        public virtual double Area
        {
            get
            {
                var segs = Segs;
                if (segs.Count == 0)
                    return 0;
                var plane = new Plane(Point3d.Origin, Normal);
                double area = 0;
                foreach (var s in segs)
                {
                    var a = s.Start.Convert2d(plane);
                    var b = s.End.Convert2d(plane);
                    area += (a.X * b.Y - b.X * a.Y) / 2;
                    if (s is ArcSeg arc)
                    {
                        var sign = arc.Normal.DotProduct(Normal) >= 0 ? 1 : -1;
                        area += sign * arc.Radius * arc.Radius * (arc.Sweep - Math.Sin(arc.Sweep)) / 2;
                    }
                }

                var last = segs[segs.Count - 1].End.Convert2d(plane);
                var first = segs[0].Start.Convert2d(plane);
                area += (last.X * first.Y - first.X * last.Y) / 2;
                return Math.Abs(area);
            }
        }

        /// <summary>Distance from the start of a parameter value (the parameter runs along the curve as each type defines).</summary>
        internal virtual double DistAtParam(double param) => param;

        internal virtual double ParamAtDist(double dist) => dist;

        public Point3d GetPointAtParameter(double value) => PointAtDist(DistAtParam(CheckParam(value)));

        public double GetParameterAtPoint(Point3d point) => ParamAtDist(DistOn(point));

        public double GetDistanceAtParameter(double value) => DistAtParam(CheckParam(value));

        public double GetParameterAtDistance(double dist) => ParamAtDist(CheckDist(dist));

        public Point3d GetPointAtDist(double value) => PointAtDist(CheckDist(value));

        public double GetDistAtPoint(Point3d point) => DistOn(point);

        /// <summary>Derivative of the point by the parameter.</summary>
        public Vector3d GetFirstDerivative(double value)
        {
            CheckParam(value);
            var d = DistAtParam(value);
            var (i, s) = Chain.Locate(Segs, d);
            if (i < 0)
                throw new Exception(ErrorStatus.InvalidInput);
            var h = 1e-6 * Math.Max(1, Math.Abs(EndParam - StartParam));
            var p0 = Math.Max(StartParam, value - h);
            var p1 = Math.Min(EndParam, value + h);
            var rate = p1 > p0 ? (DistAtParam(p1) - DistAtParam(p0)) / (p1 - p0) : 1;
            return Segs[i].TangentAt(s) * rate;
        }

        public Vector3d GetFirstDerivative(Point3d point) => GetFirstDerivative(GetParameterAtPoint(point));

        public Vector3d GetSecondDerivative(double value)
        {
            var h = 1e-5 * Math.Max(1, Math.Abs(EndParam - StartParam));
            var p0 = Math.Max(StartParam, value - h);
            var p1 = Math.Min(EndParam, value + h);
            return (GetFirstDerivative(p1) - GetFirstDerivative(p0)) / (p1 - p0);
        }

        public Vector3d GetSecondDerivative(Point3d point) => GetSecondDerivative(GetParameterAtPoint(point));

        public Point3d GetClosestPointTo(Point3d givenPoint, bool extend) => Chain.Closest(Segs, givenPoint, extend).Item1;

        /// <summary>The curve point nearest to the line through the point along the direction.</summary>
        public Point3d GetClosestPointTo(Point3d givenPoint, Vector3d direction, bool extend)
        {
            var plane = new Plane(Point3d.Origin, direction);
            var flatten = Matrix3d.Projection(plane, direction);
            var flat = Segs.Select(s => s.Transform(flatten)).ToList();
            var (_, dist) = Chain.Closest(flat, givenPoint.TransformBy(flatten), extend);
            // The flattened pieces keep their order, so the piece and its share carry back.
            var (i, s) = Chain.Locate(flat, dist);
            var share = flat[i].Length < 1e-12 ? 0 : s / flat[i].Length;
            return Segs[i].PointAt(share * Segs[i].Length);
        }

        /// <summary>The curve moved sideways by the distance: positive to the right of its direction looking down its normal (outward for circles and arcs).</summary>
        public virtual DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            var segs = Chain.Offset(Segs, offsetDist, Normal, Closed);
            if (segs == null)
                throw OffsetError();
            var c = new DBObjectCollection();
            c.Add(FromSegs(segs, Closed));
            return c;
        }

        internal static Exception OffsetError() =>
#if NANOCAD
            new Exception(ErrorStatus.AmbiguousInput);
#else
            new Exception(ErrorStatus.InvalidInput);
#endif

        /// <summary>The curve cut at the parameters, in order.</summary>
        public DBObjectCollection GetSplitCurves(DoubleCollection parameters) =>
            SplitAtDistances(parameters.Select(p => DistAtParam(CheckParam(p))));

        /// <summary>The curve cut at the points (on the curve), in order along it.</summary>
        public DBObjectCollection GetSplitCurves(Point3dCollection points) =>
            SplitAtDistances(points.Cast<Point3d>().Select(DistOn));

        /// <summary>The curve flattened onto the plane along its normal.</summary>
        public virtual Curve GetOrthoProjectedCurve(Plane planeToProjectOn)
        {
            var m = Matrix3d.Projection(planeToProjectOn, planeToProjectOn.Normal);
            if (Normal.IsParallelTo(planeToProjectOn.Normal) || this is Line)
            {
                var copy = (Curve)Clone();
                copy.TransformBy(m);
                return copy;
            }

            var pts = new List<Point3d>();
            foreach (var s in Segs)
            {
                var n = s is ArcSeg ? 32 : 1;
                for (var k = pts.Count == 0 ? 0 : 1; k <= n; k++)
                    pts.Add(s.PointAt(s.Length * k / n).TransformBy(m));
            }

            return new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(pts.ToArray()), false);
        }

        public virtual Curve GetProjectedCurve(Plane planeToProjectOn, Vector3d projectionDirection)
        {
            var copy = (Curve)Clone();
            copy.TransformBy(Matrix3d.Projection(planeToProjectOn, projectionDirection));
            return copy;
        }

        public virtual void ReverseCurve() => throw new Exception(ErrorStatus.NotApplicable);

        private DBObjectCollection SplitAtDistances(IEnumerable<double> distances)
        {
            var total = Chain.Length(Segs);
            var cuts = distances.Where(d => d > 1e-9 && d < total - 1e-9).Distinct().OrderBy(d => d).ToList();
            var bounds = new List<double> { 0 };
            bounds.AddRange(cuts);
            bounds.Add(total);
            var result = new DBObjectCollection();
            for (var k = 0; k < bounds.Count - 1; k++)
            {
                var piece = Piece(bounds[k], bounds[k + 1]);
                if (piece.Count > 0)
                    result.Add(FromSegs(piece, false));
            }

            return result;
        }

        internal List<Seg> Piece(double d0, double d1)
        {
            var result = new List<Seg>();
            var acc = 0.0;
            foreach (var s in Segs)
            {
                var a = Math.Max(d0, acc);
                var b = Math.Min(d1, acc + s.Length);
                if (b - a > 1e-12 || (s.Length < 1e-12 && acc >= d0 && acc <= d1 && result.Count == 0 && false))
                    result.Add(s.Sub(a - acc, b - acc));
                acc += s.Length;
            }

            return result;
        }

        /// <summary>A curve of this kind made of the pieces (a polyline where the kind can't hold them), with this one's properties.</summary>
        internal virtual Curve FromSegs(IReadOnlyList<Seg> segs, bool closed)
        {
            Curve c;
            if (segs.Count == 1 && segs[0] is LineSeg l && this is Line)
                c = new Line(l.P0, l.P1);
            else if (segs.Count == 1 && segs[0] is ArcSeg a && this is Circle && closed)
                c = new Circle(a.Center, a.Normal, a.Radius);
            else if (segs.Count == 1 && segs[0] is ArcSeg arc && (this is Arc || this is Circle))
                c = Arc.FromSeg(arc);
            else
                c = Polyline.FromSegs(segs, Normal, closed);
            c.SetPropertiesFrom(this);
            return c;
        }

        internal Point3d PointAtDist(double d)
        {
            var (i, s) = Chain.Locate(Segs, d);
            if (i < 0)
                throw new Exception(ErrorStatus.InvalidInput);
            return Segs[i].PointAt(s);
        }

        private double DistOn(Point3d point) =>
            Chain.DistanceOf(Segs, point) ?? throw new Exception(ErrorStatus.InvalidInput, "point is not on the curve");

        private double CheckParam(double p)
        {
            var tol = 1e-9 * Math.Max(1, Math.Abs(EndParam));
            if (p < StartParam - tol || p > EndParam + tol)
                throw new Exception(ErrorStatus.InvalidInput, "parameter out of range");
            return Math.Max(StartParam, Math.Min(EndParam, p));
        }

        private double CheckDist(double d)
        {
            var total = Chain.Length(Segs);
            var tol = 1e-9 * Math.Max(1, total);
            if (d < -tol || d > total + tol)
                throw new Exception(ErrorStatus.InvalidInput, "distance out of range");
            return Math.Max(0, Math.Min(total, d));
        }
    }

    public class DoubleCollection : List<double>
    {
        public DoubleCollection() { }

        public DoubleCollection(double[] values) : base(values) { }
    }

    /// <summary>A straight line; its parameter is the distance from the start.</summary>
    public class Line : Curve
    {
        private Point3d _start;
        private Point3d _end;
        private Vector3d _normal = Vector3d.ZAxis;
        private double _thickness;

        public Line()
        {
        }

        public Line(Point3d pointer1, Point3d pointer2)
        {
            _start = pointer1;
            _end = pointer2;
        }

        internal override IReadOnlyList<Seg> Segs => new Seg[] { new LineSeg(_start, _end) };

        public override Point3d StartPoint
        {
            get => _start;
            set => _start = value;
        }

        public override Point3d EndPoint
        {
            get => _end;
            set => _end = value;
        }

        public override bool Closed
        {
            get => false;
            set { }
        }

        public Vector3d Delta => _end - _start;

        public double Length => _start.DistanceTo(_end);

        /// <summary>Angle of the line in its plane, from the X axis.</summary>
        public double Angle => Delta.AngleOnPlane(new Plane(Point3d.Origin, _normal));

        public override Vector3d Normal
        {
            get => _normal;
            set => _normal = value.GetNormal();
        }

        public double Thickness
        {
            get => _thickness;
            set => _thickness = value;
        }

        public override void TransformBy(Matrix3d transform)
        {
            _start = _start.TransformBy(transform);
            _end = _end.TransformBy(transform);
            var n = _normal.TransformBy(transform);
            if (!n.IsZeroLength())
                _normal = n.GetNormal();
        }

        public override void ReverseCurve() => (_start, _end) = (_end, _start);

        public override void Explode(DBObjectCollection entitySet) => entitySet.Add((Line)Clone());

        internal override void MoveStretchPoint(int index, Vector3d offset)
        {
            if (index == 0)
                _start += offset;
            else
                _end += offset;
        }
    }

    /// <summary>A circle; its parameter is the angle from the X axis of its plane.</summary>
    public class Circle : Curve
    {
        private Point3d _center;
        private Vector3d _normal = Vector3d.ZAxis;
        private double _radius;
        private double _thickness;

        public Circle()
        {
        }

        public Circle(Point3d center, Vector3d normal, double radius)
        {
            _center = center;
            _normal = normal.GetNormal();
            _radius = radius;
        }

        internal override IReadOnlyList<Seg> Segs => new Seg[] { ArcSeg.InPlane(_center, _radius, _normal, 0, 2 * Math.PI) };

        public Point3d Center
        {
            get => _center;
            set => _center = value;
        }

        public double Radius
        {
            get => _radius;
            set => _radius = value > 0 ? value : throw new Exception(ErrorStatus.InvalidInput);
        }

        public double Diameter
        {
            get => _radius * 2;
            set => Radius = value / 2;
        }

        public double Circumference => 2 * Math.PI * _radius;

        public override Vector3d Normal
        {
            get => _normal;
            set => _normal = value.GetNormal();
        }

        public double Thickness
        {
            get => _thickness;
            set => _thickness = value;
        }

        public override bool Closed
        {
            get => true;
            set { }
        }

        public override double EndParam => 2 * Math.PI;

        internal override double DistAtParam(double param) => param * _radius;

        internal override double ParamAtDist(double dist) => dist / _radius;

        public override void TransformBy(Matrix3d transform)
        {
            var p = (_center + new Plane(_center, _normal).GetCoordinateSystem().Xaxis * _radius).TransformBy(transform);
            _center = _center.TransformBy(transform);
            _radius = _center.DistanceTo(p);
            _normal = _normal.TransformBy(transform).GetNormal();
        }

        internal override IEnumerable<Point3d> GripPoints()
        {
            yield return _center;
        }
    }

    /// <summary>An arc turning counter-clockwise about its normal from the start angle to the end angle; its parameter is the angle.</summary>
    public class Arc : Curve
    {
        private Point3d _center;
        private Vector3d _normal = Vector3d.ZAxis;
        private double _radius;
        private double _startAngle;
        private double _endAngle;
        private double _thickness;

        public Arc()
        {
        }

        public Arc(Point3d center, double radius, double startAngle, double endAngle)
            : this(center, Vector3d.ZAxis, radius, startAngle, endAngle)
        {
        }

        public Arc(Point3d center, Vector3d normal, double radius, double startAngle, double endAngle)
        {
            _center = center;
            _normal = normal.GetNormal();
            _radius = radius;
            _startAngle = Fmt2.Norm(startAngle);
            _endAngle = Fmt2.Norm(endAngle);
        }

        internal static Arc FromSeg(ArcSeg s)
        {
            var plane = new Plane(s.Center, s.Normal);
            var a0 = (s.Start - s.Center).AngleOnPlane(plane);
            var a1 = (s.End - s.Center).AngleOnPlane(plane);
            return new Arc(s.Center, s.Normal, s.Radius, a0, a1);
        }

        private double Sweep
        {
            get
            {
                var sweep = _endAngle - _startAngle;
                if (sweep <= 0)
                    sweep += 2 * Math.PI;
                return sweep;
            }
        }

        internal override IReadOnlyList<Seg> Segs => new Seg[] { ArcSeg.InPlane(_center, _radius, _normal, _startAngle, Sweep) };

        public Point3d Center
        {
            get => _center;
            set => _center = value;
        }

        public double Radius
        {
            get => _radius;
            set => _radius = value > 0 ? value : throw new Exception(ErrorStatus.InvalidInput);
        }

        public double StartAngle
        {
            get => _startAngle;
            set => _startAngle = Fmt2.Norm(value);
        }

        public double EndAngle
        {
            get => _endAngle;
            set => _endAngle = Fmt2.Norm(value);
        }

        public double TotalAngle => Sweep;

        public double Length => Sweep * _radius;

        public override Vector3d Normal
        {
            get => _normal;
            set => _normal = value.GetNormal();
        }

        public double Thickness
        {
            get => _thickness;
            set => _thickness = value;
        }

        public override bool Closed
        {
            get => false;
            set { }
        }

        public override double StartParam => _startAngle;

        public override double EndParam => _startAngle + Sweep;

        internal override double DistAtParam(double param) => (param - _startAngle) * _radius;

        internal override double ParamAtDist(double dist) => _startAngle + dist / _radius;

        public override void TransformBy(Matrix3d transform)
        {
            var segs = (ArcSeg)Segs[0].Transform(transform);
            var mirrored = transform.Determinant() < 0;
            var start = mirrored ? segs.End : segs.Start;
            var end = mirrored ? segs.Start : segs.End;
            _center = segs.Center;
            _radius = segs.Radius;
            _normal = mirrored ? segs.Normal.Negate() : segs.Normal;
            var plane = new Plane(_center, _normal);
            _startAngle = Fmt2.Norm((start - _center).AngleOnPlane(plane));
            _endAngle = Fmt2.Norm((end - _center).AngleOnPlane(plane));
        }

        public override void Explode(DBObjectCollection entitySet) => entitySet.Add((Arc)Clone());
    }

    internal static class Fmt2
    {
        public static double Norm(double angle)
        {
            var a = angle % (2 * Math.PI);
            if (a < 0)
                a += 2 * Math.PI;
            return a;
        }
    }

    public enum SegmentType
    {
        Line = 0,
        Arc = 1,
        Coincident = 2,
        Point = 3,
        Empty = 4,
    }

    /// <summary>
    /// A lightweight polyline: 2D vertices in the plane of its normal at its elevation, each with a bulge and start and end
    /// widths. Its parameter counts vertices: 0 at the first, 1 at the second and so on.
    /// </summary>
    public class Polyline : Curve
    {
        private readonly List<PolylineVertex> _vertices = new List<PolylineVertex>();
        private Vector3d _normal = Vector3d.ZAxis;
        private double _elevation;
        private bool _closed;
        private double _thickness;
        private bool _plinegen;

        public Polyline()
        {
        }

        public Polyline(int vertices)
        {
        }

        internal static Polyline FromSegs(IReadOnlyList<Seg> segs, Vector3d normal, bool closed)
        {
            var pl = new Polyline { _normal = normal.GetNormal() };
            var toPlane = Matrix3d.WorldToPlane(normal);
            if (segs.Count > 0)
                pl._elevation = segs[0].Start.TransformBy(toPlane).Z;
            var n = closed && segs.Count > 1 && segs[segs.Count - 1].End.IsEqualTo(segs[0].Start) ? segs.Count : segs.Count + 1;
            for (var i = 0; i < n; i++)
            {
                var p = i < segs.Count ? segs[i].Start : segs[segs.Count - 1].End;
                var bulge = i < segs.Count && segs[i] is ArcSeg a ? a.Bulge(normal) : 0;
                var q = p.TransformBy(toPlane);
                pl._vertices.Add(new PolylineVertex { Point = new Point2d(q.X, q.Y), Bulge = bulge });
            }

            pl._closed = closed && n == segs.Count;
            return pl;
        }

        internal override IReadOnlyList<Seg> Segs
        {
            get
            {
                var segs = new List<Seg>();
                var count = _vertices.Count;
                var last = _closed ? count : count - 1;
                for (var i = 0; i < last; i++)
                    segs.Add(ArcSeg.FromBulge(GetPoint3dAt(i), GetPoint3dAt((i + 1) % count), _vertices[i].Bulge, _normal));
                return segs;
            }
        }

        public int NumberOfVertices => _vertices.Count;

        public override bool Closed
        {
            get => _closed;
            set => _closed = value;
        }

        public override Vector3d Normal
        {
            get => _normal;
            set => _normal = value.GetNormal();
        }

        public double Elevation
        {
            get => _elevation;
            set => _elevation = value;
        }

        public double Thickness
        {
            get => _thickness;
            set => _thickness = value;
        }

        public bool Plinegen
        {
            get => _plinegen;
            set => _plinegen = value;
        }

        public double Length => Chain.Length(Segs);

        public bool HasBulges => _vertices.Any(v => Math.Abs(v.Bulge) > 1e-12);

        public bool HasWidth => _vertices.Any(v => v.StartWidth != 0 || v.EndWidth != 0);

        public bool IsOnlyLines => !HasBulges;

        /// <summary>The width of every segment when all are the same (0 otherwise).</summary>
        public double ConstantWidth
        {
            get
            {
                if (_vertices.Count == 0)
                    return 0;
                var w = _vertices[0].StartWidth;
                return _vertices.All(v => v.StartWidth == w && v.EndWidth == w) ? w : 0;
            }

            set
            {
                foreach (var v in _vertices)
                {
                    v.StartWidth = value;
                    v.EndWidth = value;
                }
            }
        }

        public override double EndParam => _closed ? _vertices.Count : Math.Max(0, _vertices.Count - 1);

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            if (index < 0 || index > _vertices.Count)
                throw new Exception(ErrorStatus.InvalidIndex);
            _vertices.Insert(index, new PolylineVertex { Point = pt, Bulge = bulge, StartWidth = startWidth, EndWidth = endWidth });
        }

        public void RemoveVertexAt(int index) => _vertices.RemoveAt(CheckIndex(index));

        public Point2d GetPoint2dAt(int index) => _vertices[CheckIndex(index)].Point;

        public Point3d GetPoint3dAt(int value)
        {
            var p = _vertices[CheckIndex(value)].Point;
            return new Point3d(p.X, p.Y, _elevation).TransformBy(Matrix3d.PlaneToWorld(_normal));
        }

        public void SetPointAt(int index, Point2d pt) => _vertices[CheckIndex(index)].Point = pt;

        public double GetBulgeAt(int index) => _vertices[CheckIndex(index)].Bulge;

        public void SetBulgeAt(int index, double bulge) => _vertices[CheckIndex(index)].Bulge = bulge;

        public double GetStartWidthAt(int index) => _vertices[CheckIndex(index)].StartWidth;

        public void SetStartWidthAt(int index, double startWidth) => _vertices[CheckIndex(index)].StartWidth = startWidth;

        public double GetEndWidthAt(int index) => _vertices[CheckIndex(index)].EndWidth;

        public void SetEndWidthAt(int index, double endWidth) => _vertices[CheckIndex(index)].EndWidth = endWidth;

        public SegmentType GetSegmentType(int index)
        {
            if (_vertices.Count == 0)
                return SegmentType.Empty;
            if (_vertices.Count == 1)
                return SegmentType.Point;
            if (index < 0 || index >= _vertices.Count || (!_closed && index == _vertices.Count - 1))
                throw new Exception(ErrorStatus.InvalidIndex);
            var next = (index + 1) % _vertices.Count;
            if (_vertices[index].Point.IsEqualTo(_vertices[next].Point))
                return SegmentType.Coincident;
            return Math.Abs(_vertices[index].Bulge) > 1e-12 ? SegmentType.Arc : SegmentType.Line;
        }

        internal override double DistAtParam(double param)
        {
            var segs = Segs;
            var k = Math.Min((int)Math.Floor(param), segs.Count - 1);
            if (k < 0)
                return 0;
            var acc = segs.Take(k).Sum(s => s.Length);
            return acc + (param - k) * segs[k].Length;
        }

        internal override double ParamAtDist(double dist)
        {
            var segs = Segs;
            var acc = 0.0;
            for (var k = 0; k < segs.Count; k++)
            {
                var l = segs[k].Length;
                if (dist <= acc + l + 1e-12 && l > 0)
                    return k + Math.Max(0, Math.Min(1, (dist - acc) / l));
                acc += l;
            }

            return EndParam;
        }

        public override void TransformBy(Matrix3d transform)
        {
            var points = Enumerable.Range(0, _vertices.Count).Select(i => GetPoint3dAt(i).TransformBy(transform)).ToList();
            var n = _normal.TransformBy(transform);
            var mirrored = transform.Determinant() < 0;
            var scale = Math.Abs(transform.GetScale());
            _normal = n.IsZeroLength() ? _normal : n.GetNormal();
            var toPlane = Matrix3d.WorldToPlane(_normal);
            for (var i = 0; i < points.Count; i++)
            {
                var q = points[i].TransformBy(toPlane);
                _vertices[i].Point = new Point2d(q.X, q.Y);
                if (i == 0)
                    _elevation = q.Z;
                if (mirrored)
                    _vertices[i].Bulge = -_vertices[i].Bulge;
                _vertices[i].StartWidth *= scale;
                _vertices[i].EndWidth *= scale;
            }
        }

        public override void ReverseCurve()
        {
            var count = _vertices.Count;
            if (count < 2)
                return;
            var old = _vertices.Select(v => (PolylineVertex)StateCopy.CloneObject(v)).ToList();
            var segCount = _closed ? count : count - 1;
            for (var i = 0; i < count; i++)
            {
                var src = old[(count - i) % count];
                if (!_closed)
                    src = old[count - 1 - i];
                _vertices[i].Point = src.Point;
            }

            for (var i = 0; i < segCount; i++)
            {
                // Segment i of the reversed polyline is segment (segCount − 1 − i) of the old one, run backwards.
                var j = segCount - 1 - i;
                _vertices[i].Bulge = -old[j].Bulge;
                _vertices[i].StartWidth = old[j].EndWidth;
                _vertices[i].EndWidth = old[j].StartWidth;
            }

            if (_closed)
            {
                // A closed polyline reversed keeps its first vertex: rotate back.
                var first = _vertices[count - 1];
                _vertices.RemoveAt(count - 1);
                _vertices.Insert(0, first);
            }
        }

        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (var s in Segs)
            {
                Entity e = s is LineSeg l ? new Line(l.P0, l.P1) : (Entity)Arc.FromSeg((ArcSeg)s);
                e.SetPropertiesFrom(this);
                entitySet.Add(e);
            }
        }

        internal override IEnumerable<Point3d> GripPoints() => Enumerable.Range(0, _vertices.Count).Select(GetPoint3dAt);

        internal override void MoveStretchPoint(int index, Vector3d offset)
        {
            var p = GetPoint3dAt(index) + offset;
            var q = p.TransformBy(Matrix3d.WorldToPlane(_normal));
            _vertices[index].Point = new Point2d(q.X, q.Y);
        }

        private int CheckIndex(int index) =>
            index >= 0 && index < _vertices.Count ? index : throw new Exception(ErrorStatus.InvalidIndex);

        private sealed class PolylineVertex : IOwnedState
        {
            public Point2d Point;
            public double Bulge;
            public double StartWidth;
            public double EndWidth;
        }
    }

    /// <summary>A vertex of a 2D polyline: its position in the polyline's plane and its bulge.</summary>
    public class Vertex2d : Entity
    {
        public Vertex2d()
        {
        }

        public Vertex2d(Point3d position, double bulge, double startWidth, double endWidth, double tangent)
        {
            Position = position;
            Bulge = bulge;
            StartWidth = startWidth;
            EndWidth = endWidth;
        }

        public Point3d Position { get; set; }

        public double Bulge { get; set; }

        public double StartWidth { get; set; }

        public double EndWidth { get; set; }

        public override void TransformBy(Matrix3d transform) => Position = Position.TransformBy(transform);
    }

    public enum Poly2dType
    {
        SimplePoly = 0,
        FitCurvePoly = 1,
        QuadSplinePoly = 2,
        CubicSplinePoly = 3,
    }

    public enum Poly3dType
    {
        SimplePoly = 0,
        QuadSplinePoly = 1,
        CubicSplinePoly = 2,
    }

    /// <summary>A 2D polyline whose vertices are objects of their own; enumerating it gives their ids.</summary>
    public class Polyline2d : Curve, IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> _vertexIds = new List<ObjectId>();
        private readonly List<Vertex2d> _pending = new List<Vertex2d>();
        private Vector3d _normal = Vector3d.ZAxis;
        private double _elevation;
        private bool _closed;
        private double _thickness;

        public Polyline2d()
        {
        }

        public Polyline2d(Poly2dType type, Point3dCollection vertices, double elevation, bool closed, double startWidth, double endWidth, DoubleCollection bulges)
        {
            _elevation = elevation;
            _closed = closed;
            for (var i = 0; i < vertices.Count; i++)
                _pending.Add(new Vertex2d(vertices[i], bulges != null && i < bulges.Count ? bulges[i] : 0, startWidth, endWidth, 0));
        }

        private IEnumerable<Vertex2d> Vertices => _vertexIds.Count > 0 ? _vertexIds.Where(v => !v.IsErased).Select(v => (Vertex2d)v.Object) : _pending;

        internal override IReadOnlyList<Seg> Segs
        {
            get
            {
                var v = Vertices.ToList();
                var segs = new List<Seg>();
                var last = _closed ? v.Count : v.Count - 1;
                for (var i = 0; i < last; i++)
                    segs.Add(ArcSeg.FromBulge(VertexPosition(v[i]), VertexPosition(v[(i + 1) % v.Count]), v[i].Bulge, _normal));
                return segs;
            }
        }

        public override Vector3d Normal
        {
            get => _normal;
            set => _normal = value.GetNormal();
        }

        public double Elevation
        {
            get => _elevation;
            set => _elevation = value;
        }

        public override bool Closed
        {
            get => _closed;
            set => _closed = value;
        }

        public double Thickness
        {
            get => _thickness;
            set => _thickness = value;
        }

        public double Length => Chain.Length(Segs);

        public Poly2dType PolyType { get; set; }

        public override double EndParam => Math.Max(0, _closed ? Vertices.Count() : Vertices.Count() - 1);

        /// <summary>The world position of a vertex (its position is in the polyline's plane).</summary>
        public Point3d VertexPosition(Vertex2d vertex) =>
            new Point3d(vertex.Position.X, vertex.Position.Y, _elevation).TransformBy(Matrix3d.PlaneToWorld(_normal));

        public ObjectId AppendVertex(Vertex2d vertex)
        {
            if (Database == null)
            {
                _pending.Add(vertex);
                return ObjectId.Null;
            }

            var id = Database.AddObject(vertex, ObjectId);
            _vertexIds.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => _vertexIds.Where(v => !v.IsErased).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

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
                    return k + Math.Max(0, Math.Min(1, (dist - acc) / l));
                acc += l;
            }

            return EndParam;
        }

        public override void TransformBy(Matrix3d transform)
        {
            var vs = Vertices.ToList();
            var points = vs.Select(v => VertexPosition(v).TransformBy(transform)).ToList();
            var n = _normal.TransformBy(transform);
            _normal = n.IsZeroLength() ? _normal : n.GetNormal();
            var toPlane = Matrix3d.WorldToPlane(_normal);
            for (var i = 0; i < vs.Count; i++)
            {
                var q = points[i].TransformBy(toPlane);
                vs[i].Position = new Point3d(q.X, q.Y, 0);
                if (i == 0)
                    _elevation = q.Z;
                if (transform.Determinant() < 0)
                    vs[i].Bulge = -vs[i].Bulge;
            }
        }

        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (var s in Segs)
            {
                Entity e = s is LineSeg l ? new Line(l.P0, l.P1) : (Entity)Arc.FromSeg((ArcSeg)s);
                e.SetPropertiesFrom(this);
                entitySet.Add(e);
            }
        }

        internal override void OnAttached()
        {
            base.OnAttached();
            foreach (var v in _pending)
                _vertexIds.Add(Database.AddObject(v, ObjectId));
            _pending.Clear();
        }

        internal override void ForgetChild(ObjectId id) => _vertexIds.Remove(id);

        internal override void ClearOwnedIds()
        {
            // A copy keeps copies of the vertices, not in any drawing.
            var copies = _vertexIds.Where(v => !v.IsErased).Select(v => (Vertex2d)((Vertex2d)v.Object).Clone()).ToList();
            _vertexIds.Clear();
            _pending.AddRange(copies);
        }

        internal override IEnumerable<ObjectId> OwnedIds => _vertexIds;
    }

    /// <summary>A 3D polyline through points.</summary>
    public class Polyline3d : Curve
    {
        private readonly List<Point3d> _points = new List<Point3d>();
        private bool _closed;

        public Polyline3d()
        {
        }

        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed)
        {
            _points.AddRange(vertices.Cast<Point3d>());
            _closed = closed;
        }

        internal override IReadOnlyList<Seg> Segs
        {
            get
            {
                var segs = new List<Seg>();
                var last = _closed ? _points.Count : _points.Count - 1;
                for (var i = 0; i < last; i++)
                    segs.Add(new LineSeg(_points[i], _points[(i + 1) % _points.Count]));
                return segs;
            }
        }

        public override bool Closed
        {
            get => _closed;
            set => _closed = value;
        }

        public double Length => Chain.Length(Segs);

        public override double EndParam => Math.Max(0, _closed ? _points.Count : _points.Count - 1);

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
            for (var i = 0; i < _points.Count; i++)
                _points[i] = _points[i].TransformBy(transform);
        }

        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (LineSeg s in Segs)
                entitySet.Add(new Line(s.P0, s.P1));
        }
    }

    /// <summary>An ellipse (drawn here with 64 straight pieces per turn); its parameter is the angle.</summary>
    public class Ellipse : Curve
    {
        public Ellipse()
        {
        }

        public Ellipse(Point3d center, Vector3d unitNormal, Vector3d majorAxis, double radiusRatio, double startAngle, double endAngle)
        {
            Center = center;
            Normal = unitNormal;
            MajorAxis = majorAxis;
            RadiusRatio = radiusRatio;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        public Point3d Center { get; set; }

        public override Vector3d Normal { get; set; } = Vector3d.ZAxis;

        public Vector3d MajorAxis { get; set; } = Vector3d.XAxis;

        public Vector3d MinorAxis => Normal.CrossProduct(MajorAxis).GetNormal() * (MajorAxis.Length * RadiusRatio);

        public double RadiusRatio { get; set; } = 1;

        public double StartAngle { get; set; }

        public double EndAngle { get; set; } = 2 * Math.PI;

        private double Sweep => EndAngle - StartAngle <= 0 ? EndAngle - StartAngle + 2 * Math.PI : EndAngle - StartAngle;

        private Point3d At(double a) => Center + MajorAxis * Math.Cos(a) + MinorAxis * Math.Sin(a);

        internal override IReadOnlyList<Seg> Segs
        {
            get
            {
                var n = Math.Max(4, (int)Math.Ceiling(64 * Sweep / (2 * Math.PI)));
                var segs = new List<Seg>();
                for (var i = 0; i < n; i++)
                    segs.Add(new LineSeg(At(StartAngle + Sweep * i / n), At(StartAngle + Sweep * (i + 1) / n)));
                return segs;
            }
        }

        public override double StartParam => StartAngle;

        public override double EndParam => StartAngle + Sweep;

        internal override double DistAtParam(double param)
        {
            var segs = Segs;
            var f = (param - StartAngle) / Sweep * segs.Count;
            var k = Math.Min((int)Math.Floor(f), segs.Count - 1);
            return segs.Take(k).Sum(s => s.Length) + (f - k) * segs[k].Length;
        }

        internal override double ParamAtDist(double dist)
        {
            var segs = Segs;
            var acc = 0.0;
            for (var k = 0; k < segs.Count; k++)
            {
                var l = segs[k].Length;
                if (dist <= acc + l + 1e-12)
                    return StartAngle + Sweep * (k + (dist - acc) / l) / segs.Count;
                acc += l;
            }

            return EndParam;
        }

        public override void TransformBy(Matrix3d transform)
        {
            var minor = MinorAxis.TransformBy(transform);
            Center = Center.TransformBy(transform);
            MajorAxis = MajorAxis.TransformBy(transform);
            Normal = MajorAxis.CrossProduct(minor).GetNormal();
        }
    }

    /// <summary>A spline, drawn here through its fit points (or control points) with straight pieces.</summary>
    public class Spline : Curve
    {
        private readonly List<Point3d> _points = new List<Point3d>();

        public Spline()
        {
        }

        public Spline(Point3dCollection fitPoints, int order, double fitTolerance)
        {
            _points.AddRange(fitPoints.Cast<Point3d>());
        }

        public int NumFitPoints => _points.Count;

        public int NumControlPoints => _points.Count;

        public Point3d GetFitPointAt(int index) => _points[index];

        public Point3d GetControlPointAt(int index) => _points[index];

        internal override IReadOnlyList<Seg> Segs
        {
            get
            {
                var segs = new List<Seg>();
                for (var i = 0; i + 1 < _points.Count; i++)
                    segs.Add(new LineSeg(_points[i], _points[i + 1]));
                return segs;
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            for (var i = 0; i < _points.Count; i++)
                _points[i] = _points[i].TransformBy(transform);
        }

        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (LineSeg s in Segs)
                entitySet.Add(new Line(s.P0, s.P1));
        }
    }

    /// <summary>An infinite line (drawn here 1e6 each way).</summary>
    public class Xline : Curve
    {
        public Point3d BasePoint { get; set; }

        public Vector3d UnitDir { get; set; } = Vector3d.XAxis;

        public Point3d SecondPoint
        {
            get => BasePoint + UnitDir;
            set => UnitDir = (value - BasePoint).GetNormal();
        }

        internal override IReadOnlyList<Seg> Segs => new Seg[] { new LineSeg(BasePoint - UnitDir * 1e6, BasePoint + UnitDir * 1e6) };

        public override void TransformBy(Matrix3d transform)
        {
            var second = SecondPoint.TransformBy(transform);
            BasePoint = BasePoint.TransformBy(transform);
            SecondPoint = second;
        }
    }

    /// <summary>A ray from a point (drawn here 1e6 long).</summary>
    public class Ray : Curve
    {
        public Point3d BasePoint { get; set; }

        public Vector3d UnitDir { get; set; } = Vector3d.XAxis;

        public Point3d SecondPoint
        {
            get => BasePoint + UnitDir;
            set => UnitDir = (value - BasePoint).GetNormal();
        }

        internal override IReadOnlyList<Seg> Segs => new Seg[] { new LineSeg(BasePoint, BasePoint + UnitDir * 1e6) };

        public override void TransformBy(Matrix3d transform)
        {
            var second = SecondPoint.TransformBy(transform);
            BasePoint = BasePoint.TransformBy(transform);
            SecondPoint = second;
        }
    }

    public class DBPoint : Entity
    {
        public DBPoint()
        {
        }

        public DBPoint(Point3d position)
        {
            Position = position;
        }

        public Point3d Position { get; set; }

        public override Extents3d GeometricExtents => new Extents3d(Position, Position);

        internal override IEnumerable<Seg> Outline() => new Seg[] { new LineSeg(Position, Position) };

        public override void TransformBy(Matrix3d transform) => Position = Position.TransformBy(transform);
    }

    /// <summary>A filled triangle or quadrilateral.</summary>
    public class Solid : Entity
    {
        private readonly Point3d[] _points = new Point3d[4];

        public Solid()
        {
        }

        public Solid(Point3d pointer1, Point3d pointer2, Point3d pointer3)
            : this(pointer1, pointer2, pointer3, pointer3)
        {
        }

        public Solid(Point3d pointer1, Point3d pointer2, Point3d pointer3, Point3d pointer4)
        {
            _points[0] = pointer1;
            _points[1] = pointer2;
            _points[2] = pointer3;
            _points[3] = pointer4;
        }

        public Point3d GetPointAt(short index) => _points[index];

        public void SetPointAt(short index, Point3d point) => _points[index] = point;

        internal override IEnumerable<Seg> Outline()
        {
            // The corners are drawn in the order 1, 2, 4, 3.
            var order = new[] { _points[0], _points[1], _points[3], _points[2] };
            for (var i = 0; i < 4; i++)
                yield return new LineSeg(order[i], order[(i + 1) % 4]);
        }

        public override void TransformBy(Matrix3d transform)
        {
            for (var i = 0; i < 4; i++)
                _points[i] = _points[i].TransformBy(transform);
        }
    }

    /// <summary>A masking area bounded by a polygon.</summary>
    public class Wipeout : Entity
    {
        private readonly List<Point3d> _boundary = new List<Point3d>();

        public bool Frame { get; set; }

        /// <summary>Sets the boundary (a closed list of points) in the plane of the normal.</summary>
        public void SetFrom(Point2dCollection pointSet, Vector3d normal)
        {
            _boundary.Clear();
            var toWorld = Matrix3d.PlaneToWorld(normal);
            foreach (var p in pointSet)
                _boundary.Add(new Point3d(p.X, p.Y, 0).TransformBy(toWorld));
        }

        public Point2dCollection GetVertices() => new Point2dCollection(_boundary.Select(p => new Point2d(p.X, p.Y)).ToArray());

        internal override IEnumerable<Seg> Outline()
        {
            for (var i = 0; i + 1 < _boundary.Count; i++)
                yield return new LineSeg(_boundary[i], _boundary[i + 1]);
        }

        public override void TransformBy(Matrix3d transform)
        {
            for (var i = 0; i < _boundary.Count; i++)
                _boundary[i] = _boundary[i].TransformBy(transform);
        }
    }

    /// <summary>A region made from closed curves.</summary>
    public class Region : Entity
    {
        private readonly List<Seg> _segs = new List<Seg>();

        public static DBObjectCollection CreateFromCurves(DBObjectCollection curves)
        {
            var result = new DBObjectCollection();
            foreach (var c in curves.OfType<Curve>())
            {
                var r = new Region();
                r._segs.AddRange(c.Segs);
                result.Add(r);
            }

            return result;
        }

        public double Area => _segs.Count == 0 ? 0 : Polyline.FromSegs(_segs, Vector3d.ZAxis, true).Area;

        internal override IEnumerable<Seg> Outline() => _segs;

        public override void TransformBy(Matrix3d transform)
        {
            for (var i = 0; i < _segs.Count; i++)
                _segs[i] = _segs[i].Transform(transform);
        }
    }

    /// <summary>A mesh of faces through vertices (its outline is its edges in vertex order).</summary>
    public class PolyFaceMesh : Entity
    {
        internal readonly List<Point3d> Vertices = new List<Point3d>();

        internal override IEnumerable<Seg> Outline()
        {
            for (var i = 0; i + 1 < Vertices.Count; i++)
                yield return new LineSeg(Vertices[i], Vertices[i + 1]);
        }

        public override void TransformBy(Matrix3d transform)
        {
            for (var i = 0; i < Vertices.Count; i++)
                Vertices[i] = Vertices[i].TransformBy(transform);
        }
    }

    /// <summary>A mesh of M by N vertices.</summary>
    public class PolygonMesh : PolyFaceMesh
    {
        public int MSize { get; set; }

        public int NSize { get; set; }
    }

    /// <summary>A viewport of a layout.</summary>
    public class Viewport : Entity
    {
        public Point3d CenterPoint { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public Point2d ViewCenter { get; set; }

        public double ViewHeight { get; set; } = 1;

        public Point3d ViewTarget { get; set; }

        public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;

        public double TwistAngle { get; set; }

        public double CustomScale
        {
            get => ViewHeight == 0 ? 1 : Height / ViewHeight;
            set => ViewHeight = value == 0 ? ViewHeight : Height / value;
        }

        public int Number { get; set; }

        public AnnotationScale AnnotationScale { get; set; } = new AnnotationScale("1:1", 1, 1);

        public bool On { get; set; } = true;

        public bool Locked { get; set; }

        internal override IEnumerable<Seg> Outline() =>
            Box(CenterPoint - new Vector3d(Width / 2, Height / 2, 0), Vector3d.XAxis, Vector3d.YAxis, Width, Height);

        public override void TransformBy(Matrix3d transform) => CenterPoint = CenterPoint.TransformBy(transform);
    }

    /// <summary>The automation object of a drawing object: the late-bound calls the add-ins make on it.</summary>
    public class AutomationObject
    {
        private readonly DBObject _object;

        internal AutomationObject(DBObject obj)
        {
            _object = obj;
        }

        /// <summary>
        /// Adds to the entity's block a copy of it mirrored about the line through the two points (arrays x, y, z),
        /// seen along Z, and answers the copy's automation object.
        /// </summary>
        public object Mirror(object point1, object point2)
        {
            var a = ToPoint(point1);
            var b = ToPoint(point2);
            var entity = (Entity)_object;
            var normal = a.GetVectorTo(b).CrossProduct(Vector3d.ZAxis);
            if (normal.IsZeroLength())
                throw new Exception(ErrorStatus.InvalidInput, "the mirror line has no length");
            var copy = entity.GetTransformedCopy(Matrix3d.Mirroring(new Plane(a, normal.GetNormal())));
            ((BlockTableRecord)entity.OwnerId.Object).AppendEntity(copy);
            entity.Database.TransactionManager.TopTransaction?.AddNewlyCreatedDBObject(copy, true);
            return new AutomationObject(copy);
        }

        private static Point3d ToPoint(object point)
        {
            var c = (double[])point;
            return new Point3d(c[0], c[1], c.Length > 2 ? c[2] : 0);
        }
    }
}
