namespace dorsaNix.View.Controls
{
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for TypicalFloorCellAddressControl.xaml
    /// </summary>
    public partial class TypicalFloorCellAddressControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TypicalFloorCellAddressControl"/> class.
        /// </summary>
        public TypicalFloorCellAddressControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            // The second call adds the LangCommon string set alongside the control's own language
            // strings. Styles are applied first.
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
