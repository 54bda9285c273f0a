namespace mprElevations.Models
{
    using System.Linq;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Горизонтальная грань или линия, на которую ставится отметка, со ссылкой для отметки
    /// </summary>
    public class GeometryObjectWrapper
    {
        private readonly PlanarFace _face;
        private readonly Curve _curve;

        public GeometryObjectWrapper(PlanarFace face, Reference reference)
        {
            _face = face;
            Reference = reference;
            Z = face.Origin.Z;
        }

        public GeometryObjectWrapper(Curve curve, Reference reference)
        {
            _curve = curve;
            Reference = reference;
            Z = curve.GetEndPoint(0).Z;
        }

        /// <summary>
        /// Ссылка для отметки
        /// </summary>
        public Reference Reference { get; }

        /// <summary>
        /// Высота объекта
        /// </summary>
        public double Z { get; }

        /// <summary>
        /// Точка объекта под указанной точкой: указанная точка на высоте объекта, спроецированная на грань
        /// (вне грани - ближайшая вершина грани) или на линию
        /// </summary>
        /// <param name="point">Указанная точка</param>
        /// <param name="viewPlane">Плоскость вида</param>
        public XYZ GetNearestPoint(XYZ point, Plane viewPlane)
        {
            var atHeight = new XYZ(point.X, point.Y, Z);
            if (_curve != null)
                return _curve.Project(atHeight)?.XYZPoint ?? _curve.GetEndPoint(0);

            var projection = _face.Project(atHeight);
            if (projection != null)
                return projection.XYZPoint;

            return _face.EdgeLoops.OfType<EdgeArray>()
                .SelectMany(a => a.OfType<Edge>())
                .Select(e => e.AsCurve().GetEndPoint(0))
                .OrderBy(p => Distance(p, point, viewPlane))
                .First();
        }

        /// <summary>
        /// Расстояние от указанной точки до объекта в плоскости вида
        /// </summary>
        /// <param name="point">Указанная точка</param>
        /// <param name="viewPlane">Плоскость вида</param>
        public double NearestDistanceTo(XYZ point, Plane viewPlane) =>
            Distance(GetNearestPoint(point, viewPlane), point, viewPlane);

        private static double Distance(XYZ first, XYZ second, Plane viewPlane)
        {
            var normal = viewPlane.Normal;
            var delta = first - second;
            return (delta - normal.Multiply(delta.DotProduct(normal))).GetLength();
        }
    }
}
