namespace selraLia.Views
{
    using ModPlusAPI.Abstractions;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ModPlusWindow, IClosable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // The title comes from the localized plugin name registered through the connector.
            Title = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        void IClosable.Close() => Close();
    }
}
