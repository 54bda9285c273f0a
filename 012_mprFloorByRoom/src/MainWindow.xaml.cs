namespace mprFloorByRoom
{
    /// <summary>
    /// Окно настройки и создания полов по помещениям
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // The context saves the setups and drops invalid copy rules when the window closes.
            Closed += (_, _) => (DataContext as Context)?.OnClosedCommand.Execute(null);
        }
    }
}
