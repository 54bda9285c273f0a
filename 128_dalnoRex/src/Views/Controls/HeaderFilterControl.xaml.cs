/*
 * Code-behind for a header filter control: it applies the shared style and the common language
 * resources, then opens, toggles and closes its popup from button clicks.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
namespace dalnoRex.Views.Controls;
public partial class HeaderFilterControl
{
    public HeaderFilterControl()
    {
        InitializeComponent();
        WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
    }

    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
    {
        // The same button opens the popup and closes it again.
        Popup.IsOpen = !Popup.IsOpen;
    }

    private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
    {
        Popup.IsOpen = false;
    }   
}
