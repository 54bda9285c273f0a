/*
 * Wraps a Revit PlanarFace. Its normal, origin, X vector and area are copied at construction,
 * while heavier data is computed on first use and cached: edges as CurveWrapper objects, their
 * tessellation points, a center point and a triangulation. GetTriangles2D projects this face's
 * triangles into a 2D frame built from another face's origin and X vector. CenterPoint averages
 * the edge tessellation points.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using Expression.Core.Geometry;

namespace belviRex.Models.Wrappers
{
    /// <summary>Planar face wrapper class</summary>
    internal class PlanarFaceWrapper
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly PlanarFace _planarFace;
        /// <summary>
        /// These lazy caches hold null until first computed and are never reset afterwards.
        /// </summary>
        private List<XYZ> _edgeTessellatePoints;
        private List<CurveWrapper> _edges;
        private XYZ _centerPoint;
        private List<XYZ[]> _triangles;

        public PlanarFaceWrapper(PlanarFace planarFace)
        {
            _planarFace = planarFace;
            FaceNormal = _planarFace.FaceNormal;
            Origin = _planarFace.Origin;
            XVector = _planarFace.XVector;
            Area = _planarFace.Area;
        }

        /// <summary>Normal</summary>
        public XYZ FaceNormal { get; }

        /// <summary>Origin</summary>
        public XYZ Origin { get; }

        /// <summary>X vector</summary>
        public XYZ XVector { get; }

        /// <summary>Area</summary>
        public double Area { get; }

        /// <summary>Грань граней</summary>
        public List<XYZ> EdgeTessellatePoints => _edgeTessellatePoints ??
                                                 (_edgeTessellatePoints = Edges.SelectMany(e => e.TessellatePoints)
                                                     .ToList());

        /// <summary>Лист граней грани</summary>
        public List<CurveWrapper> Edges
        {
            get
            {
                if (_edges == null)
                {
                    _edges = new List<CurveWrapper>();

                    // Edges of every curve loop of the face are flattened into one list, in loop
                    // order.
                    foreach (var edge in _planarFace.GetEdgesAsCurveLoops().SelectMany(l => l))
                        _edges.Add(new CurveWrapper(edge));
                }

                return _edges;
            }
        }

        /// <summary>Центральная точка грани</summary>
        public XYZ CenterPoint => _centerPoint ?? (_centerPoint = GetCenterPointSafe());

        /// <summary>Returns the result of intersecting a line with a model Face</summary>
        /// <param name="point">End point of the line segment, respectively</param>
        public IntersectionResult Project(XYZ point)
        {
            return _planarFace.Project(point);
        }

        /// <summary>Converter to get list of triangle 2d</summary>
        /// <param name="basisFace">Basis face</param>
        public List<Triangle2D> GetTriangles2D(PlanarFaceWrapper basisFace)
        {
            // Builds a 2D frame on the basis face: X runs along its X vector and Y is normal × X.
            // Both are unit length, so Y is perpendicular to X.
            var origin = basisFace.Origin;
            var xVector = basisFace.XVector.Normalize();
            var yVector = basisFace.FaceNormal.CrossProduct(xVector).Normalize();

            var triangles = new List<Triangle2D>(Triangles.Count);

            foreach (var triangle in Triangles)
            {
                // Each vertex is made relative to the basis origin and projected onto the axes by
                // dot products. For example, with origin (0,0,0), X=(1,0,0) and normal (0,0,1), Y
                // is (0,1,0), so vertex (2,3,5) becomes (2,3); the offset along the normal is
                // dropped.
                var p0 = triangle[0] - origin;
                var p1 = triangle[1] - origin;
                var p2 = triangle[2] - origin;

                triangles.Add(new Triangle2D(
                    p0.DotProduct(xVector), p0.DotProduct(yVector),
                    p1.DotProduct(xVector), p1.DotProduct(yVector),
                    p2.DotProduct(xVector), p2.DotProduct(yVector)));
            }

            return triangles;
        }

        private List<XYZ[]> Triangles => _triangles ?? (_triangles = GetTriangles());

        private List<XYZ[]> GetTriangles()
        {
            // Each mesh triangle of the face becomes an array of its three vertices, in vertex
            // order 0, 1, 2.
            var mesh = _planarFace.Triangulate();
            var triangles = new List<XYZ[]>(mesh.NumTriangles);

            for (int i = 0; i < mesh.NumTriangles; i++)
            {
                var triangle = mesh.get_Triangle(i);
                triangles.Add(new[] {triangle.get_Vertex(0), triangle.get_Vertex(1), triangle.get_Vertex(2)});
            }

            return triangles;
        }

        private XYZ GetCenterPointSafe()
        {
            var xOriginList = new List<double>();
            var yOriginList = new List<double>();
            var zOriginList = new List<double>();

            foreach (var xyz in EdgeTessellatePoints)
            {
                // Coordinates start as NaN, so a point whose read throws is treated like a point
                // with NaN coordinates and skipped.
                var x = double.NaN;
                var y = double.NaN;
                var z = double.NaN;

                try
                {
                    x = xyz.X;
                    y = xyz.Y;
                    z = xyz.Z;
                }
                catch
                {
                    // ignore
                }

                // Некоторые точки имеют NaN координату. В этом случае пропускаем такую точку
                if (double.IsNaN(x) || double.IsNaN(y) || double.IsNaN(z))
                    continue;

                xOriginList.Add(x);
                yOriginList.Add(y);
                zOriginList.Add(z);
            }

            // Takes the arithmetic mean of the kept points on each axis. For example, the points
            // (0,0,0), (2,0,0) and (2,2,0) give (4/3, 2/3, 0).
            return new XYZ(xOriginList.Sum() / xOriginList.Count, yOriginList.Sum() / yOriginList.Count,
                zOriginList.Sum() / zOriginList.Count);
        }
    }
}
