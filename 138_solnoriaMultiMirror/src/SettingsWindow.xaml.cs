/*
 * Code-behind for the settings dialog. It sets a localized title and language provider, and turns
 * the two buttons into the dialog result that Command checks.
 */
using System.Windows;
using ModPlusAPI;
using ModPlusStyle.Controls;

namespace solnoriaMultiMirror
{
    /// <summary>
    /// Логика взаимодействия для SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : ModPlusWindow
    {
        public SettingsWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(new ModPlusConnector());
            Language.SetLanguageProviderForWindow(this, "LangScale");
        }

        private void Accept_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it, and the value becomes the result
            // returned to the caller.
            DialogResult = true;
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
