/*
 * Sets the control's resource dictionary to the ModPlus style and attaches two language providers,
 * the default and "LangCommon", so the XAML resolves themed resources and localized strings.
 */
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace mprSheetCopy.Utils
{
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
