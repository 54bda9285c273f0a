namespace miveNix.View.Controls
{
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Логика взаимодействия для GeneralWipeControl.xaml
    /// </summary>
    public partial class GeneralWipeControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralWipeControl"/> class.
        /// </summary>
        public GeneralWipeControl()
        {
            InitializeComponent();
            // Styles are applied to the resources after InitializeComponent, since the dictionary
            // only exists once the XAML is loaded.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            // A second provider binds the shared "LangCommon" strings alongside this control's
            // own.
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
