/*
 * WPF panel that reports the count split method to the host through IPartControl.
 */
using System.Windows.Controls;
using galraRio.Enums;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace galraRio.View
{
    public partial class CountControl : UserControl, IPartControl
    {
        public CountControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            // Runs after InitializeComponent so the resources exist; providers are set for the
            // default set and "LangCommon".
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        public SplitMethod SplitMethod => SplitMethod.Count;
    }
}
