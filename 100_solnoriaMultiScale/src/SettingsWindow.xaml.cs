/*
 * A modal options dialog titled with the plugin's localized name. Accept and Cancel set
 * DialogResult, which closes it and gives ShowModalWindow its result.
 */
namespace solnoriaMultiScale;

using System.Windows;
using ModPlusAPI;
using ModPlusStyle.Controls;

/// <summary>
/// Список параметров (как в nanoCAD)
/// </summary>
public partial class SettingsWindow : ModPlusWindow
{
    public SettingsWindow()
    {
        InitializeComponent();
        Title = Language.GetPluginLocalName(new ModPlusConnector());
    }

    private void Accept_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void Cancel_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
