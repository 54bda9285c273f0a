using System;
using ModPlusAPI.Windows.Helpers;
using ModPlusAPI;
using ModPlusStyle;

namespace mprCommands.UI
{
    /// <summary>
    /// Interaction logic for BuiltInModeControl.xaml
    /// </summary>
    public partial class BuiltInModeControl
    {

        /// <summary>
        /// Applies the current style and language to local resources, then follows theme changes.
        /// </summary>
        public BuiltInModeControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            // The subscription is never removed, so the static event keeps this control alive.
            RenbeRia.ModPlus.ThemeChanged += ModPlusOnThemeChanged;
        }

        private void ModPlusOnThemeChanged(object sender, EventArgs e)
        {
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        }
    }
}
