/*
 * Turns a FamilySource enum value into localized display text for bindings. Each member is looked
 * up by its own key through ModPlusAPI Language. Values of any other type pass through unchanged.
 */
namespace dalnoRex.Views.Converters
{
using System;
using System.Globalization;
using System.Windows.Data;
using Enums;
    using ModPlusAPI;

/// <summary>
/// Конвертер отображаемый имени для <see cref="FamilySource"/>
/// </summary>
public class FamilySourceDisplayNameConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is FamilySource s)
        {
            // An enum value outside the five listed members, such as one cast from an arbitrary
            // integer, throws ArgumentOutOfRangeException instead of returning text.
            return s switch
            {
                FamilySource.File => Language.GetItem("fs1"),
                FamilySource.FromModel => Language.GetItem("fs2"),
                FamilySource.OpenedFamilies => Language.GetItem("fs3"),
                FamilySource.ProjectBrowser => Language.GetItem("fs4"),
                FamilySource.CurrentFamily => Language.GetItem("t185"),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        return value;
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
}
