namespace mprColorizer.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;

    /// <summary>
    /// Случайные цвета раскраски
    /// </summary>
    public static class ColorUtils
    {
        private static readonly Random Random = new Random();

        /// <summary>
        /// Случайный цвет, которого нет среди использованных (он добавляется к ним)
        /// </summary>
        /// <param name="usedColors">Использованные цвета</param>
        public static Color GetRandomColor(List<Color> usedColors)
        {
            Color color;
            var attempts = 0;
            do
            {
                color = Color.FromRgb((byte)Random.Next(256), (byte)Random.Next(256), (byte)Random.Next(256));
            }
            while (usedColors.Any(c => c.R == color.R && c.G == color.G && c.B == color.B) && ++attempts < 1000);

            usedColors.Add(color);
            return color;
        }
    }
}
