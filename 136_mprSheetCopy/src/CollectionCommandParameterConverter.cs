using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;
using mprSheetCopy.Models;

namespace mprSheetCopy
{
    /// <summary>
    /// The parameter of the command that removes an item from a list: the list (values[0]) and the item (values[1]).
    /// </summary>
    internal class CollectionCommandParameterConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return new CollectionCommandParameter { Collection = values[0] as IList, Item = values[1] };
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
