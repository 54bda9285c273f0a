/*
 * Modal settings dialog whose title is the plugin's localized name. Each button sets DialogResult,
 * which closes the window, and only Continue makes the caller go on to build the table.
 */
using ModPlusStyle.Controls;

// ReSharper disable InconsistentNaming
namespace solnoriaTableFromEntities
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : ModPlusWindow
    {
        public SettingsWindow()
        {
            InitializeComponent();
            Title = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        private void Cancel_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Continue_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
