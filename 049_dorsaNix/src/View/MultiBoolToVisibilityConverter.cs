/*
 * Multi-binding converter that returns Collapsed as soon as any bound value is a false bool.
 * Values that are not bools are ignored, so an empty array or all-true values give Visible. It
 * only converts one way.
 */
namespace dorsaNix.View
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    // ReSharper disable once UnusedMember.Global
    /// <summary>
    /// Конвертер из коллекции true/false в Visible/Collapsed
    /// </summary>
    public class MultiBoolToVisibilityConverter : IMultiValueConverter
    {
        /// <inheritdoc />
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (var value in values)
            {
                // Non-bool values such as unset bindings fail this pattern and do not hide the
                // element.
                if (value is bool bValue && !bValue)
                    return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        /// <inheritdoc />
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Two-way bindings that use this converter throw here.
            throw new NotSupportedException();
        }
    }
}
