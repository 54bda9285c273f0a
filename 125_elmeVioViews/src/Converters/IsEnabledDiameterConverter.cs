using System;
using System.Globalization;
using System.Windows.Data;
using ModPlusAPI;

namespace elmeVio.Views.Converters {
    /// <summary>
    /// Возвращает true, если строковое представление значения совпадает с локализованным значением "create"
    /// </summary>
    /// <example>
    /// <code>
    /// <DataTemplate>
    ///     <ModPlusStyle:ComboBoxExt
    ///         IsEnabled="{Binding DiameterComposition.Type, 
    ///                             Converter={StaticResource IsEnabledDiameterConverter}}" />
    /// </DataTemplate>
    /// </code>
    /// </example>
    public class IsEnabledDiameterConverter : IValueConverter {
        /// <summary>
        /// Read once per process in the static constructor, so a later language change does not
        /// update the comparison.
        /// </summary>
        private static readonly string Create;

        static IsEnabledDiameterConverter() {
            Create = Language.GetCommonItem("create");
        }

        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Null gives false. The comparison uses the localized text, so it works only while the
            // bound value's ToString yields the same language as Create.
            return value?.ToString() == Create;
        }
        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
