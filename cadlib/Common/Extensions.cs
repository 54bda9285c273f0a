// The suite's CAD library: extension methods of points and numbers.
#if NANOCAD
namespace ModPlus_nanoCAD.Extensions
#else
namespace ModPlus.Extensions
#endif
{
    using System;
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

    /// <summary>
    /// Extension methods of numbers
    /// </summary>
    public static class DoubleExtensions
    {
        /// <summary>
        /// An angle in degrees, in radians
        /// </summary>
        /// <param name="degrees">Angle in degrees</param>
        public static double DegreesToRadians(this double degrees) => degrees * Math.PI / 180.0;
    }
}
