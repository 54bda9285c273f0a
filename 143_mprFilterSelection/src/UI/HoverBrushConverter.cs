/*
 * Derives a hover brush from a bound brush by lightening dark colours toward white and darkening
 * light colours, by a set factor. A non-brush value falls back to the brush named by the converter
 * parameter. Conversion is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace mprFilterSelection.UI;

internal class HoverBrushConverter : IValueConverter
{
    /// <summary>
    /// Only values strictly between 0 and 1 are used; anything else falls back to 0.85.
    /// </summary>
    public double Factor { get; set; } = 0.85;
    
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not SolidColorBrush brush)
        {
            return parameter is string brushName && !string.IsNullOrEmpty(brushName)
                ? Interop.GetBrush(brushName)
                : Binding.DoNothing;
        }

        var factor = Factor;
        if (factor <= 0 || factor >= 1)
            factor = 0.85;

        var color = brush.Color;
        // Weighted brightness in the range 0–255; below 123 the colour counts as dark.
        double luminance = (0.3 * color.R) + (0.59 * color.G) + (0.11 * color.B);

        // Examples with factor 0.85: black channels become 0 + 255 × 0.15 = 38.25, rounded to 38;
        // white channels become 255 × 0.85 = 216.75, rounded to 217. Alpha is kept.
        Color result = luminance < 123
            ? Color.FromArgb(color.A, Lighten(color.R, factor), Lighten(color.G, factor), Lighten(color.B, factor))
            : Color.FromArgb(color.A, Darken(color.R, factor), Darken(color.G, factor), Darken(color.B, factor));

        var hoverBrush = new SolidColorBrush(result);
        // Freezing makes the new brush read-only so WPF can share it without tracking changes.
        hoverBrush.Freeze();
        return hoverBrush;
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return Binding.DoNothing;
    }

    private static byte Darken(byte channel, double factor)
    {
        return ToByte(channel * factor);
    }

    private static byte Lighten(byte channel, double factor)
    {
        return ToByte(channel + ((255 - channel) * (1 - factor)));
    }

    private static byte ToByte(double value)
    {
        // Rounds and clamps to 0–255 before the cast.
        return (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
    }
}
