/*
 * Main plugin window, whose title is set after InitializeComponent to the plugin's localized name
 * from ModPlusConnector.
 */
namespace norroLio.Views
{
    using ModPlusAPI;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    { 
        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(new ModPlusConnector());
        }
    }
}
