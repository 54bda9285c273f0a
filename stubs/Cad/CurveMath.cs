// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): the line and arc pieces that curves are made of, with their lengths, projections, intersections and offsets.
#if NANOCAD
namespace Teigha.DatabaseServices
#else
namespace Autodesk.AutoCAD.DatabaseServices
#endif
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
#if NANOCAD
    using Teigha.Geometry;
#else
    using Autodesk.AutoCAD.Geometry;
#endif

    /// <summary>A straight or circular piece of a curve, measured by the distance s from its start.</summary>
    internal abstract class Seg
    {
        public const double Eps = 1e-9;

        public abstract Point3d Start { get; }

        public abstract Point3d End { get; }

        public abstract double Length { get; }

        public abstract Point3d PointAt(double s);

        /// <summary>Unit tangent at s.</summary>
        public abstract Vector3d TangentAt(double s);

        /// <summary>The s of the nearest point (clamped to the piece unless extended).</summary>
        public abstract double Project(Point3d p, bool extend);

        public abstract Seg Transform(Matrix3d m);

        /// <summary>The piece moved sideways by d: to the right of its direction when looking down the normal.</summary>
        public abstract Seg Offset(double d, Vector3d normal);

        public abstract Seg Reverse();

        /// <summary>The part of the piece between s0 and s1.</summary>
        public abstract Seg Sub(double s0, double s1);

        public abstract void AddExtents(ref Point3d min, ref Point3d max);

        public static void Grow(ref Point3d min, ref Point3d max, Point3d p)
        {
            min = new Point3d(Math.Min(min.X, p.X), Math.Min(min.Y, p.Y), Math.Min(min.Z, p.Z));
            max = new Point3d(Math.Max(max.X, p.X), Math.Max(max.Y, p.Y), Math.Max(max.Z, p.Z));
        }

        /// <summary>Intersections of two pieces as pairs (s on this, s on other); extendThis/extendOther allow points beyond the piece.</summary>
        public static IEnumerable<(double, double)> Intersect(Seg a, Seg b, bool extendA, bool extendB)
        {
            var raw = new List<(double, double)>();
            if (a is LineSeg la && b is LineSeg lb)
                raw.AddRange(LineLine(la, lb));
            else if (a is LineSeg l1 && b is ArcSeg c1)
                raw.AddRange(LineArc(l1, c1));
            else if (a is ArcSeg c2 && b is LineSeg l2)
                raw.AddRange(LineArc(l2, c2).Select(t => (t.Item2, t.Item1)));
            else if (a is ArcSeg ca && b is ArcSeg cb)
                raw.AddRange(ArcArc(ca, cb));
            foreach (var (sa, sb) in raw)
            {
                if (!Within(a, sa, extendA) || !Within(b, sb, extendB))
                    continue;
                yield return (sa, sb);
            }
        }

        private static bool Within(Seg s, double v, bool extend)
        {
            if (double.IsNaN(v))
                return false;
            if (extend)
                return true;
            var tol = Math.Max(Eps, s.Length * 1e-9);
            return v >= -tol && v <= s.Length + tol;
        }

        private static IEnumerable<(double, double)> LineLine(LineSeg a, LineSeg b)
        {
            var d1 = a.Dir;
            var d2 = b.Dir;
            var r = a.P0 - b.P0;
            var n = d1.CrossProduct(d2);
            var nn = n.LengthSqrd;
            if (nn < 1e-24)
                yield break;
            // Closest points of the two lines; they meet when the points coincide.
            var t = (b.P0 - a.P0).CrossProduct(d2).DotProduct(n) / nn;
            var u = (b.P0 - a.P0).CrossProduct(d1).DotProduct(n) / nn;
            var pa = a.P0 + d1 * t;
            var pb = b.P0 + d2 * u;
            if (pa.DistanceTo(pb) > 1e-7 * Math.Max(1, Math.Max(a.Length, b.Length)))
                yield break;
            yield return (t, u);
        }

        private static IEnumerable<(double, double)> LineArc(LineSeg l, ArcSeg c)
        {
            var n = c.Normal;
            var dn = l.Dir.DotProduct(n);
            var h = (l.P0 - c.Center).DotProduct(n);
            if (Math.Abs(dn) < 1e-12)
            {
                if (Math.Abs(h) > 1e-7)
                    yield break;
                // In the plane: |P0 + t·d − C|² = r².
                var w = l.P0 - c.Center;
                var b = w.DotProduct(l.Dir);
                var cc = w.LengthSqrd - c.Radius * c.Radius;
                var disc = b * b - cc;
                var tol = 1e-9 * Math.Max(1, c.Radius * c.Radius);
                if (disc < -tol)
                    yield break;
                if (Math.Abs(disc) <= tol)
                {
                    var t = -b;
                    yield return (t, c.SOf(l.P0 + l.Dir * t));
                    yield break;
                }

                var sq = Math.Sqrt(disc);
                foreach (var t in new[] { -b - sq, -b + sq })
                    yield return (t, c.SOf(l.P0 + l.Dir * t));
            }
            else
            {
                var t = -h / dn;
                var p = l.P0 + l.Dir * t;
                if (Math.Abs(p.DistanceTo(c.Center) - c.Radius) < 1e-7 * Math.Max(1, c.Radius))
                    yield return (t, c.SOf(p));
            }
        }

        private static IEnumerable<(double, double)> ArcArc(ArcSeg a, ArcSeg b)
        {
            if (!a.Normal.IsParallelTo(b.Normal) || Math.Abs((b.Center - a.Center).DotProduct(a.Normal)) > 1e-7)
                yield break;
            var plane = new Plane(a.Center, a.Normal);
            var c1 = a.Center.Convert2d(plane);
            var c2 = b.Center.Convert2d(plane);
            var d = c1.DistanceTo(c2);
            if (d < 1e-12)
                yield break;
            if (d > a.Radius + b.Radius + 1e-9 || d < Math.Abs(a.Radius - b.Radius) - 1e-9)
                yield break;
            var x = (d * d + a.Radius * a.Radius - b.Radius * b.Radius) / (2 * d);
            var y2 = a.Radius * a.Radius - x * x;
            var y = y2 <= 0 ? 0 : Math.Sqrt(y2);
            var ux = (c2 - c1) / d;
            var uy = ux.GetPerpendicularVector();
            var pts = y < 1e-9 ? new[] { c1 + ux * x } : new[] { c1 + ux * x + uy * y, c1 + ux * x - uy * y };
            foreach (var p2 in pts)
            {
                var p = new Point3d(plane, p2);
                yield return (a.SOf(p), b.SOf(p));
            }
        }
    }

    internal sealed class LineSeg : Seg
    {
        public LineSeg(Point3d p0, Point3d p1)
        {
            P0 = p0;
            P1 = p1;
        }

        public Point3d P0 { get; }

        public Point3d P1 { get; }

        public Vector3d Dir => P0.DistanceTo(P1) < 1e-300 ? Vector3d.XAxis : (P1 - P0).GetNormal();

        public override Point3d Start => P0;

        public override Point3d End => P1;

        public override double Length => P0.DistanceTo(P1);

        public override Point3d PointAt(double s) => P0 + Dir * s;

        public override Vector3d TangentAt(double s) => Dir;

        public override double Project(Point3d p, bool extend)
        {
            var s = (p - P0).DotProduct(Dir);
            return extend ? s : Math.Max(0, Math.Min(Length, s));
        }

        public override Seg Transform(Matrix3d m) => new LineSeg(P0.TransformBy(m), P1.TransformBy(m));

        public override Seg Offset(double d, Vector3d normal)
        {
            var side = Dir.CrossProduct(normal).GetNormal() * d;
            return new LineSeg(P0 + side, P1 + side);
        }

        public override Seg Reverse() => new LineSeg(P1, P0);

        public override Seg Sub(double s0, double s1) => new LineSeg(PointAt(s0), PointAt(s1));

        public override void AddExtents(ref Point3d min, ref Point3d max)
        {
            Grow(ref min, ref max, P0);
            Grow(ref min, ref max, P1);
        }
    }

    /// <summary>An arc turning counter-clockwise about its normal from the start angle through the sweep.</summary>
    internal sealed class ArcSeg : Seg
    {
        public ArcSeg(Point3d center, double radius, Vector3d normal, Vector3d xAxis, double startAngle, double sweep)
        {
            Center = center;
            Radius = radius;
            Normal = normal.GetNormal();
            XAxis = xAxis.GetNormal();
            StartAngle = startAngle;
            Sweep = sweep;
        }

        /// <summary>An arc in the plane of the normal whose angles are measured from the plane's own X axis.</summary>
        public static ArcSeg InPlane(Point3d center, double radius, Vector3d normal, double startAngle, double sweep) =>
            new ArcSeg(center, radius, normal, new Plane(Point3d.Origin, normal).GetCoordinateSystem().Xaxis, startAngle, sweep);

        /// <summary>The arc from p0 to p1 with a polyline bulge (tan of a quarter of the included angle, positive counter-clockwise about the normal).</summary>
        public static Seg FromBulge(Point3d p0, Point3d p1, double bulge, Vector3d normal)
        {
            if (Math.Abs(bulge) < 1e-12 || p0.DistanceTo(p1) < 1e-12)
                return new LineSeg(p0, p1);
            var n = bulge > 0 ? normal.GetNormal() : normal.GetNormal().Negate();
            var b = Math.Abs(bulge);
            var sweep = 4 * Math.Atan(b);
            var chord = p0.DistanceTo(p1);
            var radius = chord / (2 * Math.Sin(sweep / 2));
            var mid = p0 + (p1 - p0) / 2;
            var toCenter = n.CrossProduct(p1 - p0).GetNormal();
            var dist = radius * Math.Cos(sweep / 2);
            var center = mid + toCenter * dist;
            var x = (p0 - center).GetNormal();
            return new ArcSeg(center, radius, n, x, 0, sweep);
        }

        public Point3d Center { get; }

        public double Radius { get; }

        public Vector3d Normal { get; }

        public Vector3d XAxis { get; }

        public Vector3d YAxis => Normal.CrossProduct(XAxis).GetNormal();

        public double StartAngle { get; }

        public double Sweep { get; }

        public override Point3d Start => PointAtAngle(StartAngle);

        public override Point3d End => PointAtAngle(StartAngle + Sweep);

        public override double Length => Radius * Sweep;

        public Point3d PointAtAngle(double a) => Center + XAxis * (Radius * Math.Cos(a)) + YAxis * (Radius * Math.Sin(a));

        public double AngleOf(Point3d p)
        {
            var v = p - Center;
            return Math.Atan2(v.DotProduct(YAxis), v.DotProduct(XAxis));
        }

        /// <summary>The s of a point on the arc's circle, the angle taken nearest to the arc.</summary>
        public double SOf(Point3d p)
        {
            var a = AngleOf(p) - StartAngle;
            a %= 2 * Math.PI;
            if (a < 0)
                a += 2 * Math.PI;
            // Angles past the end are taken as before the start when that is nearer.
            if (a > Sweep + 1e-12 && (2 * Math.PI - a) < (a - Sweep))
                a -= 2 * Math.PI;
            return a * Radius;
        }

        public override Point3d PointAt(double s) => PointAtAngle(StartAngle + s / Radius);

        public override Vector3d TangentAt(double s)
        {
            var a = StartAngle + s / Radius;
            return (XAxis * -Math.Sin(a) + YAxis * Math.Cos(a)).GetNormal();
        }

        public override double Project(Point3d p, bool extend)
        {
            var q = p - Normal * (p - Center).DotProduct(Normal);
            if (q.DistanceTo(Center) < 1e-12)
                return 0;
            var s = SOf(q);
            if (extend)
                return s;
            if (s >= 0 && s <= Length)
                return s;
            return p.DistanceTo(Start) <= p.DistanceTo(End) ? 0 : Length;
        }

        public override Seg Transform(Matrix3d m)
        {
            var c = Center.TransformBy(m);
            var x = XAxis.TransformBy(m);
            var y = YAxis.TransformBy(m);
            var r = Radius * x.Length;
            var n = x.CrossProduct(y).GetNormal();
            return new ArcSeg(c, r, n, x, StartAngle, Sweep);
        }

        /// <summary>Right of a counter-clockwise arc is outside: the radius grows by d.</summary>
        public override Seg Offset(double d, Vector3d normal)
        {
            var sign = Normal.DotProduct(normal) >= 0 ? 1 : -1;
            var r = Radius + sign * d;
            if (r <= 1e-10)
                return null;
            return new ArcSeg(Center, r, Normal, XAxis, StartAngle, Sweep);
        }

        public override Seg Reverse() => new ArcSeg(Center, Radius, Normal.Negate(), XAxis, -(StartAngle + Sweep), Sweep);

        public override Seg Sub(double s0, double s1) =>
            new ArcSeg(Center, Radius, Normal, XAxis, StartAngle + s0 / Radius, (s1 - s0) / Radius);

        public override void AddExtents(ref Point3d min, ref Point3d max)
        {
            Grow(ref min, ref max, Start);
            Grow(ref min, ref max, End);
            // Extremes along each world axis, where they fall inside the sweep.
            var axes = new[] { Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis };
            foreach (var axis in axes)
            {
                var a = XAxis.DotProduct(axis);
                var b = YAxis.DotProduct(axis);
                if (Math.Abs(a) < 1e-15 && Math.Abs(b) < 1e-15)
                    continue;
                var theta = Math.Atan2(b, a);
                foreach (var t in new[] { theta, theta + Math.PI })
                {
                    var rel = (t - StartAngle) % (2 * Math.PI);
                    if (rel < 0)
                        rel += 2 * Math.PI;
                    if (rel <= Sweep)
                        Grow(ref min, ref max, PointAtAngle(t));
                }
            }
        }

        public double Bulge(Vector3d normal) => Math.Tan(Sweep / 4) * (Normal.DotProduct(normal) >= 0 ? 1 : -1);
    }

    /// <summary>Operations on chains of pieces: the geometry of a curve.</summary>
    internal static class Chain
    {
        public static double Length(IReadOnlyList<Seg> segs) => segs.Sum(s => s.Length);

        /// <summary>The piece and the s on it at a distance from the chain's start.</summary>
        public static (int, double) Locate(IReadOnlyList<Seg> segs, double dist)
        {
            if (segs.Count == 0)
                return (-1, 0);
            var acc = 0.0;
            for (var i = 0; i < segs.Count; i++)
            {
                var l = segs[i].Length;
                if (dist <= acc + l || i == segs.Count - 1)
                    return (i, dist - acc);
                acc += l;
            }

            return (segs.Count - 1, segs[segs.Count - 1].Length);
        }

        /// <summary>The nearest point of the chain and its distance from the chain's start.</summary>
        public static (Point3d, double) Closest(IReadOnlyList<Seg> segs, Point3d p, bool extend)
        {
            var best = double.MaxValue;
            var bestPoint = Point3d.Origin;
            var bestDist = 0.0;
            var acc = 0.0;
            for (var i = 0; i < segs.Count; i++)
            {
                var ext = extend && (i == 0 || i == segs.Count - 1);
                var s = segs[i].Project(p, ext);
                if (ext)
                {
                    if (i == 0 && segs.Count > 1 && s > segs[i].Length)
                        s = segs[i].Length;
                    if (i == segs.Count - 1 && segs.Count > 1 && s < 0)
                        s = 0;
                }

                var q = segs[i].PointAt(s);
                var d = q.DistanceTo(p);
                if (d < best - 1e-12)
                {
                    best = d;
                    bestPoint = q;
                    bestDist = acc + s;
                }

                acc += segs[i].Length;
            }

            return (bestPoint, bestDist);
        }

        /// <summary>The distance from the chain's start of a point on the chain, or null when the point is off it.</summary>
        public static double? DistanceOf(IReadOnlyList<Seg> segs, Point3d p)
        {
            var (q, d) = Closest(segs, p, false);
            var tol = Math.Max(1e-6, 1e-9 * Length(segs));
            return q.DistanceTo(p) <= tol ? d : (double?)null;
        }

        public static Point3d[] Intersections(IReadOnlyList<Seg> a, IReadOnlyList<Seg> b, Intersect mode)
        {
            var extendA = mode == Intersect.ExtendThis || mode == Intersect.ExtendBoth;
            var extendB = mode == Intersect.ExtendArgument || mode == Intersect.ExtendBoth;
            var result = new List<Point3d>();
            for (var i = 0; i < a.Count; i++)
            {
                for (var j = 0; j < b.Count; j++)
                {
                    foreach (var (sa, _) in Seg.Intersect(a[i], b[j], extendA, extendB))
                    {
                        var p = a[i].PointAt(sa);
                        if (!result.Any(r => r.DistanceTo(p) < 1e-8))
                            result.Add(p);
                    }
                }
            }

            return result.ToArray();
        }

        public static Extents3d? Extents(IEnumerable<Seg> segs)
        {
            var any = false;
            var min = new Point3d(double.MaxValue, double.MaxValue, double.MaxValue);
            var max = new Point3d(double.MinValue, double.MinValue, double.MinValue);
            foreach (var s in segs)
            {
                any = true;
                s.AddExtents(ref min, ref max);
            }

            return any ? new Extents3d(min, max) : (Extents3d?)null;
        }

        /// <summary>Offsets each piece and joins neighbours at their meeting point (nearest to both ends).</summary>
        public static List<Seg> Offset(IReadOnlyList<Seg> segs, double d, Vector3d normal, bool closed)
        {
            var result = new List<Seg>();
            foreach (var s in segs)
            {
                var o = s.Offset(d, normal);
                if (o == null)
                    return null;
                result.Add(o);
            }

            var joins = closed ? result.Count : result.Count - 1;
            for (var k = 0; k < joins; k++)
            {
                var i = k;
                var j = (k + 1) % result.Count;
                var a = result[i];
                var b = result[j];
                if (a.End.DistanceTo(b.Start) < 1e-9)
                    continue;
                var target = a.End + (b.Start - a.End) / 2;
                var candidates = Seg.Intersect(a, b, true, true).Select(t => a.PointAt(t.Item1)).ToList();
                if (candidates.Count == 0)
                    continue;
                var meet = candidates.OrderBy(c => c.DistanceTo(target)).First();
                result[i] = Trim(a, null, meet);
                result[j] = Trim(b, meet, null);
            }

            return result;
        }

        /// <summary>The piece with a new start and/or end on its line or circle.</summary>
        public static Seg Trim(Seg s, Point3d? start, Point3d? end)
        {
            switch (s)
            {
                case LineSeg l:
                    return new LineSeg(start ?? l.P0, end ?? l.P1);
                case ArcSeg c:
                {
                    var a0 = start.HasValue ? c.AngleOf(start.Value) : c.StartAngle;
                    var a1 = end.HasValue ? c.AngleOf(end.Value) : c.StartAngle + c.Sweep;
                    var sweep = (a1 - a0) % (2 * Math.PI);
                    if (sweep <= 0)
                        sweep += 2 * Math.PI;
                    return new ArcSeg(c.Center, c.Radius, c.Normal, c.XAxis, a0, sweep);
                }

                default:
                    return s;
            }
        }
    }
}
