namespace dalnoRex.Views.PartContextControls
{
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for CreateInProjectControl.xaml
    /// </summary>
    public partial class CreateInProjectControl
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CreateInProjectControl"/>
        /// </summary>
        public CreateInProjectControl()
        {
            InitializeComponent();
            
            // A UserControl does not inherit the window's ModPlus style or language providers, so
            // they are attached to its own resources here.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            // This adds the shared "LangCommon" strings alongside the plugin's own.
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
