namespace mprFlipped.Views;

using System.Windows;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Windows.Controls;
using ViewModels;

/// <summary>
/// Окно отзеркаленных экземпляров семейств
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MainWindow"/> class.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
        Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
    }

    private void Search_OnClick(object sender, RoutedEventArgs e)
    {
        var option = ReferenceEquals(sender, BtThisView) ? ButtonOption.ThisView : ButtonOption.WholeProject;
        ((MainContext)DataContext).SearchCommand.Execute(new ButtonWithOptionsArgs(this, option));
    }
}
