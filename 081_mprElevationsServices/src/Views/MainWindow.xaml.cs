/*
 * Settings window for elevation marks. It sets the localized plugin title and implements
 * IClosable, so the view model can close it without knowing the window type.
 */
namespace mprElevations.Views
{
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;

    /// <summary>
    /// Окно настроек отметок
    /// </summary>
    public partial class MainWindow : IClosable
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        /// <inheritdoc />
        void IClosable.Close() => Close();
    }
}
