using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Linq;

namespace pelteTra.Utils
{
    /// <summary>
    /// Утилиты для работы с геометрией
    /// </summary>
    public static class GeometryUtils
    {
        /// <summary>
        /// Перевод точки из глобальной системы в локальную систему,
        /// повернутую на заданный угол
        /// </summary>
        /// <param name="point"> Точка </param>
        /// <param name="rotation"> Угол поворота в радианах </param>
        /// <returns></returns>
        public static Point2d ToLocal(Point3d point, double rotation)
        {
            // This rotates the axes by the given angle, which is the same as turning the point by
            // minus that angle; Z is dropped.
            double cos = Math.Cos(rotation);
            double sin = Math.Sin(rotation);
           
            return new Point2d(
                point.X * cos + point.Y * sin,
                -point.X * sin + point.Y * cos);
        }

        /// <summary>
        /// Разница углов прямых линий (игнорирует направление)
        /// </summary>
        /// <returns> Колличество угла в радианах в диапазоне от 0 до PI/2</returns>
        public static double LineAngleDifference(double angle1, double angle2)
        {
            // Разница углов (игнорирует, если линия в противоположном направлении)
            double diff = Math.Abs(angle1 - angle2) % Math.PI;

            // Folding past PI/2 treats a line and its reverse as the same direction. Example:
            // angles 0 and 3.0 give diff 3.0, result PI - 3.0, about 0.14.
            return Math.Min(diff, Math.PI - diff);
        }

        /// <summary>
        /// Разница углов (отличие)
        /// </summary>
        /// <returns> Значение угла в диапазоне от 0 до PI </returns>
        public static double AngleDifference(double angle1, double angle2)
        {
            // Taking the remainder by 2*PI first keeps the result in 0..PI even when the inputs
            // differ by whole turns. Example: 0.1 and 6.2 give 6.1, folded to about 0.18.
            double diff = Math.Abs(angle1 - angle2) % (2 * Math.PI);

            return Math.Min(diff, 2 * Math.PI - diff);
        }

        /// <summary>
        /// Расстояние между точками без учета координаты Z
        /// </summary>
        /// <returns> Двухмерное расстояние </returns>
        public static double Distance2D(Point3d point1, Point3d point2)
        {
            return Math.Sqrt(
                Math.Pow(point1.X - point2.X, 2) +
                Math.Pow(point1.Y - point2.Y, 2));
        }

        /// <summary>
        /// Координата Y точки на отрезке с заданной координатой X
        /// </summary>
        /// <returns> Координата Y (X ограничивается концами отрезка) </returns>
        public static double GetLineYAt(Point2d start, Point2d end, double x)
        {
            // A vertical segment has no single Y at one X, so the midpoint of its two ends is
            // used; the tolerance also avoids dividing by zero.
            if (Math.Abs(end.X - start.X) < 1e-9)
                return (start.Y + end.Y) / 2;

            // The factor is clamped to 0..1, so an X outside the segment gives the nearest end's
            // Y. Example: start (0,0), end (10,5), x = 14 gives factor 1 and Y = 5.
            double factor = Math.Max(0, Math.Min(1, (x - start.X) / (end.X - start.X)));

            return start.Y + factor * (end.Y - start.Y);
        }

        /// <summary>
        /// Находится ли точка рядом с ограничительным прямоугольником
        /// </summary>
        /// <param name="point"> Точка </param>
        /// <param name="extents"> Ограничительный прямоугольник </param>
        /// <param name="tolerance"> Погрешность </param>
        /// <returns></returns>
        public static bool IsNearExtents(Point3d point, Extents3d extents, double tolerance)
        {
            // This checks only X and Y, so a point at any elevation counts as near when its plan
            // position falls inside the widened box.
            return point.X >= extents.MinPoint.X - tolerance &&
                point.X <= extents.MaxPoint.X + tolerance &&
                point.Y >= extents.MinPoint.Y - tolerance &&
                point.Y <= extents.MaxPoint.Y + tolerance;
        }

        /// <summary>
        /// Перекрытие отрезков - возвращает отношение длины пересечения к длине меньшего отрезка,
        /// либо -1, если пересечения нет
        /// </summary>
        /// <param name="min1">Минимальная точка отрезка 1</param>
        /// <param name="max1">Максимальная точка отрезка 1</param>
        /// <param name="min2">Минимальная точка отрезка 2</param>
        /// <param name="max2">Максимальная точка отрезка 2</param>
        /// <returns></returns>
        public static double GetOverlapRatio(double min1, double max1, double min2, double max2)
        {
            // Zero or negative means the ranges only touch or lie apart, so touching ends count as
            // no overlap.
            double intersectionLength = Math.Min(max1, max2) - Math.Max(min1, min2);

            // Dividing by the shorter length makes a short range inside a long one score 1. A
            // zero-length range returns -1 here instead of dividing by zero.
            double overlapLength = Math.Min(max1 - min1, max2 - min2);
            if (intersectionLength <= 0 || overlapLength <= 0)
                return -1;

            return intersectionLength / overlapLength;
        }
    }
}
