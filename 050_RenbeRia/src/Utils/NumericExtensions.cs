using System;

namespace RenbeRia.Utils
{
    /// <summary>
    /// Перевод чисел между единицами Revit (футы, радианы) и единицами пользователя (миллиметры, градусы)
    /// </summary>
    public static class NumericExtensions
    {
        private const double MmInFt = 304.8;

        /// <summary>
        /// Прочитать первое число в строке (дробная часть отделена точкой или запятой). Не расширение: как
        /// расширение строки его дает <see cref="ModPlusAPI.IO.String.TryGetNumericValue"/>
        /// </summary>
        public static bool TryGetNumericValue(string value, out double number) =>
            ModPlusAPI.IO.String.TryGetNumericValue(value, out number);

        /// <summary>
        /// Миллиметры в футы
        /// </summary>
        public static double MmToFt(this double mm) => mm / MmInFt;

        /// <summary>
        /// Миллиметры в футы
        /// </summary>
        public static double MmToFt(this int mm) => mm / MmInFt;

        /// <summary>
        /// Футы в миллиметры
        /// </summary>
        public static double FtToMm(this double ft) => ft * MmInFt;

        /// <summary>
        /// Градусы в радианы
        /// </summary>
        public static double DegreeToRadian(this double degree) => degree * Math.PI / 180.0;

        /// <summary>
        /// Градусы в радианы
        /// </summary>
        public static double DegreeToRadian(this int degree) => degree * Math.PI / 180.0;

        /// <summary>
        /// Радианы в градусы
        /// </summary>
        public static double RadianToDegree(this double radian) => radian * 180.0 / Math.PI;

        /// <summary>
        /// Половина значения
        /// </summary>
        public static double GetHalf(this double value) => value / 2.0;

        /// <summary>
        /// Числа равны с допуском
        /// </summary>
        public static bool IsEqualTo(this double value, double other, double tolerance = 1.0e-9) =>
            Math.Abs(value - other) < tolerance;
    }
}
