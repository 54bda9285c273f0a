namespace renreRa.Views
{
    using ModPlusAPI;

    /// <summary>
    /// Логика взаимодействия для FinishingManageWindow.xaml
    /// </summary>
    public partial class FinishingManageWindow
    {
        /// <summary>
        /// Окно управления отделкой помещений
        /// </summary>
        public FinishingManageWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }
    }
}
