namespace dalnoRex.Views.Converters
{
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
    using Models.ParameterModels.Editor;

/// <summary>
/// Конвертер для выделения цветом общих параметров
/// </summary>
public class FamilyParameterColorIndicateConverter : IValueConverter
{
    /// <summary>
    /// Get or set value for shared parameter brush
    /// </summary>
    public SolidColorBrush SharedParameterBrush { get; set; }

    /// <summary>
    /// Get or set value for builtin parameter brush
    /// </summary>
    public SolidColorBrush BuilInParameterBrush { get; set; }

    /// <summary>
    /// Get or set value for custom parameter brush parameter brush
    /// </summary>
    public SolidColorBrush CustomParameterBrush { get; set; }

    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The converter expects the whole wrapper as its binding value, not a single property of
        // it.
        if (value is FamilyParameterWrapper p)
        {
            // The order sets priority: a parameter that is both shared and built-in is painted
            // with the shared brush.
            if (p.IsShared)
                return SharedParameterBrush;
            if (p.IsBuiltIn)
                return BuilInParameterBrush;
            // A parameter that is neither shared nor built-in gets the custom brush.
            return CustomParameterBrush;
        }

        // Non-wrapper input is passed through unchanged, so a bound Brush property receives a
        // value that is not a brush.
        return value;
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // This converter is for one-way bindings only.
        throw new NotImplementedException();
    }
}
}
