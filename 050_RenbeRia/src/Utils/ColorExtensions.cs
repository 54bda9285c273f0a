namespace RenbeRia.Utils
{
    /// <summary>
    /// Перевод цветов между Revit и WPF
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// Цвет WPF в цвет Revit (без прозрачности)
        /// </summary>
        public static Autodesk.Revit.DB.Color ToRevitColor(this System.Windows.Media.Color color) =>
            new Autodesk.Revit.DB.Color(color.R, color.G, color.B);

        /// <summary>
        /// Цвет Revit в непрозрачный цвет WPF
        /// </summary>
        public static System.Windows.Media.Color ToMediaColor(this Autodesk.Revit.DB.Color color) =>
            System.Windows.Media.Color.FromRgb(color.Red, color.Green, color.Blue);
    }
}
