/*
 * Maps a bool to an inverted index, true to 0 and false to 1, and back, giving null for values of
 * other types.
 */
namespace obnoTro.View.Converters;

using System.Globalization;
using System.Windows.Data;

/// <inheritdoc />
public class BooleanToIntReversedConverter : IValueConverter
{
    /// <inheritdoc />
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool b)
            return b ? 0 : 1;

        return null;
    }

    /// <inheritdoc />
    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any nonzero int, such as 2, maps back to false.
        if (value is int i)
            return i == 0;

        return null;
    }
}
