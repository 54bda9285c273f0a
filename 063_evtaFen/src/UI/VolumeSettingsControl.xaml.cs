/*
 * Settings control that, after loading its XAML, applies the plugin styling to its resources and
 * binds them to the default and LangCommon language providers.
 */
using System.Windows.Controls;
using ModPlusAPI.Windows.Helpers;

namespace evtaFen.UI
{
    public partial class VolumeSettingsControl : UserControl
    {
        public VolumeSettingsControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
