namespace ModPlusAPI.Windows
{
    using System;
    using System.Windows.Markup;

    /// <summary>
    /// Текст языка в XAML: <c>{Localization Key=node:key}</c> - элемент узла, <c>{Localization Key=key}</c> -
    /// общий элемент языка
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class LocalizationExtension : MarkupExtension
    {
        /// <summary>
        /// Ключ элемента ("node:key" или "key")
        /// </summary>
        public string Key { get; set; }

        /// <inheritdoc />
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var separator = Key?.IndexOf(':') ?? -1;
            return separator > 0
                ? Language.GetItem(Key.Substring(0, separator), Key.Substring(separator + 1))
                : Language.GetCommonItem(Key ?? string.Empty);
        }
    }
}
