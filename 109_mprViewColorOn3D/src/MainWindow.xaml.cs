namespace mprViewColorOn3D
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the localized plugin name replaces any title set
            // in the XAML.
            Title = ModPlusAPI.Language.GetPluginLocalName(new ModPlusConnector());
        }
    }
}
