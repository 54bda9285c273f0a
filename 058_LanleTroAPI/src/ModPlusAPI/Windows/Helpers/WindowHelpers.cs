namespace ModPlusAPI.Windows.Helpers
{
    using System.Windows;

    /// <summary>
    /// Помощники окон
    /// </summary>
    public static class WindowHelpers
    {
        /// <summary>
        /// Применить к ресурсам окна или элемента выбранную пользователем тему оформления
        /// (<see cref="Variables.PluginStyle"/>). Тема - словарь ресурсов
        /// <c>Themes/{тема}.xaml</c> библиотеки стилей; если ее нет, ресурсы не меняются
        /// </summary>
        /// <param name="resourceDictionary">Ресурсы окна или элемента</param>
        public static void ChangeStyleForResourceDictionary(this ResourceDictionary resourceDictionary)
        {
            Language.AttachToMarkup();
            var theme = Variables.PluginStyle;
            if (string.IsNullOrEmpty(theme))
                return;

            try
            {
                var themeDictionary = new ResourceDictionary
                {
                    Source = new System.Uri($"pack://application:,,,/ModPlusStyle;component/Themes/{theme}.xaml")
                };
                resourceDictionary.MergedDictionaries.Add(themeDictionary);
            }
            catch (System.Exception)
            {
                // no such theme in the style library
            }
        }
    }
}
