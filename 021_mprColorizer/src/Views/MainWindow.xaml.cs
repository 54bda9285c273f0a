namespace mprColorizer.Views
{
    using System.Windows.Controls;
    using ModPlusAPI;

    /// <summary>
    /// Главное окно: конфигурации и условия раскраски
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            Resources.Add("BooleanToVisibilityConverter", new BooleanToVisibilityConverter());
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }
    }
}
