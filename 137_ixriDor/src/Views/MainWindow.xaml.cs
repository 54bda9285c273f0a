using ModPlusStyle.Controls;

namespace ixriDor.Views;

/// <summary>
/// Окно плагина: наборы фильтров, способ разрезания и команды разрезания и соединения
/// </summary>
public partial class MainWindow : ModPlusWindow
{
    public MainWindow()
    {
        InitializeComponent();
        Title = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);
    }
}
