/*
 * Window whose title comes from localized key "h8"; after loading it sizes its width to its
 * content, and its close button closes it.
 */
namespace mideDor.UI.Windows;

using System.Windows;
using ModPlusAPI;
using ModPlusStyle.Controls;

/// <summary>
/// Interaction logic for ExcludeColorsWindow.xaml
/// </summary>
public partial class ExcludeColorsWindow
{
    public ExcludeColorsWindow()
    {
        InitializeComponent();
        Title = Language.GetItem("h8");
        // Set on Loaded, so the width fits the content once it is in place.
        Loaded += (_, _) => SizeToContent = SizeToContent.Width;
    }

    private void BtClose_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
