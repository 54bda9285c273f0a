/*
 * Code-behind for the diffuser-to-duct settings dialog. It sets a localised title, opens on the
 * first tab, and the Accept and Cancel buttons set `DialogResult`. When the dialog is shown
 * modally, setting `DialogResult` closes it and returns that value to the caller.
 */
using syriRix.Models;

namespace syriRix.View
{
    using System.Windows;
    using ModPlusAPI;
    using ModPlusAPI.Windows;

    /// <summary>
    /// Interaction logic for DiffuserToDuctConnectSettingsWindow.xaml
    /// </summary>
    public partial class DiffuserToDuctConnectSettingsWindow
    {
        public DiffuserToDuctConnectSettingsWindow()
        {
            InitializeComponent();
            // The title is the plugin's localised name string at index 1.
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance.Name, 1);
            // Each time the window loads, it switches back to the first tab.
            Loaded += (_, _) => TabControl.SelectedIndex = 0;
        }

        #region Handlers
        private void BtAccept_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        #endregion
    }
}
