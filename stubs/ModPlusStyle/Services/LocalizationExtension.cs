// Stand-in of ModPlusStyle: the markup extension {Localization Key=plugin:key} that puts an add-in's language text into XAML.
namespace ModPlusStyle.Services
{
    using System;
    using System.Windows;
    using System.Windows.Markup;

    /// <summary>
    /// Локализованный текст по ключу вида "plugin:key"
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public class LocalizationExtension : MarkupExtension
    {
        public LocalizationExtension()
        {
        }

        public LocalizationExtension(string key)
        {
            Key = key;
        }

        /// <summary>
        /// Gives the text of a language item by the add-in's name and the item's key, or null when there
        /// is none. The API library that holds the language data sets it; this library can't refer to it.
        /// </summary>
        public static Func<string, string, string> GetItem { get; set; }

        /// <summary>
        /// Ключ вида "plugin:key"
        /// </summary>
        [ConstructorArgument("key")]
        public string Key { get; set; }

        /// <summary>
        /// Аргументы для форматирования текста (одно значение или массив)
        /// </summary>
        public object Args { get; set; }

        /// <summary>
        /// Ширина, которую получает свойство размера (ширина колонки и т.п.)
        /// </summary>
        public double Width { get; set; } = double.NaN;

        /// <inheritdoc />
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var targetType = (serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget)
                ?.TargetProperty switch
                {
                    DependencyProperty dp => dp.PropertyType,
                    System.Reflection.PropertyInfo pi => pi.PropertyType,
                    _ => null
                };

            if (!double.IsNaN(Width))
            {
                if (targetType == typeof(GridLength))
                    return new GridLength(Width);
                if (targetType == typeof(double))
                    return Width;
            }

            return GetText();
        }

        /// <summary>
        /// Текст по ключу: текст языкового элемента, иначе сам ключ
        /// </summary>
        public string GetText()
        {
            if (string.IsNullOrEmpty(Key))
                return string.Empty;

            var separator = Key.IndexOf(':');
            var text = separator > 0 && GetItem != null
                ? GetItem(Key.Substring(0, separator), Key.Substring(separator + 1))
                : null;
            if (string.IsNullOrEmpty(text))
                return Key;

            return Args switch
            {
                null => text,
                object[] array => string.Format(text, array),
                _ => string.Format(text, Args)
            };
        }
    }
}
