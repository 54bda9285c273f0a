/*
 * Turns a BeamProfileType value into its localized display name for WPF bindings. Each enum member
 * maps to one resource key, from pt1 to pt7, which is looked up in the language set of the plugin
 * named by ModPlusConnector.Instance.Name. Any other input is passed through unchanged.
 */
namespace elraBex.Views.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Enums;
    using ModPlusAPI;

    /// <summary>
    /// Конвертация типа профиля
    /// </summary>
    public class BeamProfileLocalizationConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The pattern match filters out null and values of other types, so only a real enum
            // value reaches the lookup.
            if (value is BeamProfileType beamProfileType)
            {
                // The plugin name selects the localization set that GetItem reads each key from.
                string name = ModPlusConnector.Instance.Name;
                switch (beamProfileType)
                {
                    case BeamProfileType.Taurus:
                        return Language.GetItem(name, "pt1");
                    case BeamProfileType.IBeam:
                        return Language.GetItem(name, "pt2");
                    case BeamProfileType.Rectangle:
                        return Language.GetItem(name, "pt3");
                    case BeamProfileType.Square:
                        return Language.GetItem(name, "pt4");
                    case BeamProfileType.Undefined:
                        return Language.GetItem(name, "pt5");
                    case BeamProfileType.IsoscelesTrapezoid:
                        return Language.GetItem(name, "pt6");
                    case BeamProfileType.LShaped:
                        return Language.GetItem(name, "pt7");
                }
            }

            // Reached for null, for non-enum input and for any enum member without a case, so the
            // binding displays the raw value instead of a translation.
            return value;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
