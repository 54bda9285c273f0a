namespace ModPlus
{
    using System.Linq;
    using System.Windows;
    using ModPlusStyle;

    /// <summary>
    /// Окно настроек ModPlus для Renga; его логика - в <see cref="SettingsViewModel"/>
    /// </summary>
    public partial class SettingsWindow
    {
        /// <summary>
        /// Окно настроек
        /// </summary>
        public SettingsWindow()
        {
            InitializeComponent();
            DataContext = new SettingsViewModel(this);
        }

        /// <summary>
        /// Применяет тему к вложенным элементам окна, у которых свои ресурсы
        /// </summary>
        /// <param name="theme">Тема</param>
        public void ApplyThemeToNestedControls(Theme theme)
        {
            foreach (var element in LogicalTreeHelper.GetChildren(this).OfType<FrameworkElement>())
                ApplyTheme(element, theme);
        }

        private static void ApplyTheme(FrameworkElement element, Theme theme)
        {
            if (element.Resources.Count > 0)
                ThemeManager.ChangeTheme(element.Resources, theme);
            foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<FrameworkElement>())
                ApplyTheme(child, theme);
        }
    }
}
