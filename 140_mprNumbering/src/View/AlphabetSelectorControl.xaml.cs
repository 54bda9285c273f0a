/*
 * Code-behind of the alphabet selector. After loading its XAML, it applies the shared style and
 * both its own and the common language resources. The hyperlink toggles the alphabets popup open
 * or shut, and the button handler always closes it.
 */
namespace mprNumbering.View
{
    using System.Windows;
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <inheritdoc />
    public partial class AlphabetSelectorControl
    {
        public AlphabetSelectorControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            PopupAlphabets.IsOpen = !PopupAlphabets.IsOpen;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            PopupAlphabets.IsOpen = false;
        }
    }
}
