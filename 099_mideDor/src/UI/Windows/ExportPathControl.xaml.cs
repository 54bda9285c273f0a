/*
 * User control that applies plugin styling and localization to its resources and hands browse
 * clicks to the hosting window's MainContext, passing its InitSettings flag.
 */
namespace mideDor.UI.Windows;

using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using mideDor.UI.ViewModels;

/// <summary>
/// Interaction logic for ExportPathControl.xaml
/// </summary>
public partial class ExportPathControl
{
    /// <summary>
    /// A dependency property, so InitSettings can be set or bound in XAML; it defaults to false.
    /// </summary>
    public static readonly DependencyProperty InitSettingsProperty =
        DependencyProperty.Register(
            nameof(InitSettings),
            typeof(bool),
            typeof(ExportPathControl),
            new PropertyMetadata(false));

    public ExportPathControl()
    {
        InitializeComponent();
        WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        Language.SetLanguageProviderForResourceDictionary(Resources);
        Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
    }

    /// <summary>Flag for first run</summary>
    public bool InitSettings
    {
        get => (bool)GetValue(InitSettingsProperty);
        set => SetValue(InitSettingsProperty, value);
    }

    /// <summary>
    /// Requires a host window whose DataContext is a MainContext; otherwise the cast or member
    /// access throws.
    /// </summary>
    private void BrowseFolder_OnClick(object sender, RoutedEventArgs e)
    {
        ((MainContext)Window.GetWindow(this)!.DataContext).BrowseFolderCommand.Execute(InitSettings);
    }
}
