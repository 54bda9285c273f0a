/*
 * Gives each list numbering format a left and right padding in device-independent units for the
 * lists menu. Upper case letter formats get 3 on the left, while digits and lower case letters get
 * 2. Each listed format gets 6 on the right and no vertical padding. Unlisted formats throw
 * ArgumentOutOfRangeException, and converting back is unsupported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using evtaFen.Enum;

namespace evtaFen.UI.Converters
{
    /// <summary>
    /// Конвертер для представления Padding нумерации в меню Списки
    /// </summary>
    public class ListNumberFormatToPaddingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var selectedValue = (ListNumberFormat)value;
            return selectedValue switch
            {
                ListNumberFormat.Number => new Thickness(2, 0, 6, 0),
                ListNumberFormat.RusAlphabetUpperCase => new Thickness(3, 0, 6, 0),
                ListNumberFormat.RusAlphabetLowerCase => new Thickness(2, 0, 6, 0),
                ListNumberFormat.EngAlphabetUpperCase => new Thickness(3, 0, 6, 0),
                ListNumberFormat.EngAlphabetLowerCase => new Thickness(2, 0, 6, 0),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
