namespace mprInteriorPlanDimensions.View
{
    using ModPlusAPI;

    /// <summary>
    /// Окно настроек простановки размеров: вкладка на каждый вид элементов
    /// </summary>
    public partial class ConfigurationWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationWindow"/> class.
        /// </summary>
        public ConfigurationWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }
    }
}
