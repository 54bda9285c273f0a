#nullable enable
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using dalnoRex.Models.ParameterModels.Editor;

namespace dalnoRex.Views.Converters
{
    /// <summary>
    /// Преобразователь цвета для колонки с именем параметра в таблице редактирования параметров семейства
    /// </summary>
    public class FamilyParameterColorIndicateConverter : IValueConverter
    {
        /// <summary>
        /// Цвет фона для общих параметров
        /// </summary>
        public SolidColorBrush? SharedParameterBrush { get; set; }

        /// <summary>
        /// Цвет фона для встроенных параметров
        /// </summary>
        public SolidColorBrush? BuilInParameterBrush { get; set; }

        /// <summary>
        /// Цвет фона для пользовательских параметров
        /// </summary>
        public SolidColorBrush? CustomParameterBrush { get; set; }

        /// <inheritdoc />
        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is FamilyParameterWrapper wrapper)
            {
                // Shared is checked before built-in, so a parameter flagged as both gets the
                // shared colour.
                if (wrapper.IsShared)
                    return SharedParameterBrush;

                if (wrapper.IsBuiltIn)
                    return BuilInParameterBrush;

                // Any parameter that is neither shared nor built-in counts as custom.
                return CustomParameterBrush;
            }

            // Values that are not parameter wrappers are returned unchanged.
            return value;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; the colour is never converted back.
            throw new NotSupportedException();
        }
    }
}
