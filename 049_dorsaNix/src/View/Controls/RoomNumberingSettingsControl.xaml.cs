using System.Windows;
using System.Windows.Controls;

namespace dorsaNix.View.Controls
{
    /// <summary>
    /// Interaction logic for RoomNumberingSettingsControl.xaml
    /// </summary>
    public partial class RoomNumberingSettingsControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RoomNumberingSettingsControl"/> class.
        /// </summary>
        public RoomNumberingSettingsControl()
        {
            this.InitializeComponent();
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
#if !DEBUG
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
#endif
        }
    }
}
