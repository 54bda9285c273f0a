/*
 * Main plugin window; after loading its markup it takes its title from the plugin's localized
 * name.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;

namespace mprApartmentViews.Views;

/// <summary>
///     Логика взаимодействия для MainWindow.xaml
/// </summary>
public partial class MainWindow
{
    public MainWindow()
    {
        InitializeComponent();
        Title = ModPlusAPI.Language.GetPluginLocalName(new ModPlusConnector());
    }
}
