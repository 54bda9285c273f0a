// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): points, vectors, matrices, planes and tolerances with real math.
#if NANOCAD
namespace Teigha.Geometry
#else
namespace Autodesk.AutoCAD.Geometry
#endif
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>Tolerance of point and vector comparisons.</summary>
    public struct Tolerance
    {
        public Tolerance(double equalVector, double equalPoint)
        {
            EqualVector = equalVector;
            EqualPoint = equalPoint;
        }

        public double EqualVector { get; }

        public double EqualPoint { get; }

        public static Tolerance Global { get; set; } = new Tolerance(1e-12, 1e-10);
    }

    public struct Point2d : IEquatable<Point2d>
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Point2d(double[] xy) : this(xy[0], xy[1]) { }

        public double X { get; }

        public double Y { get; }

        public double this[int i] => i == 0 ? X : Y;

        public static Point2d Origin => new Point2d(0, 0);

        public double DistanceTo(Point2d p) => GetVectorTo(p).Length;

        public double GetDistanceTo(Point2d p) => DistanceTo(p);

        public Vector2d GetVectorTo(Point2d p) => new Vector2d(p.X - X, p.Y - Y);

        public Point2d Add(Vector2d v) => this + v;

        public Point2d Subtract(Vector2d v) => this - v;

        public Point2d TransformBy(Matrix2d m) => m.Apply(this);

        public Point2d RotateBy(double angle, Point2d center) => center + (this - center).RotateBy(angle);

        public bool IsEqualTo(Point2d p) => IsEqualTo(p, Tolerance.Global);

        public bool IsEqualTo(Point2d p, Tolerance tol) => DistanceTo(p) <= tol.EqualPoint;

        public double[] ToArray() => new[] { X, Y };

        public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.X + v.X, p.Y + v.Y);

        public static Point2d operator -(Point2d p, Vector2d v) => new Point2d(p.X - v.X, p.Y - v.Y);

        public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);

        public static bool operator ==(Point2d a, Point2d b) => a.IsEqualTo(b);

        public static bool operator !=(Point2d a, Point2d b) => !a.IsEqualTo(b);

        public bool Equals(Point2d other) => X.Equals(other.X) && Y.Equals(other.Y);

        public override bool Equals(object obj) => obj is Point2d p && IsEqualTo(p);

        public override int GetHashCode() => HashCode.Combine(X, Y);

        public override string ToString() => "(" + Fmt.D(X) + "," + Fmt.D(Y) + ")";
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }

        public static Vector2d XAxis => new Vector2d(1, 0);

        public static Vector2d YAxis => new Vector2d(0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y);

        /// <summary>Angle from the X axis, 0 to 2π.</summary>
        public double Angle => Fmt.Norm(Math.Atan2(Y, X));

        public Vector2d GetNormal() => Length == 0 ? this : this / Length;

        public Vector2d Negate() => new Vector2d(-X, -Y);

        public double DotProduct(Vector2d v) => X * v.X + Y * v.Y;

        public double GetAngleTo(Vector2d v) => Math.Acos(Math.Max(-1, Math.Min(1, GetNormal().DotProduct(v.GetNormal()))));

        public Vector2d RotateBy(double angle) =>
            new Vector2d(X * Math.Cos(angle) - Y * Math.Sin(angle), X * Math.Sin(angle) + Y * Math.Cos(angle));

        public Vector2d GetPerpendicularVector() => new Vector2d(-Y, X);

        public bool IsZeroLength() => Length <= Tolerance.Global.EqualVector;

        public bool IsParallelTo(Vector2d v) => IsParallelTo(v, Tolerance.Global);

        public bool IsParallelTo(Vector2d v, Tolerance tol) =>
            Math.Abs(GetNormal().X * v.GetNormal().Y - GetNormal().Y * v.GetNormal().X) <= tol.EqualVector;

        public bool IsEqualTo(Vector2d v) => (this - v).Length <= Tolerance.Global.EqualVector;

        public Vector3d Convert3d() => new Vector3d(X, Y, 0);

        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.X + b.X, a.Y + b.Y);

        public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);

        public static Vector2d operator -(Vector2d a) => a.Negate();

        public static Vector2d operator *(Vector2d a, double k) => new Vector2d(a.X * k, a.Y * k);

        public static Vector2d operator *(double k, Vector2d a) => a * k;

        public static Vector2d operator /(Vector2d a, double k) => new Vector2d(a.X / k, a.Y / k);

        public override string ToString() => "(" + Fmt.D(X) + "," + Fmt.D(Y) + ")";
    }

    public struct Point3d : IEquatable<Point3d>
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Point3d(double[] xyz) : this(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0) { }

        /// <summary>The point of the plane with the plane's coordinates (x, y).</summary>
        public Point3d(Plane plane, Point2d p) : this()
        {
            var cs = plane.GetCoordinateSystem();
            var r = cs.Origin + cs.Xaxis * p.X + cs.Yaxis * p.Y;
            X = r.X;
            Y = r.Y;
            Z = r.Z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;

        public static Point3d Origin => new Point3d(0, 0, 0);

        public double DistanceTo(Point3d p) => GetVectorTo(p).Length;

        public Vector3d GetVectorTo(Point3d p) => new Vector3d(p.X - X, p.Y - Y, p.Z - Z);

        public Point3d Add(Vector3d v) => this + v;

        public Point3d Subtract(Vector3d v) => this - v;

        public Point3d MultiplyBy(double k) => new Point3d(X * k, Y * k, Z * k);

        public Point3d DivideBy(double k) => new Point3d(X / k, Y / k, Z / k);

        public Point3d TransformBy(Matrix3d m) => m.Apply(this);

        public Point3d RotateBy(double angle, Vector3d axis, Point3d center) => TransformBy(Matrix3d.Rotation(angle, axis, center));

        public Point3d ScaleBy(double factor, Point3d center) => center + (this - center) * factor;

        public Point3d Mirror(Plane plane) => TransformBy(Matrix3d.Mirroring(plane));

        /// <summary>The point in the plane's own coordinates.</summary>
        public Point2d Convert2d(Plane plane)
        {
            var cs = plane.GetCoordinateSystem();
            var v = this - cs.Origin;
            return new Point2d(v.DotProduct(cs.Xaxis), v.DotProduct(cs.Yaxis));
        }

        /// <summary>Projection onto the plane along its normal.</summary>
        public Point3d OrthoProject(Plane plane)
        {
            var n = plane.Normal;
            return this - n * (this - plane.PointOnPlane).DotProduct(n);
        }

        /// <summary>Projection onto the plane along a direction.</summary>
        public Point3d Project(Plane plane, Vector3d direction)
        {
            var n = plane.Normal;
            var d = direction.DotProduct(n);
            if (Math.Abs(d) < 1e-12)
                return OrthoProject(plane);
            return this - direction * ((this - plane.PointOnPlane).DotProduct(n) / d);
        }

        public bool IsEqualTo(Point3d p) => IsEqualTo(p, Tolerance.Global);

        public bool IsEqualTo(Point3d p, Tolerance tol) => DistanceTo(p) <= tol.EqualPoint;

        public double[] ToArray() => new[] { X, Y, Z };

        public Vector3d GetAsVector() => new Vector3d(X, Y, Z);

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);

        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Point3d operator *(Matrix3d m, Point3d p) => m.Apply(p);

        public static bool operator ==(Point3d a, Point3d b) => a.IsEqualTo(b);

        public static bool operator !=(Point3d a, Point3d b) => !a.IsEqualTo(b);

        public bool Equals(Point3d other) => X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);

        public override bool Equals(object obj) => obj is Point3d p && IsEqualTo(p);

        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

        public override string ToString() => "(" + Fmt.D(X) + "," + Fmt.D(Y) + "," + Fmt.D(Z) + ")";
    }

    public struct Vector3d : IEquatable<Vector3d>
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3d(double[] xyz) : this(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0) { }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);

        public static Vector3d YAxis => new Vector3d(0, 1, 0);

        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public double LengthSqrd => X * X + Y * Y + Z * Z;

        public Vector3d GetNormal() => Length == 0 ? this : this / Length;

        public Vector3d GetNormal(Tolerance tol) => GetNormal();

        public Vector3d Negate() => new Vector3d(-X, -Y, -Z);

        public Vector3d MultiplyBy(double k) => this * k;

        public Vector3d DivideBy(double k) => this / k;

        public Vector3d Add(Vector3d v) => this + v;

        public Vector3d Subtract(Vector3d v) => this - v;

        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;

        public Vector3d CrossProduct(Vector3d v) =>
            new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        /// <summary>Angle between the vectors, 0 to π.</summary>
        public double GetAngleTo(Vector3d v)
        {
            var a = GetNormal();
            var b = v.GetNormal();
            return Math.Atan2(a.CrossProduct(b).Length, a.DotProduct(b));
        }

        /// <summary>Angle from this vector to v, counter-clockwise about the reference vector, 0 to 2π.</summary>
        public double GetAngleTo(Vector3d v, Vector3d reference)
        {
            var angle = GetAngleTo(v);
            return CrossProduct(v).DotProduct(reference) < 0 ? 2 * Math.PI - angle : angle;
        }

        /// <summary>Angle of the vector's projection on the plane, measured from the plane's X axis, 0 to 2π.</summary>
        public double AngleOnPlane(Plane plane)
        {
            var cs = plane.GetCoordinateSystem();
            return Fmt.Norm(Math.Atan2(DotProduct(cs.Yaxis), DotProduct(cs.Xaxis)));
        }

        public Vector2d Convert2d(Plane plane)
        {
            var cs = plane.GetCoordinateSystem();
            return new Vector2d(DotProduct(cs.Xaxis), DotProduct(cs.Yaxis));
        }

        public Vector3d OrthoProject(Plane plane) => this - plane.Normal * DotProduct(plane.Normal);

        /// <summary>A unit vector perpendicular to this one (the X axis of the plane whose normal this is).</summary>
        public Vector3d GetPerpendicularVector() => Plane.ArbitraryXAxis(GetNormal());

        public Vector3d RotateBy(double angle, Vector3d axis) => TransformBy(Matrix3d.Rotation(angle, axis, Point3d.Origin));

        public Vector3d TransformBy(Matrix3d m) => m.Apply(this);

        public bool IsZeroLength() => IsZeroLength(Tolerance.Global);

        public bool IsZeroLength(Tolerance tol) => Length <= tol.EqualVector;

        public bool IsUnitLength() => Math.Abs(Length - 1) <= Tolerance.Global.EqualVector;

        public bool IsParallelTo(Vector3d v) => IsParallelTo(v, Tolerance.Global);

        public bool IsParallelTo(Vector3d v, Tolerance tol) =>
            GetNormal().CrossProduct(v.GetNormal()).Length <= Math.Max(tol.EqualVector, 1e-12);

        public bool IsCodirectionalTo(Vector3d v) => IsCodirectionalTo(v, Tolerance.Global);

        public bool IsCodirectionalTo(Vector3d v, Tolerance tol) => IsParallelTo(v, tol) && DotProduct(v) > 0;

        public bool IsPerpendicularTo(Vector3d v) => IsPerpendicularTo(v, Tolerance.Global);

        public bool IsPerpendicularTo(Vector3d v, Tolerance tol) =>
            Math.Abs(GetNormal().DotProduct(v.GetNormal())) <= Math.Max(tol.EqualVector, 1e-12);

        public bool IsEqualTo(Vector3d v) => IsEqualTo(v, Tolerance.Global);

        public bool IsEqualTo(Vector3d v, Tolerance tol) => (this - v).Length <= Math.Max(tol.EqualVector, 1e-12);

        public double[] ToArray() => new[] { X, Y, Z };

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Vector3d operator -(Vector3d a) => a.Negate();

        public static Vector3d operator *(Vector3d a, double k) => new Vector3d(a.X * k, a.Y * k, a.Z * k);

        public static Vector3d operator *(double k, Vector3d a) => a * k;

        public static Vector3d operator *(Matrix3d m, Vector3d v) => m.Apply(v);

        public static Vector3d operator /(Vector3d a, double k) => new Vector3d(a.X / k, a.Y / k, a.Z / k);

        public static bool operator ==(Vector3d a, Vector3d b) => a.IsEqualTo(b);

        public static bool operator !=(Vector3d a, Vector3d b) => !a.IsEqualTo(b);

        public bool Equals(Vector3d other) => X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);

        public override bool Equals(object obj) => obj is Vector3d v && IsEqualTo(v);

        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

        public override string ToString() => "(" + Fmt.D(X) + "," + Fmt.D(Y) + "," + Fmt.D(Z) + ")";
    }

    public struct Scale3d
    {
        public Scale3d(double factor) : this(factor, factor, factor) { }

        public Scale3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public override string ToString() => "(" + Fmt.D(X) + "," + Fmt.D(Y) + "," + Fmt.D(Z) + ")";
    }

    /// <summary>A coordinate system: origin and three axes.</summary>
    public struct CoordinateSystem3d
    {
        public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis)
        {
            Origin = origin;
            Xaxis = xAxis;
            Yaxis = yAxis;
        }

        public Point3d Origin { get; }

        public Vector3d Xaxis { get; }

        public Vector3d Yaxis { get; }

        public Vector3d Zaxis => Xaxis.CrossProduct(Yaxis).GetNormal();
    }

    /// <summary>A plane through a point, with a normal; its in-plane axes follow the arbitrary axis rule of the DXF format.</summary>
    public class Plane
    {
        public Plane()
            : this(Point3d.Origin, Vector3d.ZAxis)
        {
        }

        public Plane(Point3d origin, Vector3d normal)
        {
            PointOnPlane = origin;
            Normal = normal.GetNormal();
            XAxis = ArbitraryXAxis(Normal);
        }

        public Plane(Point3d origin, Vector3d uAxis, Vector3d vAxis)
        {
            PointOnPlane = origin;
            Normal = uAxis.CrossProduct(vAxis).GetNormal();
            XAxis = uAxis.GetNormal();
        }

        public Point3d PointOnPlane { get; }

        public Vector3d Normal { get; }

        private Vector3d XAxis { get; }

        public CoordinateSystem3d GetCoordinateSystem() =>
            new CoordinateSystem3d(PointOnPlane, XAxis, Normal.CrossProduct(XAxis).GetNormal());

        public double DistanceTo(Point3d p) => Math.Abs((p - PointOnPlane).DotProduct(Normal));

        public Point3d ClosestPointTo(Point3d p) => p.OrthoProject(this);

        /// <summary>X axis of a plane with this normal (the DXF arbitrary axis algorithm).</summary>
        internal static Vector3d ArbitraryXAxis(Vector3d normal)
        {
            var n = normal.GetNormal();
            var ax = Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64
                ? Vector3d.YAxis.CrossProduct(n)
                : Vector3d.ZAxis.CrossProduct(n);
            return ax.GetNormal();
        }
    }

    /// <summary>A 2D affine transform (3x3).</summary>
    public struct Matrix2d
    {
        private readonly double[] _m;

        internal Matrix2d(double[] m)
        {
            _m = m;
        }

        public static Matrix2d Identity => new Matrix2d(new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 });

        public static Matrix2d Displacement(Vector2d v) => new Matrix2d(new double[] { 1, 0, v.X, 0, 1, v.Y, 0, 0, 1 });

        public static Matrix2d Rotation(double angle, Point2d center)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Matrix2d(new[] { c, -s, center.X - c * center.X + s * center.Y, s, c, center.Y - s * center.X - c * center.Y, 0, 0, 1 });
        }

        internal Point2d Apply(Point2d p)
        {
            var m = _m ?? Identity._m;
            return new Point2d(m[0] * p.X + m[1] * p.Y + m[2], m[3] * p.X + m[4] * p.Y + m[5]);
        }
    }

    /// <summary>A 3D affine transform (4x4, row-major, acting on column vectors).</summary>
    public struct Matrix3d : IEquatable<Matrix3d>
    {
        private readonly double[] _m;

        public Matrix3d(double[] values)
        {
            if (values == null || values.Length != 16)
                throw new ArgumentException("16 values expected");
            _m = (double[])values.Clone();
        }

        private double[] M => _m ?? IdentityValues;

        private static readonly double[] IdentityValues = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        public double this[int row, int column] => M[row * 4 + column];

        public static Matrix3d Identity => new Matrix3d(IdentityValues);

        public Vector3d Translation => new Vector3d(M[3], M[7], M[11]);

        public CoordinateSystem3d CoordinateSystem3d =>
            new CoordinateSystem3d(Point3d.Origin.TransformBy(this), Vector3d.XAxis.TransformBy(this), Vector3d.YAxis.TransformBy(this));

        public bool IsUniscaledOrtho() => Math.Abs(Math.Abs(Determinant()) - 1) < 1e-9;

        public double GetScale() => Math.Pow(Math.Abs(Determinant()), 1.0 / 3);

        public double[] ToArray() => (double[])M.Clone();

        public double Determinant()
        {
            var m = M;
            return m[0] * (m[5] * m[10] - m[6] * m[9]) - m[1] * (m[4] * m[10] - m[6] * m[8]) + m[2] * (m[4] * m[9] - m[5] * m[8]);
        }

        public static Matrix3d Displacement(Vector3d v) =>
            new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        public static Matrix3d Scaling(double factor, Point3d center) =>
            new Matrix3d(new double[]
            {
                factor, 0, 0, center.X * (1 - factor),
                0, factor, 0, center.Y * (1 - factor),
                0, 0, factor, center.Z * (1 - factor),
                0, 0, 0, 1
            });

        /// <summary>Rotation by the angle (counter-clockwise looking against the axis) about the axis through the center.</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            var u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double x = u.X, y = u.Y, z = u.Z;
            var r = new double[]
            {
                t * x * x + c, t * x * y - s * z, t * x * z + s * y, 0,
                t * x * y + s * z, t * y * y + c, t * y * z - s * x, 0,
                t * x * z - s * y, t * y * z + s * x, t * z * z + c, 0,
                0, 0, 0, 1
            };
            var rot = new Matrix3d(r);
            return Displacement(center.GetAsVector()) * rot * Displacement(center.GetAsVector().Negate());
        }

        /// <summary>Reflection in the plane.</summary>
        public static Matrix3d Mirroring(Plane plane)
        {
            var n = plane.Normal;
            var d = plane.PointOnPlane.GetAsVector().DotProduct(n);
            return new Matrix3d(new double[]
            {
                1 - 2 * n.X * n.X, -2 * n.X * n.Y, -2 * n.X * n.Z, 2 * d * n.X,
                -2 * n.Y * n.X, 1 - 2 * n.Y * n.Y, -2 * n.Y * n.Z, 2 * d * n.Y,
                -2 * n.Z * n.X, -2 * n.Z * n.Y, 1 - 2 * n.Z * n.Z, 2 * d * n.Z,
                0, 0, 0, 1
            });
        }

        /// <summary>Reflection through a point.</summary>
        public static Matrix3d Mirroring(Point3d point) => Scaling(-1, point);

        /// <summary>Projection onto the plane along the direction.</summary>
        public static Matrix3d Projection(Plane plane, Vector3d direction)
        {
            var n = plane.Normal;
            var dn = direction.DotProduct(n);
            var d = plane.PointOnPlane.GetAsVector().DotProduct(n);
            double[] r = new double[16];
            var dir = new[] { direction.X, direction.Y, direction.Z };
            var nn = new[] { n.X, n.Y, n.Z };
            for (var i = 0; i < 3; i++)
            {
                for (var j = 0; j < 3; j++)
                    r[i * 4 + j] = (i == j ? 1 : 0) - dir[i] * nn[j] / dn;
                r[i * 4 + 3] = dir[i] * d / dn;
            }

            r[15] = 1;
            return new Matrix3d(r);
        }

        /// <summary>The transform that carries the first coordinate system onto the second.</summary>
        public static Matrix3d AlignCoordinateSystem(
            Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis,
            Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis)
        {
            var from = Basis(fromOrigin, fromXAxis, fromYAxis, fromZAxis);
            var to = Basis(toOrigin, toXAxis, toYAxis, toZAxis);
            return to * from.Inverse();
        }

        /// <summary>World to the plane's coordinates.</summary>
        public static Matrix3d WorldToPlane(Plane plane) => PlaneToWorld(plane).Inverse();

        public static Matrix3d WorldToPlane(Vector3d normal) => WorldToPlane(new Plane(Point3d.Origin, normal));

        /// <summary>The plane's coordinates to world.</summary>
        public static Matrix3d PlaneToWorld(Plane plane)
        {
            var cs = plane.GetCoordinateSystem();
            return Basis(cs.Origin, cs.Xaxis, cs.Yaxis, cs.Zaxis);
        }

        public static Matrix3d PlaneToWorld(Vector3d normal) => PlaneToWorld(new Plane(Point3d.Origin, normal));

        private static Matrix3d Basis(Point3d o, Vector3d x, Vector3d y, Vector3d z) =>
            new Matrix3d(new double[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });

        public Matrix3d Inverse()
        {
            var m = M;
            var a = new double[4, 8];
            for (var i = 0; i < 4; i++)
            {
                for (var j = 0; j < 4; j++)
                    a[i, j] = m[i * 4 + j];
                a[i, i + 4] = 1;
            }

            for (var c = 0; c < 4; c++)
            {
                var p = c;
                for (var r = c + 1; r < 4; r++)
                {
                    if (Math.Abs(a[r, c]) > Math.Abs(a[p, c]))
                        p = r;
                }

                if (Math.Abs(a[p, c]) < 1e-300)
                    throw new InvalidOperationException("Singular matrix");
                for (var j = 0; j < 8; j++)
                    (a[c, j], a[p, j]) = (a[p, j], a[c, j]);
                var d = a[c, c];
                for (var j = 0; j < 8; j++)
                    a[c, j] /= d;
                for (var r = 0; r < 4; r++)
                {
                    if (r == c)
                        continue;
                    var f = a[r, c];
                    for (var j = 0; j < 8; j++)
                        a[r, j] -= f * a[c, j];
                }
            }

            var res = new double[16];
            for (var i = 0; i < 4; i++)
            {
                for (var j = 0; j < 4; j++)
                    res[i * 4 + j] = a[i, j + 4];
            }

            return new Matrix3d(res);
        }

        /// <summary>this × m: m is applied first.</summary>
        public Matrix3d PostMultiplyBy(Matrix3d m) => this * m;

        /// <summary>m × this: m is applied after.</summary>
        public Matrix3d PreMultiplyBy(Matrix3d m) => m * this;

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var x = a.M;
            var y = b.M;
            var r = new double[16];
            for (var i = 0; i < 4; i++)
            {
                for (var j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (var k = 0; k < 4; k++)
                        s += x[i * 4 + k] * y[k * 4 + j];
                    r[i * 4 + j] = s;
                }
            }

            return new Matrix3d(r);
        }

        public static bool operator ==(Matrix3d a, Matrix3d b) => a.Equals(b);

        public static bool operator !=(Matrix3d a, Matrix3d b) => !a.Equals(b);

        public bool Equals(Matrix3d other)
        {
            for (var i = 0; i < 16; i++)
            {
                if (Math.Abs(M[i] - other.M[i]) > 1e-12)
                    return false;
            }

            return true;
        }

        public bool IsEqualTo(Matrix3d other) => Equals(other);

        public override bool Equals(object obj) => obj is Matrix3d m && Equals(m);

        public override int GetHashCode() => 0;

        internal Point3d Apply(Point3d p)
        {
            var m = M;
            return new Point3d(
                m[0] * p.X + m[1] * p.Y + m[2] * p.Z + m[3],
                m[4] * p.X + m[5] * p.Y + m[6] * p.Z + m[7],
                m[8] * p.X + m[9] * p.Y + m[10] * p.Z + m[11]);
        }

        internal Vector3d Apply(Vector3d v)
        {
            var m = M;
            return new Vector3d(
                m[0] * v.X + m[1] * v.Y + m[2] * v.Z,
                m[4] * v.X + m[5] * v.Y + m[6] * v.Z,
                m[8] * v.X + m[9] * v.Y + m[10] * v.Z);
        }

        public override string ToString() => "(" + string.Join(",", M.Select(Fmt.D)) + ")";
    }

    public class Point3dCollection : IList<Point3d>, IList
    {
        private readonly List<Point3d> _items = new List<Point3d>();

        public Point3dCollection() { }

        public Point3dCollection(Point3d[] points) => _items.AddRange(points);

        public int Count => _items.Count;

        public bool IsReadOnly => false;

        public bool IsFixedSize => false;

        public bool IsSynchronized => false;

        public object SyncRoot => this;

        public Point3d this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        object IList.this[int index]
        {
            get => _items[index];
            set => _items[index] = (Point3d)value;
        }

        public int Add(Point3d p)
        {
            _items.Add(p);
            return _items.Count - 1;
        }

        void ICollection<Point3d>.Add(Point3d p) => _items.Add(p);

        int IList.Add(object value) => Add((Point3d)value);

        public void Clear() => _items.Clear();

        public bool Contains(Point3d p) => _items.Contains(p);

        bool IList.Contains(object value) => value is Point3d p && Contains(p);

        public int IndexOf(Point3d p) => _items.IndexOf(p);

        int IList.IndexOf(object value) => value is Point3d p ? IndexOf(p) : -1;

        public void Insert(int index, Point3d p) => _items.Insert(index, p);

        void IList.Insert(int index, object value) => Insert(index, (Point3d)value);

        public bool Remove(Point3d p) => _items.Remove(p);

        void IList.Remove(object value) => Remove((Point3d)value);

        public void RemoveAt(int index) => _items.RemoveAt(index);

        public void CopyTo(Point3d[] array, int index) => _items.CopyTo(array, index);

        void ICollection.CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);

        public IEnumerator<Point3d> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    public class Point2dCollection : List<Point2d>
    {
        public Point2dCollection() { }

        public Point2dCollection(Point2d[] points) : base(points) { }
    }

    public class IntegerCollection : List<int>
    {
        public IntegerCollection() { }

        public IntegerCollection(int[] values) : base(values) { }
    }

    /// <summary>Number formatting and angle helpers of the stand-in.</summary>
    internal static class Fmt
    {
        public static string D(double v) => v.ToString("0.######", CultureInfo.InvariantCulture);

        public static double Norm(double angle)
        {
            var a = angle % (2 * Math.PI);
            if (a < 0)
                a += 2 * Math.PI;
            if (a >= 2 * Math.PI - 1e-15)
                a = 0;
            return a;
        }
    }
}
