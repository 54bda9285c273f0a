namespace ModPlusAPI.Windows.Helpers
{
    using System.Windows;
    using ModPlusStyle;

    /// <summary>
    /// Помощники окон
    /// </summary>
    public static class WindowHelpers
    {
        /// <summary>
        /// Применить к ресурсам окна или элемента выбранную пользователем тему оформления
        /// (<see cref="Variables.PluginStyle"/>), а если она не выбрана или такой нет - текущую тему библиотеки стилей.
        /// Тема - словарь ресурсов <c>Themes/{тема}.xaml</c> библиотеки стилей; он заменяет ранее примененный
        /// </summary>
        /// <param name="resourceDictionary">Ресурсы окна или элемента</param>
        public static void ChangeStyleForResourceDictionary(this ResourceDictionary resourceDictionary)
        {
            Language.AttachToMarkup();
            var theme = ThemeManager.GetTheme(Variables.PluginStyle) ?? ThemeManager.CurrentTheme;
            ThemeManager.ChangeTheme(resourceDictionary, theme);
        }
    }
}
