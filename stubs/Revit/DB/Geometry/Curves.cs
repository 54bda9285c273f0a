// Stand-in of the Revit API for running the add-ins here: curves (lines, arcs, splines), curve loops and
// intersection results, with their plain math.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Models curves as a raw parameter mapped to points: lines by distance along the direction,
    /// arcs and ellipses by angle, and splines by run length along the control polyline scaled to
    /// 0..1. The base class keeps the bound start and end parameters, and evaluation, projection,
    /// normalized parameters and derivatives all go through each subclass's PointAt, DerivativesAt
    /// and NearestParameter. Intersections use closed forms for two lines, a line with a coplanar
    /// arc and two coplanar arcs; other pairs are tessellated and intersected segment by segment.
    /// Curve loops hold an ordered list of curves, find their plane by Newell's method over
    /// tessellated points, and offset by moving each curve and re-meeting adjacent lines.
    /// </summary>
    public abstract class GeometryObject : IDisposable
    {
        public int Id { get; internal set; } = -1;

        /// <summary>Nothing to free here: the object holds no native part.</summary>
        public void Dispose()
        {
        }

        public ElementId GraphicsStyleId { get; internal set; } = ElementId.InvalidElementId;

        public bool IsElementGeometry { get; internal set; }

        /// <summary>The element whose geometry this object is, where it came from one.</summary>
        internal Element Owner { get; set; }
    }

    /// <summary>
    /// A curve over a raw parameter: a line is parameterized by the distance from its origin along its direction,
    /// an arc by the angle from its X direction. A bound curve runs between two end parameters.
    /// </summary>
    public abstract class Curve : GeometryObject
    {
        protected double Start;
        protected double End;

        public bool IsBound { get; protected set; } = true;

        public virtual bool IsCyclic => false;

        public virtual double Period => 0;

        public double Length => IsBound ? ComputeLength() : double.PositiveInfinity;

        /// <summary>
        /// Returns exactly Length here, while Revit gives a quicker estimate that can differ
        /// slightly from the exact length.
        /// </summary>
        public double ApproximateLength => Length;

        public Reference Reference { get; internal set; }

        protected abstract double ComputeLength();

        /// <summary>The point at a raw parameter.</summary>
        internal abstract XYZ PointAt(double parameter);

        /// <summary>The first and second derivatives at a raw parameter.</summary>
        internal abstract (XYZ First, XYZ Second) DerivativesAt(double parameter);

        /// <summary>The raw parameter of the point of the (unbound) curve nearest to the given point.</summary>
        internal abstract double NearestParameter(XYZ point);

        internal abstract Curve Copy();

        public XYZ GetEndPoint(int index) => PointAt(GetEndParameter(index));

        public double GetEndParameter(int index)
        {
            if (!IsBound)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The curve is unbound.");
            // Any index other than 0 gives the end parameter here, while Revit throws for an index
            // that is neither 0 nor 1.
            return index == 0 ? Start : End;
        }

        public Reference GetEndPointReference(int index) =>
            Reference == null ? null : new Reference(Reference, index);

        public double ComputeNormalizedParameter(double rawParameter) =>
            IsBound ? (rawParameter - Start) / (End - Start) : rawParameter;

        public double ComputeRawParameter(double normalizedParameter) =>
            IsBound ? Start + normalizedParameter * (End - Start) : normalizedParameter;

        public bool IsInside(double parameter) => !IsBound || (parameter >= Start - 1e-9 && parameter <= End + 1e-9);

        public XYZ Evaluate(double parameter, bool normalized) =>
            PointAt(normalized ? ComputeRawParameter(parameter) : parameter);

        public Transform ComputeDerivatives(double parameter, bool normalized)
        {
            var raw = normalized ? ComputeRawParameter(parameter) : parameter;
            var (first, second) = DerivativesAt(raw);
            var scale = normalized && IsBound ? End - Start : 1.0;
            var t = Transform.Identity;
            t.Origin = PointAt(raw);
            t.BasisX = first * scale;
            t.BasisY = second * (scale * scale);
            // BasisZ is left zero here, while Revit's result carries the binormal in BasisZ.
            t.BasisZ = XYZ.Zero;
            return t;
        }

        public IntersectionResult Project(XYZ point)
        {
            var p = NearestParameter(point);
            if (IsBound && (p < Start || p > End))
            {
                var d0 = PointAt(Start).DistanceTo(point);
                var d1 = PointAt(End).DistanceTo(point);
                p = d0 <= d1 ? Start : End;
            }

            var xyz = PointAt(p);
            return new IntersectionResult { XYZPoint = xyz, Parameter = p, Distance = xyz.DistanceTo(point) };
        }

        public double Distance(XYZ point) => Project(point).Distance;

        public Curve Clone() => Copy();

        public void MakeBound(double startParameter, double endParameter)
        {
            Start = startParameter;
            End = endParameter;
            IsBound = true;
        }

        public void MakeUnbound() => IsBound = false;

        public virtual IList<XYZ> Tessellate() => new List<XYZ> { GetEndPoint(0), GetEndPoint(1) };

        public abstract Curve CreateTransformed(Transform transform);

        public abstract Curve CreateReversed();

        /// <summary>The curve moved by the distance in the direction of its tangent crossed with the normal.</summary>
        public abstract Curve CreateOffset(double offsetDist, XYZ referenceVector);

        public SetComparisonResult Intersect(Curve curve) => Intersect(curve, out _);

        public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray)
        {
            resultArray = new IntersectionResultArray();
            if (this is Line a && curve is Line b)
                return CurveIntersections.LineLine(a, b, resultArray);
            // Apart from two lines, every pair of curves gives only Overlap or Disjoint here, and
            // two arcs on the same center give Disjoint. Revit instead reports Equal, Subset or
            // Superset for curves that coincide along a stretch.
            var points = CurveIntersections.Points(this, curve);
            foreach (var p in points)
            {
                resultArray.Append(new IntersectionResult
                {
                    XYZPoint = p,
                    Parameter = NearestParameter(p),
                    UVPoint = new UV(NearestParameter(p), curve.NearestParameter(p)),
                });
            }

            return points.Count > 0 ? SetComparisonResult.Overlap : SetComparisonResult.Disjoint;
        }

        public CurveIntersectResult Intersect(Curve curve, CurveIntersectResultOption resultOption)
        {
            // resultOption is ignored, so Simple also collects the overlap points, which Revit
            // computes only for Detailed.
            var result = Intersect(curve, out IntersectionResultArray array);
            return new CurveIntersectResult(result, array.Select(r => new CurveOverlapPoint
            {
                Point = r.XYZPoint,
                FirstParameter = NearestParameter(r.XYZPoint),
                SecondParameter = curve.NearestParameter(r.XYZPoint),
            }).ToList());
        }
    }

    public enum CurveIntersectResultOption
    {
        Simple,
        Detailed
    }

    /// <summary>The result of intersecting two curves with the points where they meet.</summary>
    public class CurveIntersectResult
    {
        private readonly IList<CurveOverlapPoint> _overlaps;

        internal CurveIntersectResult(SetComparisonResult result, IList<CurveOverlapPoint> overlaps)
        {
            Result = result;
            _overlaps = overlaps;
        }

        public SetComparisonResult Result { get; }

        public IList<CurveOverlapPoint> GetOverlaps() => _overlaps;
    }

    public class CurveOverlapPoint
    {
        public XYZ Point { get; internal set; }

        public double FirstParameter { get; internal set; }

        public double SecondParameter { get; internal set; }
    }

    public class Line : Curve
    {
        private XYZ _origin;
        private XYZ _direction;

        private Line(XYZ origin, XYZ direction)
        {
            _origin = origin;
            _direction = direction.Normalize();
        }

        public XYZ Origin => IsBound ? PointAt(Start) : _origin;

        public XYZ Direction => _direction;

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            // Only lines shorter than 1e-9 are rejected here, while Revit rejects any line shorter
            // than the application's short-curve tolerance, which is far larger.
            if (endpoint1.DistanceTo(endpoint2) < 1e-9)
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
            var line = new Line(endpoint1, endpoint2 - endpoint1);
            line.MakeBound(0, endpoint1.DistanceTo(endpoint2));
            return line;
        }

        public static Line CreateUnbound(XYZ origin, XYZ direction)
        {
            var line = new Line(origin, direction);
            line.IsBound = false;
            return line;
        }

        protected override double ComputeLength() => End - Start;

        internal override XYZ PointAt(double parameter) => _origin + _direction * parameter;

        internal override (XYZ First, XYZ Second) DerivativesAt(double parameter) => (_direction, XYZ.Zero);

        internal override double NearestParameter(XYZ point) => (point - _origin).DotProduct(_direction);

        internal override Curve Copy() => new Line(_origin, _direction) { Start = Start, End = End, IsBound = IsBound, Reference = Reference };

        public override Curve CreateTransformed(Transform transform)
        {
            var line = new Line(transform.OfPoint(_origin), transform.OfVector(_direction));
            var scale = transform.OfVector(_direction).GetLength();
            line.Start = Start * scale;
            line.End = End * scale;
            line.IsBound = IsBound;
            return line;
        }

        public override Curve CreateReversed() =>
            IsBound ? CreateBound(GetEndPoint(1), GetEndPoint(0)) : CreateUnbound(_origin, _direction.Negate());

        public override Curve CreateOffset(double offsetDist, XYZ referenceVector)
        {
            var shift = _direction.CrossProduct(referenceVector).Normalize() * offsetDist;
            var line = new Line(_origin + shift, _direction) { Start = Start, End = End, IsBound = IsBound };
            return line;
        }
    }

    public class Arc : Curve
    {
        private Arc(XYZ center, double radius, XYZ xDirection, XYZ yDirection, double startAngle, double endAngle)
        {
            Center = center;
            Radius = radius;
            XDirection = xDirection.Normalize();
            YDirection = yDirection.Normalize();
            Normal = XDirection.CrossProduct(YDirection).Normalize();
            MakeBound(startAngle, endAngle);
        }

        public XYZ Center { get; }

        public double Radius { get; }

        public XYZ Normal { get; }

        public XYZ XDirection { get; }

        public XYZ YDirection { get; }

        public override bool IsCyclic => true;

        public override double Period => 2 * Math.PI;

        /// <summary>The arc from the first end through the point on it to the second end.</summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            var normal = (pointOnArc - end0).CrossProduct(end1 - pointOnArc);
            if (normal.GetLength() < 1e-12)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The points lie on one line.");
            normal = normal.Normalize();

            // circumcenter of the triangle
            var a = end0;
            var ab = pointOnArc - a;
            var ac = end1 - a;
            var abXac = ab.CrossProduct(ac);
            var toCenter = (abXac.CrossProduct(ab) * ac.DotProduct(ac) + ac.CrossProduct(abXac) * ab.DotProduct(ab)) /
                           (2 * abXac.DotProduct(abXac));
            var center = a + toCenter;
            var radius = toCenter.GetLength();
            var x = (end0 - center).Normalize();
            var y = normal.CrossProduct(x);
            var endAngle = x.AngleOnPlaneTo(end1 - center, normal);
            return new Arc(center, radius, x, y, 0, endAngle);
        }

        /// <summary>
        /// Radius and angles go unchecked here, while Revit throws for a radius that is not
        /// positive or an end angle not greater than the start angle.
        /// </summary>
        public static Arc Create(Plane plane, double radius, double startAngle, double endAngle) =>
            new Arc(plane.Origin, radius, plane.XVec, plane.YVec, startAngle, endAngle);

        public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis) =>
            new Arc(center, radius, xAxis, yAxis, startAngle, endAngle);

        protected override double ComputeLength() => Radius * (End - Start);

        internal override XYZ PointAt(double parameter) =>
            Center + XDirection * (Radius * Math.Cos(parameter)) + YDirection * (Radius * Math.Sin(parameter));

        internal override (XYZ First, XYZ Second) DerivativesAt(double parameter) =>
            (XDirection * (-Radius * Math.Sin(parameter)) + YDirection * (Radius * Math.Cos(parameter)),
                XDirection * (-Radius * Math.Cos(parameter)) + YDirection * (-Radius * Math.Sin(parameter)));

        internal override double NearestParameter(XYZ point)
        {
            var d = point - Center;
            var angle = Math.Atan2(d.DotProduct(YDirection), d.DotProduct(XDirection));
            if (angle < 0)
                angle += 2 * Math.PI;
            if (IsBound)
            {
                // bring the angle into the arc's span where it can be
                while (angle < Start - 1e-12)
                    angle += 2 * Math.PI;
                while (angle - 2 * Math.PI >= Start - 1e-12)
                    angle -= 2 * Math.PI;
            }

            return angle;
        }

        internal override Curve Copy() =>
            new Arc(Center, Radius, XDirection, YDirection, Start, End) { IsBound = IsBound, Reference = Reference };

        public override IList<XYZ> Tessellate()
        {
            var span = IsBound ? End - Start : 2 * Math.PI;
            var n = Math.Max(2, (int)Math.Ceiling(span / (Math.PI / 18)));
            return Enumerable.Range(0, n + 1).Select(i => PointAt(Start + span * i / n)).ToList();
        }

        public override Curve CreateTransformed(Transform transform)
        {
            var x = transform.OfVector(XDirection);
            return new Arc(transform.OfPoint(Center), Radius * x.GetLength(), x, transform.OfVector(YDirection), Start, End)
            {
                IsBound = IsBound,
            };
        }

        public override Curve CreateReversed()
        {
            var normal = Normal.Negate();
            var x = (GetEndPoint(1) - Center).Normalize();
            return new Arc(Center, Radius, x, normal.CrossProduct(x), 0, End - Start);
        }

        public override Curve CreateOffset(double offsetDist, XYZ referenceVector)
        {
            // the tangent crossed with the normal points away from the center where the normals agree
            var sign = Normal.DotProduct(referenceVector) >= 0 ? 1 : -1;
            return new Arc(Center, Radius + sign * offsetDist, XDirection, YDirection, Start, End) { IsBound = IsBound };
        }
    }

    public class Ellipse : Curve
    {
        private Ellipse(XYZ center, double radiusX, double radiusY, XYZ xDirection, XYZ yDirection, double start, double end)
        {
            Center = center;
            RadiusX = radiusX;
            RadiusY = radiusY;
            XDirection = xDirection.Normalize();
            YDirection = yDirection.Normalize();
            Normal = XDirection.CrossProduct(YDirection);
            MakeBound(start, end);
        }

        public XYZ Center { get; }

        public double RadiusX { get; }

        public double RadiusY { get; }

        public XYZ XDirection { get; }

        public XYZ YDirection { get; }

        public XYZ Normal { get; }

        protected override double ComputeLength()
        {
            var pts = Tessellate();
            var l = 0.0;
            for (var i = 1; i < pts.Count; i++)
                l += pts[i].DistanceTo(pts[i - 1]);
            return l;
        }

        internal override XYZ PointAt(double parameter) =>
            Center + XDirection * (RadiusX * Math.Cos(parameter)) + YDirection * (RadiusY * Math.Sin(parameter));

        internal override (XYZ First, XYZ Second) DerivativesAt(double parameter) =>
            (XDirection * (-RadiusX * Math.Sin(parameter)) + YDirection * (RadiusY * Math.Cos(parameter)),
                XDirection * (-RadiusX * Math.Cos(parameter)) + YDirection * (-RadiusY * Math.Sin(parameter)));

        /// <summary>
        /// Picks the nearest of 721 evenly spaced samples over the bound range, so the result can
        /// be off by up to (End - Start) / 720, while Revit projects exactly.
        /// </summary>
        internal override double NearestParameter(XYZ point)
        {
            var best = Start;
            var bestD = double.MaxValue;
            for (var i = 0; i <= 720; i++)
            {
                var p = Start + (End - Start) * i / 720;
                var d = PointAt(p).DistanceTo(point);
                if (d < bestD)
                {
                    bestD = d;
                    best = p;
                }
            }

            return best;
        }

        internal override Curve Copy() => new Ellipse(Center, RadiusX, RadiusY, XDirection, YDirection, Start, End);

        public override IList<XYZ> Tessellate()
        {
            const int n = 72;
            return Enumerable.Range(0, n + 1).Select(i => PointAt(Start + (End - Start) * i / n)).ToList();
        }

        public override Curve CreateTransformed(Transform transform)
        {
            var x = transform.OfVector(XDirection);
            var y = transform.OfVector(YDirection);
            return new Ellipse(transform.OfPoint(Center), RadiusX * x.GetLength(), RadiusY * y.GetLength(), x, y, Start, End);
        }

        public override Curve CreateReversed() =>
            new Ellipse(Center, RadiusX, RadiusY, XDirection, YDirection.Negate(), -End, -Start);

        /// <summary>
        /// referenceVector is ignored, so the ellipse always grows by the distance in both radii.
        /// Revit instead offsets to the side that the reference vector sets, and its offset of an
        /// ellipse is not itself an ellipse.
        /// </summary>
        public override Curve CreateOffset(double offsetDist, XYZ referenceVector) =>
            new Ellipse(Center, RadiusX + offsetDist, RadiusY + offsetDist, XDirection, YDirection, Start, End);
    }

    /// <summary>A spline kept as the polyline through its control points.</summary>
    public class NurbSpline : Curve
    {
        private readonly List<XYZ> _points;

        private NurbSpline(IEnumerable<XYZ> points)
        {
            _points = points.ToList();
            MakeBound(0, 1);
        }

        public IList<XYZ> CtrlPoints => _points.ToList();

        /// <summary>
        /// Always 3 here, while Revit reports the spline's own degree.
        /// </summary>
        public int Degree => 3;

        /// <summary>The knots of the polyline: the run lengths at the points, from 0 to 1.</summary>
        public DoubleArray Knots
        {
            // Gives one knot per control point here, while Revit returns the full knot vector,
            // which is degree + 1 entries longer than the control points.
            get
            {
                var total = ComputeLength();
                var run = 0.0;
                var knots = new DoubleArray();
                for (var i = 0; i < _points.Count; i++)
                {
                    if (i > 0)
                        run += _points[i].DistanceTo(_points[i - 1]);
                    knots.Append(total < 1e-12 ? 0 : run / total);
                }

                return knots;
            }
        }

        protected override double ComputeLength()
        {
            var l = 0.0;
            for (var i = 1; i < _points.Count; i++)
                l += _points[i].DistanceTo(_points[i - 1]);
            return l;
        }

        private (int Segment, double T) Locate(double parameter)
        {
            var target = Math.Max(0, Math.Min(1, parameter)) * ComputeLength();
            for (var i = 1; i < _points.Count; i++)
            {
                var l = _points[i].DistanceTo(_points[i - 1]);
                if (target <= l || i == _points.Count - 1)
                    return (i - 1, l < 1e-12 ? 0 : Math.Min(1, target / l));
                target -= l;
            }

            return (0, 0);
        }

        internal override XYZ PointAt(double parameter)
        {
            var (s, t) = Locate(parameter);
            return _points[s] + (_points[s + 1] - _points[s]) * t;
        }

        internal override (XYZ First, XYZ Second) DerivativesAt(double parameter)
        {
            var (s, _) = Locate(parameter);
            return ((_points[s + 1] - _points[s]).Normalize() * ComputeLength(), XYZ.Zero);
        }

        internal override double NearestParameter(XYZ point)
        {
            var total = ComputeLength();
            var best = 0.0;
            var bestD = double.MaxValue;
            var run = 0.0;
            for (var i = 1; i < _points.Count; i++)
            {
                var seg = Line.CreateUnbound(_points[i - 1], _points[i] - _points[i - 1]);
                var l = _points[i].DistanceTo(_points[i - 1]);
                var t = Math.Max(0, Math.Min(l, (point - _points[i - 1]).DotProduct(seg.Direction)));
                var d = (_points[i - 1] + seg.Direction * t).DistanceTo(point);
                if (d < bestD)
                {
                    bestD = d;
                    best = total < 1e-12 ? 0 : (run + t) / total;
                }

                run += l;
            }

            return best;
        }

        internal override Curve Copy() => new NurbSpline(_points);

        public override IList<XYZ> Tessellate() => _points.ToList();

        public override Curve CreateTransformed(Transform transform) => new NurbSpline(_points.Select(transform.OfPoint));

        public override Curve CreateReversed() => new NurbSpline(Enumerable.Reverse(_points));

        public override Curve CreateOffset(double offsetDist, XYZ referenceVector)
        {
            var points = new List<XYZ>();
            for (var i = 0; i < _points.Count; i++)
            {
                var a = _points[Math.Max(0, i - 1)];
                var b = _points[Math.Min(_points.Count - 1, i + 1)];
                points.Add(_points[i] + (b - a).Normalize().CrossProduct(referenceVector).Normalize() * offsetDist);
            }

            return new NurbSpline(points);
        }
    }

    public class IntersectionResult
    {
        public XYZ XYZPoint { get; internal set; }

        public UV UVPoint { get; internal set; }

        public double Parameter { get; internal set; }

        public double Distance { get; internal set; }

        public Edge EdgeObject { get; internal set; }
    }

    public class IntersectionResultArray : System.Collections.Generic.IEnumerable<IntersectionResult>
    {
        private readonly List<IntersectionResult> _items = new List<IntersectionResult>();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public IntersectionResult get_Item(int index) => _items[index];

        [System.Runtime.CompilerServices.IndexerName("ItemAt")]
        public IntersectionResult this[int index] => _items[index];

        public void Append(IntersectionResult item) => _items.Add(item);

        public System.Collections.Generic.IEnumerator<IntersectionResult> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal static class CurveIntersections
    {
        private const double Tol = 1e-9;

        public static SetComparisonResult LineLine(Line a, Line b, IntersectionResultArray results)
        {
            var d1 = a.Direction;
            var d2 = b.Direction;
            var cross = d1.CrossProduct(d2);
            var pa = a.IsBound ? a.GetEndPoint(0) : a.Origin;
            var pb = b.IsBound ? b.GetEndPoint(0) : b.Origin;
            if (cross.GetLength() < 1e-9)
            {
                // parallel: only collinear lines meet
                var off = pb - pa;
                if (off.CrossProduct(d1).GetLength() > 1e-6)
                    return SetComparisonResult.Disjoint;
                if (!a.IsBound || !b.IsBound)
                    return !a.IsBound && !b.IsBound ? SetComparisonResult.Equal : (a.IsBound ? SetComparisonResult.Subset : SetComparisonResult.Superset);
                var a0 = 0.0;
                var a1 = a.Length;
                var b0 = (b.GetEndPoint(0) - pa).DotProduct(d1);
                var b1 = (b.GetEndPoint(1) - pa).DotProduct(d1);
                if (b0 > b1)
                    (b0, b1) = (b1, b0);
                if (b1 < a0 - 1e-6 || b0 > a1 + 1e-6)
                    return SetComparisonResult.Disjoint;
                var lo = Math.Max(a0, b0);
                var hi = Math.Min(a1, b1);
                results.Append(new IntersectionResult { XYZPoint = pa + d1 * lo, Parameter = a.ComputeRawParameter(0) + lo });
                if (Math.Abs(hi - lo) < 1e-6)
                    return SetComparisonResult.Overlap;
                if (Math.Abs(a0 - b0) < 1e-6 && Math.Abs(a1 - b1) < 1e-6)
                    return SetComparisonResult.Equal;
                if (a0 >= b0 - 1e-6 && a1 <= b1 + 1e-6)
                    return SetComparisonResult.Subset;
                if (b0 >= a0 - 1e-6 && b1 <= a1 + 1e-6)
                    return SetComparisonResult.Superset;
                return SetComparisonResult.Overlap;
            }

            // nearest points of the two unbound lines
            var r = pb - pa;
            var n = cross.DotProduct(cross);
            var t = r.CrossProduct(d2).DotProduct(cross) / n;
            var s = r.CrossProduct(d1).DotProduct(cross) / n;
            var p1 = pa + d1 * t;
            var p2 = pb + d2 * s;
            if (p1.DistanceTo(p2) > 1e-6)
                return SetComparisonResult.Disjoint;
            var ta = a.IsBound ? a.GetEndParameter(0) + t : (p1 - a.Origin).DotProduct(d1);
            var tb = b.IsBound ? b.GetEndParameter(0) + s : (p1 - b.Origin).DotProduct(d2);
            if (!a.IsInside(ta) || !b.IsInside(tb))
                return SetComparisonResult.Disjoint;
            results.Append(new IntersectionResult { XYZPoint = p1, Parameter = ta, UVPoint = new UV(ta, tb) });
            return SetComparisonResult.Overlap;
        }

        /// <summary>Meeting points of two curves: exact for lines and arcs in one plane, else by tessellation.</summary>
        public static List<XYZ> Points(Curve a, Curve b)
        {
            var result = new List<XYZ>();
            if (a is Arc arc && b is Line line)
                (a, b) = (line, arc);
            if (a is Line l && b is Arc c && Math.Abs(l.Direction.DotProduct(c.Normal)) < 1e-9)
            {
                var plane = Plane.CreateByNormalAndOrigin(c.Normal, c.Center);
                var o = plane.ProjectPoint(l.IsBound ? l.GetEndPoint(0) : l.Origin);
                if (Math.Abs(plane.SignedDistanceTo(l.IsBound ? l.GetEndPoint(0) : l.Origin)) > 1e-6)
                    return result;
                var d = l.Direction;
                var f = o - c.Center;
                var bb = 2 * f.DotProduct(d);
                var cc = f.DotProduct(f) - c.Radius * c.Radius;
                var disc = bb * bb - 4 * cc;
                if (disc < -1e-9)
                    return result;
                disc = Math.Max(0, disc);
                foreach (var t in disc < 1e-12 ? new[] { -bb / 2 } : new[] { (-bb - Math.Sqrt(disc)) / 2, (bb * -1 + Math.Sqrt(disc)) / 2 })
                {
                    var p = o + d * t;
                    if (Accepts(l, p) && Accepts(c, p))
                        result.Add(p);
                }

                return result;
            }

            if (a is Arc c1 && b is Arc c2 && c1.Normal.CrossProduct(c2.Normal).GetLength() < 1e-9 &&
                Math.Abs((c2.Center - c1.Center).DotProduct(c1.Normal)) < 1e-6)
            {
                var dv = c2.Center - c1.Center;
                var dist = dv.GetLength();
                if (dist < 1e-12 || dist > c1.Radius + c2.Radius + 1e-9 || dist < Math.Abs(c1.Radius - c2.Radius) - 1e-9)
                    return result;
                var along = (dist * dist + c1.Radius * c1.Radius - c2.Radius * c2.Radius) / (2 * dist);
                var h = Math.Sqrt(Math.Max(0, c1.Radius * c1.Radius - along * along));
                var ex = dv / dist;
                var ey = c1.Normal.CrossProduct(ex);
                var mid = c1.Center + ex * along;
                foreach (var p in h < 1e-12 ? new[] { mid } : new[] { mid + ey * h, mid - ey * h })
                {
                    if (Accepts(c1, p) && Accepts(c2, p))
                        result.Add(p);
                }

                return result;
            }

            // general case: polylines
            var pa = a.Tessellate();
            var pb = b.Tessellate();
            for (var i = 1; i < pa.Count; i++)
            {
                for (var j = 1; j < pb.Count; j++)
                {
                    if (pa[i - 1].DistanceTo(pa[i]) < Tol || pb[j - 1].DistanceTo(pb[j]) < Tol)
                        continue;
                    var arr = new IntersectionResultArray();
                    if (LineLine(Line.CreateBound(pa[i - 1], pa[i]), Line.CreateBound(pb[j - 1], pb[j]), arr) != SetComparisonResult.Disjoint &&
                        arr.Size > 0 && result.All(p => p.DistanceTo(arr.get_Item(0).XYZPoint) > 1e-6))
                        result.Add(arr.get_Item(0).XYZPoint);
                }
            }

            return result;
        }

        private static bool Accepts(Curve curve, XYZ point) =>
            curve.IsInside(curve.NearestParameter(point)) && curve.PointAt(curve.NearestParameter(point)).DistanceTo(point) < 1e-6;
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> _curves = new List<Curve>();

        public CurveLoop()
        {
        }

        public static CurveLoop Create(IList<Curve> curves)
        {
            var loop = new CurveLoop();
            foreach (var c in curves)
                loop.Append(c);
            return loop;
        }

        public static CurveLoop CreateViaCopy(CurveLoop original) => Create(original._curves.Select(c => c.Clone()).ToList());

        public static CurveLoop CreateViaTransform(CurveLoop loop, Transform transform) =>
            Create(loop._curves.Select(c => c.CreateTransformed(transform)).ToList());

        public static CurveLoop CreateViaOffset(CurveLoop original, double offsetDist, XYZ normal) =>
            CreateViaOffset(original, original._curves.Select(_ => offsetDist).ToList(), normal);

        /// <summary>Each curve moved by its distance (to the right of its direction about the normal), joined anew.</summary>
        public static CurveLoop CreateViaOffset(CurveLoop original, IList<double> offsetDists, XYZ normal)
        {
            var moved = original._curves.Select((c, i) => c.CreateOffset(offsetDists[i], normal)).ToList();
            var n = moved.Count;
            var closed = !original.IsOpen();
            var starts = moved.Select(c => c.GetEndPoint(0)).ToList();
            var ends = moved.Select(c => c.GetEndPoint(1)).ToList();
            for (var i = 0; i < n; i++)
            {
                var j = i + 1;
                if (j == n)
                {
                    if (!closed)
                        break;
                    j = 0;
                }

                // Only consecutive non-parallel lines are re-trimmed to meet; arcs and other
                // curves stay as moved, so their ends may not join. Revit's offset loop is
                // connected throughout.
                if (moved[i] is Line a && moved[j] is Line b && a.Direction.CrossProduct(b.Direction).GetLength() > 1e-9)
                {
                    var arr = new IntersectionResultArray();
                    if (CurveIntersections.LineLine(
                            Line.CreateUnbound(a.GetEndPoint(0), a.Direction),
                            Line.CreateUnbound(b.GetEndPoint(0), b.Direction), arr) == SetComparisonResult.Overlap)
                    {
                        ends[i] = arr.get_Item(0).XYZPoint;
                        starts[j] = arr.get_Item(0).XYZPoint;
                    }
                }
            }

            var loop = new CurveLoop();
            for (var i = 0; i < n; i++)
            {
                if (moved[i] is Line)
                    loop.Append(Line.CreateBound(starts[i], ends[i]));
                else
                    loop.Append(moved[i]);
            }

            return loop;
        }

        /// <summary>
        /// Appends without checking that the curve starts where the last one ends, while Revit
        /// throws for a curve that is not contiguous with the loop.
        /// </summary>
        public void Append(Curve curve) => _curves.Add(curve);

        public bool IsOpen() =>
            _curves.Count == 0 || !_curves[_curves.Count - 1].GetEndPoint(1).IsAlmostEqualTo(_curves[0].GetEndPoint(0), 1e-6);

        public double GetExactLength() => _curves.Sum(c => c.Length);

        public Plane GetPlane() =>
            GetPlaneOrNull() ?? throw new Autodesk.Revit.Exceptions.InvalidOperationException("The curve loop is not planar.");

        private Plane GetPlaneOrNull()
        {
            var points = _curves.SelectMany(c => c.Tessellate()).ToList();
            if (points.Count < 3)
                return null;

            // Newell's method
            var nx = 0.0;
            var ny = 0.0;
            var nz = 0.0;
            for (var i = 0; i < points.Count; i++)
            {
                var p = points[i];
                var q = points[(i + 1) % points.Count];
                nx += (p.Y - q.Y) * (p.Z + q.Z);
                ny += (p.Z - q.Z) * (p.X + q.X);
                nz += (p.X - q.X) * (p.Y + q.Y);
            }

            var normal = new XYZ(nx, ny, nz);
            if (normal.GetLength() < 1e-12)
            {
                // an open straight run: any plane through it
                var dir = (points[points.Count - 1] - points[0]).Normalize();
                normal = Math.Abs(dir.Z) > 0.9 ? dir.CrossProduct(XYZ.BasisX) : dir.CrossProduct(XYZ.BasisZ);
            }

            normal = normal.Normalize();
            if (points.Any(p => Math.Abs((p - points[0]).DotProduct(normal)) > 1e-6))
                return null;
            var x = _curves.Count > 0 && _curves[0] is Line l ? l.Direction : (points[1] - points[0]).Normalize();
            return Plane.CreateByOriginAndBasis(points[0], x, normal.CrossProduct(x));
        }

        public bool IsRectangular(Plane plane)
        {
            if (_curves.Count != 4 || _curves.Any(c => !(c is Line)) || IsOpen())
                return false;
            for (var i = 0; i < 4; i++)
            {
                var a = ((Line)_curves[i]).Direction;
                var b = ((Line)_curves[(i + 1) % 4]).Direction;
                if (Math.Abs(a.DotProduct(b)) > 1e-6 || Math.Abs(a.DotProduct(plane.Normal)) > 1e-6)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Nothing checks that the loop is rectangular, so a curve that is not a Line fails the
        /// cast. Revit instead throws InvalidOperationException for a loop that is not rectangular.
        /// </summary>
        public double GetRectangularWidth(Plane plane) =>
            _curves.OrderByDescending(c => Math.Abs(((Line)c).Direction.DotProduct(plane.XVec))).First().Length;

        public double GetRectangularHeight(Plane plane) =>
            _curves.OrderByDescending(c => Math.Abs(((Line)c).Direction.DotProduct(plane.YVec))).First().Length;

        public void Flip()
        {
            var reversed = _curves.Select(c => c.CreateReversed()).Reverse().ToList();
            _curves.Clear();
            _curves.AddRange(reversed);
        }

        public void Transform(Transform transform)
        {
            for (var i = 0; i < _curves.Count; i++)
                _curves[i] = _curves[i].CreateTransformed(transform);
        }

        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DoubleArray : System.Collections.Generic.IEnumerable<double>
    {
        private readonly List<double> _items = new List<double>();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public double get_Item(int index) => _items[index];

        public void Append(double item) => _items.Add(item);

        public System.Collections.Generic.IEnumerator<double> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CurveArray : System.Collections.Generic.IEnumerable<Curve>
    {
        private readonly List<Curve> _items = new List<Curve>();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public Curve get_Item(int index) => _items[index];

        [System.Runtime.CompilerServices.IndexerName("ItemAt")]
        public Curve this[int index] => _items[index];

        public void Append(Curve curve) => _items.Add(curve);

        public void Insert(Curve curve, int index) => _items.Insert(index, curve);

        public void Clear() => _items.Clear();

        public System.Collections.Generic.IEnumerator<Curve> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        internal IEnumerable<Curve> Items => _items;
    }

    public class CurveArrArray : System.Collections.Generic.IEnumerable<CurveArray>
    {
        private readonly List<CurveArray> _items = new List<CurveArray>();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public CurveArray get_Item(int index) => _items[index];

        [System.Runtime.CompilerServices.IndexerName("ItemAt")]
        public CurveArray this[int index] => _items[index];

        public void Append(CurveArray curves) => _items.Add(curves);

        public System.Collections.Generic.IEnumerator<CurveArray> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
