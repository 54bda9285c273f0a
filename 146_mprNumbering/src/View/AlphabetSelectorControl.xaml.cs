/*
 * Code-behind for the alphabet selector. After building its markup it applies the shared style and
 * language resources. It opens and closes the alphabets popup from a hyperlink and a button.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI.Windows.Helpers;

namespace mprNumbering.View
{
    /// <summary>
    /// Interaction logic for AlphabetSelectorControl.xaml
    /// </summary>
    public partial class AlphabetSelectorControl
    {
        /// <summary>
        /// Interaction logic for AlphabetSelectorControl.xaml
        /// </summary>
        public AlphabetSelectorControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            // A second language provider under the LangCommon key is attached next to the default
            // one.
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            // Toggling means a second hyperlink click closes the popup again.
            PopupAlphabets.IsOpen = !PopupAlphabets.IsOpen;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // The button always closes the popup, whatever its state.
            PopupAlphabets.IsOpen = false;
        }
    }
}
