/*
 * Code-behind of the worksets window: once the XAML content is built, it sets the title to the
 * plugin's localized name.
 */
namespace mprWorksets.View
{
    using ModPlusAPI;

    /// <summary>
    /// Окно рабочих наборов
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }
    }
}
