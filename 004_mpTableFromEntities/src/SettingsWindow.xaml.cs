/*
 * Code-behind of the modal settings dialog. It titles itself with the plugin's localized name, and
 * its two buttons set DialogResult, which closes the window and tells TableMaker.Start whether to
 * save settings and continue.
 */
namespace mpTableFromEntities
{
    using System.Windows;
    using ModPlusAPI;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SettingsWindow"/>.
        /// </summary>
        public SettingsWindow()
        {
            this.InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Continue_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
