/*
 * Builds a display string for a filter from two bound values, the filter and a scope, where the
 * scope picks whether categories, parameters or both are shown.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using RenbeRia.Enums;
using RenbeRia.Utils;
using belviRex.Enums;

namespace belviRex.View.Converters
{
    internal class ElementFilterToDisplayStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // If either value has an unexpected type, or the scope matches no branch, the raw
            // values array is returned unchanged.
            if (values[0] is ElementApplyFilter value &&
                values[1] is ElementApplyFilterControlScope p)
            {
                // For All the text spans three lines: categories, the upper-cased AndOr display
                // text, then parameters.
                if (p == ElementApplyFilterControlScope.All)
                    return ModPlusAPI.Language.GetCommonItem("categories") + ": " + value.CategoriesString + Environment.NewLine +
                           EnumUtils.GetDisplayString(value.AndOr).ToUpper() + Environment.NewLine +
                           ModPlusAPI.Language.GetCommonItem("parameters") + ": " + value.EqualityParametersString;
                if (p == ElementApplyFilterControlScope.OnlyCategories)
                    return ModPlusAPI.Language.GetCommonItem("categories") + ": " + value.CategoriesString;
                if(p == ElementApplyFilterControlScope.OnlyParameters)
                    return ModPlusAPI.Language.GetCommonItem("parameters") + ": " + value.EqualityParametersString;
            }

            return values;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only: binding back throws.
            throw new NotImplementedException();
        }
    }
}
