using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace obmeRio.Converters
{
    /// <summary>
    /// Converter for enum to display value
    /// </summary>
    /// <typeparam name="T">Enum type</typeparam>
    public class EnumDisplayConverter<T> : IValueConverter
        where T : struct, Enum
    {
        private readonly Dictionary<T, string> _map;
        private readonly Dictionary<string, T> _reverseMap;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumDisplayConverter{T}"/> class
        /// </summary>
        /// <param name="map">The map</param>
        public EnumDisplayConverter(Dictionary<T, string> map)
        {
            _map = map;
            // ToDictionary throws if two enum values share the same display text, so every display
            // string in a map must be distinct and non-null.
            _reverseMap = map.ToDictionary(kv => kv.Value, kv => kv.Key);
        }

        /// <summary>
        /// Convert enum type to display value
        /// </summary>
        /// <param name="value">Enum value</param>
        /// <param name="targetType">The target data type</param>
        /// <param name="parameter">Converter parameter</param>
        /// <param name="culture">Culture info</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is T t && _map.TryGetValue(t, out var display))
                return display;

            // Values that are not T, or have no entry in the map, show as empty text rather than
            // the enum name.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string s && _reverseMap.TryGetValue(s, out var t))
                return t;

            // Only display strings present in the map convert back; any other input throws.
            throw new System.NotSupportedException();
        }
    }
}
