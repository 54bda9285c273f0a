/*
 * The main dialog. It takes the injected MainContext as its binding source and uses the plugin's
 * localized name as its title.
 */
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using mprCopyParameterValues.Abstractions;
using mprCopyParameterValues.Enums;
using mprCopyParameterValues.ViewModels;

namespace mprCopyParameterValues.View;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : IHideableDialog, IClosable
{
    public MainWindow(MainContext context)
    {
        InitializeComponent();
        DataContext = context;
        Title = ModPlusAPI.Language.GetPluginLocalName(new ModPlusConnector());
    }

    /// <summary>
    /// Explicit interface members let code holding only IHideableDialog or IClosable hide, reshow
    /// modally or close the window.
    /// </summary>
    void IHideableDialog.Hide() => Hide();

    bool? IHideableDialog.ShowDialog() => ShowDialog();

    void IClosable.Close() => Close();
}
