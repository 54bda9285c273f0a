/*
 * Settings dialog titled with the plugin's localized name; accepting sets DialogResult true, which
 * Command.Start needs before editing anything.
 */
using ModPlusAPI;
using ModPlusAPI.Services;
using ModPlusStyle.Controls;

namespace solnoriaAppendText
{
    public partial class MainWindow : ModPlusWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        private void AcceptButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
