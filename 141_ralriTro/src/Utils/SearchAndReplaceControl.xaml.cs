namespace ralriTro.Utils
{
    using System.Windows.Controls;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for SearchAndReplaceControl.xaml
    /// </summary>
    public partial class SearchAndReplaceControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SearchAndReplaceControl"/> class.
        /// </summary>
        public SearchAndReplaceControl()
        {
            InitializeComponent();

            // Style and language providers are attached to this control's own resources because it
            // is hosted outside the main window's dictionaries.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            // A second provider under "LangCommon" resolves shared texts alongside the control's
            // own ones.
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
