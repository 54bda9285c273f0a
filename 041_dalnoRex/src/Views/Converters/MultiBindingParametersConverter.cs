/*
 * Packs all values of a MultiBinding, in binding order, into one MultiBindingParameters object so
 * that a single target receives them together. The converter works one way only, and ConvertBack
 * throws NotImplementedException.
 */
namespace dalnoRex.Views.Converters
{
using System;
using System.Globalization;
using System.Windows.Data;
using Models;

/// <summary>
/// Конвертер мультибиндинга
/// </summary>
internal class MultiBindingParametersConverter : IMultiValueConverter
{
    /// <inheritdoc />
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        return new MultiBindingParameters(values);
    }

    /// <inheritdoc />
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
}
