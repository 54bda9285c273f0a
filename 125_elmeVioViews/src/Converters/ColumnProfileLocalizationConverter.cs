/*
 * Turns a column profile type value into localized display text for WPF bindings, and works in one
 * direction only. Circle, Rectangle, Square and Undefined each map to their own localization key.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using elmeVio.Enums;
using ModPlusAPI;

namespace elmeVio.Views.Converters {
    /// <summary>
    /// Преобразовывает значение типа сечения колонны (перечисление) в значение локализации
    /// </summary>
    public class ColumnProfileLocalizationConverter : IValueConverter {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is ColumnProfileType columnProfileType) {
                // The module name is the localization source for the keys below.
                var name = ModPlusConnector.Instance.Name;
                switch (columnProfileType) {
                    case ColumnProfileType.Circle:
                        return Language.GetItem(name, "pt1");
                    case ColumnProfileType.Rectangle:
                        return Language.GetItem(name, "pt3");
                    case ColumnProfileType.Square:
                        return Language.GetItem(name, "pt4");
                    case ColumnProfileType.Undefined:
                        return Language.GetItem(name, "pt5");
                }
            }
            // Values that are not a ColumnProfileType, or enum members with no case above, pass
            // through unchanged, so the binding shows their own text.
            return value;
        }
        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Display-only conversion: the localized text cannot be mapped back to an enum value.
            throw new NotSupportedException();
        }
    }
}
