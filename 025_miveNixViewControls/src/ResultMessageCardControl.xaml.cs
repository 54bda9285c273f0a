using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for ResultMessageCardControl.xaml
    /// </summary>
    public partial class ResultMessageCardControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResultMessageCardControl"/> class.
        /// </summary>
        public ResultMessageCardControl()
        {
            // Resources loaded by InitializeComponent are then restyled, and language providers
            // are attached for both the default and the "LangCommon" dictionaries.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
