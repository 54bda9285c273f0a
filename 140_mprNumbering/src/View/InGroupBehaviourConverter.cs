/*
 * One-way WPF converter that turns an InGroupBehaviour value into localized display text, mapping
 * each of the four values to its own language key. Converting back does nothing, because it
 * returns Binding.DoNothing.
 */
namespace mprNumbering.View
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using ModPlusAPI;
    using Enums;

    /// <inheritdoc />
    public class InGroupBehaviourConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-InGroupBehaviour value makes this cast throw, and an unlisted enum
            // value throws in the switch, so any new member needs a key here.
            var behaviour = (InGroupBehaviour)value;
            var lKey = behaviour switch
            {
                InGroupBehaviour.Reset => "b1",
                InGroupBehaviour.OneNumberPerGroup => "b2",
                InGroupBehaviour.ThroughWithSortingAscending => "b3",
                InGroupBehaviour.ThroughWithSortingDescending => "b4",
                _ => throw new ArgumentOutOfRangeException()
            };

            return Language.GetItem(lKey);
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
