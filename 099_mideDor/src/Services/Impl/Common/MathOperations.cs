namespace mideDor.Services.Impl.Common
{
    using System;

    /// <summary>
    /// Some calculations
    /// </summary>
    public static class MathOperations
    {
        /// <summary>
        /// The number of millimeters in one inch.
        /// </summary>
        private const double InchFactor = 25.4;

        /// <summary>
        /// Function to convert from millimeters to 1/100 inch
        /// </summary>
        /// <param name="value">Value in millimeters</param>
        /// <returns></returns>
        public static int FromMillimetersToInch(double value)
        {
            // Rounds to the nearest 1/100 inch. For example, 210 mm gives 100 × 210 / 25.4 =
            // 826.77, which rounds to 827.
            return (int)Math.Round(
                100.0 * value / InchFactor);
        }

        /// <summary>
        /// Ints the equals with delta.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <param name="delta">The delta.</param>
        /// <returns></returns>
        public static bool IntEqualsWithDelta(int left, int right, int delta)
        {
            // The difference left - right can overflow for values near the ends of the int range.
            var dif = Math.Abs(left - right);
            return dif <= delta;
        }

        /// <summary>
        /// Return sheet height and width in vertical mode
        /// </summary>
        /// <param name="height">Height</param>
        /// <param name="width">Width</param>
        /// <returns></returns>
        public static (double, double) GetVertical(double height, double width)
        {
            // The larger dimension becomes the height. When the two values are equal, both results
            // are that same value.
            var resultHeight = height > width ? height : width;
            var resultWidth = height > width ? width : height;
            return (resultHeight, resultWidth);
        }

        /// <summary>
        /// Пересчет из мм в тысячные доли
        /// </summary>
        /// <param name="value">Размер в мм</param>
        /// <returns></returns>
        public static int Get1000HtmFromMm(double value)
        {
            // The cast truncates toward zero rather than rounding. For example, 1.2345 mm gives
            // 1234.
            return (int)(value * 1000);
        }
    }
}
