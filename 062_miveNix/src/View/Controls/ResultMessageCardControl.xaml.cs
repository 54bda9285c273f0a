namespace miveNix.View.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for ResultMessageCardControl.xaml
    /// </summary>
    public partial class ResultMessageCardControl
    {
        /// <summary>Initializes a new instance of the <see cref="ResultMessageCardControl" /> class.</summary>
        public ResultMessageCardControl()
        {
            // Resources must exist before style and language providers are applied to them.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            // Adds the shared "LangCommon" strings next to the card's own ones.
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
