/*
 * Sets up the main notes window: it takes its title from the plugin's local name, applies ModPlus
 * styling and both language providers to the embedded notes control's resources, and lets the
 * settings button toggle the settings flyout.
 */
using System.Windows;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using MessageBox = ModPlusAPI.Windows.MessageBox;

namespace mrNotes
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
            WindowHelpers.ChangeStyleForResourceDictionary(NotesMainControl.Resources);
            Language.SetLanguageProviderForResourceDictionary(NotesMainControl.Resources);
            Language.SetLanguageProviderForResourceDictionary(NotesMainControl.Resources, "LangCommon");
        }

        private void BtSettings_OnClick(object sender, RoutedEventArgs e)
        {
            // Each click flips the flyout's state, so the same button both opens and closes it.
            FlyoutSettings.IsOpen = !FlyoutSettings.IsOpen;
        }
    }
}
