namespace pelteTra.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.AutoCAD.Geometry;
    using Utils;

    /// <summary>
    /// Ограничительный прямоугольник в локальной системе, повернутой на угол текста
    /// </summary>
    public class LocalBox
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalBox"/> class.
        /// </summary>
        public LocalBox(double minX, double minY, double maxX, double maxY)
        {
            MinX = minX;
            MinY = minY;
            MaxX = maxX;
            MaxY = maxY;
        }

        public double MinX { get; }

        public double MinY { get; }

        public double MaxX { get; }

        public double MaxY { get; }

        public double Width => MaxX - MinX;

        public double Height => MaxY - MinY;

        public double CenterX => (MinX + MaxX) / 2;

        public double CenterY => (MinY + MaxY) / 2;

        /// <summary>
        /// Прямоугольник, охватывающий точки в системе, повернутой на угол <paramref name="rotation"/>
        /// </summary>
        /// <param name="points">Точки в мировой системе</param>
        /// <param name="rotation">Угол поворота в радианах</param>
        public static LocalBox FromPoints(IEnumerable<Point3d> points, double rotation)
        {
            var local = points.Select(p => GeometryUtils.ToLocal(p, rotation)).ToList();
            return new LocalBox(local.Min(p => p.X), local.Min(p => p.Y), local.Max(p => p.X), local.Max(p => p.Y));
        }

        /// <summary>
        /// Расстояние от точки (в локальной системе) до прямоугольника; ноль, если точка внутри
        /// </summary>
        public double DistanceToPoint(Point2d point)
        {
            var dx = Math.Max(0, Math.Max(MinX - point.X, point.X - MaxX));
            var dy = Math.Max(0, Math.Max(MinY - point.Y, point.Y - MaxY));
            return Math.Sqrt((dx * dx) + (dy * dy));
        }
    }
}
