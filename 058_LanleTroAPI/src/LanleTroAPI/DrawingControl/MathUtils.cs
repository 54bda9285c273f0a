using System;

namespace ModPlusAPI.DrawingControl
{
    /// <summary>
    /// Математические вспомогательные функции
    /// </summary>
    internal static class MathUtils
    {
        /// <summary>
        /// Точность сравнения вещественных чисел по умолчанию
        /// </summary>
        public static double SDefPrecision => 0.000001;

        /// <summary>
        /// Дабл не равно дабл
        /// </summary>
        public static bool DNE(double a, double b)
        {
            // Overloads without a precision argument use SDefPrecision, 1e-6.
            return DNE(a, b, SDefPrecision);
        }

        /// <summary>
        /// Дабл не равно дабл, с точностью Precision
        /// </summary>
        public static bool DNE(double a, double b, double precision)
        {
            // This is the negation of DEQ, so values exactly precision apart are not "not equal".
            return !DEQ(a, b, precision);
        }

        /// <summary>
        /// Дабл равно дабл
        /// </summary>
        public static bool DEQ(double a, double b)
        {
            return DEQ(a, b, SDefPrecision);
        }

        /// <summary>
        /// Дабл равно дабл, с точностью Precision
        /// </summary>
        public static bool DEQ(double a, double b, double precision)
        {
            // Both bounds are inclusive, so the equal band is [a - precision, a + precision]. The
            // Is* methods below use an open band instead.
            return a - precision <= b && b <= a + precision;
        }

        /// <summary>
        /// Дабл больше дабл
        /// </summary>
        public static bool DGT(double a, double b)
        {
            return DGT(a, b, SDefPrecision);
        }

        /// <summary>
        /// Дабл больше дабл, с точностью Precision
        /// </summary>
        public static bool DGT(double a, double b, double precision)
        {
            // True only when a exceeds b by more than precision, so DGT(1.0000005, 1) is false.
            return a - precision > b;
        }

        /// <summary>
        /// Дабл больше либо равно дабл
        /// </summary>
        public static bool DGE(double a, double b)
        {
            return DGE(a, b, SDefPrecision);
        }

        /// <summary>
        /// Дабл больше либо равно дабл, с точностью Precision
        /// </summary>
        public static bool DGE(double a, double b, double precision)
        {
            // The bound is lowered by precision, so DGE(0.9999995, 1) is true.
            return a >= b - precision;
        }

        /// <summary>
        /// Дабл меньше дабл
        /// </summary>
        public static bool DLT(double a, double b)
        {
            return DLT(a, b, SDefPrecision);
        }

        /// <summary>
        /// Дабл меньше дабл, с точностью Precision
        /// </summary>
        public static bool DLT(double a, double b, double precision)
        {
            // This is the negation of DGE: true only when a is more than precision below b.
            return !DGE(a, b, precision);
        }

        /// <summary>
        /// Дабл меньше либо равно дабл
        /// </summary>
        public static bool DLE(double a, double b)
        {
            return DLE(a, b, SDefPrecision);
        }

        /// <summary>
        /// Дабл меньше либо равно дабл, с точностью Precision
        /// </summary>
        public static bool DLE(double a, double b, double precision)
        {
            // This is the negation of DGT: true unless a is more than precision above b.
            return !DGT(a, b, precision);
        }

        /// <summary>
        /// Has Smarter signage
        /// </summary>
        /// <param name="a">This number</param>
        /// <param name="b">The number to compare to</param>
        /// <returns>True if this number is less than b, supporting a standard
        /// tolerance that you can find and override in Dimension.</returns>
        public static bool IsLessThan(this double a, double b)
        {
            return IsLessThan(a, b, SDefPrecision);
        }

        /// <summary>
        /// Has Smarter signage
        /// </summary>
        /// <param name="a">This number</param>
        /// <param name="b">The number to compare to</param>
        /// <param name="tolerance">The value used to determine the signage</param>
        /// <returns>True if this number is less than b.</returns>
        public static bool IsLessThan(this double a, double b, double tolerance)
        {
            // True only when a is more than tolerance below b. Inside the band the result is
            // false.
            return (a - b) < (-tolerance);
        }

        /// <summary>
        /// Has Smarter signage
        /// </summary>
        /// <param name="a">This number</param>
        /// <param name="b">The number to compare to</param>
        /// <returns>True if a is less than or equal to b, supporting a standard
        /// tolerance that you can find and override in Dimension.</returns>
        public static bool IsLessThanOrEqual(this double a, double b)
        {
            return IsLessThanOrEqual(a, b, SDefPrecision);
        }

        /// <summary>
        /// Has Smarter signage
        /// </summary>
        /// <param name="a">This number</param>
        /// <param name="b">The number to compare to</param>
        /// <param name="tolerance">The value used to determine the signage</param>
        /// <returns>True if a is less than or equal to b.</returns>
        public static bool IsLessThanOrEqual(this double a, double b, double tolerance)
        {
            var diff = (a - b);
            // True when a is more than tolerance below b or strictly within tolerance of it. With
            // tolerance 0, equal values give false, because Math.Abs(diff) < 0 never holds.
            return (diff < (-tolerance)) || (Math.Abs(diff) < tolerance);
        }

        /// <summary>
        /// Has Smarter signage
        /// </summary>
        /// <param name="a">This number</param>
        /// <param name="b">The number to compare to</param>
        /// <returns>True if this number is greater than b, supporting a standard
        /// tolerance that you can find and override in Dimension.</returns>
        public static bool IsGreaterThan(this double a, double b)
        {
            return IsGreaterThan(a, b, SDefPrecision);
        }

        /// <summary>
        /// Has Smarter signage
        /// </summary>
        /// <param name="a">This number</param>
        /// <param name="b">The number to compare to</param>
        /// <param name="tolerance">The value used to determine the signage</param>
        /// <returns>True if this number is greater than b.</returns>
        public static bool IsGreaterThan(this double a, double b, double tolerance)
        {
            // True only when a is more than tolerance above b.
            return (a - b) > tolerance;
        }

        /// <summary>
        /// Has Smarter signage
        /// </summary>
        /// <param name="a">This number</param>
        /// <param name="b">The number to compare to</param>
        /// <returns>True if a is greater than or equal to b, supporting a standard
        /// tolerance that you can find and override in Dimension.</returns>
        public static bool IsGreaterThanOrEqual(this double a, double b)
        {
            return IsGreaterThanOrEqual(a, b, SDefPrecision);
        }

        /// <summary>
        /// Has Smarter signage
        /// </summary>
        /// <param name="a">This number</param>
        /// <param name="b">The number to compare to</param>
        /// <param name="tolerance">The value used to determine the signage</param>
        /// <returns>True if a is greater than or equal to b.</returns>
        public static bool IsGreaterThanOrEqual(this double a, double b, double tolerance)
        {
            var diff = (a - b);
            // True when a is more than tolerance above b or strictly within tolerance of it. With
            // tolerance 0, equal values give false.
            return diff > tolerance || Math.Abs(diff) < tolerance;
        }
    }
}
