/*
 * Code-behind for the user alphabet editor. Once the markup is built, it gets the shared style and
 * language resources. The alphabets popup is toggled by a hyperlink and closed by a button.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI.Windows.Helpers;

namespace mprNumbering.View
{
    /// <summary>
    /// Interaction logic for EditUserAlphabetControl.xaml
    /// </summary>
    public partial class EditUserAlphabetControl
    {
        /// <summary>
        /// Interaction logic for EditUserAlphabetControl.xaml
        /// </summary>
        public EditUserAlphabetControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            // Adds the LangCommon language provider on top of the plugin's default one.
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            // Flips the popup, so the same hyperlink both opens and closes it.
            PopupAlphabets.IsOpen = !PopupAlphabets.IsOpen;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Closes the popup unconditionally after the button is pressed.
            PopupAlphabets.IsOpen = false;
        }
    }
}
