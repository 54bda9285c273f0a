using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for GeneralWipeControl.xaml
    /// </summary>
    public partial class GeneralWipeControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralWipeControl"/> class.
        /// </summary>
        public GeneralWipeControl()
        {
            // Resource changes run after InitializeComponent so the dictionaries loaded from XAML
            // already exist; the style helper and both language providers act on those loaded
            // resources, the second covering entries keyed "LangCommon".
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
