// Stand-in of ModPlusStyle: the data of a theme change.
namespace ModPlusStyle
{
    using System;
    using System.Windows;

    /// <summary>
    /// Аргументы события смены темы
    /// </summary>
    public class OnThemeChangedEventArgs : EventArgs
    {
        public OnThemeChangedEventArgs(ResourceDictionary resources, Theme theme)
        {
            Resources = resources;
            Theme = theme;
        }

        /// <summary>
        /// Ресурсы, к которым применена тема
        /// </summary>
        public ResourceDictionary Resources { get; }

        /// <summary>
        /// Новая тема
        /// </summary>
        public Theme Theme { get; }
    }
}
