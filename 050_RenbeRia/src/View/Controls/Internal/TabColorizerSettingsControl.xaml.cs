using System.Windows;
using ModPlusAPI.Windows.Helpers;

namespace RenbeRia.View.Controls.Internal
{
    /// <summary>
    /// Interaction logic for TabColorizerSettingsControl.xaml
    /// </summary>
    internal partial class TabColorizerSettingsControl : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Initializes a new instance of the <see cref="TabColorizerSettingsControl"/> class.
        /// </summary>
        public TabColorizerSettingsControl() {
            // The tab items use DockingWindowsTabItemStyle from the merged dictionary, so it must
            // load before restyling.
            this.InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(this.Resources);
            // Supplies the localized text for the ModPlus_Simple headers bound with
            // DynamicResource.
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(this.Resources);
        }
    }
}
