namespace solnoriaTxtNumCopy
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Формат чисел при нумерации
    /// </summary>
    public static class TextFormatHelper
    {
        /// <summary>
        /// Строка формата с числом знаков после запятой, как у самого точного из двух чисел:
        /// 1.5 и шаг 0.25 дают "{0:F2}", 7 и шаг 1 - "{0:F0}"
        /// </summary>
        /// <param name="number">Начальное число</param>
        /// <param name="increment">Шаг</param>
        public static string GetFormat(double number, double increment)
        {
            var digits = Math.Max(GetDecimalDigits(number), GetDecimalDigits(increment));
            return "{0:F" + digits + "}";
        }

        private static int GetDecimalDigits(double value)
        {
            var text = Math.Abs(value).ToString("R", CultureInfo.InvariantCulture);
            var point = text.IndexOf('.');
            return point < 0 || text.Contains("E") ? 0 : text.Length - point - 1;
        }
    }
}
