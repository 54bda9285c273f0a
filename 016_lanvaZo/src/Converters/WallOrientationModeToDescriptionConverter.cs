/*
 * WPF one-way converter that turns a WallOrientationModes value into its localized tooltip text
 * through Language.GetItem. Converting back is not supported.
 */
namespace lanvaZo.Converters;

using System.Globalization;
using System.Windows.Data;
using Enums;
using ModPlusAPI;

public class WallOrientationModeToDescriptionConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null or non-enum input gives an empty string instead of an exception, so the bound
        // control just shows no text.
        if (value is not WallOrientationModes wallOrientationMode)
            return string.Empty;

        switch (wallOrientationMode)
        {
            case WallOrientationModes.Manual:
                return Language.GetItem("manualSelectionTooltip");
            case WallOrientationModes.Interior:
                return Language.GetItem("innerSideTooltip");
            case WallOrientationModes.Exterior:
                return Language.GetItem("outerSideTooltip");
            default:
                return string.Empty;
        }
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any two-way binding that pushes a value back from the target lands here and throws.
        throw new NotSupportedException();
    }
}
