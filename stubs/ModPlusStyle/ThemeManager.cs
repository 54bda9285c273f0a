// Stand-in of ModPlusStyle: holds the themes, the theme applied to each resource dictionary (with the theme's
// dictionary Themes/{name}.xaml merged into it) and the compact mode, and raises the change of a theme.
namespace ModPlusStyle
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Управление темами
    /// </summary>
    public static class ThemeManager
    {
        /// <summary>
        /// Key under which a resource dictionary keeps the theme applied to it
        /// </summary>
        private const string ThemeKey = "ModPlusStyle.Theme";

        /// <summary>
        /// Folder of the theme dictionaries in this library. The Uri is relative, so making it needs neither a
        /// WPF Application nor the pack scheme registered; WPF resolves it against the application's pack base
        /// </summary>
        private const string ThemesFolder = "/ModPlusStyle;component/Themes/";

        private static readonly List<Theme> ThemesList = new List<Theme>
        {
            new Theme("Light", false),
            new Theme("Dark", true)
        };

        /// <summary>
        /// Доступные темы
        /// </summary>
        public static IEnumerable<Theme> Themes => ThemesList;

        /// <summary>
        /// Последняя примененная тема
        /// </summary>
        public static Theme CurrentTheme { get; private set; } = ThemesList[0];

        /// <summary>
        /// Компактный режим (уменьшенные отступы)
        /// </summary>
        public static bool IsCompactMode { get; set; }

        /// <summary>
        /// Происходит при смене темы
        /// </summary>
        public static event EventHandler<OnThemeChangedEventArgs> IsThemeChanged;

        /// <summary>
        /// Тема по имени или null, если такой нет
        /// </summary>
        public static Theme GetTheme(string name)
        {
            return ThemesList.FirstOrDefault(t => t.Name == name);
        }

        /// <summary>
        /// Тема, примененная к словарю ресурсов (или к одному из его вложенных словарей), иначе текущая тема
        /// </summary>
        public static Theme GetTheme(ResourceDictionary resources)
        {
            return FindTheme(resources) ?? CurrentTheme;
        }

        /// <summary>
        /// Применяет тему к ресурсам окна
        /// </summary>
        public static void ChangeTheme(Window window, Theme theme)
        {
            ChangeTheme(window.Resources, theme);
        }

        /// <summary>
        /// Применяет тему к словарю ресурсов
        /// </summary>
        public static void ChangeTheme(ResourceDictionary resources, Theme theme)
        {
            if (resources == null || theme == null)
                return;
            SetThemeDictionary(resources, theme);
            CurrentTheme = theme;
            IsThemeChanged?.Invoke(null, new OnThemeChangedEventArgs(resources, theme));
        }

        /// <summary>
        /// Keeps the theme in the resource dictionary and merges the theme's dictionary into it, in place of
        /// the theme dictionary merged before
        /// </summary>
        internal static void SetThemeDictionary(ResourceDictionary resources, Theme theme)
        {
            resources[ThemeKey] = theme;
            var themeDictionary = new ResourceDictionary
            {
                Source = new Uri($"{ThemesFolder}{theme.Name}.xaml", UriKind.Relative)
            };
            var merged = resources.MergedDictionaries;
            var previous = merged.FirstOrDefault(
                d => d.Source != null && d.Source.OriginalString.StartsWith(ThemesFolder, StringComparison.Ordinal));
            if (previous == null)
                merged.Add(themeDictionary);
            else
                merged[merged.IndexOf(previous)] = themeDictionary;
        }

        private static Theme FindTheme(ResourceDictionary resources)
        {
            if (resources == null)
                return null;
            if (resources.Contains(ThemeKey) && resources[ThemeKey] is Theme theme)
                return theme;
            return resources.MergedDictionaries.Select(FindTheme).FirstOrDefault(t => t != null);
        }
    }
}
