using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ModPlusAPI.DrawingControl
{
    /// <summary>
    /// Геометрические вспомогательные функции
    /// </summary>
    internal static class GeometryUtils
    {
        /// <summary>
        /// Предел числа точек аппроксимации: при большем числе аппроксимация считается неудачной
        /// </summary>
        private const int MaxApproximationPoints = 100000;

        /// <summary>
        /// Расстояние между точками
        /// </summary>
        public static double DistanceTo(Point firstPnt, Point secondPnt)
        {
            return (secondPnt - firstPnt).Length;
        }

        /// <summary>
        /// Поворот вектора на угол в радианах (положительный угол - против часовой стрелки при оси Y вверх)
        /// </summary>
        public static Vector RotateRadians(Vector vec, double angleRad)
        {
            var cos = Math.Cos(angleRad);
            var sin = Math.Sin(angleRad);
            return new Vector((vec.X * cos) - (vec.Y * sin), (vec.X * sin) + (vec.Y * cos));
        }

        /// <summary>
        /// Точка отрезка, ближайшая к заданной точке
        /// </summary>
        /// <param name="pnt">Точка</param>
        /// <param name="lineStartPnt">Начало отрезка</param>
        /// <param name="lineEndPnt">Конец отрезка</param>
        public static Point GetClosestPointOnLine(Point pnt, Point lineStartPnt, Point lineEndPnt)
        {
            var lineVec = lineEndPnt - lineStartPnt;
            var lengthSquared = (lineVec.X * lineVec.X) + (lineVec.Y * lineVec.Y);

            // A segment of zero length is its own start point.
            if (lengthSquared == 0)
                return lineStartPnt;

            // Projection of the point onto the line as a share of the segment, kept within the
            // segment so that points beyond an end get that end.
            var pntVec = pnt - lineStartPnt;
            var ratio = ((pntVec.X * lineVec.X) + (pntVec.Y * lineVec.Y)) / lengthSquared;
            if (ratio < 0)
                ratio = 0;
            else if (ratio > 1)
                ratio = 1;

            return lineStartPnt + (ratio * lineVec);
        }

        /// <summary>
        /// Точка эллипса (окружности при равных радиусах) по параметрическому углу
        /// </summary>
        /// <param name="centerPnt">Центр</param>
        /// <param name="radiusX">Радиус по оси X</param>
        /// <param name="radiusY">Радиус по оси Y</param>
        /// <param name="angleRad">Угол в радианах, от оси X против часовой стрелки</param>
        public static Point GetEllipsePointByAngle(Point centerPnt, double radiusX, double radiusY, double angleRad)
        {
            return new Point(centerPnt.X + (radiusX * Math.Cos(angleRad)), centerPnt.Y + (radiusY * Math.Sin(angleRad)));
        }

        /// <summary>
        /// Дополняет точки дуги эллипса (окружности), заданные по углам, так, чтобы ломаная по ним
        /// отходила от кривой не более чем на допуск. Кривая идет от меньшего угла к большему.
        /// </summary>
        /// <param name="dicPntAngle">Угол - точка; не менее двух начальных точек</param>
        /// <param name="centerPnt">Центр</param>
        /// <param name="radiusX">Радиус по оси X</param>
        /// <param name="radiusY">Радиус по оси Y</param>
        /// <param name="tolerance">Допуск</param>
        /// <returns>False, если данные неверны или точек понадобилось бы слишком много</returns>
        public static bool ArcEllipseApproximate(
            ref SortedDictionary<double, Point> dicPntAngle,
            Point centerPnt,
            double radiusX,
            double radiusY,
            double tolerance)
        {
            if (dicPntAngle == null || dicPntAngle.Count < 2)
                return false;
            if (!MathUtils.DGT(radiusX, 0) || !MathUtils.DGT(radiusY, 0) || !(tolerance > 0))
                return false;

            // The seeds are copied because refining adds keys to the dictionary.
            var seeds = dicPntAngle.ToList();
            for (var i = 0; i < seeds.Count - 1; i++)
            {
                if (!Refine(dicPntAngle, centerPnt, radiusX, radiusY, tolerance, seeds[i].Key, seeds[i].Value, seeds[i + 1].Key, seeds[i + 1].Value))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// An ellipse is an affine image of a circle, and such a map keeps the ratios of distances
        /// to a line, so the point of the piece farthest from its chord is the one at the middle
        /// angle, as on a circle. The piece is halved until that point lies within the tolerance.
        /// </summary>
        private static bool Refine(
            SortedDictionary<double, Point> dicPntAngle,
            Point centerPnt,
            double radiusX,
            double radiusY,
            double tolerance,
            double startAngle,
            Point startPnt,
            double endAngle,
            Point endPnt)
        {
            var middleAngle = (startAngle + endAngle) / 2;

            // No angle is left between the two, so the piece cannot be split further.
            if (middleAngle <= startAngle || middleAngle >= endAngle)
                return true;

            var middlePnt = GetEllipsePointByAngle(centerPnt, radiusX, radiusY, middleAngle);
            if (DistanceTo(middlePnt, GetClosestPointOnLine(middlePnt, startPnt, endPnt)) <= tolerance)
                return true;

            if (dicPntAngle.Count >= MaxApproximationPoints)
                return false;

            dicPntAngle[middleAngle] = middlePnt;
            return Refine(dicPntAngle, centerPnt, radiusX, radiusY, tolerance, startAngle, startPnt, middleAngle, middlePnt) &&
                   Refine(dicPntAngle, centerPnt, radiusX, radiusY, tolerance, middleAngle, middlePnt, endAngle, endPnt);
        }
    }
}
