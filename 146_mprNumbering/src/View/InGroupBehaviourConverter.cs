/*
 * One-way WPF converter that turns an InGroupBehaviour value into its localized display text.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ModPlusAPI;
using mprNumbering.Enums;

namespace mprNumbering.View
{
    /// <summary>
    /// Converter for <see cref="InGroupBehaviour"/>
    /// </summary>
    public class InGroupBehaviourConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws if the value is not an InGroupBehaviour. Any member other than the
            // four listed throws ArgumentOutOfRangeException, so a new enum member needs its own
            // case here.
            return (InGroupBehaviour)value switch
            {
                InGroupBehaviour.Reset => Language.GetItem("b1"),
                InGroupBehaviour.OneNumberPerGroup => Language.GetItem("b2"),
                InGroupBehaviour.ThroughWithSortingAscending => Language.GetItem("b3"),
                InGroupBehaviour.ThroughWithSortingDescending => Language.GetItem("b4"),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Display text cannot be mapped back to the enum, so bindings using this converter
            // must be one-way.
            throw new NotSupportedException();
        }
    }
}
