/*
 * Represents a named brush choice for a background colour. Background resolves BrushName in the
 * main window's resources, falling back to LightBlackBrush when the name is empty or Standard.
 */
using System.Windows;
using System.Windows.Media;

namespace belviRex.Models
{
    public class ColorizeBackgroundItem
    {
        public ColorizeBackgroundItem(string brushName)
        {
            BrushName = brushName;
        }

        public string BrushName { get; }

        public string DisplayName
        {
            get => GetDisplayName(BrushName);
        }

        public SolidColorBrush Background
        {
            get
            {
                if (string.IsNullOrEmpty(BrushName) || BrushName == "Standard")
                    return (SolidColorBrush)Command.MainWindow.Resources["LightBlackBrush"];
                return (SolidColorBrush)Command.MainWindow.Resources[BrushName];
            }
        }

        /// <summary>
        /// Removes every occurrence of Light and Brush, so LightGreenBrush shows as Green; null or
        /// empty input gives an empty string.
        /// </summary>
        public static string GetDisplayName(string brushName)
        {
            return string.IsNullOrEmpty(brushName)
                ? string.Empty
                : brushName
                    .Replace("Light", string.Empty)
                    .Replace("Brush", string.Empty);
        }
    }
}
