using System;
using System.Windows.Media;
using ModPlusAPI.Windows.Helpers;

namespace mprFilterSelection.Models
{
    /// <summary>
    /// Stores the resource name for an optional filter background color.
    /// </summary>
    public class ColorizeBackgroundItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ColorizeBackgroundItem"/> class.
        /// </summary>
        /// <param name="brushName">Brush resource key or <see cref="Interop.StandardBrushName"/>.</param>
        public ColorizeBackgroundItem(string brushName) => BrushName = brushName;

        /// <summary>
        /// Gets the resource key of the brush, e.g. <c>LightRedBrush</c>.
        /// </summary>
        public string BrushName { get; }

        /// <summary>
        /// Gets a human-readable name (resource key without the <c>Light…Brush</c> pattern).
        /// </summary>
        public string DisplayName => GetDisplayName(BrushName);

        /// <summary>
        /// Gets the brush for preview and binding; the standard item uses <c>LightBlackBrush</c>.
        /// </summary>
        public SolidColorBrush? Background => Interop.GetBrush(BrushName);

        /// <summary>
        /// Converts a brush resource key to a short display string.
        /// </summary>
        public static string GetDisplayName(string brushName) =>
            string.IsNullOrEmpty(brushName)
                ? string.Empty
                : brushName.Replace("Light", string.Empty).Replace("Brush", string.Empty);
    }
}
