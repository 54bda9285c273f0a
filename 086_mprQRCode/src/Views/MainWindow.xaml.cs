using ModPlusAPI;
using ModPlusAPI.Windows;
using ModPlusStyle;
using ModPlusStyle.Controls;

namespace mprQRCode.Views;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MainWindow"/> class.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
        // The title comes from the plugin's localized name, so it follows the ModPlus interface
        // language.
        Title = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);
    }
}
