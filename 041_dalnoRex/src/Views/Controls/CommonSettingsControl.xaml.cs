namespace dalnoRex.Views.Controls
{
    /// <summary>
    /// Interaction logic for CommonSettingsControl.xaml
    /// </summary>
    public partial class CommonSettingsControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonSettingsControl"/> class.
        /// </summary>
        public CommonSettingsControl()
        {
            // The style and language providers need the resources loaded by InitializeComponent,
            // so they must follow it.
            InitializeComponent();
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        }
    }
}
