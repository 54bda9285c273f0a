namespace drasaTro
{
    using ModPlusAPI;

    /// <summary>
    /// Основное окно: диспетчер видов
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        /// <summary>
        /// Окно скрыто для действия в модели и откроется снова после него
        /// </summary>
        public bool ReopenAfterAction { get; set; }
    }
}
