/*
 * Code-behind of the plugin's main window: it loads the XAML-defined layout, then titles the
 * window with the plugin's localized name.
 */
namespace mrFindAndReplace
{
    using System.Windows;
    using ModPlusAPI;
    using ModPlusAPI.Annotations;
    using ModPlusAPI.Windows;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private SearchSettings _searchSettings;

        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(new ModPlusConnector());
        }
    }
}
