/*
 * Turns a column profile enum value into display text for WPF bindings by looking up a localized
 * string under this module's name. The conversion runs one way only, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using elmeVio.Enums;
using ModPlusAPI;

namespace elmeVio.Views.Converters
{
    public class ColumnProfileLocalizationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ColumnProfileType circularityType)
            {
                // The module name scopes each lookup, so every enum case reads its key from this
                // module's language resources.
                string moduleName = ModPlusConnector.Instance.Name;
                switch (circularityType)
                {
                    case ColumnProfileType.Circle:
                        return Language.GetItem(moduleName, "pt1");
                    case ColumnProfileType.Rectangle:
                        return Language.GetItem(moduleName, "pt3");
                    case ColumnProfileType.Square:
                        return Language.GetItem(moduleName, "pt4");
                    case ColumnProfileType.Undefined:
                        return Language.GetItem(moduleName, "pt5");
                }
            }

            // Input that is not a ColumnProfileType, and any enum value without a case above,
            // comes back unchanged so the binding still has something to show.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
