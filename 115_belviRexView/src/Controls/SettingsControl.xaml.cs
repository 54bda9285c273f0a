/*
 * Loads the XAML layout, then applies the ModPlus window style to the control's resources. It
 * binds them to the default language provider and the shared "LangCommon" provider, so both sets
 * of strings resolve.
 */
using System.Windows;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace belviRex.View.Controls
{
    /// <summary>
    /// Interaction logic for SettingsControl.xaml
    /// </summary>
    public partial class SettingsControl
    {
        public SettingsControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
