/*
 * A one-way multi-value converter that builds a localized caption from an element filter and a
 * display scope. The caption shows categories, parameters, or both, with both joined by the
 * upper-cased display string of the filter's AndOr value on separate lines.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using RenbeRia.Enums;
using ModPlusAPI;
using belviRex.Enums;

namespace belviRex.View.Converters
{
    internal class ElementFilterToDisplayStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects the filter at values[0] and the scope at values[1]; an array with fewer than
            // two items throws IndexOutOfRangeException.
            if (values[0] is RenbeRia.Utils.ElementApplyFilter filter &&
                values[1] is ElementApplyFilterControlScope scope)
            {
                if (scope == ElementApplyFilterControlScope.All)
                    return
                        $"{Language.GetCommonItem("categories")}: {filter.CategoriesString}{Environment.NewLine}{EnumUtils.GetDisplayString(filter.AndOr).ToUpper()}{Environment.NewLine}{Language.GetCommonItem("parameters")}: {filter.EqualityParametersString}";
                if (scope == ElementApplyFilterControlScope.OnlyCategories)
                    return Language.GetCommonItem("categories") + ": " + filter.CategoriesString;
                if (scope == ElementApplyFilterControlScope.OnlyParameters)
                    return Language.GetCommonItem("parameters") + ": " + filter.EqualityParametersString;
            }

            // If the types don't match or the scope is some other value, the input array itself is
            // returned unchanged.
            return values;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Converting back is not supported.
            throw new NotSupportedException();
        }
    }
}
