/*
 * Turns a list numbering format into a one-character sample for the lists menu: a digit, or an
 * upper or lower case Cyrillic or Latin letter. Unlisted formats throw
 * ArgumentOutOfRangeException, and the direct cast fails for a value that is not a
 * ListNumberFormat.
 */
using System;
using System.Windows;
using System.Windows.Data;
using evtaFen.Enum;

namespace evtaFen.UI.Converters
{
    /// <summary>
    /// Конвертер для представления нумерации в меню Списки
    /// </summary>
    public class ListNumberFormatToExampleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var selectedValue = (ListNumberFormat)value;
            return selectedValue switch
            {
                ListNumberFormat.Number => "1",
                ListNumberFormat.RusAlphabetUpperCase => "А",
                ListNumberFormat.RusAlphabetLowerCase => "а",
                ListNumberFormat.EngAlphabetUpperCase => "A",
                ListNumberFormat.EngAlphabetLowerCase => "a",
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
