// Stand-in of ModPlusStyle: holds the themes, the theme applied to each resource dictionary and the
// compact mode, and raises the change of a theme.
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
            resources[ThemeKey] = theme;
            CurrentTheme = theme;
            IsThemeChanged?.Invoke(null, new OnThemeChangedEventArgs(resources, theme));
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
