namespace mprColorizer.Extensions
{
    using System;
    using System.Windows.Media;

    /// <summary>
    /// Цвета раскраски
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// Цвет Revit
        /// </summary>
        public static Autodesk.Revit.DB.Color GetRevitColor(this Color color) => new Autodesk.Revit.DB.Color(color.R, color.G, color.B);

        /// <summary>
        /// Цвет с измененной яркостью: множитель от -1 (черный) до 1 (белый), 0 - без изменения
        /// </summary>
        /// <param name="color">Цвет</param>
        /// <param name="multiplier">Множитель яркости</param>
        public static Color ChangeBrightness(this Color color, double multiplier)
        {
            multiplier = Math.Max(-1, Math.Min(1, multiplier));
            byte Change(byte c) => (byte)Math.Round(multiplier < 0 ? c * (1 + multiplier) : c + ((255 - c) * multiplier));
            return Color.FromArgb(color.A, Change(color.R), Change(color.G), Change(color.B));
        }
    }
}
