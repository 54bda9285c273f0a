namespace mprCommands.UI
{
    using ModPlusAPI;

    /// <summary>
    /// Панель команд в отдельном окне
    /// </summary>
    public partial class WindowModeWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowModeWindow"/> class.
        /// </summary>
        public WindowModeWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }
    }
}
