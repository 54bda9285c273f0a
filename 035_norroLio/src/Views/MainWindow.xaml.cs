namespace norroLio.Views
{
    using ModPlusAPI;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ModPlusWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // The title comes from the plugin's localized name, looked up through a new connector
            // instance.
            Title = Language.GetPluginLocalName(new ModPlusConnector());
        }
    }
}
