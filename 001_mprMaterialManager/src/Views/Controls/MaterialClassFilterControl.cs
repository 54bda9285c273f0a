/*
 * A user control with a popup that, once its XAML is loaded, restyles its resources and attaches
 * them to the default and LangCommon language providers. One button toggles the popup and the
 * other only closes it.
 */
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace mprMaterialManager.Views.Controls
{
    public partial class MaterialClassFilterControl : UserControl
    {
        public MaterialClassFilterControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
        
        /// <summary>
        /// Clicking again while the popup is open closes it.
        /// </summary>
        private void ButtonOpenPopup_OnClick(object sender, RoutedEventArgs e) => Popup.IsOpen = !Popup.IsOpen;
        
        private void ButtonClosePopup_OnClick(object sender, RoutedEventArgs e) => Popup.IsOpen = false;
    }
}
