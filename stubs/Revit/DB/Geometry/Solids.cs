// Stand-in of the Revit API for running the add-ins here: solids kept as closed polyhedra (planar faces made of
// polygon loops; arcs are cut into chords), their faces and edges, meshes and geometry containers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Solid : GeometryObject
    {
        private List<PlanarFace> _faces;
        private List<Edge> _edges;

        internal Solid(IEnumerable<PlanarFace> faces)
        {
            _faces = faces.ToList();
            foreach (var f in _faces)
                f.Solid = this;
        }

        internal IReadOnlyList<PlanarFace> FaceList => _faces;

        public FaceArray Faces => new FaceArray(_faces);

        public EdgeArray Edges => new EdgeArray(_edges ??= BuildEdges());

        /// <summary>By the divergence theorem over the faces' fan triangles.</summary>
        public double Volume => Math.Abs(SignedVolume());

        public double SurfaceArea => _faces.Sum(f => f.Area);

        internal double SignedVolume()
        {
            var v = 0.0;
            foreach (var (a, b, c) in Triangles())
                v += a.DotProduct(b.CrossProduct(c)) / 6;
            return v;
        }

        public XYZ ComputeCentroid()
        {
            var v = 0.0;
            var sum = XYZ.Zero;
            foreach (var (a, b, c) in Triangles())
            {
                var t = a.DotProduct(b.CrossProduct(c)) / 6;
                v += t;
                sum += (a + b + c) * (t / 4);
            }

            return Math.Abs(v) < 1e-15 ? XYZ.Zero : sum / v;
        }

        public BoundingBoxXYZ GetBoundingBox() => BoundingBoxXYZ.Of(Vertices()) ?? new BoundingBoxXYZ();

        internal IEnumerable<XYZ> Vertices() => _faces.SelectMany(f => f.Loops.SelectMany(l => l));

        /// <summary>The fan triangles of each loop; holes run the other way, so that they subtract.</summary>
        internal IEnumerable<(XYZ, XYZ, XYZ)> Triangles()
        {
            foreach (var f in _faces)
            foreach (var loop in f.Loops)
            {
                for (var i = 1; i + 1 < loop.Count; i++)
                    yield return (loop[0], loop[i], loop[i + 1]);
            }
        }

        /// <summary>The segments of the curve inside (or outside) the solid.</summary>
        public SolidCurveIntersection IntersectWithCurve(Curve curve, SolidCurveIntersectionOptions options)
        {
            var inside = options?.ResultType != SolidCurveIntersectionMode.CurveSegmentsOutside;
            var t0 = curve.GetEndParameter(0);
            var t1 = curve.GetEndParameter(1);

            // parameters where the curve may cross the boundary
            var cuts = new SortedSet<double> { t0, t1 };
            if (curve is Line line)
            {
                foreach (var f in _faces)
                {
                    var denom = line.Direction.DotProduct(f.FaceNormal);
                    if (Math.Abs(denom) < 1e-12)
                        continue;
                    var t = line.GetEndParameter(0) + (f.Origin - line.GetEndPoint(0)).DotProduct(f.FaceNormal) / denom;
                    if (t > t0 && t < t1 && f.Contains(line.Evaluate(t, false), 1e-9))
                        cuts.Add(t);
                }
            }
            else
            {
                // Curves other than lines are sampled at 144 even steps here, and each change of
                // inside/outside is narrowed by bisection, so a stretch that enters and leaves the
                // solid between two samples is missed; Revit intersects the curve exactly.
                const int n = 144;
                var prev = Contains(curve.Evaluate(t0, false));
                var prevT = t0;
                for (var i = 1; i <= n; i++)
                {
                    var t = t0 + (t1 - t0) * i / n;
                    var now = Contains(curve.Evaluate(t, false));
                    if (now != prev)
                    {
                        double lo = prevT, hi = t;
                        for (var k = 0; k < 50; k++)
                        {
                            var mid = (lo + hi) / 2;
                            if (Contains(curve.Evaluate(mid, false)) == prev)
                                lo = mid;
                            else
                                hi = mid;
                        }

                        cuts.Add((lo + hi) / 2);
                    }

                    prev = now;
                    prevT = t;
                }
            }

            var result = new SolidCurveIntersection();
            var list = cuts.ToList();
            double? start = null;
            for (var i = 0; i + 1 < list.Count; i++)
            {
                var mid = (list[i] + list[i + 1]) / 2;
                var wanted = Contains(curve.Evaluate(mid, false)) == inside;
                if (wanted && start == null)
                    start = list[i];
                if ((!wanted || i + 2 == list.Count) && start != null)
                {
                    var end = wanted ? list[i + 1] : list[i];
                    if (end - start.Value > 1e-9)
                    {
                        var segment = curve.Clone();
                        segment.MakeBound(start.Value, end);
                        result.Segments.Add(segment);
                    }

                    start = null;
                }
            }

            return result;
        }

        /// <summary>Whether the point is inside the solid or on its boundary (by counting crossings of a ray).</summary>
        internal bool Contains(XYZ point)
        {
            if (_faces.Any(f => Math.Abs(f.Plane.SignedDistanceTo(point)) < 1e-9 && f.Contains(point, 1e-9)))
                return true;
            var dir = new XYZ(0.5773502691896258, 0.5773502691896257, 0.5773502691896259).Add(new XYZ(1e-4, 2e-4, -3e-4)).Normalize();
            var count = 0;
            foreach (var f in _faces)
            {
                var denom = dir.DotProduct(f.FaceNormal);
                if (Math.Abs(denom) < 1e-12)
                    continue;
                var t = (f.Origin - point).DotProduct(f.FaceNormal) / denom;
                if (t > 1e-12 && f.Contains(point + dir * t, 0))
                    count++;
            }

            return count % 2 == 1;
        }

        internal Solid Transformed(Transform transform)
        {
            var flip = transform.HasReflection;
            return new Solid(_faces.Select(f =>
            {
                var loops = f.Loops.Select(l =>
                {
                    var moved = l.Select(transform.OfPoint).ToList();
                    if (flip)
                        moved.Reverse();
                    return moved;
                }).ToList();
                // the moved faces keep the references of the element's faces
                return new PlanarFace(loops) { Reference = f.Reference };
            }));
        }

        private List<Edge> BuildEdges()
        {
            var edges = new List<Edge>();
            foreach (var f in _faces)
            foreach (var loop in f.Loops)
            {
                for (var i = 0; i < loop.Count; i++)
                {
                    var a = loop[i];
                    var b = loop[(i + 1) % loop.Count];
                    if (a.IsAlmostEqualTo(b, 1e-9))
                        continue;
                    var same = edges.FirstOrDefault(e =>
                        (e.Start.IsAlmostEqualTo(b, 1e-9) && e.End.IsAlmostEqualTo(a, 1e-9)) ||
                        (e.Start.IsAlmostEqualTo(a, 1e-9) && e.End.IsAlmostEqualTo(b, 1e-9)));
                    if (same != null)
                    {
                        same.Faces.Add(f);
                        continue;
                    }

                    var edge = new Edge(a, b) { Id = edges.Count };
                    edge.Faces.Add(f);
                    edges.Add(edge);
                }
            }

            return edges;
        }
    }

    public abstract class Face : GeometryObject
    {
        public Reference Reference { get; internal set; }

        public abstract double Area { get; }

        public abstract EdgeArrayArray EdgeLoops { get; }

        public abstract XYZ Evaluate(UV params0);

        public abstract XYZ ComputeNormal(UV point);

        public abstract BoundingBoxUV GetBoundingBox();

        public abstract IntersectionResult Project(XYZ point);

        public abstract IList<CurveLoop> GetEdgesAsCurveLoops();

        public abstract bool IsInside(UV point);

        public SetComparisonResult Intersect(Curve curve) => Intersect(curve, out _);

        public abstract SetComparisonResult Intersect(Curve curve, out IntersectionResultArray results);

        public FaceIntersectionFaceResult Intersect(Face face) => Intersect(face, out _);

        public abstract FaceIntersectionFaceResult Intersect(Face face, out Curve result);

        public Mesh Triangulate() => Triangulate(0.5);

        public abstract Mesh Triangulate(double levelOfDetail);
    }

    /// <summary>A planar face: an outer loop and hole loops of points, counterclockwise about the outward normal
    /// (holes clockwise).</summary>
    public class PlanarFace : Face
    {
        internal PlanarFace(List<List<XYZ>> loops)
        {
            Loops = loops.Select(l => l.ToList()).ToList();
            var outer = Loops[0];
            var n = XYZ.Zero;
            for (var i = 0; i < outer.Count; i++)
                n += outer[i].CrossProduct(outer[(i + 1) % outer.Count]);
            FaceNormal = n.Normalize();
            Origin = outer[0];
            var x = XYZ.Zero;
            for (var i = 0; i < outer.Count && x.IsZeroLength(); i++)
                x = (outer[(i + 1) % outer.Count] - outer[i]).Normalize();
            XVector = x;
            YVector = FaceNormal.CrossProduct(x);
        }

        internal List<List<XYZ>> Loops { get; }

        internal Solid Solid { get; set; }

        internal Plane Plane => Plane.CreateByOriginAndBasis(Origin, XVector, YVector);

        public XYZ Origin { get; }

        public XYZ FaceNormal { get; }

        public XYZ XVector { get; }

        public XYZ YVector { get; }

        public override double Area => Loops.Sum(l => LoopArea(l));

        /// <summary>The signed area of a loop about the face normal (holes are negative).</summary>
        private double LoopArea(List<XYZ> loop)
        {
            var s = XYZ.Zero;
            for (var i = 0; i < loop.Count; i++)
                s += loop[i].CrossProduct(loop[(i + 1) % loop.Count]);
            return s.DotProduct(FaceNormal) / 2;
        }

        private UV ToUV(XYZ p) => new UV((p - Origin).DotProduct(XVector), (p - Origin).DotProduct(YVector));

        public override XYZ Evaluate(UV params0) => Origin + XVector * params0.U + YVector * params0.V;

        public override XYZ ComputeNormal(UV point) => FaceNormal;

        public override BoundingBoxUV GetBoundingBox()
        {
            var uvs = Loops[0].Select(ToUV).ToList();
            return new BoundingBoxUV(uvs.Min(p => p.U), uvs.Min(p => p.V), uvs.Max(p => p.U), uvs.Max(p => p.V));
        }

        public override bool IsInside(UV point) => ContainsUV(point, 1e-9);

        /// <summary>Whether a point of the face's plane is inside its outer loop and outside its holes.</summary>
        internal bool Contains(XYZ point, double tolerance) => ContainsUV(ToUV(point), tolerance);

        private bool ContainsUV(UV p, double tolerance)
        {
            var inside = false;
            foreach (var loop in Loops)
            {
                var uv = loop.Select(ToUV).ToList();
                for (var i = 0; i < uv.Count; i++)
                {
                    var a = uv[i];
                    var b = uv[(i + 1) % uv.Count];
                    if (OnSegment(p, a, b, tolerance))
                        return tolerance > 0;
                    if ((a.V > p.V) != (b.V > p.V) && p.U < (b.U - a.U) * (p.V - a.V) / (b.V - a.V) + a.U)
                        inside = !inside;
                }
            }

            return inside;
        }

        private static bool OnSegment(UV p, UV a, UV b, double tolerance)
        {
            var ab = b - a;
            var l = ab.GetLength();
            if (l < 1e-12)
                return p.DistanceTo(a) <= tolerance;
            var t = (p - a).DotProduct(ab) / (l * l);
            if (t < 0 || t > 1)
                return false;
            return (a + ab * t).DistanceTo(p) <= Math.Max(tolerance, 1e-12) && tolerance > 0;
        }

        public override IntersectionResult Project(XYZ point)
        {
            var uv = ToUV(point);
            if (!ContainsUV(uv, 1e-9))
                return null;
            var xyz = Evaluate(uv);
            return new IntersectionResult { XYZPoint = xyz, UVPoint = uv, Distance = xyz.DistanceTo(point) };
        }

        public override EdgeArrayArray EdgeLoops
        {
            get
            {
                var all = Solid?.Edges.OfType<Edge>().ToList();
                var result = new EdgeArrayArray();
                foreach (var loop in Loops)
                {
                    var arr = new EdgeArray();
                    for (var i = 0; i < loop.Count; i++)
                    {
                        var a = loop[i];
                        var b = loop[(i + 1) % loop.Count];
                        if (a.IsAlmostEqualTo(b, 1e-9))
                            continue;
                        var edge = all?.FirstOrDefault(e =>
                            (e.Start.IsAlmostEqualTo(a, 1e-9) && e.End.IsAlmostEqualTo(b, 1e-9)) ||
                            (e.Start.IsAlmostEqualTo(b, 1e-9) && e.End.IsAlmostEqualTo(a, 1e-9))) ?? new Edge(a, b);
                        arr.Append(edge);
                    }

                    result.Append(arr);
                }

                return result;
            }
        }

        public override IList<CurveLoop> GetEdgesAsCurveLoops() =>
            Loops.Select(loop =>
            {
                var cl = new CurveLoop();
                for (var i = 0; i < loop.Count; i++)
                {
                    var a = loop[i];
                    var b = loop[(i + 1) % loop.Count];
                    if (!a.IsAlmostEqualTo(b, 1e-9))
                        cl.Append(Line.CreateBound(a, b));
                }

                return cl;
            }).ToList();

        public override SetComparisonResult Intersect(Curve curve, out IntersectionResultArray results)
        {
            results = new IntersectionResultArray();
            var points = new List<XYZ>();
            var pts = curve.Tessellate();
            for (var i = 1; i < pts.Count; i++)
            {
                var a = Plane.SignedDistanceTo(pts[i - 1]);
                var b = Plane.SignedDistanceTo(pts[i]);
                if (Math.Abs(a) < 1e-9 && Math.Abs(b) < 1e-9)
                    return Contains(pts[i - 1], 1e-9) || Contains(pts[i], 1e-9) ? SetComparisonResult.Subset : SetComparisonResult.Disjoint;
                if ((a > 1e-12 && b > 1e-12) || (a < -1e-12 && b < -1e-12))
                    continue;
                var p = Math.Abs(a - b) < 1e-15 ? pts[i - 1] : pts[i - 1] + (pts[i] - pts[i - 1]) * (a / (a - b));
                if (Contains(p, 1e-9) && points.All(q => q.DistanceTo(p) > 1e-9))
                    points.Add(p);
            }

            foreach (var p in points)
                results.Append(new IntersectionResult { XYZPoint = p, UVPoint = ToUV(p), Parameter = curve.Project(p).Parameter });
            return points.Count > 0 ? SetComparisonResult.Overlap : SetComparisonResult.Disjoint;
        }

        /// <summary>
        /// Only the other face's edges are tested against this face. The curve given back is a line
        /// of length 1 that starts at the first crossing found and runs along the cross product of
        /// the two normals; Revit instead returns the intersection curve itself.
        /// </summary>
        public override FaceIntersectionFaceResult Intersect(Face face, out Curve result)
        {
            result = null;
            if (face is not PlanarFace other)
                return FaceIntersectionFaceResult.NonIntersecting;
            foreach (var loop in other.Loops)
            {
                for (var i = 0; i < loop.Count; i++)
                {
                    var a = loop[i];
                    var b = loop[(i + 1) % loop.Count];
                    if (a.DistanceTo(b) > 1e-9 && Intersect(Line.CreateBound(a, b), out var r) == SetComparisonResult.Overlap)
                    {
                        result = Line.CreateBound(r.get_Item(0).XYZPoint, r.get_Item(0).XYZPoint + FaceNormal.CrossProduct(other.FaceNormal).Normalize());
                        return FaceIntersectionFaceResult.Intersecting;
                    }
                }
            }

            return FaceIntersectionFaceResult.NonIntersecting;
        }

        /// <summary>
        /// levelOfDetail is ignored here, while Revit uses it to set how fine the mesh is. Each
        /// loop, holes included, is fanned from its first point into triangles of its own, so a
        /// hole adds triangles instead of being left out.
        /// </summary>
        public override Mesh Triangulate(double levelOfDetail)
        {
            var mesh = new Mesh();
            foreach (var loop in Loops)
            {
                for (var i = 1; i + 1 < loop.Count; i++)
                    mesh.AddTriangle(loop[0], loop[i], loop[i + 1]);
            }

            return mesh;
        }
    }

    /// <summary>A cylindrical face; the add-ins read its axis, normal and area.</summary>
    public class CylindricalFace : Face
    {
        internal CylindricalFace(XYZ origin, XYZ axis, double radius, double height, double angle)
        {
            Origin = origin;
            Axis = axis.Normalize();
            Radius = radius;
            Height = height;
            Angle = angle;
        }

        public XYZ Origin { get; }

        public XYZ Axis { get; }

        internal double Radius { get; }

        internal double Height { get; }

        internal double Angle { get; }

        private XYZ XDir => Plane.CreateByNormalAndOrigin(Axis, Origin).XVec;

        private XYZ YDir => Axis.CrossProduct(XDir);

        public override double Area => Radius * Angle * Height;

        /// <summary>
        /// This stub gives no edge loops for a cylindrical face, while Revit returns the face's
        /// boundary edges.
        /// </summary>
        public override EdgeArrayArray EdgeLoops => new EdgeArrayArray();

        public override XYZ Evaluate(UV params0) =>
            Origin + XDir * (Radius * Math.Cos(params0.U)) + YDir * (Radius * Math.Sin(params0.U)) + Axis * params0.V;

        public override XYZ ComputeNormal(UV point) => XDir * Math.Cos(point.U) + YDir * Math.Sin(point.U);

        public override BoundingBoxUV GetBoundingBox() => new BoundingBoxUV(0, 0, Angle, Height);

        public override IntersectionResult Project(XYZ point)
        {
            var d = point - Origin;
            var v = d.DotProduct(Axis);
            var u = Math.Atan2(d.DotProduct(YDir), d.DotProduct(XDir));
            if (u < 0)
                u += 2 * Math.PI;
            var uv = new UV(u, v);
            var p = Evaluate(uv);
            return new IntersectionResult { XYZPoint = p, UVPoint = uv, Distance = p.DistanceTo(point) };
        }

        /// <summary>
        /// This stub gives an empty list, while Revit returns the face's boundary as curve loops.
        /// </summary>
        public override IList<CurveLoop> GetEdgesAsCurveLoops() => new List<CurveLoop>();

        public override bool IsInside(UV point) => point.U >= 0 && point.U <= Angle && point.V >= 0 && point.V <= Height;

        /// <summary>
        /// This stub always reports Disjoint with no results, while Revit computes where the curve
        /// meets the cylinder.
        /// </summary>
        public override SetComparisonResult Intersect(Curve curve, out IntersectionResultArray results)
        {
            results = new IntersectionResultArray();
            return SetComparisonResult.Disjoint;
        }

        /// <summary>
        /// This stub always reports NonIntersecting with a null curve, while Revit computes the
        /// intersection with the other face.
        /// </summary>
        public override FaceIntersectionFaceResult Intersect(Face face, out Curve result)
        {
            result = null;
            return FaceIntersectionFaceResult.NonIntersecting;
        }

        /// <summary>
        /// This stub returns an empty mesh, while Revit tessellates the cylindrical surface.
        /// </summary>
        public override Mesh Triangulate(double levelOfDetail) => new Mesh();
    }

    public class Edge : GeometryObject
    {
        internal Edge(XYZ start, XYZ end)
        {
            Start = start;
            End = end;
        }

        internal XYZ Start { get; }

        internal XYZ End { get; }

        internal List<PlanarFace> Faces { get; } = new List<PlanarFace>();

        public Reference Reference { get; internal set; }

        public double ApproximateLength => Start.DistanceTo(End);

        public Curve AsCurve() => Line.CreateBound(Start, End);

        public XYZ Evaluate(double param) => Start + (End - Start) * param;

        public IList<XYZ> Tessellate() => new List<XYZ> { Start, End };
    }

    public class EdgeArray : System.Collections.Generic.IEnumerable<Edge>
    {
        private readonly List<Edge> _items;

        public EdgeArray() => _items = new List<Edge>();

        internal EdgeArray(IEnumerable<Edge> items) => _items = items.ToList();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public Edge get_Item(int index) => _items[index];

        [System.Runtime.CompilerServices.IndexerName("ItemAt")]
        public Edge this[int index] => _items[index];

        public void Append(Edge edge) => _items.Add(edge);

        public System.Collections.Generic.IEnumerator<Edge> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class EdgeArrayArray : System.Collections.Generic.IEnumerable<EdgeArray>
    {
        private readonly List<EdgeArray> _items = new List<EdgeArray>();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public EdgeArray get_Item(int index) => _items[index];

        [System.Runtime.CompilerServices.IndexerName("ItemAt")]
        public EdgeArray this[int index] => _items[index];

        public void Append(EdgeArray edges) => _items.Add(edges);

        public System.Collections.Generic.IEnumerator<EdgeArray> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class FaceArray : System.Collections.Generic.IEnumerable<Face>
    {
        private readonly List<Face> _items;

        internal FaceArray(IEnumerable<Face> items) => _items = items.ToList();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public Face get_Item(int index) => _items[index];

        [System.Runtime.CompilerServices.IndexerName("ItemAt")]
        public Face this[int index] => _items[index];

        public void Append(Face face) => _items.Add(face);

        public System.Collections.Generic.IEnumerator<Face> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Mesh : GeometryObject
    {
        private readonly List<XYZ> _vertices = new List<XYZ>();
        private readonly List<MeshTriangle> _triangles = new List<MeshTriangle>();

        public IList<XYZ> Vertices => _vertices;

        public int NumTriangles => _triangles.Count;

        public MeshTriangle get_Triangle(int index) => _triangles[index];

        internal void AddTriangle(XYZ a, XYZ b, XYZ c)
        {
            _vertices.Add(a);
            _vertices.Add(b);
            _vertices.Add(c);
            _triangles.Add(new MeshTriangle(a, b, c));
        }
    }

    public class MeshTriangle
    {
        private readonly XYZ[] _vertices;

        internal MeshTriangle(XYZ a, XYZ b, XYZ c) => _vertices = new[] { a, b, c };

        public XYZ get_Vertex(int index) => _vertices[index];
    }

    public class PolyLine : GeometryObject
    {
        private readonly List<XYZ> _points;

        private PolyLine(IEnumerable<XYZ> points) => _points = points.ToList();

        public static PolyLine Create(IList<XYZ> coordinates) => new PolyLine(coordinates);

        public IList<XYZ> GetCoordinates() => _points.ToList();
    }

    public class Point : GeometryObject
    {
        private Point(XYZ coord) => Coord = coord;

        public XYZ Coord { get; }

        public Reference Reference { get; internal set; }

        public static Point Create(XYZ coord) => new Point(coord);
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> _objects;

        internal GeometryElement(IEnumerable<GeometryObject> objects) => _objects = objects.ToList();

        public int Count => _objects.Count;

        public GeometryElement GetTransformed(Transform transform) =>
            new GeometryElement(_objects.Select(o => GeometryTransform.Of(o, transform)));

        public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The geometry of a family symbol placed with a transform.</summary>
    public class GeometryInstance : GeometryObject
    {
        private readonly List<GeometryObject> _symbolGeometry;
        private readonly Element _symbol;

        public GeometryInstance(Element symbol, IEnumerable<GeometryObject> symbolGeometry, Transform transform)
        {
            _symbol = symbol;
            _symbolGeometry = symbolGeometry.ToList();
            Transform = transform;
        }

        public Transform Transform { get; }

        public GeometryElement SymbolGeometry => GetSymbolGeometry();

        public GeometryElement GetSymbolGeometry() => new GeometryElement(_symbolGeometry);

        public GeometryElement GetSymbolGeometry(Transform transform) => GetSymbolGeometry().GetTransformed(transform);

        public GeometryElement GetInstanceGeometry() => GetSymbolGeometry().GetTransformed(Transform);

        public GeometryElement GetInstanceGeometry(Transform transform) => GetSymbolGeometry().GetTransformed(transform.Multiply(Transform));

        public SymbolGeometryId GetSymbolGeometryId() => new SymbolGeometryId(_symbol?.Id ?? ElementId.InvalidElementId);

        public Document GetDocument() => _symbol?.Document;
    }

    public class SymbolGeometryId
    {
        internal SymbolGeometryId(ElementId symbolId) => SymbolId = symbolId;

        public ElementId SymbolId { get; }
    }

    internal static class GeometryTransform
    {
        /// <summary>A transformed solid keeps the references of the element's faces and edges (they are in the same order), a curve its own.</summary>
        private static void KeepReferences(Solid source, Solid target)
        {
            var sourceFaces = source.Faces.Cast<Face>().ToList();
            var targetFaces = target.Faces.Cast<Face>().ToList();
            if (sourceFaces.Count == targetFaces.Count)
            {
                for (var i = 0; i < sourceFaces.Count; i++)
                    targetFaces[i].Reference ??= sourceFaces[i].Reference;
            }

            var sourceEdges = source.Edges.Cast<Edge>().ToList();
            var targetEdges = target.Edges.Cast<Edge>().ToList();
            if (sourceEdges.Count == targetEdges.Count)
            {
                for (var i = 0; i < sourceEdges.Count; i++)
                    targetEdges[i].Reference ??= sourceEdges[i].Reference;
            }
        }

        public static GeometryObject Of(GeometryObject o, Transform t)
        {
            GeometryObject moved = o switch
            {
                Solid s => s.Transformed(t),
                Curve c => c.CreateTransformed(t),
                Point p => Point.Create(t.OfPoint(p.Coord)),
                PolyLine pl => PolyLine.Create(pl.GetCoordinates().Select(t.OfPoint).ToList()),
                GeometryInstance gi => new GeometryInstance(null, gi.GetInstanceGeometry(), t),
                GeometryElement ge => ge.GetTransformed(t),
                _ => o,
            };
            moved.Owner = o.Owner;
            moved.GraphicsStyleId = o.GraphicsStyleId;
            if (o is Solid source && moved is Solid target)
                KeepReferences(source, target);
            if (o is Curve sourceCurve && moved is Curve targetCurve)
                targetCurve.Reference ??= sourceCurve.Reference;
            return moved;
        }
    }

    public class SolidCurveIntersectionOptions
    {
        public SolidCurveIntersectionMode ResultType { get; set; } = SolidCurveIntersectionMode.CurveSegmentsInside;
    }

    public class SolidCurveIntersection : IEnumerable<Curve>, IDisposable
    {
        public IEnumerator<Curve> GetEnumerator() => Segments.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal List<Curve> Segments { get; } = new List<Curve>();

        public int SegmentCount => Segments.Count;

        public Curve GetCurveSegment(int index) => Segments[index];

        /// <summary>
        /// Dispose does nothing in this stub, while in Revit it releases the underlying native
        /// object.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public enum FaceIntersectionFaceResult
    {
        NonIntersecting,
        Intersecting,
    }

    public static class GeometryCreationUtilities
    {
        /// <summary>The loops (the first outer, the rest holes) swept along the direction by the distance.</summary>
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
        {
            var dir = extrusionDir.Normalize() * extrusionDist;
            var loops = profileLoops.Select(l => l.SelectMany(c => c.Tessellate().Take(c.Tessellate().Count - 1)).ToList()).ToList();
            var n = dir.Normalize();

            // the outer loop counterclockwise about the direction, the holes clockwise
            for (var i = 0; i < loops.Count; i++)
            {
                var s = XYZ.Zero;
                for (var k = 0; k < loops[i].Count; k++)
                    s += loops[i][k].CrossProduct(loops[i][(k + 1) % loops[i].Count]);
                var ccw = s.DotProduct(n) > 0;
                if (ccw != (i == 0))
                    loops[i].Reverse();
            }

            var faces = new List<PlanarFace>();
            faces.Add(new PlanarFace(loops.Select(l => Enumerable.Reverse(l).ToList()).ToList()));
            faces.Add(new PlanarFace(loops.Select(l => l.Select(p => p + dir).ToList()).ToList()));
            foreach (var loop in loops)
            {
                for (var k = 0; k < loop.Count; k++)
                {
                    var a = loop[k];
                    var b = loop[(k + 1) % loop.Count];
                    faces.Add(new PlanarFace(new List<List<XYZ>> { new List<XYZ> { a, b, b + dir, a + dir } }));
                }
            }

            return new Solid(faces);
        }

        /// <summary>The loops turned about the frame's Z axis from the start to the end angle, in steps of 10 degrees.</summary>
        public static Solid CreateRevolvedGeometry(Frame coordinateFrame, IList<CurveLoop> profileLoops, double startAngle, double endAngle)
        {
            var axis = coordinateFrame.BasisZ;
            var origin = coordinateFrame.Origin;
            // Only the first loop is revolved, so hole loops are ignored, while Revit revolves
            // every loop of the profile.
            var profile = profileLoops[0].SelectMany(c => c.Tessellate().Take(c.Tessellate().Count - 1)).ToList();
            var steps = Math.Max(3, (int)Math.Ceiling((endAngle - startAngle) / (Math.PI / 18)));
            var rings = Enumerable.Range(0, steps + 1)
                .Select(i => Transform.CreateRotationAtPoint(axis, startAngle + (endAngle - startAngle) * i / steps, origin))
                .Select(t => profile.Select(t.OfPoint).ToList()).ToList();
            var full = Math.Abs(endAngle - startAngle - 2 * Math.PI) < 1e-9;
            var faces = new List<PlanarFace>();
            for (var i = 0; i < steps; i++)
            {
                for (var k = 0; k < profile.Count; k++)
                {
                    var a = rings[i][k];
                    var b = rings[i][(k + 1) % profile.Count];
                    var c = rings[i + 1][(k + 1) % profile.Count];
                    var d = rings[i + 1][k];
                    if (a.DistanceTo(b) > 1e-9 && a.DistanceTo(d) > 1e-9)
                        faces.Add(new PlanarFace(new List<List<XYZ>> { new List<XYZ> { a, b, c, d } }));
                    else if (a.DistanceTo(b) > 1e-9 && b.DistanceTo(c) > 1e-9)
                        faces.Add(new PlanarFace(new List<List<XYZ>> { new List<XYZ> { a, b, c } }));
                }
            }

            if (!full)
            {
                faces.Add(new PlanarFace(new List<List<XYZ>> { Enumerable.Reverse(rings[0]).ToList() }));
                faces.Add(new PlanarFace(new List<List<XYZ>> { rings[steps] }));
            }

            var solid = new Solid(faces);
            return solid.SignedVolume() < 0 ? SolidUtils.Reversed(solid) : solid;
        }
    }

    public class Frame
    {
        public Frame()
        {
            Origin = XYZ.Zero;
            BasisX = XYZ.BasisX;
            BasisY = XYZ.BasisY;
            BasisZ = XYZ.BasisZ;
        }

        public Frame(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ)
        {
            Origin = origin;
            BasisX = basisX;
            BasisY = basisY;
            BasisZ = basisZ;
        }

        public XYZ Origin { get; set; }

        public XYZ BasisX { get; set; }

        public XYZ BasisY { get; set; }

        public XYZ BasisZ { get; set; }
    }

    public static class SolidUtils
    {
        public static Solid Clone(Solid solid) => solid.Transformed(Transform.Identity);

        public static Solid CreateTransformed(Solid solid, Transform transform) => solid.Transformed(transform);

        internal static Solid Reversed(Solid solid) =>
            new Solid(solid.FaceList.Select(f => new PlanarFace(f.Loops.Select(l => Enumerable.Reverse(l).ToList()).ToList())));

        /// <summary>The parts of the solid that share no edge.</summary>
        public static IList<Solid> SplitVolumes(Solid solid)
        {
            var faces = solid.FaceList.ToList();
            var groups = new List<List<PlanarFace>>();
            var edges = solid.Edges.OfType<Edge>().ToList();
            var seen = new HashSet<PlanarFace>();
            foreach (var start in faces)
            {
                if (!seen.Add(start))
                    continue;
                var group = new List<PlanarFace> { start };
                var queue = new Queue<PlanarFace>();
                queue.Enqueue(start);
                while (queue.Count > 0)
                {
                    var f = queue.Dequeue();
                    foreach (var e in edges.Where(e => e.Faces.Contains(f)))
                    foreach (var g in e.Faces)
                    {
                        if (seen.Add(g))
                        {
                            group.Add(g);
                            queue.Enqueue(g);
                        }
                    }
                }

                groups.Add(group);
            }

            return groups.Select(g => new Solid(g.Select(f => new PlanarFace(f.Loops)))).ToList();
        }
    }
}
