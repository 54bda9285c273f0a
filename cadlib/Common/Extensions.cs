// The suite's CAD library: extension methods of points.
#if NANOCAD
namespace ModPlus_nanoCAD.Extensions
#else
namespace ModPlus.Extensions
#endif
{
#if NANOCAD
    using Teigha.Geometry;
#else
    using Autodesk.AutoCAD.Geometry;
#endif

    /// <summary>
    /// Extension methods of points
    /// </summary>
    public static class GeometryExtensions
    {
        /// <summary>
        /// The point's projection on the XY plane (Z dropped)
        /// </summary>
        /// <param name="point">Point</param>
        public static Point2d ConvertTo2d(this Point3d point) => new Point2d(point.X, point.Y);
    }
}
