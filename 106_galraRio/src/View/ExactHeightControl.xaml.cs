/*
 * WPF panel that reports the exact-height split method to the host through IPartControl.
 */
using System.Windows.Controls;
using galraRio.Enums;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace galraRio.View
{
    public partial class ExactHeightControl : UserControl, IPartControl
    {
        public ExactHeightControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            // Runs after InitializeComponent so the resources exist; providers are set for the
            // default set and "LangCommon".
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        public SplitMethod SplitMethod => SplitMethod.ExactHeight;
    }
}
