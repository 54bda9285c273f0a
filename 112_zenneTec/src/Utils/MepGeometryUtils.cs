using System;
using Autodesk.Revit.DB;
using RenbeRia.Utils;

namespace zenneTec.Utils
{
    /// <summary>
    /// Допуски для геометрии MEP-систем и fitting-ов
    /// </summary>
    public static class Tolerance
    {
        /// <summary>
        /// Допуск совпадения нормированных направлений
        /// </summary>
        public const double Direction = 1.0e-6;
        /// <summary>
        /// Допуск вырожденных геометрических величин
        /// </summary>
        public const double Degenerate = 1.0e-9;
        /// <summary>
        /// Допуск разницы размеров коннекторов
        /// </summary>
        public const double Size = 1.0e-6;
        /// <summary>
        /// Минимально допустимая длина основной MEP-кривой для создания нового fitting-а
        /// </summary>
        public const double MinimalCurveLength = 0.2;

        /// <summary>
        /// Допуск совпадения точек
        /// </summary>
        public static readonly double Point = NumericExtensions.MmToFt(1);
    }

    /// <summary>
    /// Вспомогательные операции с геометрией Revit
    /// </summary>
    public static class MepGeometryUtils
    {
        /// <summary>
        /// Проверяет совпадение двух точек с допуском
        /// </summary>
        public static bool IsAlmostEqual(this XYZ first, XYZ second)
        {
            return first != null && second != null && first.DistanceTo(second) < Tolerance.Point;
        }

        /// <summary>
        /// Проверяет, являются ли направления коллинеарными, без учета ориентации
        /// </summary>
        public static bool IsCollinearTo(this XYZ first, XYZ second)
        {
            if (first == null || second == null)
                return false;

            // Near-zero vectors cannot be normalised reliably, so they are never collinear with
            // anything.
            if (first.GetLength() < Tolerance.Direction || second.GetLength() < Tolerance.Direction)
                return false;

            return GeometryUtils.IsParallelTo(first.Normalize(), second.Normalize(), Tolerance.Direction);
        }

        /// <summary>
        /// Возвращает угол между двумя направлениями, без учета направления вектора
        /// </summary>
        public static double GetAngleTo(this XYZ first, XYZ second)
        {
            if (first == null || second == null)
                return 0;

            // Taking the absolute dot product folds the angle into 0–90°, e.g. opposite vectors
            // give 0, not 180. Clamping to 1 keeps rounding error from making Acos return NaN.
            var dot = Math.Abs(first.Normalize().DotProduct(second.Normalize()));
            return NumericExtensions.RadianToDegree(Math.Acos(Math.Min(dot, 1.0)));
        }

        /// <summary>
        /// Возвращает пересечение оси разветвления с продолжением боковой ветви.
        /// Null возвращается, когда ось разветвления и боковая ветвь параллельны
        /// или геометрически вырождены: ни одну точку пересечения нельзя вычислить однозначно
        /// </summary>
        public static XYZ GetAxisIntersection(XYZ branchPoint, XYZ branchDirection, XYZ mainPoint, XYZ mainDirection)
        {
            if (branchPoint == null || branchDirection == null || mainPoint == null || mainDirection == null)
                return null;

            if (IsCollinearTo(branchDirection, mainDirection))
                return null;

            var branchAxis = branchDirection.Normalize();
            var mainAxis = mainDirection.Normalize();
            // The normal is the part of the branch direction perpendicular to the main axis; it
            // spans the plane in which the main axis lies.
            var normal = mainAxis.GetNormalToAxis(branchAxis);
            if (normal == null)
                return null;

            var denominator = branchAxis.DotProduct(normal);
            // Solves for t in branchPoint + t·branchAxis lying in the plane through mainPoint with
            // this normal. Example: branch from (0,5,0) along −Y, main along X through the origin
            // gives normal (0,1,0) and t = 5, so the point is (0,0,0).
            return Math.Abs(denominator) < Tolerance.Degenerate
                ? null
                : branchPoint + (branchAxis * ((mainPoint - branchPoint).DotProduct(normal) / denominator));
        }

        /// <summary>
        /// Возвращает единичную составляющую направления, перпендикулярную оси,
        /// или null, если направление параллельно оси
        /// </summary>
        public static XYZ GetNormalToAxis(this XYZ axis, XYZ direction)
        {
            // a × (d × a) removes from d its component along a, leaving the perpendicular part. It
            // is scaled by |a|², so the axis should be a unit vector.
            var normal = axis.CrossProduct(direction.CrossProduct(axis));
            return normal.GetLength() < Tolerance.Degenerate ? null : normal.Normalize();
        }

        /// <summary>
        /// Возвращает ортогональную проекцию точки на бесконечную ось кривой
        /// </summary>
        public static XYZ ProjectPoint(this Line line, XYZ point)
        {
            var start = line.GetEndPoint(0);
            var direction = (line.GetEndPoint(1) - start).Normalize();
            // The point is projected onto the unbounded line, so the result can fall outside the
            // segment's end points.
            return start + (direction * (point - start).DotProduct(direction));
        }
    }
}
