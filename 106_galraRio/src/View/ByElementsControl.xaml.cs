/*
 * WPF panel that identifies itself to the host as the by-elements split option through
 * IPartControl.
 */
using System.Windows.Controls;
using galraRio.Enums;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace galraRio.View
{
    public partial class ByElementsControl : UserControl, IPartControl
    {
        public ByElementsControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            // InitializeComponent must run first so Resources holds the XAML dictionaries;
            // language providers are then attached for the default set and the "LangCommon" set.
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        public SplitMethod SplitMethod => SplitMethod.ByElements;
    }
}
