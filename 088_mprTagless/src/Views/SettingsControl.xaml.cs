/*
 * Settings user control that applies the shared window style and language provider to its own
 * resource dictionary.
 */
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace mprTagless.Views
{
    /// <summary>
    /// Interaction logic for SettingsControl.xaml
    /// </summary>
    public partial class SettingsControl : UserControl
    {
        public SettingsControl()
        {
            InitializeComponent();
            // Both calls follow InitializeComponent so that the resources loaded from XAML already
            // exist.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            
            Language.SetLanguageProviderForResourceDictionary(Resources);
        }
    }
}
