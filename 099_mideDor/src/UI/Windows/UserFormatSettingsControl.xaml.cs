/*
 * Code-behind for a user control: after loading its markup, it restyles the control's resources
 * and attaches language providers, both the default one and one named "LangCommon".
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace mideDor.UI.Windows
{
    public partial class UserFormatSettingsControl : UserControl
    {
        public UserFormatSettingsControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
