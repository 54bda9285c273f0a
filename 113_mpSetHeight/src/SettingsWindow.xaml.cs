namespace mpSetHeight
{
    using System.Windows;
    using ModPlusAPI;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Окно настроек
    /// </summary>
    public partial class SettingsWindow : ModPlusWindow
    {
        /// <summary>
        /// The window edits the settings directly: each change is written to the user config file
        /// by <see cref="Settings"/> itself.
        /// </summary>
        public SettingsWindow(Settings settings)
        {
            InitializeComponent();
            Title = Language.GetItem("h4");
            DataContext = settings;
        }

        private void Accept_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
