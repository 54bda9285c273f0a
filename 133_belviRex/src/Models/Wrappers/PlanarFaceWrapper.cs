/*
 * Caches geometry of a Revit PlanarFace. Normal, origin, X axis and area are copied at
 * construction. Edges, their tessellation points, the center point and the mesh triangles are
 * computed on first access and kept for the wrapper's lifetime. GetTriangles2D maps this face's
 * triangulation into the in-plane 2D frame of another face, so faces can be compared as Triangle2D
 * sets. The cached data is never refreshed.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Autodesk.Revit.DB;
using Expression.Core.Geometry;

namespace belviRex.Models.Wrappers
{
    /// <summary>
    /// Обертка для <see cref="PlanarFace" />
    /// </summary>
    [SuppressMessage("ReSharper", "CheckNamespace")]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class PlanarFaceWrapper
    {
        /// <summary>
        /// The lazy fields stay null until their property is first read. The face reference is kept
        /// so edges, triangulation and projection can be computed later.
        /// </summary>
        private PlanarFace _planarFace;
        private List<XYZ> _edgeTessellatePoints;
        private List<CurveWrapper> _edges;
        private XYZ _centerPoint;
        private List<XYZ[]> _triangles;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanarFaceWrapper" /> class.
        /// </summary>
        /// <param name="planarFace"><see cref="PlanarFace" /></param>
        public PlanarFaceWrapper(PlanarFace planarFace)
        {
            // The scalar and vector properties are read once here instead of on every access.
            _planarFace = planarFace;
            FaceNormal = _planarFace.FaceNormal;
            Origin = _planarFace.Origin;
            XVector = _planarFace.XVector;
            Area = _planarFace.Area;
        }

        /// <summary>
        /// Вектор нормали, указывающий наружу
        /// </summary>
        public XYZ FaceNormal { get; }

        /// <summary>
        /// Координаты точки на поверхности
        /// </summary>
        public XYZ Origin { get; }

        /// <summary>
        /// Ось х плоскости
        /// </summary>
        public XYZ XVector { get; }

        /// <summary>
        /// Площадь
        /// </summary>
        public double Area { get; }

        /// <summary>
        /// Точки разделения граней
        /// </summary>
        public List<XYZ> EdgeTessellatePoints
        {
            get
            {
                // Points from all edges are concatenated in edge order, so the count depends on
                // how each CurveWrapper tessellates its curve.
                return this._edgeTessellatePoints ?? (this._edgeTessellatePoints =
                    this.Edges.SelectMany(e => e.TessellatePoints).ToList());
            }
        }

        /// <summary>
        /// Грани плоской поверхности
        /// </summary>
        public List<CurveWrapper> Edges
        {
            get
            {
                if (_edges == null)
                {
                    _edges = new List<CurveWrapper>();
                    // All curve loops, outer and inner, are flattened into one edge list.
                    foreach (Curve edge in _planarFace.GetEdgesAsCurveLoops().SelectMany(l => l))
                    {
                        _edges.Add(new CurveWrapper(edge));
                    }
                }

                return _edges;
            }
        }

        /// <summary>
        /// Центральная точка плоской поверхности
        /// </summary>
        public XYZ CenterPoint
        {
            get
            {
                return this._centerPoint ?? (this._centerPoint = this.GetCenterPointSafe());
            }
        }

        /// <summary>
        /// Проецирование точки на поверхности
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public IntersectionResult Project(XYZ point)
        {
            return _planarFace.Project(point);
        }

        /// <summary>
        /// Получение треугольников в координатах базовой поверхности
        /// </summary>
        /// <param name="basisFace"></param>
        /// <returns></returns>
        public List<Triangle2D> GetTriangles2D(PlanarFaceWrapper basisFace)
        {
            // The basis frame uses the other face's origin, its normalized X axis, and normal × X
            // as the Y axis, giving right-handed in-plane axes.
            XYZ origin = basisFace.Origin;
            XYZ xVector = basisFace.XVector.Normalize();
            XYZ yVector = basisFace.FaceNormal.CrossProduct(xVector).Normalize();

            List<Triangle2D> result = new List<Triangle2D>(Triangles.Count);

            foreach (XYZ[] triangle in Triangles)
            {
                // Each vertex is offset from the basis origin and then projected onto the two
                // axes. Example: origin (0,0,0), X (1,0,0), normal (0,0,1) gives Y (0,1,0), so
                // vertex (2,3,5) maps to (2,3) and the out-of-plane part is dropped.
                XYZ v1 = triangle[0] - origin;
                XYZ v2 = triangle[1] - origin;
                XYZ v3 = triangle[2] - origin;

                result.Add(
                    new Triangle2D(
                        v1.DotProduct(xVector), v1.DotProduct(yVector),
                        v2.DotProduct(xVector), v2.DotProduct(yVector),
                        v3.DotProduct(xVector), v3.DotProduct(yVector)));
            }

            return result;
        }

        private List<XYZ[]> Triangles => this._triangles ?? (this._triangles = this.GetTriangles());

        private List<XYZ[]> GetTriangles()
        {
            // The face's triangulation is copied into plain three-vertex arrays, one per mesh
            // triangle, in mesh order.
            Mesh mesh = _planarFace.Triangulate();
            List<XYZ[]> triangles = new List<XYZ[]>(mesh.NumTriangles);
            for (int index = 0; index < mesh.NumTriangles; ++index)
            {
                MeshTriangle triangle = mesh.get_Triangle(index);
                triangles.Add(new[] { triangle.get_Vertex(0), triangle.get_Vertex(1), triangle.get_Vertex(2) });
            }

            return triangles;
        }

        private XYZ GetCenterPointSafe()
        {
            // The center is the plain average of the edge tessellation points, not the area
            // centroid. Points whose coordinates throw or are NaN are left out. Example: corners
            // (0,0,0), (2,0,0), (2,2,0), (0,2,0) average to (1,1,0).
            var xs = new List<double>();
            var ys = new List<double>();
            var zs = new List<double>();
            foreach (XYZ edgeTessellatePoint in EdgeTessellatePoints)
            {
                var x = double.NaN;
                var y = double.NaN;
                var z = double.NaN;
                try
                {
                    x = edgeTessellatePoint.X;
                    y = edgeTessellatePoint.Y;
                    z = edgeTessellatePoint.Z;
                }
                catch
                {
                    // ignore
                }

                if (double.IsNaN(x) || double.IsNaN(y) || double.IsNaN(z))
                    continue;

                xs.Add(x);
                ys.Add(y);
                zs.Add(z);
            }

            return new XYZ(xs.Sum() / xs.Count, ys.Sum() / ys.Count, zs.Sum() / zs.Count);
        }
    }
}
