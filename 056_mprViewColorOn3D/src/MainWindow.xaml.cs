using ModPlusAPI;

namespace mprViewColorOn3D
{
    /// <summary>
    /// Главное окно
    /// </summary>
    public partial class MainWindow : ModPlusStyle.Controls.ModPlusWindow
    {
        /// <summary>
        /// Инициализация нового окна
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Window title comes from the localized plugin name looked up through a connector
            // instance.
            Title = Language.GetPluginLocalName(new ModPlusConnector());
        }
    }
}
