/*
 * Small geometry helpers for sketch math: picking the larger or smaller of two numbers, converting
 * between arc length, angle in degrees and radius, and extension methods on System.Windows Vector
 * and Point for rotation, rounding and distance.
 */
namespace Reinforcement.Common.Utils
{
    using System;
    using System.Windows;

    public static class MathUtils
    {
        public static double GetBigger(double d1, double d2) => d1 > d2 ? d1 : d2;

        /// <summary>
        /// The int overloads compare as integers but return double, so callers always get a widened
        /// result.
        /// </summary>
        public static double GetBigger(int d1, int d2) => d1 > d2 ? d1 : d2;

        public static double GetSmaller(double d1, double d2) => d1 < d2 ? d1 : d2;

        public static double GetSmaller(int d1, int d2) => d1 < d2 ? d1 : d2;

        /// <summary>
        /// Converts degrees to radians inline, for example radius 2 and 90 degrees give π ≈ 3.14.
        /// </summary>
        public static double GetArcLength(double radius, double angleDegree) =>
            Math.PI * radius * angleDegree / 180d;

        public static double GetAngleDegreeFromArcLength(double arcLength, double radius) =>
            arcLength * 180 / (Math.PI * radius);

        public static double GetCircleLength(double radius) => Math.PI * radius * 2;

        /// <summary>
        /// Returns the leg of an isosceles right triangle, hypotenuse divided by √2, so 10 gives
        /// about 7.07.
        /// </summary>
        public static double GetCatheter(this double hypotenuse) => Math.Sqrt((hypotenuse * hypotenuse) / 2);

        /// <summary>
        /// Applies the standard 2D rotation matrix; a positive angle turns (1, 0) toward (0, 1).
        /// </summary>
        public static Vector Rotate(this Vector vector, double radians) =>
            new Vector(
                (vector.X * Math.Cos(radians)) - (vector.Y * Math.Sin(radians)),
                (vector.X * Math.Sin(radians)) + (vector.Y * Math.Cos(radians)));

        public static Point GetRounded(this Point point, int digits = 0) =>
            new Point(Math.Round(point.X, digits), Math.Round(point.Y, digits));

        /// <summary>
        /// Distance between two points of a sketch.
        /// </summary>
        public static double DistanceTo(this Point point, Point other) => (point - other).Length;
    }
}
