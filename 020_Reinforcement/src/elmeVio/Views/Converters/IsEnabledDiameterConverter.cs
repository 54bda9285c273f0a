/*
 * Yields true only when the bound value's text equals the localized common "create" string, which
 * is read once when the type is first used. Null input gives false, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ModPlusAPI;

namespace elmeVio.Views.Converters
{
    public class IsEnabledDiameterConverter : IValueConverter
    {
        private static readonly string Create;

        static IsEnabledDiameterConverter()
        {
            Create = Language.GetCommonItem("create");
        }
        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString() == Create;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
