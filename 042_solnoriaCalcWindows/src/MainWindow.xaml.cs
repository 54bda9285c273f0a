namespace solnoriaCalc.Windows;

using ModPlusAPI;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow
{
    public MainWindow()
    {
        this.InitializeComponent();
        // Window title comes from the localization key, not from XAML.
        this.Title = Language.GetItem("h5");
    }
}
