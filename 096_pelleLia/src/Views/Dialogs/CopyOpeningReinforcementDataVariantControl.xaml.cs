/*
 * After loading its XAML, the dialog control applies the ModPlus styles and the ModPlus language
 * provider to its own resource dictionary, so that the resources it declares are styled and
 * localized.
 */
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace pelleLia.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for CopyOpeningReinforcementDataVariantControl.xaml
    /// </summary>
    public partial class CopyOpeningReinforcementDataVariantControl
    {
        public CopyOpeningReinforcementDataVariantControl()
        {
            InitializeComponent();

            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        }
    }
}
