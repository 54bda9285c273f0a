/*
 * Code-behind for a header filter control that applies the shared style and the common language
 * provider to its resources. One button toggles the popup and another only closes it.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace dalnoRex.Views.Controls
{
    /// <summary>
    /// Interaction logic for HeaderFilterControl.xaml
    /// </summary>
    public partial class HeaderFilterControl
    {
        /// <summary>Initializes a new instance of the <see cref="HeaderFilterControl" /> class.</summary>
        public HeaderFilterControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Toggles, so a second click on the same button closes an open popup.
            Popup.IsOpen = !Popup.IsOpen;
        }

        private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
        {
            Popup.IsOpen = false;
        }
    }
}
