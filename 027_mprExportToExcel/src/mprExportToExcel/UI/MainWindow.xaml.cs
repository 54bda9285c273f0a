namespace mprExportToExcel.UI
{
    using System.ComponentModel;
    using ModPlusAPI;

    /// <summary>
    /// Главное окно: листы, наборы, настройки экспорта
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        private void MainWindow_OnClosing(object sender, CancelEventArgs e) => (DataContext as MainContext)?.Save();
    }
}
