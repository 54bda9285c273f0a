using System.Windows.Controls;

namespace dorsaNix.View.Controls
{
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
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
#if !DEBUG
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
#endif
        }
    }
}
