/*
 * Turns a RewriteMode into its localized label for display; conversion back is not implemented.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using obmeRio.Enums;
using ModPlusAPI;

namespace obmeRio.Converters
{
    /// <summary>
    /// Converter for display <see cref="RewriteMode"/> value
    /// </summary>
    public class RewriteModeDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is RewriteMode mode)
            {
                // Normal and Mask get localized labels; any other value, such as an integer cast
                // to the enum, falls back to its ToString name.
                return mode switch
                {
                    RewriteMode.Normal => Language.GetItem("rewriteModeNormal"),
                    RewriteMode.Mask => Language.GetItem("rewriteModeMask"),
                    _ => mode.ToString()
                };
            }

            // Input that is not a RewriteMode, including null, passes through unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
