/*
 * Loads the control's XAML, then applies the ModPlus style to its resources and attaches language
 * providers for both its own strings and the common ones.
 */
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace ralriTro.Utils
{
    /// <summary>
    /// Interaction logic for SearchAndReplaceControl.xaml
    /// </summary>
    public partial class SearchAndReplaceControl : UserControl
    {
        public SearchAndReplaceControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
