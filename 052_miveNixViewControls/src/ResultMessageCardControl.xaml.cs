namespace miveNix.View.Controls
{
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Логика взаимодействия для ResultMessageCardControl.xaml
    /// </summary>
    public partial class ResultMessageCardControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResultMessageCardControl"/> class.
        /// </summary>
        public ResultMessageCardControl()
        {
            InitializeComponent();
            // Style and language providers are set on the resources after InitializeComponent so
            // they exist when applied.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
