// Stand-in of the Revit API for running the add-ins here: boolean operations on solids, by binary space
// partitioning of their faces cut into triangles; the result's coplanar pieces are joined back into faces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Computes the union, difference or intersection of two solids. Each solid's faces are cut
    /// into triangles, and a binary space partitioning tree is built from each set of triangles.
    /// Each tree's polygons are then clipped against the other tree, with trees inverted so that
    /// one clip routine serves all three operations, and the survivors of one tree are merged into
    /// the other. The resulting convex pieces are grouped by plane. Edges that two pieces share in
    /// opposite directions cancel out, and the remaining edges chain into outer loops and holes
    /// that become the planar faces of a new solid. Cutting with a half space runs the same path,
    /// intersecting the solid with a large box extruded from the plane.
    /// </summary>
    public static class BooleanOperationsUtils
    {
        /// <summary>
        /// Only planar faces enter here, because each face is read as a PlanarFace and
        /// triangulated, while Revit's operation also handles curved faces. The result's faces are
        /// rebuilt from the clipped pieces rather than carried over from the inputs.
        /// </summary>
        public static Solid ExecuteBooleanOperation(Solid solid0, Solid solid1, BooleanOperationsType booleanType)
        {
            var a = new BspNode(Polygons.Of(solid0));
            var b = new BspNode(Polygons.Of(solid1));
            switch (booleanType)
            {
                case BooleanOperationsType.Union:
                    a.ClipTo(b);
                    b.ClipTo(a);
                    b.Invert();
                    b.ClipTo(a);
                    b.Invert();
                    a.Build(b.AllPolygons());
                    break;
                case BooleanOperationsType.Difference:
                    a.Invert();
                    a.ClipTo(b);
                    b.ClipTo(a);
                    b.Invert();
                    b.ClipTo(a);
                    b.Invert();
                    a.Build(b.AllPolygons());
                    a.Invert();
                    break;
                default:
                    a.Invert();
                    b.ClipTo(a);
                    b.Invert();
                    a.ClipTo(b);
                    b.ClipTo(a);
                    a.Build(b.AllPolygons());
                    a.Invert();
                    break;
            }

            return Polygons.ToSolid(a.AllPolygons());
        }

        /// <summary>The part of the solid on the side of the plane that its normal points to; null where none is.</summary>
        public static Solid CutWithHalfSpace(Solid solid, Plane plane)
        {
            var box = solid.GetBoundingBox();
            var size = box.Min.DistanceTo(box.Max) * 4 + 1;
            var n = plane.Normal.Normalize();
            var x = plane.XVec.Normalize() * size;
            var y = plane.YVec.Normalize() * size;
            var o = plane.ProjectPoint((box.Min + box.Max) / 2);
            var loop = new CurveLoop();
            var corners = new[] { o - x - y, o + x - y, o + x + y, o - x + y };
            for (var i = 0; i < 4; i++)
                loop.Append(Line.CreateBound(corners[i], corners[(i + 1) % 4]));
            // The half space is stood in for by a box reaching size from the plane along the
            // normal. So a solid lying entirely farther than size on the positive side misses the
            // box and gives null here, while Revit keeps the whole solid. For example, a unit cube
            // 100 away gives size of about 7.9.
            var halfSpace = GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, n, size);
            var result = ExecuteBooleanOperation(solid, halfSpace, BooleanOperationsType.Intersect);
            return result.FaceList.Count == 0 ? null : result;
        }
    }

    /// <summary>A convex planar polygon of a solid's boundary, counterclockwise about its outward normal.</summary>
    internal sealed class Polygon3
    {
        public Polygon3(List<XYZ> vertices, XYZ normal, double w)
        {
            Vertices = vertices;
            Normal = normal;
            W = w;
        }

        public List<XYZ> Vertices { get; }

        public XYZ Normal { get; }

        public double W { get; }

        public Polygon3 Flipped()
        {
            var v = Enumerable.Reverse(Vertices).ToList();
            return new Polygon3(v, Normal.Negate(), -W);
        }
    }

    internal sealed class BspNode
    {
        private const double Eps = 1e-7;
        private XYZ _normal;
        private double _w;
        private BspNode _front;
        private BspNode _back;
        private List<Polygon3> _polygons = new List<Polygon3>();

        public BspNode(List<Polygon3> polygons)
        {
            if (polygons.Count > 0)
                Build(polygons);
        }

        public void Invert()
        {
            _polygons = _polygons.Select(p => p.Flipped()).ToList();
            if (_normal != null)
            {
                _normal = _normal.Negate();
                _w = -_w;
            }

            _front?.Invert();
            _back?.Invert();
            (_front, _back) = (_back, _front);
        }

        private List<Polygon3> ClipPolygons(List<Polygon3> polygons)
        {
            if (_normal == null)
                return polygons.ToList();
            var front = new List<Polygon3>();
            var back = new List<Polygon3>();
            foreach (var p in polygons)
                Split(p, front, back, front, back);
            front = _front != null ? _front.ClipPolygons(front) : front;
            back = _back != null ? _back.ClipPolygons(back) : new List<Polygon3>();
            front.AddRange(back);
            return front;
        }

        public void ClipTo(BspNode other)
        {
            _polygons = other.ClipPolygons(_polygons);
            _front?.ClipTo(other);
            _back?.ClipTo(other);
        }

        public List<Polygon3> AllPolygons()
        {
            var result = _polygons.ToList();
            if (_front != null)
                result.AddRange(_front.AllPolygons());
            if (_back != null)
                result.AddRange(_back.AllPolygons());
            return result;
        }

        public void Build(List<Polygon3> polygons)
        {
            if (polygons.Count == 0)
                return;
            if (_normal == null)
            {
                _normal = polygons[0].Normal;
                _w = polygons[0].W;
            }

            var front = new List<Polygon3>();
            var back = new List<Polygon3>();
            foreach (var p in polygons)
                Split(p, _polygons, _polygons, front, back);
            if (front.Count > 0)
                (_front ??= new BspNode(new List<Polygon3>())).Build(front);
            if (back.Count > 0)
                (_back ??= new BspNode(new List<Polygon3>())).Build(back);
        }

        private void Split(Polygon3 polygon, List<Polygon3> coplanarFront, List<Polygon3> coplanarBack, List<Polygon3> front, List<Polygon3> back)
        {
            const int coplanar = 0, isFront = 1, isBack = 2, spanning = 3;
            var type = 0;
            var types = new List<int>();
            foreach (var v in polygon.Vertices)
            {
                var t = _normal.DotProduct(v) - _w;
                var vt = t < -Eps ? isBack : t > Eps ? isFront : coplanar;
                type |= vt;
                types.Add(vt);
            }

            switch (type)
            {
                case coplanar:
                    (_normal.DotProduct(polygon.Normal) > 0 ? coplanarFront : coplanarBack).Add(polygon);
                    break;
                case isFront:
                    front.Add(polygon);
                    break;
                case isBack:
                    back.Add(polygon);
                    break;
                case spanning:
                    var f = new List<XYZ>();
                    var b = new List<XYZ>();
                    var n = polygon.Vertices.Count;
                    for (var i = 0; i < n; i++)
                    {
                        var j = (i + 1) % n;
                        var ti = types[i];
                        var tj = types[j];
                        var vi = polygon.Vertices[i];
                        var vj = polygon.Vertices[j];
                        if (ti != isBack)
                            f.Add(vi);
                        if (ti != isFront)
                            b.Add(vi);
                        if ((ti | tj) == spanning)
                        {
                            var t = (_w - _normal.DotProduct(vi)) / _normal.DotProduct(vj - vi);
                            var v = vi + (vj - vi) * t;
                            f.Add(v);
                            b.Add(v);
                        }
                    }

                    if (f.Count >= 3)
                        front.Add(new Polygon3(f, polygon.Normal, polygon.W));
                    if (b.Count >= 3)
                        back.Add(new Polygon3(b, polygon.Normal, polygon.W));
                    break;
            }
        }
    }

    internal static class Polygons
    {
        /// <summary>The faces of the solid cut into triangles.</summary>
        public static List<Polygon3> Of(Solid solid)
        {
            var result = new List<Polygon3>();
            foreach (var face in solid.FaceList)
            {
                var n = face.FaceNormal;
                var w = n.DotProduct(face.Origin);
                foreach (var (a, b, c) in Triangulate(face))
                {
                    if ((b - a).CrossProduct(c - a).GetLength() > 1e-12)
                        result.Add(new Polygon3(new List<XYZ> { a, b, c }, n, w));
                }
            }

            return result;
        }

        /// <summary>Ear clipping of the face's outer loop, the holes bridged into it first.</summary>
        public static List<(XYZ, XYZ, XYZ)> Triangulate(PlanarFace face)
        {
            var x = face.XVector;
            var y = face.YVector;
            var o = face.Origin;
            UV To2(XYZ p) => new UV((p - o).DotProduct(x), (p - o).DotProduct(y));
            var outer = face.Loops[0].ToList();
            foreach (var hole in face.Loops.Skip(1).OrderByDescending(h => h.Max(p => To2(p).U)))
                outer = Bridge(outer, hole, To2);
            var pts = outer;
            var idx = Enumerable.Range(0, pts.Count).ToList();
            var tris = new List<(XYZ, XYZ, XYZ)>();
            var guard = 0;
            while (idx.Count > 3 && guard++ < 100000)
            {
                var clipped = false;
                for (var i = 0; i < idx.Count; i++)
                {
                    var ia = idx[(i + idx.Count - 1) % idx.Count];
                    var ib = idx[i];
                    var ic = idx[(i + 1) % idx.Count];
                    UV a = To2(pts[ia]), b = To2(pts[ib]), c = To2(pts[ic]);
                    if ((b - a).CrossProduct(c - b) <= 1e-14)
                        continue;
                    var ear = true;
                    foreach (var k in idx)
                    {
                        if (k == ia || k == ib || k == ic || pts[k].IsAlmostEqualTo(pts[ia], 1e-9) ||
                            pts[k].IsAlmostEqualTo(pts[ib], 1e-9) || pts[k].IsAlmostEqualTo(pts[ic], 1e-9))
                            continue;
                        if (InTriangle(To2(pts[k]), a, b, c))
                        {
                            ear = false;
                            break;
                        }
                    }

                    if (!ear)
                        continue;
                    tris.Add((pts[ia], pts[ib], pts[ic]));
                    idx.RemoveAt(i);
                    clipped = true;
                    break;
                }

                if (!clipped)
                {
                    // degenerate remains: drop a flat vertex
                    var flat = idx.FindIndex(i2 =>
                    {
                        var pa = To2(pts[idx[(idx.IndexOf(i2) + idx.Count - 1) % idx.Count]]);
                        var pb = To2(pts[i2]);
                        var pc = To2(pts[idx[(idx.IndexOf(i2) + 1) % idx.Count]]);
                        return Math.Abs((pb - pa).CrossProduct(pc - pb)) <= 1e-14;
                    });
                    idx.RemoveAt(flat >= 0 ? flat : 0);
                }
            }

            if (idx.Count == 3)
                tris.Add((pts[idx[0]], pts[idx[1]], pts[idx[2]]));
            return tris;
        }

        private static bool InTriangle(UV p, UV a, UV b, UV c)
        {
            var d1 = (b - a).CrossProduct(p - a);
            var d2 = (c - b).CrossProduct(p - b);
            var d3 = (a - c).CrossProduct(p - c);
            return d1 >= -1e-14 && d2 >= -1e-14 && d3 >= -1e-14;
        }

        /// <summary>Joins the hole to the outer loop by a cut from the hole's rightmost point to a visible outer point.</summary>
        private static List<XYZ> Bridge(List<XYZ> outer, List<XYZ> hole, Func<XYZ, UV> to2)
        {
            var hi = Enumerable.Range(0, hole.Count).OrderByDescending(i => to2(hole[i]).U).First();
            var m = to2(hole[hi]);
            var candidates = Enumerable.Range(0, outer.Count).OrderBy(i => to2(outer[i]).DistanceTo(m));
            var oi = candidates.FirstOrDefault(i => Visible(m, to2(outer[i]), outer, hole, to2));
            var result = new List<XYZ>();
            result.AddRange(outer.Take(oi + 1));
            for (var k = 0; k <= hole.Count; k++)
                result.Add(hole[(hi + k) % hole.Count]);
            result.AddRange(outer.Skip(oi));
            return result;
        }

        private static bool Visible(UV a, UV b, List<XYZ> outer, List<XYZ> hole, Func<XYZ, UV> to2)
        {
            foreach (var loop in new[] { outer, hole })
            {
                for (var i = 0; i < loop.Count; i++)
                {
                    var p = to2(loop[i]);
                    var q = to2(loop[(i + 1) % loop.Count]);
                    if (SegmentsCross(a, b, p, q))
                        return false;
                }
            }

            return true;
        }

        private static bool SegmentsCross(UV a, UV b, UV c, UV d)
        {
            var d1 = (b - a).CrossProduct(c - a);
            var d2 = (b - a).CrossProduct(d - a);
            var d3 = (d - c).CrossProduct(a - c);
            var d4 = (d - c).CrossProduct(b - c);
            return d1 * d2 < -1e-18 && d3 * d4 < -1e-18;
        }

        /// <summary>Joins the polygons into faces: per plane, the edges not shared by two of its polygons form the
        /// face loops (the edges first split where another polygon's corner lies on them).</summary>
        public static Solid ToSolid(List<Polygon3> polygons)
        {
            var faces = new List<PlanarFace>();
            var groups = new List<List<Polygon3>>();
            foreach (var p in polygons)
            {
                var g = groups.FirstOrDefault(l => l[0].Normal.IsAlmostEqualTo(p.Normal, 1e-6) && Math.Abs(l[0].W - p.W) < 1e-6);
                if (g == null)
                    groups.Add(g = new List<Polygon3>());
                g.Add(p);
            }

            foreach (var group in groups)
            {
                var corners = group.SelectMany(p => p.Vertices).ToList();
                var edges = new List<(XYZ A, XYZ B)>();
                foreach (var p in group)
                {
                    for (var i = 0; i < p.Vertices.Count; i++)
                    {
                        var a = p.Vertices[i];
                        var b = p.Vertices[(i + 1) % p.Vertices.Count];
                        if (a.IsAlmostEqualTo(b, 1e-9))
                            continue;
                        var on = corners.Where(c => !c.IsAlmostEqualTo(a, 1e-7) && !c.IsAlmostEqualTo(b, 1e-7) && OnSegment(c, a, b))
                            .OrderBy(c => c.DistanceTo(a)).ToList();
                        var prev = a;
                        foreach (var c in on.Where((c, k) => on.Take(k).All(d => !d.IsAlmostEqualTo(c, 1e-7))))
                        {
                            edges.Add((prev, c));
                            prev = c;
                        }

                        edges.Add((prev, b));
                    }
                }

                // cancel each edge against an opposite one
                var left = new List<(XYZ A, XYZ B)>();
                var used = new bool[edges.Count];
                for (var i = 0; i < edges.Count; i++)
                {
                    if (used[i])
                        continue;
                    var j = -1;
                    for (var k = i + 1; k < edges.Count; k++)
                    {
                        if (!used[k] && edges[k].A.IsAlmostEqualTo(edges[i].B, 1e-7) && edges[k].B.IsAlmostEqualTo(edges[i].A, 1e-7))
                        {
                            j = k;
                            break;
                        }
                    }

                    if (j >= 0)
                        used[j] = true;
                    else
                        left.Add(edges[i]);
                    used[i] = true;
                }

                // chain into loops
                var loops = new List<List<XYZ>>();
                while (left.Count > 0)
                {
                    var loop = new List<XYZ> { left[0].A };
                    var end = left[0].B;
                    left.RemoveAt(0);
                    while (!end.IsAlmostEqualTo(loop[0], 1e-7))
                    {
                        var k = left.FindIndex(e => e.A.IsAlmostEqualTo(end, 1e-7));
                        if (k < 0)
                            break;
                        loop.Add(left[k].A);
                        end = left[k].B;
                        left.RemoveAt(k);
                    }

                    loop = DropCollinear(loop);
                    if (loop.Count >= 3)
                        loops.Add(loop);
                }

                var normal = group[0].Normal;
                double Area(List<XYZ> l)
                {
                    var s = XYZ.Zero;
                    for (var i = 0; i < l.Count; i++)
                        s += l[i].CrossProduct(l[(i + 1) % l.Count]);
                    return s.DotProduct(normal) / 2;
                }

                var outers = loops.Where(l => Area(l) > 0).OrderByDescending(Area).ToList();
                var holes = loops.Where(l => Area(l) <= 0).ToList();
                foreach (var outer in outers)
                {
                    var face = new List<List<XYZ>> { outer };
                    var probe = new PlanarFace(new List<List<XYZ>> { outer });
                    foreach (var h in holes.Where(h => probe.Contains(h[0], 1e-9)).ToList())
                    {
                        face.Add(h);
                        holes.Remove(h);
                    }

                    faces.Add(new PlanarFace(face));
                }
            }

            return new Solid(faces);
        }

        private static bool OnSegment(XYZ p, XYZ a, XYZ b)
        {
            var ab = b - a;
            var t = (p - a).DotProduct(ab) / ab.DotProduct(ab);
            return t > 1e-9 && t < 1 - 1e-9 && (a + ab * t).DistanceTo(p) < 1e-7;
        }

        private static List<XYZ> DropCollinear(List<XYZ> loop)
        {
            var changed = true;
            while (changed && loop.Count > 3)
            {
                changed = false;
                for (var i = 0; i < loop.Count; i++)
                {
                    var a = loop[(i + loop.Count - 1) % loop.Count];
                    var b = loop[i];
                    var c = loop[(i + 1) % loop.Count];
                    if ((b - a).CrossProduct(c - b).GetLength() < 1e-9 * Math.Max(1, (c - a).GetLength()))
                    {
                        loop.RemoveAt(i);
                        changed = true;
                        break;
                    }
                }
            }

            return loop;
        }
    }
}
