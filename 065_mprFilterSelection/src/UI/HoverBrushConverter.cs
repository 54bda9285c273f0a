/*
 * Produces a hover brush from a bound brush, keeping its alpha. A brush whose weighted luminance
 * is below 123 is lightened; any other brush is darkened. A value that is not a brush falls back
 * to looking up the converter parameter as a resource key. The result is frozen, and ConvertBack
 * does nothing.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace mprFilterSelection.UI
{
    /// <summary>
    /// Converts a brush or resource key to a hover brush: lighter for dark colors, darker for light ones, based on luminance.
    /// </summary>
    internal class HoverBrushConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets the color multiplier (default 0.85).
        /// </summary>
        public double Factor { get; set; } = 0.85;

        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not SolidColorBrush brush)
            {
                return parameter is string key && !string.IsNullOrEmpty(key)
                           ? Interop.GetBrush(key)
                           : Binding.DoNothing;
            }

            var factor = Factor;
            // Values outside the open range 0 to 1 fall back to 0.85: a factor of 1 would leave
            // the colour unchanged, and 0 would turn it black or white.
            if (factor <= 0 || factor >= 1)
                factor = 0.85;

            var color = brush.Color;
            // Luminance is on a 0–255 scale. For example, pure red (255,0,0) gives 76.5, which is
            // below 123, so red is lightened.
            double luminance = 0.3 * color.R + 0.59 * color.G + 0.11 * color.B;

            var result = new SolidColorBrush(luminance < 123
                                                 ? Color.FromArgb(color.A,
                                                     Lighten(color.R, factor),
                                                     Lighten(color.G, factor),
                                                     Lighten(color.B, factor))
                                                 : Color.FromArgb(color.A,
                                                     Darken(color.R, factor),
                                                     Darken(color.G, factor),
                                                     Darken(color.B, factor)));
            result.Freeze();

            return result;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
        
        /// <summary>
        /// Scales the channel toward 0; with factor 0.85, a channel of 200 becomes 170.
        /// </summary>
        private static byte Darken(byte channel, double factor) => ToByte(channel * factor);

        /// <summary>
        /// Moves the channel toward 255 by (1 - factor) of the remaining gap. With 0.85, 0 becomes
        /// round(38.25) = 38, so pure red hovers as (255,38,38).
        /// </summary>
        private static byte Lighten(byte channel, double factor) => ToByte(channel + (255 - channel) * (1d - factor));

        /// <summary>
        /// Rounds, then clamps to 0–255 before the byte cast, so a factor outside range cannot wrap
        /// the value.
        /// </summary>
        private static byte ToByte(double value) => (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
    }
}
