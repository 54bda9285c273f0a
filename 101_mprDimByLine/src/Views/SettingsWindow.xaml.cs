namespace mprDimByLine.Views
{
    using ModPlusAPI;

    /// <summary>
    /// Окно настроек размеров по линии
    /// </summary>
    public partial class SettingsWindow
    {
        public SettingsWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance.Name, 1);
        }
    }
}
