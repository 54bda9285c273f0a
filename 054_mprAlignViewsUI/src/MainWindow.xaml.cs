using ModPlusAPI;

namespace mprAlignViews.UI;

/// <summary>
/// Окно выравнивания видов на листах
/// </summary>
public partial class MainWindow
{
    public MainWindow()
    {
        InitializeComponent();
        Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
    }
}
