/*
 * Code-behind for the header filter control. It applies the plugin style and the common language
 * resources when built, toggles the popup from the filter button and closes it from the close
 * button.
 */
namespace mprApartmentViews.Views.Controls;

using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using System.Windows.Controls;

public partial class HeaderFilterControl : UserControl
{
    public HeaderFilterControl()
    {
        InitializeComponent();

        WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
    }

    private void FilterButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        Popup.IsOpen = !Popup.IsOpen;
    }

    private void ButtonClose_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        Popup.IsOpen = false;
    }
}
